using System.IO;

namespace Drararen.Tests
{
    /// <summary>Temporary folders for the files the tests draw.</summary>
    internal static class TestFiles
    {
        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "drararen-tests", Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
