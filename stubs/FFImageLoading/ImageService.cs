// Stand-in for the portable part of FFImageLoading, which no package registry serves here: the
// image service with its configuration and cache. The Android part is in stubs/Android.
using System.Threading.Tasks;
using FFImageLoading.Cache;
using FFImageLoading.Config;

namespace FFImageLoading
{
    public interface IImageService
    {
        Configuration Config { get; }
        void Initialize(Configuration configuration);
        Task InvalidateCacheAsync(CacheType cacheType);
    }

    public static class ImageService
    {
        public static IImageService Instance { get; } = new ImageServiceImpl();
    }

    internal class ImageServiceImpl : IImageService
    {
        public Configuration Config { get; private set; } = new Configuration();

        public void Initialize(Configuration configuration)
        {
            Config = configuration;
        }

        /// <summary>
        /// There is no memory cache here, so Memory does nothing, and Disk and All only delete the
        /// files directly in DiskCachePath, synchronously, unlike FFImageLoading, which also clears
        /// memory.
        /// </summary>
        public Task InvalidateCacheAsync(CacheType cacheType)
        {
            if (cacheType != CacheType.Memory && Config.DiskCachePath != null && System.IO.Directory.Exists(Config.DiskCachePath))
            {
                foreach (var file in System.IO.Directory.GetFiles(Config.DiskCachePath))
                {
                    System.IO.File.Delete(file);
                }
            }

            return Task.CompletedTask;
        }
    }
}

namespace FFImageLoading.Cache
{
    public enum CacheType
    {
        Memory,
        Disk,
        All
    }
}

namespace FFImageLoading.Config
{
    public class Configuration
    {
        public System.Net.Http.HttpClient HttpClient { get; set; }
        public string DiskCachePath { get; set; }
    }
}

namespace FFImageLoading.Work
{
    public interface ITransformation
    {
    }
}
