using System.Diagnostics;
using System.Text;
using System.Windows;

namespace LocalCommissioningTool
{
    /// <summary>
    /// Handler for starting external applications
    /// </summary>
    public static class ExternalAppHandler
    {
        #region Constants
        /// <summary>
        /// Relative paths resolve against the current directory, which the start methods change
        /// before calling Process.Start.
        /// </summary>
        private const string LOCAL_COMMISSIONING_TOOL_PATH = @".\flashplayer_18_sa.exe";
        private const string LOCAL_COMMISSIONING_TOOL_ARGS = @".\swf\Main.swf";
        private const string LOCAL_COMMISSIONING_TOOL_WORKING_DIR = @".\LocalCommissioning";
        private const string AIRNET_COMMISSIONING_TOOL_PATH = @".\NetCommissioningTool.exe";
        private const string AIRNET_COMMISSIONING_TOOL_WORKING_DIR = @".\NetCommissioning";
        #endregion

        #region Methods
        /// <summary>
        /// Starts LocalCommissioningTool
        /// </summary>
        public static void startLocalCommissioningTool()
        {
            // Keeps the directory path of this program, to reset it after the start
            originalWorkingDir = System.Environment.CurrentDirectory;
            // Sets the directory path of this program
            System.Environment.CurrentDirectory = LOCAL_COMMISSIONING_TOOL_WORKING_DIR;

            // Process.Start resolves the relative executable path against the directory set above.
            try
            {
                // Starts LocalCommissioningTool
                Process.Start(LOCAL_COMMISSIONING_TOOL_PATH, LOCAL_COMMISSIONING_TOOL_ARGS);
            }
            finally
            {
                // Started or not, resets the directory path
                System.Environment.CurrentDirectory = originalWorkingDir;
            }
        }

        /// <summary>
        /// Starts NetCommissioningTool
        /// </summary>
        /// <param name="arguments">the arguments of the executable command</param>
        public static void startAirnetCommissioningTool(string arguments)
        {
            // Keeps the directory path of this program, to reset it after the start
            originalWorkingDir = System.Environment.CurrentDirectory;
            // Sets the directory path of this program
            System.Environment.CurrentDirectory = AIRNET_COMMISSIONING_TOOL_WORKING_DIR;

            try
            {
                // Starts NetCommissioningTool

                Process.Start(AIRNET_COMMISSIONING_TOOL_PATH, arguments);
            }
            finally
            {
                // Started or not, resets the directory path
                System.Environment.CurrentDirectory = originalWorkingDir;
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// Set by each start method to the directory in effect before it changes it.
        /// </summary>
        private static string originalWorkingDir;
        #endregion

    }

    /// <summary>
    /// Configuration of flashplayer
    /// </summary>
    public static class FlashProperties
    {
        #region Constants
        /// <summary>
        /// Built from the current directory when the class is initialized, so it is wrong if
        /// ExternalAppHandler has already changed that directory.
        /// </summary>
        private static readonly string SWF_PATH = System.Environment.CurrentDirectory + "\\LocalCommissioning" + "\\swf";
        private static readonly string TRUST_FILE_PATH = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)
                                                            + "\\Macromedia\\Flash Player\\#Security\\FlashPlayerTrust";
        /// <summary>
        /// Flash Player reads .cfg files in this folder as lists of trusted paths; this one trusts
        /// the swf folder.
        /// </summary>
        private static readonly string TRUST_FILE_SETTING = TRUST_FILE_PATH + "\\LccCommTool.cfg";
        #endregion

        #region Methods
        /// <summary>
        /// Configure the flashplayer
        /// </summary>
        public static void securitySetting()
        {
            // Stores the trusted-file
            try
            {
                saveTrustedFile();
            }
            catch
            {
                // what can we do?
            }
        }

        /// <summary>
        /// Stores the trusted-file
        /// </summary>
        private static void saveTrustedFile()
        {
            // Prepares the directory which are stored a trusted file
            if (!System.IO.Directory.Exists(TRUST_FILE_PATH))
            {
                System.IO.Directory.CreateDirectory(TRUST_FILE_PATH);
            }

            // Deletes the read-only attribute from a existing trusted file
            if (System.IO.File.Exists(TRUST_FILE_SETTING))
            {
                // A read-only file would make FileMode.Create throw, so that attribute is cleared
                // first.
                System.IO.FileAttributes attr = System.IO.File.GetAttributes(TRUST_FILE_SETTING);
                if ((attr & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
                {
                    attr &= ~System.IO.FileAttributes.ReadOnly;
                    System.IO.File.SetAttributes(TRUST_FILE_SETTING, attr);
                }
            }

            // true writes a UTF-8 byte order mark at the start of the file.
            UTF8Encoding utf8Encoding = new UTF8Encoding(true);

            using (System.IO.FileStream outputStream = new System.IO.FileStream(TRUST_FILE_SETTING,
                                            System.IO.FileMode.Create))
            {

                // Creates or overwrites a trusted file
                using (System.IO.StreamWriter writer = new System.IO.StreamWriter(outputStream, utf8Encoding))
                {
                    writer.Write(SWF_PATH);
                }
            }
        }
        #endregion
    }
}
