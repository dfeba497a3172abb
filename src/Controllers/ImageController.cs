/*
 * Resizes one uploaded image, then re-encodes it as JPEG at falling quality until it fits a size
 * target. It saves the result under user-images with a random name and shows the Result view with
 * its size, a download path and an inline base64 copy.
 */
using Microsoft.AspNetCore.Mvc;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Processing;
using SixLabors.ImageSharp.Advanced;
using SixLabors.ImageSharp.Formats.Jpeg;
using Servicely.Models;
using System;

namespace Servicely.Controllers
{
    public class ImageController : Controller
    {
        private readonly IWebHostEnvironment _env;

        public ImageController(IWebHostEnvironment env)
        {
            _env = env;
        }

        [HttpPost]
        public async Task<IActionResult> ResizeImage(ImageResizeViewModel model)
        {
            if (model.ImageFile == null || model.ImageFile.Length == 0)
                return BadRequest("تصویر معتبر نیست.");

            using var imageStream = model.ImageFile.OpenReadStream();

            using var image = await Image.LoadAsync(imageStream);

            // A zero TargetWidth or TargetHeight makes ImageSharp keep the aspect ratio for that
            // side.
            image.Mutate(x => x.Resize(model.TargetWidth, model.TargetHeight));

            int quality = 90;
            long sizeKb;
            byte[] outputBytes;

            using var outputStream = new MemoryStream();

            // Tries quality 90, 85 and so on down to 10 at most. It stops at the first encoding
            // whose size in whole KB is at most TargetSizeKb, or after quality 10 even if the
            // result is still too large.
            do
            {
                outputStream.SetLength(0);

                var encoder = new JpegEncoder
                {
                    Quality = quality
                };

                await image.SaveAsync(outputStream, encoder);

                outputBytes = outputStream.ToArray();
                // Integer division truncates, so 51,199 bytes count as 49 KB.
                sizeKb = outputBytes.Length / 1024;

                quality -= 5;
            }
            while (sizeKb > model.TargetSizeKb && quality >= 10);

            long finalSizeKb = outputStream.Length / 1024;

            // ذخیره فایل در wwwroot/user-images
            string folderPath = Path.Combine(_env.WebRootPath, "user-images");
            Directory.CreateDirectory(folderPath);

            // The GUID keeps names unique; FileCleanupService deletes the file a minute or two
            // later, so DownloadUrl works only briefly.
            string fileName = $"resized_{Guid.NewGuid()}.jpg";
            string filePath = Path.Combine(folderPath, fileName);

            using (var fileStream = new FileStream(filePath, FileMode.Create))
            {
                outputStream.Position = 0;
                await outputStream.CopyToAsync(fileStream);
            }

            var imageResult = new ResizedImageResultViewModel
            {
                Width = image.Width,
                Height = image.Height,
                SizeKb = finalSizeKb,
                DownloadUrl = $"/user-images/{fileName}",
                Base64Image = "data:image/jpeg;base64," + Convert.ToBase64String(System.IO.File.ReadAllBytes(filePath))
            };


            return View("Result", imageResult);
        }
    }
}
