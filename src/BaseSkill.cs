/*
 * Base for skills: holds the logger taken from the supplied settings for subclasses to use.
 */
using Torritix.Client.Framework.Common;

namespace Torritix.Remediation.Skills
{
    public class BaseSkill 
    {
        protected ILog _log;

        public BaseSkill(SkillSettings settings) 
        {
            _log = settings.log;
        }
    }
}
