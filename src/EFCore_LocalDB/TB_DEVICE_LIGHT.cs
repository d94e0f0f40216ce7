/*
 * Light settings of a device. Each of the four channels, Front, Back, Top and Init, has a pin, an
 * open level and a close level, the same fields that LightModel holds.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace EFCore_LocalDB
{
    /// <summary>
    /// Light controller of the device: type, pins and open/close levels.
    /// </summary>
    public class TB_DEVICE_LIGHT
    {
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int Id { get; set; }
        public int DeviceId { get; set; }
        /// <summary>
        /// Holds a LIGHT_TYPES value by its order: 0 is ARDUINO, 1 is RASPI.
        /// </summary>
        public int LightType { get; set; }
        public int FrontPin { get; set; }
        public int BackPin { get; set; }
        public int TopPin { get; set; }
        public int InitPin { get; set; }
        public int OpenFrontPwm { get; set; }
        public int OpenBackPwm { get; set; }
        public int OpenTopPwm { get; set; }
        public int OpenInitPwm { get; set; }
        public int CloseFrontPwm { get; set; }
        public int CloseBackPwm { get; set; }
        public int CloseTopPwm { get; set; }
        public int CloseInitPwm { get; set; }
    }
}
