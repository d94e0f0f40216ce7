using System;

namespace EFCore_LocalDB
{
    /// <summary>
    /// A start of the program, waiting to be sent to the central database.
    /// </summary>
    public class TB_LOG_BOOT
    {
        public int Id { get; set; }
        public string Guid { get; set; }
        public int DeviceId { get; set; }
        public string BootType { get; set; }
        public DateTime Created { get; set; }
    }
}
