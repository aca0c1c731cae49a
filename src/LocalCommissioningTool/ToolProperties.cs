/*
 * Holds the tool's version and settings in one shared instance created when the class is first
 * used. The constructor reads the version from the first line of conf\version and parses the
 * settings file, a single line of key=value pairs joined by '&'; a missing version becomes empty,
 * and a missing, unreadable or incomplete settings file resets all three keys to defaults in
 * memory. Getters fall back to defaults, and each setter writes the whole dictionary back to the
 * file at once. Both file paths are relative to the process's current directory.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace LocalCommissioningTool
{
    /// <summary>
    /// Properties for LocalCommissioning Tool
    /// </summary>
    public class ToolProperties
    {
        #region Constant
        private const string IP_ADDRESS_TAG = "IP_ADDR";
        private const string PORT_NO_TAG = "PORT_NO";
        private const string LANG_TAG = "LANG";

        private const string VERSION_FILE_PATH = @"conf\version";
        private const string CONFIG_FILE_PATH = @"LocalCommissioning\swf\FlashSetting.txt";

        private const string DEFAULT_VERSION = "";
        private const string DEFAULT_IP_ADDRESS = "192.168.0.1";
        private const string DEFAULT_PORT_NO = "8080";
        private const Locale_Lang_t DEFAULT_LANG = Locale_Lang_t.LOCALE_LANG_ENG;
        #endregion

        #region Fields
        /// <summary>
        /// Version
        /// </summary>
        private string versionInfo;
        #endregion

        #region Constructer
        /// <summary>
        /// Instance field initializers run before this body, so propertyDict already exists
        /// although it is declared at the end of the class.
        /// </summary>
        private ToolProperties()
        {
            // Load version file.
            try
            {
                loadVersion();
            }
            catch
            {
                versionInfo = DEFAULT_VERSION;
            }

            // Load Config File.
            try
            {
                loadConfig();
                // When any of the three keys is absent, defaults replace all values, not only the
                // missing one; nothing is written to disk until a setter calls save.
                bool hasConf = checkConfig();
                if (!hasConf)
                {
                    initConfig();
                }
            }
            catch
            {
                initConfig();
            }
        }

        #endregion


        #region Singleton Instance
        static private ToolProperties m_MyObj = new ToolProperties();

        /// <summary>
        /// Every caller shares the same instance, so settings changed through it are seen
        /// everywhere.
        /// </summary>
        static public ToolProperties getObj()
        {
            return m_MyObj;
        }
        #endregion

        #region Property

        public string Version
        {
            get
            {
                return versionInfo;
            }
        }

        /// <summary>
        /// Gets or sets IP address of AirHeads.
        /// </summary>
        public string IpAddr
        {
            get
            {
                string ipAddr;
                if (propertyDict.TryGetValue(IP_ADDRESS_TAG, out ipAddr))
                {
                    return ipAddr;
                }
                else
                {
                    // The default is returned only for a missing key; an empty stored value is
                    // returned as is.
                    return DEFAULT_IP_ADDRESS;
                }
            }
            set
            {
                propertyDict[IP_ADDRESS_TAG] = value;
                save();
            }
        }

        /// <summary>
        /// Gets or sets language.
        /// </summary>
        public Locale_Lang_t Lang
        {
            get
            {
                string langEnum;
                Locale_Lang_t result;

                if (propertyDict.TryGetValue(LANG_TAG, out langEnum))
                {
                    try
                    {
                        // The value is stored as the enum's integer written as text; any integer
                        // string is cast directly, while a non-numeric one falls back to
                        // DEFAULT_LANG.
                        result = (Locale_Lang_t)int.Parse(langEnum);
                    }
                    catch
                    {
                        result = DEFAULT_LANG;
                    }
                }
                else
                {
                    return DEFAULT_LANG;
                }
                return result;
            }
            set
            {
                propertyDict[LANG_TAG] = ((int)value).ToString();
                save();
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Load version file.
        /// </summary>
        private void loadVersion()
        {

            UTF8Encoding encoding = new UTF8Encoding(false);

            using (StreamReader sr = new StreamReader(VERSION_FILE_PATH, encoding))
            {
                // Only the first line is used; an empty file yields null rather than
                // DEFAULT_VERSION.
                this.versionInfo = sr.ReadLine();
            }
        }

        /// <summary>
        /// Load Config File.
        /// </summary>
        private void loadConfig()
        {
            UTF8Encoding encoding = new UTF8Encoding(false);

            using (StreamReader sr = new StreamReader(CONFIG_FILE_PATH, encoding))
            {
                string configLine = sr.ReadToEnd();
                // Example: "IP_ADDR=a&PORT_NO=b&LANG=c" splits into three pairs; line breaks are
                // not separators, so the file is expected on one line.
                string[] rowConfig = configLine.Split('&');
                foreach (var line in rowConfig)
                {
                    var info = line.Split('=');
                    switch (info[0])
                    {
                        case IP_ADDRESS_TAG:
                        case PORT_NO_TAG:
                        case LANG_TAG:
                            // Only the three known keys are kept; a known key with no '=' throws
                            // IndexOutOfRangeException, which the constructor catches and answers
                            // with defaults. Text after a second '=' is dropped.
                            propertyDict[info[0]] = info[1];
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Save 
        /// </summary>
        private void save()
        {
            // Rows follow the dictionary's enumeration order; on load the order does not matter
            // because keys are matched by name.
            List<string> configRow = new List<string>();
            bool hasConfig = true;
            string val;
            foreach (string key in propertyDict.Keys)
            {
                if (propertyDict.TryGetValue(key, out val))
                {
                    configRow.Add(key + "=" + val);
                }
                else
                {
                    hasConfig = false;
                }
            }

            if (hasConfig)
            {

                // Deletes the read-only attribute from a existing config file
                if (File.Exists(CONFIG_FILE_PATH))
                {
                    // FileMode.Create below would fail on a read-only file, so that attribute is
                    // cleared first.
                    FileAttributes attr = File.GetAttributes(CONFIG_FILE_PATH);
                    if ((attr & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        attr &= ~FileAttributes.ReadOnly;
                        File.SetAttributes(CONFIG_FILE_PATH, attr);
                    }
                }


                // wirte config file
                var writeConfigRow = configRow.ToArray();
                UTF8Encoding encoding = new UTF8Encoding(false);
                // FileMode.Create truncates the file, so the whole configuration is rewritten each
                // time; I/O exceptions are not caught and reach the setter's caller.
                using (FileStream outputStream = new FileStream(CONFIG_FILE_PATH,
                                                        FileMode.Create))
                {
                    using (StreamWriter writer = new StreamWriter(outputStream, encoding))
                    {
                        writer.Write(string.Join("&", writeConfigRow));
                    }
                }
            }
        }
        
        /// <summary>
        /// Check config property
        /// </summary>
        /// <returns>it has all config or not</returns>
        private bool checkConfig()
        {
            // Only the presence of each key is checked, not whether its value is valid.
            bool hasConfig = true;
            string val;
            hasConfig = propertyDict.TryGetValue(IP_ADDRESS_TAG, out val);
            if (!hasConfig)
            {
                return false;
            }
            hasConfig = propertyDict.TryGetValue(PORT_NO_TAG, out val);
            if (!hasConfig)
            {
                return false;
            }
            hasConfig = propertyDict.TryGetValue(LANG_TAG, out val);
            if (!hasConfig)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// init config property by default value
        /// </summary>
        private void initConfig()
        {
            // Clearing first drops any values read before loadConfig failed or left the set
            // incomplete.
            propertyDict.Clear();
            propertyDict[IP_ADDRESS_TAG] = DEFAULT_IP_ADDRESS;
            propertyDict[PORT_NO_TAG] = DEFAULT_PORT_NO;
            propertyDict[LANG_TAG] = ((int)DEFAULT_LANG).ToString();
        }
        #endregion

        #region Field
        /// <summary>
        /// Dictionary of property names and values.
        /// </summary>
        private Dictionary<string, string> propertyDict = new Dictionary<string, string>();
        #endregion
    }
}
