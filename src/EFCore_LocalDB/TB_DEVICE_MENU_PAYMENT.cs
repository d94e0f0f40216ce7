using System.ComponentModel.DataAnnotations.Schema;

namespace EFCore_LocalDB
{
    /// <summary>
    /// A payment type allowed on a device menu.
    /// </summary>
    public class TB_DEVICE_MENU_PAYMENT
    {
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int Id { get; set; }
        public int DeviceMenuId { get; set; }
        public int PaymentType { get; set; }
    }
}
