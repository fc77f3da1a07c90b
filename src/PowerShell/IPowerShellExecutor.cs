/*
 * Runs a script file and returns its exit code along with the text output it collected.
 */
using System.Management.Automation;
using System.Management.Automation.Runspaces;

namespace Torritix.Remediation.Skills.PowerShell
{
    public interface IPowerShellExecutor
    {
        int? ExecuteScript(string filePath, out string powershellOutput);
    }
}
