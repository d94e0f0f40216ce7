namespace RalveRel.Models
{
    /// <summary>
    /// Body of the image upload that the QR code on the print links to.
    /// </summary>
    public class QRRequestModel
    {
        public string Base64Image { get; set; }
        public string FileName { get; set; }
    }
}
