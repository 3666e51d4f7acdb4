/*
 * These tests drive the install end to end by calling Program.Main with a per-test temporary
 * folder, then check the settings file it leaves and count the windows it opened. RunInstall
 * closes those windows automatically so Main can return.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Dalnelio.WebFillerLite.Install;
using Xunit;

namespace Dalnelio.WebFillerLite.CustomInstaller.Tests
{
    public class CustomInstallTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own random path; the
        /// folder is only created where a test does it.
        /// </summary>
        private readonly string directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        [Fact]
        public void InstallWritesSettingsHoldingTheFolder()
        {
            Directory.CreateDirectory(this.directory);

            Assert.Equal(1, this.RunInstall());

            DataContractSerializer formatter = new DataContractSerializer(typeof(Dictionary<string, object>));
            using (Stream stream = File.OpenRead(Path.Combine(this.directory, "Settings.config")))
            {
                Dictionary<string, object> settings = (Dictionary<string, object>)formatter.ReadObject(stream);
                Assert.Equal(this.directory, settings["InstallationDirectory"]);
            }
        }

        [Fact]
        public void InstallKeepsExistingSettings()
        {
            // A settings file already exists before install, so the test checks that install
            // leaves its text untouched.
            string path = Path.Combine(Directory.CreateDirectory(this.directory).FullName, "Settings.config");
            File.WriteAllText(path, "user settings");

            this.RunInstall();

            Assert.Equal("user settings", File.ReadAllText(path));
        }

        [Fact]
        public void MissingFolderShowsBothErrors()
        {
            // The folder is never created here, so install should open two windows and write no
            // settings file.
            Assert.Equal(2, this.RunInstall());
            Assert.False(File.Exists(Path.Combine(this.directory, "Settings.config")));
        }

        private int RunInstall()
        {
            int boxes = 0;
            // A Windows Forms timer ticks only while this thread pumps messages, so the handler
            // runs during the modal windows Main opens; disposing it stops the ticks once Main
            // returns.
            using (Timer timer = new Timer())
            {
                timer.Tick += (sender, e) =>
                {
                    if (Application.OpenForms.Count > 0)
                    {
                        Application.OpenForms[0].Close();
                        boxes++;
                    }
                };
                timer.Start();
                // Main puts args[0] into the targetDirectory parameter.
                Program.Main(new string[] { this.directory });
            }
            return boxes;
        }
    }
}
