using System.Windows;

namespace LocalCommissioningTool
{
    /// <summary>
    /// Start of LocalCommissioning Tool.
    /// </summary>
    public partial class App : Application
    {
        #region Methods

        /// <summary>
        /// Shows the terms of use until they are accepted, then the main window.
        /// </summary>
        /// <param name="sender">parameter</param>
        /// <param name="e">parameter</param>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // ShutdownMode is OnExplicitShutdown in App.xaml, so closing the terms dialog before
            // the main window exists does not end the program.
            if (!TermsOfUseManager.isAccept() && (new TermsOfUseWindow(true).ShowDialog() != true))
            {
                Shutdown();
                return;
            }

            MainWindow = new MainWindow();
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            MainWindow.Show();
        }

        #endregion
    }
}
