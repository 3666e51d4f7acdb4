/*
 * An installer that the setup runs, as RunInstaller marks it, to prepare the installation folder
 * read from the "targetDirectory" context parameter. OnAfterInstall runs at the end of
 * installation and writes Settings.config holding that folder, unless the file already exists.
 * Commit runs afterwards and gives SYSTEM full control of the folder, inherited by its subfolders
 * and files, and gives the Users group full control of Settings.config alone. Neither step throws
 * on failure; each shows the exception in a message box instead.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;
using System.Runtime.Serialization;

namespace Dalnelio.WebFillerLite.CustomInstaller
{
    [RunInstaller(true)]
    public class CustomInstall : Installer
    {
        private IContainer components;

        public CustomInstall()
        {
            InitializeComponent();
        }

        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);

            string directory = this.Context.Parameters["targetDirectory"];

            try
            {
                // If Settings.config is missing, the file step below throws after the folder rule
                // has already been saved, so the two changes can end up half applied.
                DirectorySecurity dirSec = Directory.GetAccessControl(directory);

                SecurityIdentifier nullSid = new SecurityIdentifier("S-1-0-0");
                // Users is named by its well-known SID rather than by account name, so the rule
                // does not depend on the group's display name.
                SecurityIdentifier usersGroupSid = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, nullSid);

                // add SYSTEM fullcontrol access
                FileSystemAccessRule fsar = new FileSystemAccessRule(
                    @"NT AUTHORITY\SYSTEM",
                    FileSystemRights.FullControl,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow);

                dirSec.AddAccessRule(fsar);
                // AddAccessRule only changes the in-memory copy, and nothing reaches the disk
                // until SetAccessControl runs.
                Directory.SetAccessControl(directory, dirSec);

                // add Users group full control access to the settings file only
                string settingsFile = Path.Combine(directory, "Settings.config");
                FileSecurity fileSec = File.GetAccessControl(settingsFile);
                fsar = new FileSystemAccessRule(
                    usersGroupSid,
                    FileSystemRights.FullControl,
                    InheritanceFlags.None,
                    PropagationFlags.None,
                    AccessControlType.Allow);

                fileSec.AddAccessRule(fsar);
                File.SetAccessControl(settingsFile, fileSec);
            }
            catch (Exception ex)
            {
                // Catching here keeps a permissions failure from failing the commit.
                MessageBox.Show("Could not set permissions.\r\n\r\n" + ex.ToString());
            }
            
        }

        protected override void OnAfterInstall(IDictionary savedState)
        {
            base.OnAfterInstall(savedState);

            string directory = this.Context.Parameters["targetDirectory"];
            
            Dictionary<string, object> settings = new Dictionary<string,object>();

            // An existing Settings.config is left untouched, so a reinstall keeps whatever
            // settings it already holds.
            if (!File.Exists(Path.Combine(directory, "Settings.config")))
            {
                settings.Add("InstallationDirectory", directory);

                try
                {
                    DataContractSerializer formatter = new DataContractSerializer(typeof(Dictionary<string, object>));

                    // FileMode.Create would overwrite a file, but the check above already rules
                    // that out.
                    using (Stream stream = new FileStream(Path.Combine(directory, "Settings.config"), FileMode.Create, FileAccess.Write))
                    {
                        formatter.WriteObject(stream, settings);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Could not initialise user settings.\r\n\r\n" + ex.ToString());
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
    }
}
