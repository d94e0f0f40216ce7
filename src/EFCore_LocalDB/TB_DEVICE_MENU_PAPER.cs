using System.ComponentModel.DataAnnotations.Schema;

namespace EFCore_LocalDB
{
    /// <summary>
    /// A paper choice of a device menu.
    /// </summary>
    public class TB_DEVICE_MENU_PAPER
    {
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int Id { get; set; }
        public int DeviceMenuId { get; set; }
        public int Count { get; set; }
        public double Price { get; set; }
        public string Currency { get; set; }
    }
}
