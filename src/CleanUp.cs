/*
 * Removes the agent's install directory and then its registry tree under HKEY_LOCAL_MACHINE during
 * uninstall. The two steps run in that order, and the first one that throws stops the action with
 * Failure, leaving any later cleanup undone.
 */
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using System;
using System.IO;

namespace InstallHelper
{
    public class CleanUp
    {
        private const string RegistryRoot = "Software\\Talvivel\\InfoStage\\Agent";

        [CustomAction]
        public static ActionResult UninstallCleanup(Session session)
        {
            session.Log("Begin UninstallCleanup");

            try
            {
                // AGENTDIR is read from CustomActionData, not from session properties, so whatever
                // schedules this action must pass it in. A directory that is already gone is
                // skipped rather than treated as an error.
                string agentDir = session.CustomActionData["AGENTDIR"];
                if (Directory.Exists(agentDir))
                    Directory.Delete(agentDir, true);
            }
            catch (Exception ex)
            {
                session.Log("Exception: \n{0}\n", ex.ToString());
                return ActionResult.Failure;
            }
            try
            {
                // Passing false means an absent key raises no exception, so a repeated cleanup
                // still succeeds.
                Registry.LocalMachine.DeleteSubKeyTree(RegistryRoot, false);
            }
            catch (Exception ex)
            {
                session.Log("Exception: \n{0}\n", ex.ToString());
                return ActionResult.Failure;
            }
            session.Log("End UninstallCleanup");
            return ActionResult.Success;
        }
    }
}
