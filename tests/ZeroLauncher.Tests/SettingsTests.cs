/*
 * Tests that Bootstrapper keeps key-value entries in GameOptions.txt under BaseDirectory, and that
 * it reads current-user registry values with a fallback default.
 */
using System.IO;
using Common;
using Microsoft.Win32;
using Xunit;

namespace ZeroLauncher.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection run one at a time, not in parallel.
    /// </summary>
    [Collection("api")]
    public class SettingsTests
    {
        [Fact]
        public void SettingsEntriesAreAddedReplacedAndReadBack()
        {
            // Removing the file first makes the next read hit the missing-file case and return its
            // default.
            foreach (string file in Directory.GetFiles(Bootstrapper.BaseDirectory, "GameOptions.txt"))
                File.Delete(file);
            Assert.Equal("0", Bootstrapper.ReadSettingsEntry("WindowMode", "0"));

            Bootstrapper.WriteSettingsEntry("ID", "player");
            Bootstrapper.WriteSettingsEntry("WindowMode", "1");
            Bootstrapper.WriteSettingsEntry("ID", "other");

            Assert.Equal("other", Bootstrapper.ReadSettingsEntry("ID", ""));
            Assert.Equal("1", Bootstrapper.ReadSettingsEntry("WindowMode", "0"));
            Assert.Equal("0", Bootstrapper.ReadSettingsEntry("Language", "0"));
            // Three writes leave two lines, which shows that rewriting ID replaced its line rather
            // than adding one.
            Assert.Equal(2, File.ReadAllLines(Path.Combine(Bootstrapper.BaseDirectory, "GameOptions.txt")).Length);
        }

        [Fact]
        public void UserRegistryValuesAreReadWithADefault()
        {
            // The next line expects ReadUserRegistryValue to look under this same key and return
            // the integer as text.
            Registry.SetValue(@"HKEY_CURRENT_USER\Software\Webzen\Mu\Config", "TestResolution", 3);
            Assert.Equal("3", Bootstrapper.ReadUserRegistryValue("TestResolution", "0"));
            Assert.Equal("none", Bootstrapper.ReadUserRegistryValue("NoSuchValue", "none"));
        }
    }
}
