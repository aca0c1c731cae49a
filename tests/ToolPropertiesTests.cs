/*
 * Builds a temporary folder holding a version file and a settings file, makes it the working
 * directory, and points the per-user data folder into it. This happens before ToolProperties is
 * first touched. The tests then check that settings are read and saved, that accepting the terms
 * of use persists, and that launching the external tool restores the working directory.
 */
using System;
using System.IO;
using LocalCommissioningTool;
using Xunit;

namespace Tests
{
    /// <summary>
    /// ToolProperties is loaded once, from the working directory, when it is first touched; the
    /// relative Windows paths are file names with backslashes in that folder here.
    /// </summary>
    public class ToolPropertiesTests
    {
        private static readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        static ToolPropertiesTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "data"));
            // The trailing newline is expected to be dropped, as the Version assertion shows.
            File.WriteAllText(Path.Combine(folder, @"conf\version"), "1.0.0\n");
            // FOO is a key the tool does not know. The saving test expects it to disappear.
            File.WriteAllText(Path.Combine(folder, @"LocalCommissioning\swf\FlashSetting.txt"),
                "IP_ADDR=127.0.0.1&FOO=bar&PORT_NO=8080&LANG=1");
            // Must run before ToolProperties is first touched, because it loads once from the
            // working directory.
            Directory.SetCurrentDirectory(folder);
            // LocalApplicationData, where acceptance of the terms of use is recorded.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(folder, "data"));
        }

        [Fact]
        public void SettingsAreReadAndSavedWithoutUnknownKeys()
        {
            ToolProperties prop = ToolProperties.getObj();
            Assert.Equal("1.0.0", prop.Version);
            Assert.Equal("127.0.0.1", prop.IpAddr);
            Assert.Equal(Locale_Lang_t.LOCALE_LANG_JPN, prop.Lang);

            prop.IpAddr = "127.0.0.2";

            // Assigning IpAddr alone rewrites the file with the known keys in their original order
            // and drops FOO.
            Assert.Equal("IP_ADDR=127.0.0.2&PORT_NO=8080&LANG=1",
                File.ReadAllText(Path.Combine(folder, @"LocalCommissioning\swf\FlashSetting.txt")));
        }

        [Fact]
        public void TermsOfUseStayAcceptedOnceAccepted()
        {
            // Holds only while the fresh data folder has no recorded acceptance.
            Assert.False(TermsOfUseManager.isAccept());
            TermsOfUseManager.setAccept();
            Assert.True(TermsOfUseManager.isAccept());
        }

        [Fact]
        public void StartingAToolTwiceLeavesTheWorkingDirectoryAsItWas()
        {
            string tool = Path.Combine(folder, @".\LocalCommissioning", @".\flashplayer_18_sa.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(tool));
            // Links the expected tool path to /bin/true, so starting it runs a process that does
            // nothing and exits.
            File.CreateSymbolicLink(tool, "/bin/true");

            ExternalAppHandler.startLocalCommissioningTool();
            ExternalAppHandler.startLocalCommissioningTool();

            // Both launches must leave Environment.CurrentDirectory at the folder it started in.
            Assert.Equal(folder, Environment.CurrentDirectory);
        }
    }
}
