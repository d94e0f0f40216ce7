using System;

namespace EFCore_LocalDB
{
    /// <summary>
    /// A cash note, waiting to be sent to the central database.
    /// </summary>
    public class TB_LOG_ACCOUNTING_CASH
    {
        public int Id { get; set; }
        public string Guid { get; set; }
        public int DeviceId { get; set; }
        public string Menu { get; set; }
        public int Price { get; set; }
        public DateTime Created { get; set; }
    }
}
