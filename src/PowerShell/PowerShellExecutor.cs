/*
 * Runs one signed PowerShell script and returns its exit code plus all the text it gathered.
 * ExecuteScript adds the .ps1 extension, requires the file to exist, and opens a fresh runspace.
 * It asks the invoker to set an AllSigned policy and then to read the file's Authenticode
 * signature, and it refuses to run unless the status is Valid. The script then runs in that
 * runspace, and a second invocation on the same runspace reads $LASTEXITCODE. Failures are raised
 * as exceptions, and powershellOutput holds the gathered text only when the method returns
 * normally.
 */
using System;
using System.IO;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Text;

namespace Torritix.Remediation.Skills.PowerShell
{
    public class PowerShellExecutor : IPowerShellExecutor
    {
        private IPowerShellInvoker _powerShellInvoker = null;
        private const string _powershellExtension = "ps1";
        public PowerShellExecutor(IPowerShellInvoker powerShellInvoker) 
        {
            _powerShellInvoker = powerShellInvoker;
        }
        public int? ExecuteScript(string filePath, out string powershellOutput)
        {
            StringBuilder outputBuilder = new StringBuilder();
            powershellOutput = null;
            int? exitCode = null;

            // filePath arrives without an extension. The invoker's signature check appends .ps1
            // itself, so both look at this same file.
            var ps1file = filePath + $".{_powershellExtension}";

            if (!File.Exists(ps1file))
            {
                throw new Exception("File not available for execution here: " + ps1file);
            }    

            using (Runspace runSpace = RunspaceFactory.CreateRunspace())
            {
                //starting powershell runspace and add commands
                runSpace.Open();
                using (System.Management.Automation.PowerShell runSpaceInvoker = System.Management.Automation.PowerShell.Create())
                {
                    try
                    {
                        // A failure here is only noted in the output; the signature check below
                        // still decides whether the script runs.
                        _powerShellInvoker.SetExecutionPolicy(runSpaceInvoker, "AllSigned");
                    }
                    catch (Exception)
                    {
                        outputBuilder.AppendLine("Failed to set PowerShell execution policy. This is not a concern - PowerShell file signature will be validated using auth code.");
                    }

                    //Validate powerShell script file for authcode
                    var signatureStatus = _powerShellInvoker.GetAuthcodeSignature(runSpace, filePath);

                    // Only Valid passes. Any other status, or null when no signature object came
                    // back, throws before the script runs.
                    if (signatureStatus != null)
                    {
                        if (signatureStatus != SignatureStatus.Valid)
                        {
                            outputBuilder.AppendLine($"Unable to validate auth code present in PowerShell script file - {signatureStatus.ToString()}");
                            throw new Exception("Unable to validate auth code present in PowerShell script file - " + signatureStatus.ToString());
                        }
                    }
                    else
                    {
                        outputBuilder.AppendLine($"PowerShell is unable to recognize the signature.");
                        throw new Exception("PowerShell is unable to recognize the signature");
                    }

                    // The signature check used a separate PowerShell object. Attaching the
                    // runspace here makes the script and the later exit-code read share one
                    // session.
                    runSpaceInvoker.Runspace = runSpace;
                    runSpaceInvoker.AddScript($"set-executionpolicy remotesigned  -scope process");
                    runSpaceInvoker.AddCommand("Import-Module").AddArgument("CimCmdlets");
                    // Redefines Write-Host to emit to the output stream, so text the script prints
                    // with it can be collected in the results.
                    runSpaceInvoker.AddScript("function Write-Host($out) {Write-Output $out}");
                    // The full .ps1 path is added as a command, so PowerShell runs the file
                    // itself.
                    runSpaceInvoker.AddCommand(ps1file);
                    var results = _powerShellInvoker.InvokePowershell(runSpaceInvoker, "SCRIPT");
                    foreach (PSObject psObject in results)
                    {
                        if (psObject != null) outputBuilder.AppendLine(psObject.ToString());
                    }

                    // Cleared so the second invocation runs only the exit-code query.
                    // $LASTEXITCODE is still available because the runspace stays open.
                    runSpaceInvoker.Commands.Clear();
                    runSpaceInvoker.AddScript($"$LASTEXITCODE");
                    var exitCodeResults = _powerShellInvoker.InvokePowershell(runSpaceInvoker, "EXITCODE");
                    // Null results are skipped, which leaves exitCode null. If several results
                    // come back, the last one assigned wins, and a non-integer value throws.
                    foreach (var psObject in exitCodeResults)
                    {
                        if (psObject != null)
                        {
                            outputBuilder.AppendLine($"Exit code is {psObject}");

                            try
                            {
                                exitCode = Convert.ToInt32(psObject.ToString());
                            }
                            catch (Exception ex)
                            {
                                outputBuilder.AppendLine($"PowerShell executed fine but unable to interpret exit code {psObject} which is not an integer.");
                                throw new Exception($"PowerShell executed fine but unable to interpret exit code {psObject} which is not an integer: {ex.Message}");
                            }
                        }
                    }
                }
                runSpace.Close();
            }
            powershellOutput = outputBuilder.ToString();
            return exitCode;
        }
    }
}
