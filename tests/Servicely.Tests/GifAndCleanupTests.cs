/*
 * Integration tests that post two solid PNGs to the GIF endpoint through an in-process host and
 * decode the GIF that comes back. They check frame order, output size, per-frame delay,
 * compression and overlay text. A separate test seeds files in the site's user-images folder and
 * starts a fresh host to watch the cleanup service remove only the old file. Test parallelization
 * is off for the whole assembly, so hosts and that shared folder are never used by two tests at
 * once.
 */
using Microsoft.AspNetCore.Mvc.Testing;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Diagnostics;
using SixLabors.ImageSharp.Formats.Gif;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Servicely.Tests
{
    public class GifAndCleanupTests : IClassFixture<WebApplicationFactory<Program>>
    {
        /// <summary>
        /// Resolved five directory levels up from the test output folder, so it depends on that
        /// build layout; public so PageTests can delete the file its resize request saves.
        /// </summary>
        public static readonly string UserImages = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../src/wwwroot/user-images"));

        private readonly HttpClient _client;

        public GifAndCleanupTests(WebApplicationFactory<Program> factory)
        {
            _client = factory.CreateClient();
        }

        /// <summary>
        /// Builds a solid-colour PNG in memory and returns its bytes as form content; static so
        /// PageTests can reuse it.
        /// </summary>
        public static ByteArrayContent Png(int width, int height, Rgba32 color)
        {
            using var image = new Image<Rgba32>(width, height, color);
            using var stream = new MemoryStream();
            image.SaveAsPng(stream);
            return new ByteArrayContent(stream.ToArray());
        }

        /// <summary>
        /// Always sends red 40×30 first and blue 20×10 second, adds each field as a text part, and
        /// requires an image/gif reply; the caller must dispose the decoded image.
        /// </summary>
        private async Task<Image<Rgba32>> PostGif(params (string Name, string Value)[] fields)
        {
            var form = new MultipartFormDataContent
            {
                { Png(40, 30, Color.Red), "Images", "red.png" },
                { Png(20, 10, Color.Blue), "Images", "blue.png" }
            };
            foreach (var (name, value) in fields)
                form.Add(new StringContent(value), name);

            var response = await _client.PostAsync("/Gif/Upload", form);
            Assert.Equal("image/gif", response.Content.Headers.ContentType?.MediaType);
            return Image.Load<Rgba32>(await response.Content.ReadAsByteArrayAsync());
        }

        [Fact]
        public async Task GifHasEveryImageInOrderWithItsDelaySizeAndCompression()
        {
            using var gif = await PostGif(("Delay", "20"));
            Assert.Equal(2, gif.Frames.Count);
            // With no Width or Height the GIF takes the first image's size, 40×30, and (5,5) still
            // lies inside the smaller blue frame.
            Assert.Equal(new Size(40, 30), gif.Size());
            Assert.Equal(new Rgba32(255, 0, 0), gif.Frames[0][5, 5]);
            Assert.Equal(new Rgba32(0, 0, 255), gif.Frames[1][5, 5]);
            Assert.All<ImageFrame<Rgba32>>(gif.Frames, frame => Assert.Equal(20, frame.Metadata.GetGifMetadata().FrameDelay));

            // A Delay of 0 comes back as 100 on every frame, while Width and Height force 16×12.
            using var sized = await PostGif(("Delay", "0"), ("Width", "16"), ("Height", "12"));
            Assert.Equal(new Size(16, 12), sized.Size());
            Assert.All<ImageFrame<Rgba32>>(sized.Frames, frame => Assert.Equal(100, frame.Metadata.GetGifMetadata().FrameDelay));

            // The count is read before the compressed request so that equality afterwards shows
            // the endpoint disposed every ImageSharp image it created.
            int undisposed = MemoryDiagnostics.TotalUndisposedAllocationCount;
            using (var compressed = await PostGif(("IsCompress", "true")))
                Assert.NotEqual(gif.Frames[0][5, 5], compressed.Frames[0][5, 5]);
            Assert.Equal(undisposed, MemoryDiagnostics.TotalUndisposedAllocationCount);
        }

        [Fact]
        public async Task OverlayTextIsWhiteOnEveryFrame()
        {
            // Looks for a near-white pixel, all channels above 200, in the 30×30 block x 10–39, y
            // 30–59.
            static bool HasWhite(ImageFrame<Rgba32> frame)
            {
                for (int y = 30; y < 60; y++)
                    for (int x = 10; x < 40; x++)
                        if (frame[x, y].R > 200 && frame[x, y].G > 200 && frame[x, y].B > 200)
                            return true;
                return false;
            }

            using var withText = await PostGif(("Width", "120"), ("Height", "80"), ("HasText", "true"), ("OverlayText", " Hi "));
            Assert.All<ImageFrame<Rgba32>>(withText.Frames, frame => Assert.True(HasWhite(frame)));

            // The same text without HasText must leave that block free of white, so text is drawn
            // only when HasText is set.
            using var without = await PostGif(("Width", "120"), ("Height", "80"), ("OverlayText", "Hi"));
            Assert.All<ImageFrame<Rgba32>>(without.Frames, frame => Assert.False(HasWhite(frame)));
        }

        [Fact]
        public async Task CleanupDeletesSavedImagesOlderThanAMinute()
        {
            Directory.CreateDirectory(UserImages);
            var old = Path.Combine(UserImages, "test_old.jpg");
            var fresh = Path.Combine(UserImages, "test_fresh.jpg");
            File.WriteAllText(old, "");
            // Backdated two minutes so it is past the one-minute age limit, while the fresh file
            // stays under it.
            File.SetCreationTime(old, DateTime.Now.AddMinutes(-2));
            File.WriteAllText(fresh, "");

            // A new factory, not the class fixture, so CreateClient starts a fresh host whose
            // startup runs the cleanup service.
            using var factory = new WebApplicationFactory<Program>();
            factory.CreateClient();
            // Polls up to 50 × 100 ms, about five seconds, for the old file to disappear.
            for (int i = 0; i < 50 && File.Exists(old); i++)
                await Task.Delay(100);

            Assert.False(File.Exists(old));
            Assert.True(File.Exists(fresh));
            File.Delete(fresh);
        }
    }
}
