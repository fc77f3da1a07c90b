/*
 * Maps ISkill to the PowerShell skill; the qualified name avoids a clash with the namespace of the
 * same name.
 */
using Torritix.Remediation.Skills.PowerShell;
using Lamar;

namespace Torritix.Remediation.Skills
{
    public class SkillsRegistry : ServiceRegistry
    {
        public SkillsRegistry()
        {
            For<ISkill>().Use<PowerShell.PowerShell>();
        }
    }
}
