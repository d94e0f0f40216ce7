/*
 * Camera settings tied to a device through DeviceId. The mode fields share their names with
 * CameraModel's, which adds a Type with no column here.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace EFCore_LocalDB
{
    /// <summary>
    /// Camera settings of the device.
    /// </summary>
    public class TB_DEVICE_CAMERA
    {
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int Id { get; set; }
        public int DeviceId { get; set; }
        public int AEMode { get; set; }
        public int IsoMode { get; set; }
        public int WhiteBalanceMode { get; set; }
        public int ExposureCompMode { get; set; }
        public int ImageQualityMode { get; set; }
        public int PictureStyleMode { get; set; }
        public int AvFNumber { get; set; }
    }
}
