using System;
using System.IO;

namespace OblaRo.IO
{
    /// <summary>A fresh folder under the system's temporary folder, deleted with its content on Dispose.</summary>
    public class TempFolder : IDisposable
    {
        public TempFolder(IFileManager fileManager)
        {
            Path = Directory.CreateTempSubdirectory("OblaRo-").FullName;
        }

        public string Path { get; }

        public void Dispose()
        {
            if (Directory.Exists(Path))
            {
                Directory.Delete(Path, true);
            }
        }
    }
}
