// Replacement for SevenZipExtractor, which NuGet here does not serve: the members that the launcher calls,
// handing the reading of the archive on to SharpCompress.
using SharpCompress.Archives;
using System;
using System.IO;

namespace SevenZipExtractor
{
    public class ArchiveFile : IDisposable
    {
        IArchive Archive;

        public ArchiveFile(string Path)
        {
            Archive = ArchiveFactory.Open(Path);
        }

        public void Extract(string Folder, bool Overwrite)
        {
            foreach (IArchiveEntry Entry in Archive.Entries)
            {
                string FileName = Path.Combine(Folder, Entry.Key);
                if (Entry.IsDirectory || (!Overwrite && File.Exists(FileName)))
                    continue;
                Directory.CreateDirectory(Path.GetDirectoryName(FileName));
                Entry.WriteToFile(FileName);
            }
        }

        public void Dispose()
        {
            Archive.Dispose();
        }
    }
}
