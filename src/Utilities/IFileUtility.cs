/*
 * File operations a skill uses: building a path, writing bytes, and checking for or deleting a
 * file.
 */
namespace Torritix.Remediation.Skills.Utilities
{
    public interface IFileUtility
    {
        public string GenerateFilename(string basePath, string fileId, string fileType);
        void WriteAllBytes(string path, byte[] content);
        bool Exists(string path);
        void Delete(string path);
    }
}
