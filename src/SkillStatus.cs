/*
 * States a skill reports, from None through InProgress to a final outcome.
 */
namespace Torritix.Remediation.Skills
{
    public enum SkillStatus
    {
        None,
        Executed,
        InProgress,
        Failed,
        Error,
    }
}
