using System;
using System.Windows;
using Connector;

namespace LocalCommissioningTool
{
    /// <summary>
    /// Main window: IP address and language of AirHeads, and the start of the commissioning tool.
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Fields

        /// <summary>
        /// Communicator with AirHeads.
        /// </summary>
        private Communicator communicator = new Communicator();

        #endregion

        #region Constructer and Destructers

        public MainWindow()
        {
            InitializeComponent();

            ToolProperties prop = ToolProperties.getObj();
            ipAddrBox.Text = prop.IpAddr;
            langBox.SelectedIndex = (int)prop.Lang;
            communicator.OnFinishGettingFuncModeInfo += communicator_OnFinishGettingFuncModeInfo;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called when start button is pushed.
        /// </summary>
        /// <param name="sender">parameter</param>
        /// <param name="e">parameter</param>
        private void startBtn_Click(object sender, RoutedEventArgs e)
        {
            ToolProperties prop = ToolProperties.getObj();
            prop.IpAddr = ipAddrBox.Text;
            prop.Lang = (Locale_Lang_t)langBox.SelectedIndex;

            startBtn.IsEnabled = false;
            communicator.startToGetFuncModeInfo(prop.IpAddr);
        }

        /// <summary>
        /// Called when terms of use button is pushed.
        /// </summary>
        /// <param name="sender">parameter</param>
        /// <param name="e">parameter</param>
        private void termsBtn_Click(object sender, RoutedEventArgs e)
        {
            new TermsOfUseWindow(false) { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// Called when the function mode is got, on the worker thread.
        /// </summary>
        /// <param name="sender">parameter</param>
        /// <param name="e">parameter</param>
        private void communicator_OnFinishGettingFuncModeInfo(object sender, GetFuncModeInformationEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() => startCommissioningTool(e)));
        }

        /// <summary>
        /// Starts the commissioning tool that the function mode calls for, and closes this window.
        /// </summary>
        /// <param name="e">result of getting function mode</param>
        private void startCommissioningTool(GetFuncModeInformationEventArgs e)
        {
            try
            {
                if ((e.CommResult == CommunicationResult.Success) && (e.FuncMode == sysInitFuncMode_t.SYS_INIT_FUNC_MODE_LOCAL))
                {
                    FlashProperties.securitySetting();
                    ExternalAppHandler.startLocalCommissioningTool();
                    this.Close();
                    return;
                }

                if ((e.CommResult == CommunicationResult.Success) && (e.FuncMode == sysInitFuncMode_t.SYS_INIT_FUNC_MODE_AIRNET))
                {
                    ExternalAppHandler.startAirnetCommissioningTool(ToolProperties.getObj().IpAddr);
                    this.Close();
                    return;
                }

                MessageBox.Show(this, "Cannot get the function mode: " + e.CommResult + ", " + e.FuncMode, this.Title);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Cannot start the commissioning tool: " + ex.Message, this.Title);
            }

            startBtn.IsEnabled = true;
        }

        #endregion
    }
}
