/*
 * Plain property classes: Picture wraps a data object that has a url and an IsImage flag, while
 * Cover and facebookUser carry ids, a name and an image source.
 */
namespace footprint
{
    public class Picture
    {
        public data Data { get; set; }
    }

    public class data
    {
        public bool IsImage { get; set; }
        public string url { get; set; }
    }

    public class Cover
    {
        public string Id { get; set; }
        public int offsetY { get; set; }
        public string Source { get; set; }
    }

    public class facebookUser
    {
        public string Name { get; set; }
        public string Id { get; set; }
    }
}
