/*
 * Links a device to a TB_MENU row. MenuId is also the MENU_TYPES value of that menu.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace EFCore_LocalDB
{
    /// <summary>
    /// A menu offered by the device.
    /// </summary>
    public class TB_DEVICE_MENU
    {
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int Id { get; set; }
        public int DeviceId { get; set; }
        public int MenuId { get; set; }
        /// <summary>
        /// Discount and Email are int here, while MenuModel holds them as bool.
        /// </summary>
        public int Discount { get; set; }
        public int Email { get; set; }
    }
}
