// Plain stand-in for the programs the launcher starts: the game (Main.exe), the multi-client
// starter (MultiMain.exe) and the chat client (ChatClient.exe). It shows the arguments it got and
// adds them to GameClient.log beside it.
using System;
using System.IO;

namespace GameClient
{
    public static class GameClient
    {
        public static void Main(string[] args)
        {
            string line = $"{DateTime.Now:u} {AppDomain.CurrentDomain.FriendlyName} {string.Join(" | ", args)}";
            Console.WriteLine(line);
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GameClient.log"), line + Environment.NewLine);
            Console.WriteLine("Press Enter to close.");
            Console.ReadLine();
        }
    }
}
