/*
 * Runs a PowerShell script named in its input and reports the outcome. ExecuteAsync creates the
 * invoker and executor on first use, joins the configured folder with the script name, and passes
 * that base path to the executor. The executor adds the .ps1 extension, checks the signature and
 * runs the script. The exit code and captured text go into Output under ExitCode, NodeStatus and
 * Log, and Status is set to match. The cancellation and exception paths also fill Output. Once a
 * path has been built, the finally block deletes the script file.
 */
using Torritix.Client.Framework.Common;
using Torritix.Remediation.Skills.Utilities;
using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Remediation.Skills.PowerShell
{
    public sealed class PowerShell : BaseSkill, ISkill
    {
        /// <summary>
        /// Appended to the base path only for the deletion in the finally block; the executor
        /// appends its own copy before running the script.
        /// </summary>
        private const string _powershellExtension = "ps1";
        /// <summary>
        /// The invoker and executor are created on the first ExecuteAsync call if still null, then
        /// reused on later runs.
        /// </summary>
        private IPowerShellInvoker _powerShellInvoker;
        private IPowerShellExecutor _powerShellExecutor;

        private readonly string _powerShellFolderPath;
        private readonly IFileUtility _fileUtility;


        public string Name { get; set; }
        public SkillExecutedBy ExecutedBy { get; set; }
        public Dictionary<string, object> Input { get; set; }
        public Dictionary<string, object> Output { get; set; }
        public SkillStatus Status { get; set; }
        
        
        public PowerShell(SkillSettings settings) : base(settings)
        {
            Name = "PowerShell";
            Status = SkillStatus.None;
            Output = new Dictionary<string, object>();
            _powerShellFolderPath = settings.PowerShellFolderPath;
            _log.Info($"PowerShell: Skill initialized and logging is setup");
            _fileUtility = new FileUtility();
        }

        public async Task ExecuteAsync(CancellationToken cancellationToken)
        {
            int? exitCode = null;
            string filePath = null;
            try
            {
                // Clearing first lets the same instance run again without Dictionary.Add throwing
                // on keys left over from an earlier run.
                Output.Clear();
                // Cancellation is checked only here, before any work. Once the script starts, the
                // token is not consulted again.
                cancellationToken.ThrowIfCancellationRequested();
                if (_powerShellInvoker == null)
                {
                    _powerShellInvoker = new PowerShellInvoker();
                }
                if (_powerShellExecutor == null) 
                { 
                    _powerShellExecutor = new PowerShellExecutor(_powerShellInvoker); 
                }

                Status = SkillStatus.InProgress;

                _log.Info($"{Name} {nameof(ExecuteAsync)}: Started execution of {nameof(PowerShell)}");

                // Input must hold a Script entry. Without it the skill ends with Error and no
                // ExitCode or Log entry, and nothing is deleted because filePath is still null. A
                // null Input throws here and is handled by the general catch.
                if (!Input.TryGetValue("Script", out object powerShellFileName))
                {
                    _log.Error("PowerShell ExecuteAsync: PowerShell script file name is not available for skills to execute");
                    Output.Add("NodeStatus", "Error");
                    _log.Info($"PowerShell ExecuteAsync: Status of remediation node is script error");
                    Status = SkillStatus.Error;
                    return;
                }

                _log.Info($"{Name} {nameof(ExecuteAsync)}: The powershell file to execute is: {powerShellFileName}");

                // Example: folder C:\Scripts and Script value " cleanup " give C:\Scripts\cleanup.
                // The executor runs C:\Scripts\cleanup.ps1, and the finally block deletes that
                // same file.
                filePath = _powerShellFolderPath + "\\" + powerShellFileName.ToString().Trim();
                string powerShellOutput;
                // Throws if the .ps1 file is missing, if its signature is not Valid, or if the
                // exit code is not an integer. Each of these is handled by the general catch
                // below.
                exitCode = _powerShellExecutor.ExecuteScript(filePath, out powerShellOutput);
                _log.Info($"{Name} {nameof(ExecuteAsync)}: Successfully executed PowerShell script in file {powerShellFileName}");

                Output.Add("ExitCode", exitCode);
                _log.Info($"{Name} {nameof(ExecuteAsync)}: Exit code for script {powerShellFileName} is {exitCode}");
                _log.Verbose($"{nameof(PowerShell)} {nameof(ExecuteAsync)}: Output is {powerShellOutput}");

                // A nullable int with no value formats as an empty string, so this branch covers
                // the case where the executor read no exit code.
                if (string.IsNullOrEmpty(exitCode.ToString()))
                {
                    Output.Add("NodeStatus", "Error");
                    _log.Info(Name + $" ExecuteAsync: Status of remediation node is script error");
                    Status = SkillStatus.Error;
                }
                else
                {
                    // Exit code 0 maps to Success, and any other code, such as 3, maps to Failed.
                    // Both set Executed because the script did run.
                    if (exitCode == 0)
                    {
                        Output.Add("NodeStatus", "Success");
                        _log.Info(Name + $" ExecuteAsync: Status of remediation node is success");

                    }
                    else
                    {
                        Output.Add("NodeStatus", "Failed");
                        _log.Info(Name + $" ExecuteAsync: Status of remediation node is failed");
                    }
                    Status = SkillStatus.Executed;
                }
                
                Output.Add("Log", powerShellOutput);
                _log.Info(Name + $" ExecuteAsync: End of PowerShell skill execution");
                return;
            }
            catch (OperationCanceledException ex) when (ex.CancellationToken == cancellationToken)
            {
                _log.Info(Name + $" ExecuteAsync: Cancelled skill execution.");
                string powerShellOutput = @"The skill execution operation is cancelled and cannot proceed";
                Output.Add("Log", powerShellOutput);
                Output.Add("ExitCode", exitCode);
                Status = SkillStatus.Failed;
                Output.Add("NodeStatus", "Failed");
                return;
            }
            catch (CommandNotFoundException cExp)
            {
                _log.Info($"{Name} {nameof(ExecuteAsync)}: {cExp.CommandName} is not found in Powershell SDK");
                _log.Verbose($"{cExp}");
                Output.Add("NodeStatus", "Error");
                Output.Add("ExitCode", exitCode);
                Status = SkillStatus.Error;
                string powerShellOutput = @"Command Not Found: " + cExp.Message;
                Output.Add("Log", powerShellOutput);
                return;
            }
            catch (Exception ex)
            {
                _log.Error($"{Name} {nameof(ExecuteAsync)}: Exception occurred while executing a remediation skill: {ex.Message}");
                _log.Verbose($"{ex}");
                Output.Add("NodeStatus", "Error");
                Output.Add("ExitCode", exitCode);
                _log.Info(Name + $" ExecuteAsync: Status of remediation node is script error");
                Status = SkillStatus.Error;
                string powerShellOutput = @"Exception occurred while executing a remediation skill: " + ex.Message;
                Output.Add("Log", powerShellOutput);
                return;
            }
            finally 
            {
                // Runs after success, failure and cancellation alike. It removes the script file
                // whenever a path was built, including when execution threw.
                if (!string.IsNullOrEmpty(filePath))
                {
                    filePath += $".{_powershellExtension}";
                    if (_fileUtility.Exists(filePath))
                    {
                        _fileUtility.Delete(filePath);
                    }
                }
            }
        }
    }
}
