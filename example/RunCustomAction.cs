// Does Windows Installer's part on the msi stand-in: mono RunCustomAction.exe <ActionName> [PROPERTY=value ...]
using Microsoft.Deployment.WindowsInstaller;
using System;
using System.Linq;

public static class RunCustomAction
{
    public static int Main(string[] args)
    {
        // Properties written below land in the session the tests also open on this handle.
        Session session = Session.FromHandle((IntPtr)0x10000, false);
        foreach (string property in args.Skip(1))
        {
            // Splitting at the first '=' only keeps later ones in the value, so
            // "CustomActionData=AGENTDIR=/x" sets CustomActionData to "AGENTDIR=/x".
            string[] pair = property.Split(new[] { '=' }, 2);
            session[pair[0]] = pair[1];
        }
        // Single throws unless exactly one type has a public static method of that name marked as
        // a custom action.
        var action = typeof(InstallHelper.CleanUp).Assembly.GetTypes().Select(type => type.GetMethod(args[0]))
            .Single(method => method != null && method.IsStatic && method.IsDefined(typeof(CustomActionAttribute), false));
        var result = (ActionResult)action.Invoke(null, new object[] { session });
        Console.WriteLine("Action ended: {0}. Return value: {1}.", args[0], result);
        return result == ActionResult.Success ? 0 : 1;
    }
}
