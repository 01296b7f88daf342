/*
 * Pairs an image data stream with its file URI string.
 */
using System.IO;

namespace footprint
{
    public class MediaResult
    {
        public Stream ImageStream { get; set; }
        public string FileUri { get; set; }
    }
}
