namespace RalveRel.Models
{
    /// <summary>
    /// A document of the passport-photo menu with its three prices.
    /// </summary>
    public class DocumentModel
    {
        public int DocumentId { get; set; }
        public string Document { get; set; }
        public decimal Price1 { get; set; }
        public decimal Price2 { get; set; }
        public decimal Price3 { get; set; }
        public string ImagePath { get; set; }
    }
}
