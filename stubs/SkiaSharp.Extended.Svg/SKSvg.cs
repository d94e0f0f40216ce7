// Stand-in for SkiaSharp.Extended.Svg's SKSvg (that package is not served for this SkiaSharp);
// it hands the SVG on to Svg.Skia, which parses and records it as an SKPicture.
using System.IO;

namespace SkiaSharp.Extended.Svg
{
    public class SKSvg
    {
        private readonly global::Svg.Skia.SKSvg svg = new global::Svg.Skia.SKSvg();

        public SKPicture Picture => svg.Picture;

        public SKPicture Load(Stream stream) => svg.Load(stream);
    }
}
