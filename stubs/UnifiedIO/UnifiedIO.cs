// Stand-in for the UnifiedIO package: files and folders over System.IO, every path relative to
// Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnifiedIO
{
    public static class File
    {
        static string Full(string path) => SystemIO.Path.GetFullPath(path);
        public static bool Exists(string path) => System.IO.File.Exists(Full(path));
        public static void Delete(string path) => System.IO.File.Delete(Full(path));
        public static byte[] ReadBytes(string path) => System.IO.File.ReadAllBytes(Full(path));
        public static void WriteBytes(string path, byte[] data) => System.IO.File.WriteAllBytes(Full(path), data);
        public static void CreateEmpty(string path) => System.IO.File.WriteAllBytes(Full(path), new byte[0]);
        public static Stream GetReadStream(string path) => new FileStream(Full(path), FileMode.Open, FileAccess.Read);
        public static Stream GetWriteStream(string path) => new FileStream(Full(path), FileMode.Create, FileAccess.Write);
    }

    public static class Directory
    {
        public static bool Exists(string path) => System.IO.Directory.Exists(SystemIO.Path.GetFullPath(path));
        public static void Create(string path) => System.IO.Directory.CreateDirectory(SystemIO.Path.GetFullPath(path));

        /// <summary>The names of the files directly in the folder.</summary>
        public static IEnumerable<string> EnumerateFiles(string path) =>
            System.IO.Directory.EnumerateFiles(SystemIO.Path.GetFullPath(path)).Select(System.IO.Path.GetFileName).ToList();
    }
}

namespace UnifiedIO.SystemIO
{
    public static class Path
    {
        public static string GetFullPath(string path) => System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, path.TrimStart('/'));
    }
}
