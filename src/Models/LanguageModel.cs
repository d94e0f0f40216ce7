namespace RalveRel.Models
{
    /// <summary>
    /// A language the kiosk offers.
    /// </summary>
    public class LanguageModel
    {
        public int LanguageId { get; set; }
        public string LanguageCode { get; set; }
        public string ImagePath { get; set; }
    }
}
