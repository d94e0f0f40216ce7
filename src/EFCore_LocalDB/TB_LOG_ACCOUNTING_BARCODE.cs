using System;

namespace EFCore_LocalDB
{
    /// <summary>
    /// A used discount code, waiting to be sent to the central database.
    /// </summary>
    public class TB_LOG_ACCOUNTING_BARCODE
    {
        public int Id { get; set; }
        public string Guid { get; set; }
        public int DeviceId { get; set; }
        public string Menu { get; set; }
        public string Barcode { get; set; }
        public string BarcodeType { get; set; }
        public DateTime Created { get; set; }
    }
}
