// Stand-in for the kiosk's hardware library (Manager), cameras: the result of a camera call and
// the image file that the stand-in cameras take their photos and live-view frames from.
using System;
using System.IO;

namespace Manager.CameraHandlers
{
    public class CameraHandlerResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }

        internal static CameraHandlerResult Ok(string message) => new CameraHandlerResult { Success = true, Message = message };

        internal static CameraHandlerResult Fail(string message) => new CameraHandlerResult { Success = false, Message = message };

        /// <summary>
        /// The picture every stand-in shot and frame is made from: one of the program's fallback
        /// photos unless set otherwise.
        /// </summary>
        public static string PhotoSource { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Images", "General", "captured_1.jpg");
    }
}
