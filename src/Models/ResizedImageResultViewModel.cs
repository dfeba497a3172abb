/*
 * Result of one resize for the Result view; SizeKb is truncated to whole kilobytes, and
 * Base64Image is a complete data URL.
 */
namespace Servicely.Models
{
    public class ResizedImageResultViewModel
    {
        public string Base64Image { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public long SizeKb { get; set; }
        public string DownloadUrl { get; set; }
    }
}
