/*
 * Gathers what one layout needs: colours, a background, captured images and stickers as strings,
 * an output path and a preview flag.
 */
using System.Collections.Generic;

namespace RalveRel.Models
{
    /// <summary>
    /// Inputs of an ImageHandler layout.
    /// </summary>
    public class ImageProcessRequest
    {
        public string Foreground { get; set; }
        public string Color { get; set; }
        public string Background { get; set; }
        /// <summary>
        /// Captureds and Stickers start empty, so callers can add to them without creating the
        /// lists.
        /// </summary>
        public List<string> Captureds { get; set; } = new List<string>();
        public List<string> Stickers { get; set; } = new List<string>();
        public string FilePath { get; set; }
        public bool IsPreview { get; set; }
    }
}
