// Stand-in for the kiosk's hardware library (Manager), Logitech webcam: a device. Frames and
// snapshots are bitmaps made from PhotoSource.
using System;
using System.Drawing;
using System.IO;
using System.Threading;

namespace Manager.CameraHandlers
{
    public class LogitechCameraHandler
    {
        private Timer liveView;
        private bool connected;

        public static LogitechCameraHandler Instance { get; } = new LogitechCameraHandler();

        public event Action<Bitmap> OnFrameReceived;
        public event Action<Bitmap> OnSnapshot;
        public event Action<double> OnFpsUpdated;

        public CameraHandlerResult Connect()
        {
            connected = true;
            return CameraHandlerResult.Ok("Logitech connected");
        }

        public CameraHandlerResult Disconnect()
        {
            connected = false;
            liveView?.Dispose();
            liveView = null;
            return CameraHandlerResult.Ok("Logitech disconnected");
        }

        public CameraHandlerResult StartLiveView()
        {
            if (!connected)
                return CameraHandlerResult.Fail("Logitech is not connected");
            liveView ??= new Timer(_ => SendFrame(), null, 0, 100);
            return CameraHandlerResult.Ok("Live view started");
        }

        public CameraHandlerResult TakePhoto()
        {
            if (!connected)
                return CameraHandlerResult.Fail("Logitech is not connected");
            if (!File.Exists(CameraHandlerResult.PhotoSource))
                return CameraHandlerResult.Fail("No picture at " + CameraHandlerResult.PhotoSource);
            using (var snapshot = new Bitmap(CameraHandlerResult.PhotoSource))
                OnSnapshot?.Invoke(snapshot);
            return CameraHandlerResult.Ok("Photo taken");
        }

        private void SendFrame()
        {
            if (!File.Exists(CameraHandlerResult.PhotoSource))
                return;
            try
            {
                using (var frame = new Bitmap(CameraHandlerResult.PhotoSource))
                    OnFrameReceived?.Invoke(frame);
                OnFpsUpdated?.Invoke(10);
            }
            catch (Exception)
            {
                // A frame that cannot be handed on is dropped, as a camera drops frames.
            }
        }
    }
}
