// Stands in for the setup host (InstallUtil or a Windows setup's custom action), which is not on
// these machines. Mono's installutil can't: it passes no parameters, and its Installer.Install
// does not raise OnAfterInstall. So this hands over targetDirectory and runs the steps in order.
using System.Collections;
using System.Configuration.Install;
using System.Reflection;
using Dalnelio.WebFillerLite.CustomInstaller;

namespace Dalnelio.WebFillerLite.Install
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            CustomInstall installer = new CustomInstall();
            installer.Context = new InstallContext();
            // Needs one argument; without it, args[0] throws.
            installer.Context.Parameters["targetDirectory"] = args[0];

            Hashtable state = new Hashtable();
            installer.Install(state);
            // OnAfterInstall is protected, so it is looked up with NonPublic and Instance and
            // invoked here. It runs after Install and before Commit, sharing one state table.
            typeof(Installer).GetMethod("OnAfterInstall", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(installer, new object[] { state });
            installer.Commit(state);
        }
    }
}
