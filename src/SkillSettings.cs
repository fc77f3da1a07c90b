/*
 * Configuration handed to each skill: its logger and the folder holding its scripts.
 */
using Torritix.Client.Framework.Common;

namespace Torritix.Remediation.Skills
{
    public class SkillSettings
    {
        public ILog log { get; set; }
        public string PowerShellFolderPath { get; set; }
    }
}
