namespace RalveRel.Enums
{
    /// <summary>
    /// Printers, stored as TB_DEVICE_PRINTER.PrinterType.
    /// </summary>
    public enum PRINTER_TYPES
    {
        DNP,
        KODAK
    }
}
