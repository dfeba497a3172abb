/*
 * Builds an animated GIF from uploaded images. The GET action shows the form, and the POST action
 * loads each file, resizes it to one common size, can pass it through a JPEG round trip and can
 * stamp text on it. It then copies every frame into a new image and returns that image as a GIF
 * download. The list holds each frame until encoding, and each list image is disposed once its
 * frame has been copied.
 */
using Microsoft.AspNetCore.Mvc;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Drawing.Processing;
using SixLabors.Fonts;
using SixLabors.ImageSharp.Formats.Gif;
using Servicely.Models;

namespace Servicely.Controllers
{
    public class GifController : Controller
    {
        private readonly IWebHostEnvironment _env;

        public GifController(IWebHostEnvironment env)
        {
            _env = env;
        }

        [HttpGet]
        public IActionResult Upload()
        {
            return View();
        }
        [HttpPost]
        public async Task<IActionResult> Upload([FromForm] GifViewModel model)
        {
            if (model == null || model.Images == null || model.Images.Count == 0)
            {
                return View();
            }

            // Delay becomes the GIF frame delay, which ImageSharp counts in hundredths of a
            // second, so the default of 100 shows each frame for one second.
            if (model.Delay <= 0)
                model.Delay = 100;

            var gifFrames = new List<Image<Rgba32>>();

            int width = model.Width;
            int height = model.Height;

            // If either size is zero, both come from the first image, so Width 300 with Height 0
            // gives the first image's full size, not a width of 300.
            if (model.Width == 0 || model.Height == 0)
            {
                using (var stream = model.Images[0].OpenReadStream())
                {
                    using var firstImage = await Image.LoadAsync<Rgba32>(stream);
                    width = firstImage.Width;
                    height = firstImage.Height;
                }
            }

            for (int i = 0; i < model.Images.Count; i++)
            {
                using (var stream = model.Images[i].OpenReadStream())
                {
                    // Not disposed here, because the list owns this image until the GIF loop
                    // disposes it.
                    var img = await Image.LoadAsync<Rgba32>(stream);
                    img.Mutate(x => x.Resize(width, height));

                    // فشرده‌سازی اختیاری
                    if (model.IsCompress)
                    {
                        using (var outputStream = new MemoryStream())
                        {
                            outputStream.SetLength(0);

                            var encoder = new JpegEncoder
                            {
                                Quality = 90
                            };
                            await img.SaveAsync(outputStream, encoder);
                            outputStream.Position = 0;
                            img.Dispose();
                            img = await Image.LoadAsync<Rgba32>(outputStream);
                        }
                    }

                    //متن روی عکس
                    if (model.HasText && !string.IsNullOrEmpty(model.OverlayText) && model.OverlayText.Trim().Length > 0)
                    {
                        img.Mutate(ctx =>
                        {
                            ctx.DrawText(
                                model.OverlayText.Trim(),
                                SystemFonts.CreateFont("Arial", 24),
                                SixLabors.ImageSharp.Color.White,
                                new PointF(10, 30)
                            );
                        });
                    }

                    gifFrames.Add(img);
                }
            }

            // The new image starts with one blank frame of the first frame's size, which is
            // removed after the real frames are added.
            using (var gif = new Image<Rgba32>(gifFrames[0].Width, gifFrames[0].Height))
            {
                foreach (var img in gifFrames)
                {
                    // AddFrame copies the clone's root frame, so the clone can be disposed right
                    // after.
                    using var frameClone = img.Clone();

                    var metadata = frameClone.Frames.RootFrame.Metadata.GetGifMetadata();
                    metadata.FrameDelay = model.Delay;
                    metadata.DisposalMethod = GifDisposalMethod.RestoreToBackground;

                    gif.Frames.AddFrame(frameClone.Frames.RootFrame);
                    img.Dispose();
                }

                var gifMetadata = gif.Metadata.GetGifMetadata();
                // Zero makes the GIF loop forever.
                gifMetadata.RepeatCount = 0;
                // حذف فریم اضافه اول (که vide هست)
                gif.Frames.RemoveFrame(0);

                using (var ms = new MemoryStream())
                {
                    gif.Save(ms, new GifEncoder());
                    // ToArray copies the bytes out before the stream is disposed.
                    return File(ms.ToArray(), "image/gif", "result.gif");
                }
            }
        }
    }
}
