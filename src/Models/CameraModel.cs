/*
 * In-memory camera settings: the mode fields of TB_DEVICE_CAMERA plus a camera type.
 */
using RalveRel.Enums;

namespace RalveRel.Models
{
    /// <summary>
    /// Camera settings of the device.
    /// </summary>
    public class CameraModel
    {
        /// <summary>
        /// No TB_DEVICE_CAMERA column feeds this, so it keeps its zero default.
        /// </summary>
        public CAMERA_TYPES Type { get; set; }
        public int AEMode { get; set; }
        public int AvFNumber { get; set; }
        public int IsoMode { get; set; }
        public int WhiteBalanceMode { get; set; }
        public int ExposureCompMode { get; set; }
        public int ImageQualityMode { get; set; }
        public int PictureStyleMode { get; set; }
    }
}
