// Stand-in for the logger of the client framework, which no package registry serves. The caller
// hands an implementation in through SkillSettings.log; only the members the skills call are here.
namespace Torritix.Client.Framework.Common
{
    public interface ILog
    {
        void Info(string message);
        void Error(string message);
        void Verbose(string message);
    }
}
