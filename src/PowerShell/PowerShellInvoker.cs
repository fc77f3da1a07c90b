/*
 * Makes the concrete PowerShell calls the executor uses: a process-scoped policy change, a plain
 * pipeline invoke, and Get-AuthenticodeSignature run in a given runspace. Exceptions from
 * PowerShell are rethrown unchanged to the caller.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Collections.ObjectModel;

namespace Torritix.Remediation.Skills.PowerShell
{
    [ExcludeFromCodeCoverage]
    public class PowerShellInvoker :IPowerShellInvoker {
        public bool SetExecutionPolicy(System.Management.Automation.PowerShell runSpaceInvoker, string name)
        {
            try
            {
                // For name AllSigned this builds "Set-ExecutionPolicy AllSigned -scope process",
                // so the policy applies only to the current process.
                var setPolicyScript = "Set-ExecutionPolicy " + name + " -scope process";
                runSpaceInvoker.AddScript(setPolicyScript);
                runSpaceInvoker.Invoke();
                return true;
            }
            catch (Exception)
            {
                throw;
            } 
        }

        public Collection<PSObject> InvokePowershell(System.Management.Automation.PowerShell powerShell, string purpose)
        {
            return powerShell.Invoke();
        }
        public SignatureStatus? GetAuthcodeSignature(Runspace runspace, string filePath)
        {
            using (System.Management.Automation.PowerShell ps = System.Management.Automation.PowerShell.Create())
            {
                ps.Runspace = runspace;
                ps.AddCommand("Get-AuthenticodeSignature");
                // Callers pass a path without an extension, and .ps1 is appended here.
                ps.AddArgument(filePath + ".ps1");
                try
                {
                    Collection<PSObject> result = ps.Invoke();
                    // The first result's base object is cast to Signature and its status is
                    // returned. An empty result falls through to null, which the executor rejects.
                    if (result != null && result.Count > 0)
                    {
                        Signature signature = (Signature)result[0].BaseObject;
                        return signature.Status;
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }
            return null;
        }
    }


}
