/*
 * Shows the terms of use as HTML in a web view and reports acceptance through DialogResult. On
 * first boot the close button is hidden and a scroll script is injected that calls back into
 * WebJsInterface once the text is scrolled to the bottom, which enables the accept button;
 * otherwise only the close button stays visible.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

namespace LocalCommissioningTool
{
    /// <summary>
    /// Window of terms of use.
    /// </summary>
    public partial class TermsOfUseWindow : Window
    {
        #region Constants
        /// <summary>
        /// {0} takes extra head content such as the scroll script, and {1} the terms text, which is
        /// inserted as HTML without escaping.
        /// </summary>
        private const string WEB_HTML_BASE = @"<html><head><meta http-equiv=""Content-Type"" content=""text/html; charset=UTF-8"">{0}</head><body style=""font-family:'Meiryo UI';""><div>{1}</div></body></html>";
        /// <summary>
        /// Fires on every scroll event once the bottom is reached, so FinishScroll may be called
        /// repeatedly; each call just sets IsEnabled again.
        /// </summary>
        private const string SCROLL_CHECK_JS = @"<script>window.onscroll = function () { if (document.body.scrollHeight <= document.body.scrollTop + document.body.clientHeight) {window.external.FinishScroll();}};</script>";

        #endregion



        #region Constructer and Destructers
        public TermsOfUseWindow(bool firstBoot)
        {
            InitializeComponent();

            Object textObj = FindResource("TXT_TERMS_OF_USE_TEXT");

            String html;
            if (firstBoot)
            {
                this.closeBtn.Visibility = System.Windows.Visibility.Hidden;
                html = string.Format(WEB_HTML_BASE, SCROLL_CHECK_JS, textObj.ToString());
                // window.external in the page resolves to this object, which is why WebJsInterface
                // is marked ComVisible.
                webView.ObjectForScripting = new WebJsInterface(acceptBtn);
            }
            else
            {
                this.acceptBtn.Visibility = System.Windows.Visibility.Hidden;
                this.declineBtn.Visibility = System.Windows.Visibility.Hidden;
                html = string.Format(WEB_HTML_BASE, "", textObj.ToString());
            }

            webView.NavigateToString(html);
        }

        #endregion




        #region Methods


        /// <summary>
        /// Called when accept button is pushed.
        /// </summary>
        /// <param name="sender">parameter</param>
        /// <param name="e">parameter</param>
        private void acceptBtn_Click(object sender, RoutedEventArgs e)
        {
            // A failure to write the acceptance file is ignored; the dialog still returns true,
            // but TermsOfUseManager.isAccept will report false on the next check.
            try{
                TermsOfUseManager.setAccept();
            }
            catch{
            }
            DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Called when decline button is pushed.
        /// </summary>
        /// <param name="sender">parameter</param>
        /// <param name="e">parameter</param>
        private void declineBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Called when close button is pushed.
        /// </summary>
        /// <param name="sender">parameter</param>
        /// <param name="e">parameter</param>
        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult is left unset here, so a ShowDialog caller receives false.
            this.Close();
        }
        #endregion

        #region Nested Types

        /// <summary>
        /// Interface for webBrowser with architecture.
        /// </summary>
        [ComVisible(true)]
        public class WebJsInterface
        {
            private System.Windows.Controls.Button acceptBtn;

            /// <summary>
            /// define constructer
            /// </summary>
            public WebJsInterface(System.Windows.Controls.Button button)
            {
                this.acceptBtn = button;
            }

            /// <summary>
            /// Called when reaches scroll bottom.
            /// </summary>
            public void FinishScroll()
            {
                // The constructor stores the button reference without checking it, so null is
                // tolerated here.
                if (this.acceptBtn != null)
                {
                    this.acceptBtn.IsEnabled = true;
                }
            }
        }
        #endregion


    }
}
