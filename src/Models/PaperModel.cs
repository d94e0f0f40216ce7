namespace RalveRel.Models
{
    /// <summary>
    /// A paper choice of a menu: how many prints, and their price.
    /// </summary>
    public class PaperModel
    {
        public int Count { get; set; }
        public string Currency { get; set; }
        public double Price { get; set; }
    }
}
