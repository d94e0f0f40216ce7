using System.ComponentModel.DataAnnotations.Schema;

namespace EFCore_LocalDB
{
    /// <summary>
    /// Printer of the device and its margins.
    /// </summary>
    public class TB_DEVICE_PRINTER
    {
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int Id { get; set; }
        public int DeviceId { get; set; }
        public int PrinterType { get; set; }
        public int MarginX { get; set; }
        public int MarginY { get; set; }
    }
}
