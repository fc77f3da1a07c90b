/*
 * Wraps the PowerShell calls the executor depends on: setting execution policy, invoking a
 * pipeline, and reading a file's Authenticode signature status. The executor receives an
 * implementation through its constructor.
 */
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;

namespace Torritix.Remediation.Skills.PowerShell
{
    public interface IPowerShellInvoker
    {
        bool SetExecutionPolicy(System.Management.Automation.PowerShell runSpaceInvoker, string name);
        Collection<PSObject> InvokePowershell(System.Management.Automation.PowerShell powerShell, string purpose);
        SignatureStatus? GetAuthcodeSignature(Runspace runspace, string filePath);
    }
}
