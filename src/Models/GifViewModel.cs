/*
 * Form data for building a GIF; Delay is in hundredths of a second, and a zero Width or Height
 * means the first image's size is used.
 */
namespace Servicely.Models
{
    public class GifViewModel
    {
        public List<IFormFile> Images { get; set; }
        public int Delay { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool IsCompress { get; set; }
        public bool HasText { get; set; }
        public string OverlayText { get; set; }
        public int Repeat { get; set; }
    }
}
