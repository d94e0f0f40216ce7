/*
 * A card payment log row. Its Id has no DatabaseGenerated attribute, so Entity Framework's
 * convention lets the database generate it.
 */
using System;

namespace EFCore_LocalDB
{
    /// <summary>
    /// A card payment, waiting to be sent to the central database.
    /// </summary>
    public class TB_LOG_ACCOUNTING_CARD
    {
        public int Id { get; set; }
        public string Guid { get; set; }
        public int DeviceId { get; set; }
        public string Menu { get; set; }
        /// <summary>
        /// Price is an int, while paper prices in TB_DEVICE_MENU_PAPER are double.
        /// </summary>
        public int Price { get; set; }
        public string Card { get; set; }
        public string Terminal { get; set; }
        public string Batch { get; set; }
        public string Authorization { get; set; }
        /// <summary>
        /// Date and Time are kept as text, apart from the DateTime Created.
        /// </summary>
        public string Date { get; set; }
        public string Time { get; set; }
        public string Referance { get; set; }
        public string Merchant { get; set; }
        public string Acquirer { get; set; }
        public string PaymentType { get; set; }
        public DateTime Created { get; set; }
    }
}
