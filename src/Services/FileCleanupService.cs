/*
 * Hosted service that, once a minute from startup, deletes files in wwwroot/user-images created
 * more than a minute earlier. As a result, the resized images written by ImageController last
 * about one to two minutes.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;

namespace Servicely.Services
{
    public class FileCleanupService : IHostedService, IDisposable
    {
        private Timer _timer;
        private readonly IWebHostEnvironment _env;
        private readonly string _relativePath = "user-images";
        private const int minute = 1;

        public FileCleanupService(IWebHostEnvironment env)
        {
            _env = env;
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            // A due time of zero runs the first pass at once, then one pass every minute.
            _timer = new Timer(DeleteFiles, null, TimeSpan.Zero, TimeSpan.FromMinutes(minute));
            return Task.CompletedTask;
        }

        private void DeleteFiles(object state)
        {
            var folderPath = Path.Combine(_env.WebRootPath, _relativePath);

            if (!Directory.Exists(folderPath))
                return;

            // One try covers the whole pass, so an error on one file skips the rest of the files
            // until the next tick.
            try
            {
                var files = Directory.GetFiles(folderPath);

                foreach (var file in files)
                {
                    var creationTime = File.GetCreationTime(file);

                    if (creationTime < DateTime.Now.AddMinutes(-minute))
                    {
                        File.Delete(file);
                        Console.WriteLine($"حذف شد: {Path.GetFileName(file)}");
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("خطا در پاک‌سازی فایل‌ها: " + ex.Message);
            }
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            // Stops further ticks; Dispose then releases the timer.
            _timer?.Change(Timeout.Infinite, 0);
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            _timer?.Dispose();
        }
    }
}
