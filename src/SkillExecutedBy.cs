/*
 * Lists who carries out a skill, with None as the first value.
 */
namespace Torritix.Remediation.Skills
{
    public enum SkillExecutedBy
    {
        None,
        Client,
        Server,
        
    }
}
