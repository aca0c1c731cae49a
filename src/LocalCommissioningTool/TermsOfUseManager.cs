using System;
using System.IO;
using System.Text;

namespace LocalCommissioningTool
{
    /// <summary>
    /// Manager of terms of use.
    /// </summary>
    public static class TermsOfUseManager
    {
        #region Constants

        /// <summary>
        /// {0} is the tool version, so acceptance is recorded per version and a new version asks
        /// again.
        /// </summary>
        private const string TERMS_OF_USE_PATH = @"\Daikin\intelligentTabController\CommissioningTool\{0}\";
        private const string TERMS_OF_USE_FILE = @"TermsOfUse";
        #endregion

        #region Methods

        /// <summary>
        /// Check if the terms of use is accepted.
        /// </summary>
        /// <returns>it is accepted or not</returns>
        public static bool isAccept()
        {
            // Acceptance is only the existence of the file; its content is never read.
            string filePath = getAcceptFile();
            return File.Exists(filePath);
        }

        /// <summary>
        /// Accept the terms of use.
        /// </summary>
        public static void setAccept()
        {
            string dirPath = getAcceptFilePath();
            // CreateDirectory does nothing if the directory already exists.
            Directory.CreateDirectory(dirPath);
            string filePath = getAcceptFile();
            UTF8Encoding encoding = new UTF8Encoding(false);
            // Append mode creates an empty file without truncating an existing one.
            StreamWriter sw = new StreamWriter(filePath, true, encoding);
            sw.Close();
        }

        /// <summary>
        /// Get path of accept flag file.
        /// </summary>
        private static string getAcceptFile()
        {
            return getAcceptFilePath() + TERMS_OF_USE_FILE;
        }

        /// <summary>
        /// Get path of accept flag file.
        /// </summary>
        private static string getAcceptFilePath()
        {
            ToolProperties prop = ToolProperties.getObj();
            string version = prop.Version;
            // The path ends with a backslash, so the file name is appended directly.
            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
                 + String.Format(TERMS_OF_USE_PATH, version);
        }

        #endregion
    }
}
