/*
 * Thin wrapper over System.IO.File plus a path builder, giving skills file access through
 * IFileUtility.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Remediation.Skills.Utilities
{
    public class FileUtility : IFileUtility
    {
        public string GenerateFilename(string basePath, string fileId, string fileType)
        {
            // Example: ("C:\a", "42", "ps1") gives C:\a\42.ps1. Nothing is trimmed, so a trailing
            // backslash in basePath yields a doubled separator.
            return $"{basePath}\\{fileId}.{fileType}";
        }

        [ExcludeFromCodeCoverage]
        public void WriteAllBytes(string path, byte[] content)
        {
            System.IO.File.WriteAllBytes(path, content);
        }

        [ExcludeFromCodeCoverage]
        public bool Exists(string path)
        {
            return System.IO.File.Exists(path);
        }

        [ExcludeFromCodeCoverage]
        public void Delete(string path)
        {
            System.IO.File.Delete(path);
        }
    }
}
