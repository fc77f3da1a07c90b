using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Torritix.Remediation.Skills.PowerShell;
using Xunit;

namespace Torritix.Remediation.Skills.Tests
{
    public class PowerShellExecutorTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

        public void Dispose() => Directory.Delete(_folder, true);

        private string Script(string body)
        {
            string path = Path.Combine(_folder, "script");
            File.WriteAllText(path + ".ps1", body);
            return path;
        }

        private static int? Execute(SignatureStatus? signature, string path, out string output)
        {
            return new PowerShellExecutor(new SignatureInvoker(signature)).ExecuteScript(path, out output);
        }

        [Fact]
        public void ValidScriptReturnsItsExitCodeAndOutput()
        {
            string path = Script("Write-Host 'remediated'\nexit 3\n");

            Assert.Equal(3, Execute(SignatureStatus.Valid, path, out string output));
            Assert.Contains("remediated", output);
        }

        [Fact]
        public void ScriptWithoutExitReturnsNull()
        {
            Assert.Null(Execute(SignatureStatus.Valid, Script("Write-Host 'no exit'\n"), out _));
        }

        [Fact]
        public void NonIntegerExitCodeThrows()
        {
            string path = Script("$global:LASTEXITCODE = 'abc'\n");

            var ex = Assert.Throws<Exception>(() => Execute(SignatureStatus.Valid, path, out _));
            Assert.Contains("not an integer", ex.Message);
        }

        [Theory]
        [InlineData(SignatureStatus.HashMismatch)]
        [InlineData(null)]
        public void ScriptWithoutValidSignatureDoesNotRun(SignatureStatus? signature)
        {
            string marker = Path.Combine(_folder, "ran.txt");
            string path = Script($"New-Item -ItemType File -Path '{marker}'\n");

            Assert.Throws<Exception>(() => Execute(signature, path, out _));
            Assert.False(File.Exists(marker));
        }

        [Fact]
        public void MissingFileThrows()
        {
            var ex = Assert.Throws<Exception>(() => Execute(SignatureStatus.Valid, Path.Combine(_folder, "absent"), out _));
            Assert.Contains("absent.ps1", ex.Message);
        }

        /// <summary>
        /// Answers the signature check as the test sets it and hands the rest to the real invoker.
        /// </summary>
        private class SignatureInvoker : IPowerShellInvoker
        {
            private readonly PowerShellInvoker _invoker = new PowerShellInvoker();
            private readonly SignatureStatus? _signature;

            public SignatureInvoker(SignatureStatus? signature) => _signature = signature;

            public bool SetExecutionPolicy(System.Management.Automation.PowerShell runSpaceInvoker, string name)
                => _invoker.SetExecutionPolicy(runSpaceInvoker, name);

            public Collection<PSObject> InvokePowershell(System.Management.Automation.PowerShell powerShell, string purpose)
                => _invoker.InvokePowershell(powerShell, purpose);

            public SignatureStatus? GetAuthcodeSignature(Runspace runspace, string filePath) => _signature;
        }
    }
}
