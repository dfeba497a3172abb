/*
 * Integration tests over the rendered pages: home links, the contact heading, the field names each
 * form posts, the resize flow from upload to download, and the request id on the error page. Every
 * test sends real requests to an in-process host from one shared WebApplicationFactory.
 */
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc.Testing;
using SixLabors.ImageSharp;
using Xunit;

namespace Servicely.Tests
{
    public class PageTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private readonly HttpClient _client;

        public PageTests(WebApplicationFactory<Program> factory)
        {
            _client = factory.CreateClient();
        }

        [Fact]
        public async Task HomeAndContactPagesOpen()
        {
            var home = await _client.GetStringAsync("/");
            Assert.Contains("href=\"/Home/Upload\"", home);
            Assert.Contains("href=\"/Gif/Upload\"", home);
            Assert.Contains("href=\"/Home/Contactus\"", home);

            // The contact page must carry this exact heading.
            Assert.Contains("<h1>تماس با ما</h1>", await _client.GetStringAsync("/Home/Contactus"));
        }

        [Fact]
        public async Task FormsPostTheirFields()
        {
            var resize = await _client.GetStringAsync("/Home/Upload");
            // The form names are checked because the upload actions bind by them, and a renamed
            // field would silently arrive empty.
            Assert.Contains("action=\"/Image/ResizeImage\"", resize);
            foreach (var name in new[] { "ImageFile", "TargetWidth", "TargetHeight", "TargetSizeKb" })
                Assert.Contains($"name=\"{name}\"", resize);

            var gif = await _client.GetStringAsync("/Gif/Upload");
            Assert.Contains("action=\"/Gif/Upload\"", gif);
            foreach (var name in new[] { "Images", "Delay", "Width", "Height", "IsCompress", "HasText", "OverlayText" })
                Assert.Contains($"name=\"{name}\"", gif);

            // A GIF post with a Delay but no images gives back the form page, found by its action,
            // instead of a GIF.
            var noImage = await _client.PostAsync("/Gif/Upload", new MultipartFormDataContent { { new StringContent("5"), "Delay" } });
            Assert.Contains("action=\"/Gif/Upload\"", await noImage.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task ResizedImageIsShownAndDownloaded()
        {
            var form = new MultipartFormDataContent
            {
                { GifAndCleanupTests.Png(400, 300, Color.Green), "ImageFile", "in.png" },
                { new StringContent("120"), "TargetWidth" },
                { new StringContent("90"), "TargetHeight" },
                { new StringContent("50"), "TargetSizeKb" }
            };
            // A 400×300 green PNG asked for at 120×90 within 50 KB; the result page must state the
            // new size and embed a JPEG preview as a base64 data URI.
            var page = await (await _client.PostAsync("/Image/ResizeImage", form)).Content.ReadAsStringAsync();
            Assert.Contains("120 × 90", page);
            Assert.Contains("src=\"data:image/jpeg;base64,", page);
            // Captures the link to the saved copy, resized_ plus hex digits and dashes;
            // downloading it must give a 120×90 JPEG.
            var url = Regex.Match(page, "href=\"(/user-images/resized_[0-9a-f-]+\\.jpg)\"").Groups[1].Value;

            using (var image = Image.Load(await _client.GetByteArrayAsync(url), out var format))
            {
                Assert.Equal("JPEG", format.Name);
                Assert.Equal(new Size(120, 90), image.Size());
            }
            // Removes the saved file by name from the shared folder so the run leaves nothing
            // behind.
            File.Delete(Path.Combine(GifAndCleanupTests.UserImages, Path.GetFileName(url)));

            // A zero-byte upload must be refused with 400 and exactly this plain message as the
            // body.
            var empty = new MultipartFormDataContent { { new ByteArrayContent([]), "ImageFile", "empty.png" } };
            var rejected = await _client.PostAsync("/Image/ResizeImage", empty);
            Assert.Equal(HttpStatusCode.BadRequest, rejected.StatusCode);
            Assert.Equal("تصویر معتبر نیست.", await rejected.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task ErrorPageShowsRequestId()
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "/Home/Error");
            // The page must show the trace-id field of this traceparent header, so the request id
            // shown follows the incoming trace context.
            request.Headers.Add("traceparent", "00-0af7651916cd43dd8448eb211c80319c-b7ad6b7169203331-01");
            Assert.Contains("0af7651916cd43dd8448eb211c80319c", await (await _client.SendAsync(request)).Content.ReadAsStringAsync());
        }
    }
}
