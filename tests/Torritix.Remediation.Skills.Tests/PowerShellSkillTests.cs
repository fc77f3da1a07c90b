using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Lamar;
using Torritix.Client.Framework.Common;
using Torritix.Remediation.Skills.Utilities;
using Xunit;

namespace Torritix.Remediation.Skills.Tests
{
    public class PowerShellSkillTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
        private readonly FileUtility _fileUtility = new FileUtility();
        private readonly List<string> _stagedFiles = new List<string>();
        private readonly IContainer _container = SkillsContainer.GetContainer();
        private readonly ListLog _log = new ListLog();
        private readonly ISkill _skill;

        public PowerShellSkillTests()
        {
            var nested = _container.GetNestedContainer();
            nested.Inject(new SkillSettings { log = _log, PowerShellFolderPath = _folder });
            _skill = nested.GetInstance<ISkill>();
        }

        public void Dispose()
        {
            _stagedFiles.ForEach(File.Delete);
            Directory.Delete(_folder, true);
            _container.Dispose();
        }

        private string Stage(string name)
        {
            string path = _fileUtility.GenerateFilename(_folder, name, "ps1");
            _fileUtility.WriteAllBytes(path, System.Text.Encoding.UTF8.GetBytes("Write-Host 'hi'\nexit 0\n"));
            _stagedFiles.Add(path);
            return path;
        }

        [Fact]
        public async Task UnsignedScriptIsRefusedAndDeleted()
        {
            Assert.IsType<PowerShell.PowerShell>(_skill);
            string path = Stage("unsigned");
            _skill.Input = new Dictionary<string, object> { { "Script", "unsigned" } };

            await _skill.ExecuteAsync(CancellationToken.None);

            Assert.Equal(SkillStatus.Error, _skill.Status);
            Assert.Equal("Error", _skill.Output["NodeStatus"]);
            Assert.True(_skill.Output.ContainsKey("ExitCode"));
            Assert.Contains("signature", (string)_skill.Output["Log"]);
            Assert.Contains(_log.Lines, line => line.Contains("Exception occurred while executing"));
            Assert.False(File.Exists(path));
        }

        [Fact]
        public async Task MissingScriptInputIsAnErrorAndDeletesNothing()
        {
            string path = Stage("kept");
            _skill.Input = new Dictionary<string, object>();

            await _skill.ExecuteAsync(CancellationToken.None);

            Assert.Equal(SkillStatus.Error, _skill.Status);
            Assert.Equal("Error", _skill.Output["NodeStatus"]);
            Assert.True(File.Exists(path));
        }

        [Fact]
        public async Task CancelledRunFailsAfterAnEarlierRun()
        {
            _skill.Input = new Dictionary<string, object> { { "Script", "any" } };
            await _skill.ExecuteAsync(CancellationToken.None);

            await _skill.ExecuteAsync(new CancellationToken(true));

            Assert.Equal(SkillStatus.Failed, _skill.Status);
            Assert.Equal("Failed", _skill.Output["NodeStatus"]);
            Assert.Equal("The skill execution operation is cancelled and cannot proceed", _skill.Output["Log"]);
        }

        [Fact]
        public async Task MissingFileIsAnError()
        {
            _skill.Input = new Dictionary<string, object> { { "Script", "absent" } };

            await _skill.ExecuteAsync(CancellationToken.None);

            Assert.Equal(SkillStatus.Error, _skill.Status);
            Assert.Contains("absent.ps1", (string)_skill.Output["Log"]);
        }

        private class ListLog : ILog
        {
            public readonly List<string> Lines = new List<string>();
            public void Info(string message) => Lines.Add(message);
            public void Error(string message) => Lines.Add(message);
            public void Verbose(string message) => Lines.Add(message);
        }
    }
}
