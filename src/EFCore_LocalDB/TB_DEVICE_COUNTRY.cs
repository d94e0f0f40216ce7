using System.ComponentModel.DataAnnotations.Schema;

namespace EFCore_LocalDB
{
    /// <summary>
    /// A country of the device's passport-photo menu.
    /// </summary>
    public class TB_DEVICE_COUNTRY
    {
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int Id { get; set; }
        public int DeviceId { get; set; }
        public string Country { get; set; }
        public string CountryCode { get; set; }
        public string DecupeCode { get; set; }
    }
}
