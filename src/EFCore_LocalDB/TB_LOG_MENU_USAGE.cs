using System;

namespace EFCore_LocalDB
{
    /// <summary>
    /// A menu picked, waiting to be sent to the central database.
    /// </summary>
    public class TB_LOG_MENU_USAGE
    {
        public int Id { get; set; }
        public string Guid { get; set; }
        public int DeviceId { get; set; }
        public string Menu { get; set; }
        public DateTime Created { get; set; }
    }
}
