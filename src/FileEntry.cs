/*
 * Pairs an upload stream with its MIME type; postAsyncData sends it only when both are set.
 */
using System.IO;

namespace footprint
{
    internal struct FileEntry
    {
        public Stream stream;
        public string mimeType;

        public FileEntry(Stream stream, string mimeType)
        {
            this.stream = stream;
            this.mimeType = mimeType;
        }
    }
}
