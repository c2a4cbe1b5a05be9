using System;
using System.Windows;
using Common;
using ZeroLauncher.Modules;

namespace ZeroLauncher
{
    public partial class App : Application
    {
        private async void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                await Bootstrapper.LoadAsync();
            }
            catch (Exception ex)
            {
                Bootstrapper.ShowMessageBox("error", ex.Message);
                Shutdown();
                return;
            }

            new Home().Show();
        }
    }
}
