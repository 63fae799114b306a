/*
 * Starts the app, showing the code-entry dialog first when no unlock marker is stored, and opening
 * the main window only if that gate passes.
 */
using System.Windows;

namespace NoiseReducer
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Explicit shutdown stops the closing dialog from ending the app before the main
            // window exists.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;

            if (!WelcomeGate.IsUnlocked())
            {
                var code = new WelcomeCodeWindow();
                var ok = code.ShowDialog() == true;
                if (!ok)
                {
                    Shutdown();
                    return;
                }
            }

            var main = new MainWindow();
            MainWindow = main;
            main.Show();
            ShutdownMode = ShutdownMode.OnMainWindowClose;
        }
    }
}
