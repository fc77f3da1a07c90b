/*
 * Contract for a skill: callers fill its input dictionary, await ExecuteAsync, then read the
 * results from its output dictionary and status.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Remediation.Skills
{
    public interface ISkill
    {
        public string Name { get; set; }
        public SkillExecutedBy ExecutedBy { get; set; }
        public Dictionary<string, object> Input { get; set; }
        public Dictionary<string, object> Output { get; set; }
        public SkillStatus Status { get; set; }
        Task ExecuteAsync(CancellationToken cancellationToken);

    }
}
