// Stand-in for Xam.Plugin.Media (not served here): the camera is a device, so this one takes its
// picture from the image file named by the CameraImage setting; with none set there is no camera.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize { Small, Medium, Large, Full, Custom, MaxWidthHeight }

    public enum CameraDevice { Rear, Front }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public bool SaveToAlbum { get; set; }
        public int CompressionQuality { get; set; }
        public int CustomPhotoSize { get; set; }
        public PhotoSize PhotoSize { get; set; }
        public int? MaxWidthHeight { get; set; }
        public CameraDevice DefaultCamera { get; set; }
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path) { Path = path; }

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);

        // Holds no handle of its own: each stream that GetStream opens is closed by its reader.
        public void Dispose() { }
    }

    public interface IMedia
    {
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        /// <summary>The setting: the image file that the camera "sees"; null or missing means no camera.</summary>
        public static string CameraImage { get; set; }

        public static IMedia Current { get; } = new FileCamera();

        class FileCamera : IMedia
        {
            public bool IsCameraAvailable => CameraImage != null && File.Exists(CameraImage);

            public bool IsTakePhotoSupported => true;

            // The picture is copied into the options' directory, as the real plugin stores a photo
            // before handing it over.
            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            {
                if (!IsCameraAvailable)
                    throw new NotSupportedException("No camera available.");
                string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), options.Directory ?? "Pictures");
                System.IO.Directory.CreateDirectory(folder);
                string path = System.IO.Path.Combine(folder, "IMG_" + DateTime.Now.Ticks + System.IO.Path.GetExtension(CameraImage));
                File.Copy(CameraImage, path);
                return Task.FromResult(new MediaFile(path));
            }
        }
    }
}
