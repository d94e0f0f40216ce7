// Stand-in for the EOSDigital wrapper of Canon's EDSDK (a camera library that is not served here):
// only the members the kiosk uses. A session is opened by Manager's CanonCameraHandler stand-in,
// which also makes the camera raise its events; DownloadFile copies the shot's file.
using System.IO;

namespace EOSDigital.API
{
    public delegate void DownloadHandler(Camera sender, DownloadInfo Info);
    public delegate void LiveViewUpdate(Camera sender, Stream img);
    public delegate void StateChangeHandler(Camera sender, SDK.StateEventID eventID, int parameter);

    public class Camera
    {
        public event DownloadHandler DownloadReady;
        public event LiveViewUpdate LiveViewUpdated;
        // Raised by a real camera when it shuts down; this stand-in never shuts down.
#pragma warning disable CS0067
        public event StateChangeHandler StateChanged;
#pragma warning restore CS0067

        public bool SessionOpen { get; private set; }

        public void OpenSession() => SessionOpen = true;

        public void CloseSession() => SessionOpen = false;

        /// <summary>
        /// Announces a shot whose picture is the file at sourcePath.
        /// </summary>
        public void OnPhotoTaken(string sourcePath) => DownloadReady?.Invoke(this, new DownloadInfo(sourcePath));

        public void OnLiveViewFrame(Stream img) => LiveViewUpdated?.Invoke(this, img);

        /// <summary>
        /// Stores the shot in folder under Info.FileName.
        /// </summary>
        public void DownloadFile(DownloadInfo Info, string folder)
        {
            File.Copy(Info.SourcePath, Path.Combine(folder, Info.FileName), true);
        }
    }
}
