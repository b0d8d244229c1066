using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using System;
using System.IO;
using Xunit;

// The msi stand-in has one property table a process: these tests stay in one class, run in turn.
public class ActionTests
{
    private const string AgentKey = "Software\\Talvivel\\InfoStage\\Agent";
    private readonly Session session = Session.FromHandle((IntPtr)0x10000, false);

    private static int Run(params string[] args)
    {
        return RunCustomAction.Main(args);
    }

    [Theory]
    [InlineData("/opt/agent", 0, "1")]
    [InlineData("/", 1, "0")]
    [InlineData("", 1, "0")]
    public void ValidateInstallDirectoryNeedsAParent(string agentDir, int exitCode, string valid)
    {
        Assert.Equal(exitCode, Run("ValidateInstallDirectory", "AGENTDIR=" + agentDir));
        Assert.Equal(valid, session["WIXUI_INSTALLDIR_VALID"]);
    }

    [Fact]
    public void ValidateBeforeUninstallPassesWithNoJob()
    {
        Assert.Equal(0, Run("ValidateBeforeUninstall"));
        Assert.Equal("false", session["JOB_RUNNING"]);
    }

    [Theory]
    [InlineData(true, 0)]
    [InlineData(false, 1)]
    public void UninstallCleanupDeletesKeyOnlyAfterFolder(bool folderExists, int exitCode)
    {
        string agentDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        if (folderExists)
        {
            Directory.CreateDirectory(agentDir);
            File.WriteAllText(Path.Combine(agentDir, "buagent.cfg"), "");
        }
        Registry.LocalMachine.CreateSubKey(AgentKey).Close();
        Assert.Equal(exitCode, Run("UninstallCleanup", "CustomActionData=AGENTDIR=" + agentDir));
        Assert.False(Directory.Exists(agentDir));
        Assert.Equal(folderExists, Registry.LocalMachine.OpenSubKey(AgentKey) == null);
        Registry.LocalMachine.DeleteSubKeyTree(AgentKey, false);
    }
}
