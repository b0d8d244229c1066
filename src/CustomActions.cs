/*
 * Windows Installer custom actions for the agent setup. One checks portal credentials through a
 * native library and publishes the outcome and a config file path as session properties. One
 * blocks uninstall while a process named VV is running, and one flags whether the chosen install
 * directory is usable. Each reads and writes properties on the given Session, so the setup logic
 * can branch on PORTAL_VERIFIED, JOB_RUNNING and WIXUI_INSTALLDIR_VALID.
 */
using Microsoft.Deployment.WindowsInstaller;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace InstallHelper
{
    public class CustomActions
    {
        /// <summary>
        /// The native check receives a directory path as configPath. ValidatePortalCredential
        /// points BUAGENTCFG at buagent.cfg inside that same directory.
        /// </summary>
        [DllImport("InstallationCA.dll", CharSet = CharSet.Auto)]
        public static extern bool DoVerifyPortalCredential(string configPath, string url, int port, string userName, string password);

        [CustomAction]
        public static ActionResult ValidatePortalCredential(Session session)
        {
            bool result = false;
            // A random name under the temp folder gives each run its own directory, and the
            // trailing backslash added next is part of the string passed to the native call.
            string tempDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            tempDirectory = tempDirectory + "\\";
            session.Log("Begin ValidatePortalCredential");
            try
            { 
                string url = session["PORTAL_ADDRESS"];
                string userName = session["PORTAL_USER"];
                string password = session["PORTAL_PASSWORD"];
                string port = session["PORTAL_PORT"];
                // int.Parse throws on an empty or non-numeric port. The catch below then logs the
                // exception and leaves result false instead of failing the install.
                int portNumber = int.Parse(port);
                Directory.CreateDirectory(tempDirectory);
                result = DoVerifyPortalCredential(tempDirectory, url, portNumber, userName, password);
                session.Log("DoVerifyPortalCredential completed with result = {0}", result);
                if (!result)
                {
                    MessageBox.Show("Unable to verify credential using the provided information\nPlease check your input, network and try again", "Verify credential failed", MessageBoxButtons.OK);
                }
            }
            catch (Exception ex)
            {
                session.Log("Exception from DoVerifyPortalCredential: \n{0}\n", ex.ToString());
            }
            // These properties are set even after an exception, so PORTAL_VERIFIED is always
            // "true" or "false" and BUAGENTCFG is set whether or not verification passed. The
            // action always returns Success, so the UI must act on the property.
            session["PORTAL_VERIFIED"] = result.ToString().ToLower();
            session["BUAGENTCFG"] = Path.Combine(tempDirectory, "buagent.cfg");
            session.Log("End ValidatePortalCredential");
            return ActionResult.Success;
        }

        private static bool IsProcessRunning(string processName)
        {
            Process[] ps = Process.GetProcessesByName(processName);
            if (ps.Length > 0)
                return true;
            return false;
        }

        [CustomAction]
        public static ActionResult ValidateBeforeUninstall(Session session)
        {
            // Any process with this name counts as a running job, however many there are.
            bool result = IsProcessRunning("VV");
            session["JOB_RUNNING"] = result.ToString().ToLower();
            if (result)
            {
                // A topmost owner form keeps the message box in front of the installer window.
                Form form = new Form();
                form.TopMost = true;
                MessageBox.Show(form, "Aborting the uninstall because a backup or restore is in progress." + Environment.NewLine + "Please stop the backup or restore, and retry.", "Validate uninstall failed", MessageBoxButtons.OK);
                form.Dispose();
            }

            // Failure aborts the uninstall, and JOB_RUNNING has already been set in either case.
            if (!result)
                return ActionResult.Success;
            return ActionResult.Failure;
        }

        [CustomAction]
        public static ActionResult ValidateInstallDirectory(Session session)
        {
            string installDir = session["AGENTDIR"];
            if (!String.IsNullOrEmpty(installDir))
            {
                DirectoryInfo directory = new DirectoryInfo(installDir);

                // A root path such as C:\ has no parent, so it is marked "0", just like empty
                // input. Both paths return Success, which leaves the decision to the dialog
                // through the property.
                if (directory.Parent != null)
                {
                    session["WIXUI_INSTALLDIR_VALID"] = "1";
                    return ActionResult.Success;
                }
            }
            session["WIXUI_INSTALLDIR_VALID"] = "0";
            return ActionResult.Success;

        }
    }
}
