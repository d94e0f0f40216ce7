using RalveRel.Enums;

namespace RalveRel.Models
{
    /// <summary>
    /// Printer of the device and the margins added before printing.
    /// </summary>
    public class PrinterModel
    {
        public PRINTER_TYPES Type { get; set; }
        public int MarginX { get; set; }
        public int MarginY { get; set; }
    }
}
