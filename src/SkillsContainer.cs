/*
 * Builds the dependency container for skills. SkillSettings is registered as injectable and
 * supplied from outside, and the ISkill mapping comes from SkillsRegistry.
 */
using Lamar;

namespace Torritix.Remediation.Skills
{
    public class SkillsContainer
    {        
        public static IContainer GetContainer()
        {            
            return new Container(x =>
            {
                x.Injectable<SkillSettings>();
                x.IncludeRegistry<SkillsRegistry>();
            });
        }
    }
}
