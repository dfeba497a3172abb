/*
 * Form data for one resize: the image, its target pixel size and the largest wanted size in KB.
 */
namespace Servicely.Models
{
    public class ImageResizeViewModel
    {
        public IFormFile ImageFile { get; set; }
        public int TargetWidth { get; set; }
        public int TargetHeight { get; set; }
        public int TargetSizeKb { get; set; }
    }
}
