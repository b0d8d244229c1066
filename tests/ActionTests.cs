/*
 * Tests each custom action by calling RunCustomAction.Main with PROPERTY=value arguments, then
 * reading results from a Session on the same handle and checking files, the registry and a python3
 * portal stub.
 */
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// The msi stand-in has one property table a process: these tests stay in one class, run in turn.
public class ActionTests
{
    private const string AgentKey = "Software\\Talvivel\\InfoStage\\Agent";
    /// <summary>
    /// Shares the handle RunCustomAction opens, so it sees the properties the actions set.
    /// </summary>
    private readonly Session session = Session.FromHandle((IntPtr)0x10000, false);

    private static int Run(params string[] args)
    {
        return RunCustomAction.Main(args);
    }

    /// <summary>
    /// The action succeeds for all inputs and reports validity only in WIXUI_INSTALLDIR_VALID; "/"
    /// and "" have no parent, giving "0".
    /// </summary>
    [Theory]
    [InlineData("/opt/agent", "1")]
    [InlineData("/", "0")]
    [InlineData("", "0")]
    public void ValidateInstallDirectoryNeedsAParent(string agentDir, string valid)
    {
        Assert.Equal(0, Run("ValidateInstallDirectory", "AGENTDIR=" + agentDir));
        Assert.Equal(valid, session["WIXUI_INSTALLDIR_VALID"]);
    }

    [Fact]
    public void ValidateBeforeUninstallPassesWithNoJob()
    {
        Assert.Equal(0, Run("ValidateBeforeUninstall"));
        Assert.Equal("false", session["JOB_RUNNING"]);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void UninstallCleanupDeletesFolderAndKey(bool folderExists)
    {
        // When folderExists is false the folder is never created, so cleanup must also pass with
        // it missing.
        string agentDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        if (folderExists)
        {
            Directory.CreateDirectory(agentDir);
            File.WriteAllText(Path.Combine(agentDir, "buagent.cfg"), "");
        }
        Registry.LocalMachine.CreateSubKey(AgentKey).Close();
        // AGENTDIR travels nested inside CustomActionData, so Main sets CustomActionData to
        // "AGENTDIR=<path>".
        Assert.Equal(0, Run("UninstallCleanup", "CustomActionData=AGENTDIR=" + agentDir));
        Assert.False(Directory.Exists(agentDir));
        Assert.Null(Registry.LocalMachine.OpenSubKey(AgentKey));
    }

    [Fact]
    public void ValidatePortalCredentialWritesConfig()
    {
        var start = new ProcessStartInfo("python3", "../../../../stubs/portal.py 0 alice s3cret") { RedirectStandardOutput = true, UseShellExecute = false };
        Process portal = Process.Start(start);
        try
        {
            // The stub's first output line is taken as the port.
            string port = portal.StandardOutput.ReadLine();
            Assert.Equal(0, Run("ValidatePortalCredential", "PORTAL_ADDRESS=localhost", "PORTAL_PORT=" + port, "PORTAL_USER=alice", "PORTAL_PASSWORD=s3cret"));
            Assert.Equal("true", session["PORTAL_VERIFIED"]);
            Assert.Contains("user=alice", File.ReadAllText(session["BUAGENTCFG"]));
        }
        finally
        {
            // Runs even when an assertion fails, so the stub never outlives the test.
            portal.Kill();
        }
    }

    [Fact]
    public void ValidatePortalCredentialRejectsBadPort()
    {
        Assert.Equal(0, Run("ValidatePortalCredential", "PORTAL_PORT=abc"));
        Assert.Equal("false", session["PORTAL_VERIFIED"]);
    }
}
