// Stand-in for the kiosk's hardware library (Manager), Canon camera: a device. A shot makes the
// EOSDigital camera announce a photo copied from PhotoSource; live view sends JPEG frames of it.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using EOSDigital.API;

namespace Manager.CameraHandlers
{
    public class CanonCameraHandler
    {
        private const int OrientationTag = 0x0112;
        private Timer liveView;

        public static CanonCameraHandler Instance { get; } = new CanonCameraHandler();

        public Camera MainCamera { get; private set; }

        public CameraHandlerResult Connect()
        {
            MainCamera ??= new Camera();
            MainCamera.OpenSession();
            return CameraHandlerResult.Ok("Canon connected");
        }

        public CameraHandlerResult Disconnect()
        {
            StopLiveView();
            MainCamera?.CloseSession();
            return CameraHandlerResult.Ok("Canon disconnected");
        }

        public CameraHandlerResult StartLiveView()
        {
            if (MainCamera == null || !MainCamera.SessionOpen)
                return CameraHandlerResult.Fail("Canon session is not open");
            liveView ??= new Timer(_ => SendFrame(), null, 0, 100);
            return CameraHandlerResult.Ok("Live view started");
        }

        public CameraHandlerResult StopLiveView()
        {
            liveView?.Dispose();
            liveView = null;
            return CameraHandlerResult.Ok("Live view stopped");
        }

        public CameraHandlerResult TakePhoto()
        {
            if (MainCamera == null || !MainCamera.SessionOpen)
                return CameraHandlerResult.Fail("Canon session is not open");
            if (!File.Exists(CameraHandlerResult.PhotoSource))
                return CameraHandlerResult.Fail("No picture at " + CameraHandlerResult.PhotoSource);
            MainCamera.OnPhotoTaken(CameraHandlerResult.PhotoSource);
            return CameraHandlerResult.Ok("Photo taken");
        }

        /// <summary>
        /// Turns the photo upright as its EXIF orientation says and saves it in place.
        /// </summary>
        public static void RotateImageIfNeeded(string path)
        {
            using (var stream = new MemoryStream(File.ReadAllBytes(path)))
            using (var image = new Bitmap(stream))
            {
                if (!image.PropertyIdList.Contains(OrientationTag))
                    return;
                RotateFlipType rotation;
                switch (image.GetPropertyItem(OrientationTag).Value[0])
                {
                    case 3: rotation = RotateFlipType.Rotate180FlipNone; break;
                    case 6: rotation = RotateFlipType.Rotate90FlipNone; break;
                    case 8: rotation = RotateFlipType.Rotate270FlipNone; break;
                    default: return;
                }
                image.RotateFlip(rotation);
                image.RemovePropertyItem(OrientationTag);
                image.Save(path, ImageFormat.Jpeg);
            }
        }

        private void SendFrame()
        {
            Camera camera = MainCamera;
            if (camera == null || !File.Exists(CameraHandlerResult.PhotoSource))
                return;
            try
            {
                using (var frame = new MemoryStream(File.ReadAllBytes(CameraHandlerResult.PhotoSource)))
                    camera.OnLiveViewFrame(frame);
            }
            catch (Exception)
            {
                // A frame that cannot be handed on is dropped, as a camera drops frames.
            }
        }
    }
}
