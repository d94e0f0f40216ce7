namespace RalveRel.Models
{
    /// <summary>
    /// A country of the passport-photo menu; DecupeCode picks the biometric guide.
    /// </summary>
    public class CountryModel
    {
        public int CountryId { get; set; }
        public string Country { get; set; }
        public string CountryCode { get; set; }
        public string DecupeCode { get; set; }
        public string ImagePath { get; set; }
    }
}
