/*
 * Declares async photo capture and selection, each returning a MediaResult; all three flags
 * default to false.
 */
using System.Threading.Tasks;

namespace footprint
{
    public interface IMediaManager
    {
        Task<MediaResult> takePictureAsync(bool onlyPhoto = false, bool original = false, bool editing = false);
        Task<MediaResult> selectPictureAsync(bool onlyPhoto = false, bool original = false, bool editing = false);
    }
}
