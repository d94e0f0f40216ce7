using System.ComponentModel.DataAnnotations.Schema;

namespace EFCore_LocalDB
{
    /// <summary>
    /// A language of the device.
    /// </summary>
    public class TB_DEVICE_LANGUAGE
    {
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int Id { get; set; }
        public int DeviceId { get; set; }
        public string LanguageCode { get; set; }
    }
}
