using System.Drawing;

namespace RalveRel.Models
{
    /// <summary>
    /// Result of an ImageHandler layout: the sheet and, for a print, its QR code.
    /// </summary>
    public class ImageProcessResponse
    {
        public bool Success { get; set; }
        public Bitmap Image { get; set; }
        public Bitmap QR { get; set; }
        public string Message { get; set; }
    }
}
