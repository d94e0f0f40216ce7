/*
 * Composes 1200×1800 print sheets from captured photo files. Each public layout method fills in
 * missing capture paths from a numbered default set and copies the sources into memory. It then
 * builds lists that pair bitmaps or date strings with target rectangles, paints them with GDI+ in
 * a fixed layer order, and returns a clone inside an ImageProcessResponse. Lovecard, Postcard and
 * Bookmark first embed the photos as base64 PNG data URIs in an SVG template and rasterize it with
 * SkiaSharp. Private helpers scale, centre-crop, tint sepia and build rounded-corner QR bitmaps.
 * No state is kept between calls, and any exception becomes a failure response.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using System.Windows.Media.Imaging;
using RalveRel.Models;
using SkiaSharp;
using SkiaSharp.Extended.Svg;
using Path = System.IO.Path;

namespace RalveRel.Handlers
{
    /// <summary>
    /// The class has no fields, so every method works only on its arguments, the request's file
    /// paths, the local clock and files under the Resources folder next to the executing assembly.
    /// Calls share nothing in memory.
    /// </summary>
    public static class ImageHandler
    {
        /// <summary>
        /// Builds two identical columns of three 480×480 framed photos, at x 60 and x 660. Outside
        /// preview mode, each column also gets the film image, a QR code and today's date in the
        /// strip below the photos. Sticker i, for i up to 2, is placed once per column near photo
        /// i. If any file cannot be opened or any step throws, the result is Success false with the
        /// exception message.
        /// </summary>
        [LogAspect]
        public static ImageProcessResponse Photoroll(ImageProcessRequest request)
        {
            try
            {
                // Prefix for the default capture files. A number and ".jpg" are appended below,
                // giving paths such as captured_2.jpg in the assembly's Resources/Images/General
                // folder.
                var baseName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "General", "captured_");
                var fileNames = new List<string>();
                // AddRange throws on a null Captureds list, and the catch turns that into a
                // failure response. More than three entries are accepted, but only the first three
                // are read.
                fileNames.AddRange(request.Captureds);

                // Numbering continues after the supplied captures. Example: with one capture,
                // count starts at 2, so the loop appends captured_2.jpg and captured_3.jpg and
                // stops once the list holds three paths. With three or more captures, the loop
                // adds nothing.
                var count = request.Captureds.Count + 1;
                while (fileNames.Count < 3)
                {
                    var pathNew = $"{baseName}{count}.jpg";
                    fileNames.Add(pathNew);
                    count++;
                }

                List<(Bitmap image, Point location, Size size)> imagesWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>();
                // Bitmap(string) keeps its file open until it is disposed. Each source is
                // therefore copied with new Bitmap(image) and released when this block ends. The
                // copies are what the draw loop uses and then disposes.
                using (var image1 = new Bitmap(fileNames[0]))
                using (var image2 = new Bitmap(fileNames[1]))
                using (var image3 = new Bitmap(fileNames[2]))
                {
                    // Rows step by 540 px, which is a 480 px tile plus a 60 px gap. Tiles start at
                    // y 60, 600 and 1140, and the last ends at 1620, leaving the band from 1620 to
                    // 1800 for the film image, QR code and date.
                    imagesWithLocationAndSize.Add((new Bitmap(image1), new Point(60, 60), new Size(480, 480)));
                    imagesWithLocationAndSize.Add((new Bitmap(image2), new Point(60, 600), new Size(480, 480)));
                    imagesWithLocationAndSize.Add((new Bitmap(image3), new Point(60, 1140), new Size(480, 480)));

                    // The same three sources repeat at x 660, exactly 600 px to the right, so the
                    // right half of the sheet duplicates the left half tile for tile.
                    imagesWithLocationAndSize.Add((new Bitmap(image1), new Point(660, 60), new Size(480, 480)));
                    imagesWithLocationAndSize.Add((new Bitmap(image2), new Point(660, 600), new Size(480, 480)));
                    imagesWithLocationAndSize.Add((new Bitmap(image3), new Point(660, 1140), new Size(480, 480)));
                }

                // In preview mode this list stays empty, so the matching draw loop adds nothing.
                // The QR codes and the date text follow the same pattern, which leaves a preview
                // with only the colour, background, photos and stickers.
                List<(Bitmap image, Point location, Size size)> filmImageWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>();
                if (!request.IsPreview) filmImageWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>
                {
                    (new Bitmap(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "General", "cinefoto.png")), new Point(60, 1650), new Size(91, 91)),
                    (new Bitmap(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "General", "cinefoto.png")), new Point(660, 1650), new Size(91, 91))
                };

                // Each entry generates its own QR bitmap, because the draw loop disposes every
                // bitmap after drawing it. The two 130 px codes sit at x 445 and 1045, 600 px
                // apart, and end at y 1768.
                List<(Bitmap image, Point location, Size size)> qrWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>();
                if (!request.IsPreview) qrWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>
                {
                    (GenerateQRCode(request.FilePath, 130, 130), new Point(445, 1638), new Size(130, 130)),
                    (GenerateQRCode(request.FilePath, 130, 130), new Point(1045, 1638), new Size(130, 130))
                };

                // Loads a font file bundled under Resources/Fonts. Families[0] is the first family
                // read from that file, and 36 is the size in points.
                PrivateFontCollection collection = new PrivateFontCollection();
                collection.AddFontFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Fonts", "PermanentMarker-Regular.ttf"));
                Font arial = new Font(collection.Families[0], 36);

                List<(string text, PointF location, Font font, Brush brush)> textWithLocationAndFont = new List<(string text, PointF location, Font font, Brush brush)>();
                // The date uses the local clock and the current culture's short date format. The
                // brush is black when Color is empty. When Color is set, the brush is parsed from
                // Foreground, so a non-empty Color requires Foreground to hold a string that
                // ColorTranslator.FromHtml accepts. The x values 300 and 900 are the centres of
                // the two 600 px halves.
                if (!request.IsPreview) textWithLocationAndFont = new List<(string text, PointF location, Font font, Brush brush)>()
                {
                    (DateTime.Now.ToShortDateString(), new PointF(300f, 1700f), arial, string.IsNullOrEmpty(request.Color) ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(request.Foreground))),
                    (DateTime.Now.ToShortDateString(), new PointF(900f, 1700f), arial, string.IsNullOrEmpty(request.Color) ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(request.Foreground)))
                };

                // Only indices 0 to 2 have positions, so stickers past the third are never opened.
                // Each sticker path is opened twice, once for each column.
                List<(Bitmap image, Point location, Size size)> stickerWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>();
                for (int i = 0; i < request.Stickers.Count; i++)
                {
                    if (i == 0)
                    {
                        // The first sticker spans x 10 to 200 and y 367 to 557. It overlaps the
                        // lower-left corner of the top photo (60 to 540, 60 to 540) and reaches
                        // past its bottom edge. Because stickers are drawn after the photos, it
                        // sits on top.
                        stickerWithLocationAndSize.Add((new Bitmap(request.Stickers[i]), new Point(10, 367), new Size(190, 190)));
                        stickerWithLocationAndSize.Add((new Bitmap(request.Stickers[i]), new Point(610, 367), new Size(190, 190)));
                    }
                    if (i == 1) {
                        // The second sticker spans x 400 to 590 and y 904 to 1094, so it covers
                        // the lower-right corner of the middle photo, which ends at x 540 and y
                        // 1080.
                        stickerWithLocationAndSize.Add((new Bitmap(request.Stickers[i]), new Point(400, 904), new Size(190, 190)));
                        stickerWithLocationAndSize.Add((new Bitmap(request.Stickers[i]), new Point(1010, 904), new Size(190, 190)));
                    };
                    if (i == 2) {
                        // The third sticker spans y 1435 to 1625, covering the lower-left corner
                        // of the bottom photo, which ends at y 1620.
                        stickerWithLocationAndSize.Add((new Bitmap(request.Stickers[i]), new Point(10, 1435), new Size(190, 190)));
                        stickerWithLocationAndSize.Add((new Bitmap(request.Stickers[i]), new Point(610, 1435), new Size(190, 190)));
                    };
                };


                // The canvas is always 1200×1800 px. A Bitmap created from a size alone is 32-bit
                // ARGB and starts fully transparent, so with neither Color nor Background set, the
                // uncovered areas stay transparent.
                using (var output = new Bitmap(1200, 1800))
                {
                    using (var g = Graphics.FromImage(output))
                    {
                        // Color is an HTML-style colour string. Text that FromHtml cannot parse
                        // throws, which ends in the failure response.
                        if (!string.IsNullOrEmpty(request.Color))
                        {
                            var color = ColorTranslator.FromHtml(request.Color);
                            g.Clear(color);
                        }
                        // The background is stretched to the full sheet whatever its aspect ratio.
                        // It is drawn after the colour fill, so an opaque background hides the
                        // colour entirely.
                        if (!string.IsNullOrEmpty(request.Background))
                        {
                            using (var backgroundImage = new Bitmap(request.Background))
                            {
                                g.DrawImage(backgroundImage, 0, 0, 1200, 1800);
                            }
                        }

                        // Each photo is scaled to the tile width and then cropped around its
                        // centre to the tile height. Example: a 1080×1920 portrait scaled to width
                        // 480 becomes 480×853, and CropCenter keeps rows 186 to 665. Both
                        // intermediates are disposed by the using pair on every pass.
                        foreach (var image in imagesWithLocationAndSize)
                        {
                            using (var imageScale = ScaleByWidth(image.image, image.size.Width))
                            using (var bmp = CropCenter(imageScale, image.size.Width, image.size.Height))
                            {
                                // A 5 px pen is centred on the rectangle's edge, so the frame
                                // covers about 2.5 px of the photo and 2.5 px of the margin around
                                // it.
                                g.DrawImage(bmp, new Rectangle(image.location, image.size));
                                using (var pen = new Pen(Color.Black, 5))
                                {
                                    g.DrawRectangle(pen, new Rectangle(image.location, image.size));
                                }
                            }
                            // The tuple's copy is disposed right after drawing. The list still
                            // references it until Clear, but nothing reads it again.
                            image.image.Dispose();
                        }

                        // The film image is stretched into its 91×91 rectangle without keeping its
                        // aspect ratio. It is drawn after the photos, so where rectangles overlap
                        // it lies on top.
                        foreach (var image in filmImageWithLocationAndSize)
                        {
                            using (var bmp = new Bitmap(image.image))
                            {
                                g.DrawImage(bmp, new Rectangle(image.location, image.size));
                            }
                            image.image.Dispose();
                        }

                        // The QR bitmaps were already sized to 130×130 when they were generated,
                        // so drawing them into a 130×130 rectangle involves no further scaling.
                        foreach (var image in qrWithLocationAndSize)
                        {
                            using (var bmp = new Bitmap(image.image))
                            {
                                g.DrawImage(bmp, new Rectangle(image.location, image.size));
                            }
                            image.image.Dispose();
                        }

                        // Stickers are drawn after the photos, film image and QR codes, so they
                        // cover whatever they overlap. Each is stretched to 190×190 regardless of
                        // its own shape.
                        foreach (var image in stickerWithLocationAndSize)
                        {
                            using (var bmp = new Bitmap(image.image))
                            {
                                g.DrawImage(bmp, new Rectangle(image.location, image.size));
                            }
                            image.image.Dispose();
                        }

                        // MeasureString returns the text's layout size, and subtracting half of it
                        // from the stored point makes that point the centre of the text. Example:
                        // a string measuring 200×60 stored at (300, 1700) is drawn from (200,
                        // 1670).
                        foreach (var tuple in textWithLocationAndFont)
                        {
                            var textSize = g.MeasureString(tuple.text, tuple.font);
                            var location = new PointF(tuple.location.X - (textSize.Width / 2), tuple.location.Y - (textSize.Height / 2));
                            g.DrawString(tuple.text, tuple.font, tuple.brush, location);
                        }
                    }

                    // The bitmaps in these lists were disposed during drawing. Clearing drops the
                    // references before output is disposed at the end of this block.
                    imagesWithLocationAndSize.Clear();
                    filmImageWithLocationAndSize.Clear();
                    qrWithLocationAndSize.Clear();
                    stickerWithLocationAndSize.Clear();
                    fileNames.Clear();

                    // Image is a clone because output is disposed on leaving the using block, and
                    // the caller owns the clone. The response's QR is a fresh 130×130 code for the
                    // same file, separate from the ones drawn on the sheet, and it is null in
                    // preview mode.
                    return new ImageProcessResponse()
                    {
                        Success = true,
                        Image = (Bitmap)output.Clone(),
                        QR = request.IsPreview ? null : GenerateQRCode(request.FilePath, 130, 130),
                        Message = "Image processed successfully"
                    };
                }
            }
            catch (Exception error)
            {
                // Any exception from file loading, colour parsing or drawing ends up here. The
                // response carries only the message text, no image, and leaves QR unset.
                return new ImageProcessResponse()
                {
                    Success = false,
                    Image = null,
                    Message = "An error occurred: " + error.Message
                };
            }
        }

        /// <summary>
        /// Lays out two 720×930 photos, each turned a quarter-turn to fill a 930×720 landscape box,
        /// one in each half of the sheet, with a dashed line at y 900 between them. The film image,
        /// QR code and date sit in a strip right of the photos. The photos, film image, stickers
        /// and date are rotated by 270 degrees, but the QR codes are not. Only two captures and two
        /// stickers are used.
        /// </summary>
        [LogAspect]
        public static ImageProcessResponse Polacard(ImageProcessRequest request)
        {
            try
            {
                var baseName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "General", "captured_");
                var fileNames = new List<string>();
                fileNames.AddRange(request.Captureds);

                var count = request.Captureds.Count + 1;
                // Two paths are needed here. With no captures supplied, the defaults are
                // captured_1.jpg and captured_2.jpg.
                while (fileNames.Count < 2)
                {
                    var pathNew = $"{baseName}{count}.jpg";
                    fileNames.Add(pathNew);
                    count++;
                }

                List<(Bitmap image, Point location, Size size)> imagesWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>();
                using (var image1 = new Bitmap(fileNames[0]))
                using (var image2 = new Bitmap(fileNames[1]))
                {
                    // Sizes are given upright (720 wide, 930 high) because the crop happens before
                    // rotation, and the draw loop swaps them. The second photo starts 900 px
                    // lower, at y 990, which puts it at the same place in the lower half.
                    imagesWithLocationAndSize.Add((new Bitmap(image1), new Point(90, 90), new Size(720, 930)));
                    imagesWithLocationAndSize.Add((new Bitmap(image2), new Point(90, 990), new Size(720, 930)));
                }

                List<(Bitmap image, Point location, Size size)> filmImageWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>();
                // The film images at y 719 and 1619 are 900 px apart, one per half, in the strip
                // right of the photos.
                if (!request.IsPreview) filmImageWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>
                {
                    (new Bitmap(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "General", "cinefoto.png")), new Point(1046, 719), new Size(91, 91)),
                    (new Bitmap(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "General", "cinefoto.png")), new Point(1046, 1619), new Size(91, 91))
                };

                List<(Bitmap image, Point location, Size size)> qrWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>();
                // The QR codes at x 1046 line up with the top edge of each photo. Their 130 px
                // squares end at x 1176, inside the 1200 px width.
                if (!request.IsPreview) qrWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>
                {
                    (GenerateQRCode(request.FilePath, 130, 130), new Point(1046, 90), new Size(130, 130)),
                    (GenerateQRCode(request.FilePath, 130, 130), new Point(1046, 990), new Size(130, 130))
                };

                PrivateFontCollection collection = new PrivateFontCollection();
                collection.AddFontFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Fonts", "PermanentMarker-Regular.ttf"));
                Font arial = new Font(collection.Families[0], 36);

                List<(string text, PointF location, Font font, Brush brush)> textWithLocationAndFont = new List<(string text, PointF location, Font font, Brush brush)>();
                // The date centres at y 450 and 1350 are the middles of the two 900 px halves.
                // Their x, 1091, lies in the strip right of the photos, which end at x 1020.
                if (!request.IsPreview) textWithLocationAndFont = new List<(string text, PointF location, Font font, Brush brush)>()
                {
                    (DateTime.Now.ToShortDateString(), new PointF(1091f, 450f), arial, string.IsNullOrEmpty(request.Color) ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(request.Foreground))),
                    (DateTime.Now.ToShortDateString(), new PointF(1091f, 1350f), arial, string.IsNullOrEmpty(request.Color) ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(request.Foreground)))
                };

                List<(Bitmap image, Point location, Size size)> stickerWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>();
                // Only two stickers are placed. The first goes at the top-left corner over the
                // first photo. The second goes at y 1570 to 1760, over the lower-left corner of
                // the second photo, which ends at y 1710.
                for (int i = 0; i < request.Stickers.Count; i++)
                {
                    if (i == 0) stickerWithLocationAndSize.Add((new Bitmap(request.Stickers[i]), new Point(38, 38), new Size(190, 190)));
                    if (i == 1) stickerWithLocationAndSize.Add((new Bitmap(request.Stickers[i]), new Point(38, 1570), new Size(190, 190)));
                }

                using (var output = new Bitmap(1200, 1800))
                {
                    using (var g = Graphics.FromImage(output))
                    {
                        if (!string.IsNullOrEmpty(request.Color))
                        {
                            var color = ColorTranslator.FromHtml(request.Color);
                            g.Clear(color);
                        }
                        if (!string.IsNullOrEmpty(request.Background))
                        {
                            using (var backgroundImage = new Bitmap(request.Background))
                            {
                                g.DrawImage(backgroundImage, 0, 0, 1200, 1800);
                            }
                        }

                        foreach (var image in imagesWithLocationAndSize)
                        {
                            using (var imageScale = ScaleByWidth(image.image, image.size.Width))
                            using (var bmp = CropCenter(imageScale, image.size.Width, image.size.Height))
                            {
                                // After CropCenter the bitmap is 720×930. Rotate270FlipNone turns
                                // it a quarter-turn counter-clockwise into 930×720, and size is
                                // swapped to match so that DrawImage does not stretch it. Example:
                                // the first photo covers x 90 to 1020 and y 90 to 810.
                                bmp.RotateFlip(RotateFlipType.Rotate270FlipNone);
                                var size = new Size(image.size.Height, image.size.Width);
                                g.DrawImage(bmp, new Rectangle(image.location, size));
                                using (var pen = new Pen(Color.Black, 5))
                                {
                                    g.DrawRectangle(pen, new Rectangle(image.location, size));
                                }
                            }
                            image.image.Dispose();
                        }

                        foreach (var image in filmImageWithLocationAndSize)
                        {
                            using (var bmp = new Bitmap(image.image))
                            {
                                // A square 91×91 image keeps its size when rotated, so the film
                                // rectangle needs no swap.
                                bmp.RotateFlip(RotateFlipType.Rotate270FlipNone);
                                g.DrawImage(bmp, new Rectangle(image.location, image.size));
                            }
                            image.image.Dispose();
                        }

                        foreach (var image in qrWithLocationAndSize)
                        {
                            using (var bmp = new Bitmap(image.image))
                            {
                                g.DrawImage(bmp, new Rectangle(image.location, image.size));
                            }
                            image.image.Dispose();
                        }

                        foreach (var image in stickerWithLocationAndSize)
                        {
                            using (var bmp = new Bitmap(image.image))
                            {
                                // Stickers are turned the same quarter-turn as the photos and then
                                // stretched to 190×190.
                                bmp.RotateFlip(RotateFlipType.Rotate270FlipNone);
                                g.DrawImage(bmp, new Rectangle(image.location, image.size));
                            }
                            image.image.Dispose();
                        }

                        // The size is measured before any transform. Translating to the stored
                        // point and rotating 270 degrees makes that point the origin, and drawing
                        // from minus half the size centres the text there. With y pointing down,
                        // the text then runs from bottom to top. ResetTransform is required before
                        // the next string and before the dashed line, otherwise the transforms
                        // accumulate and later drawing lands rotated and shifted.
                        foreach (var tuple in textWithLocationAndFont)
                        {
                            var textSize = g.MeasureString(tuple.text, tuple.font);
                            g.TranslateTransform(tuple.location.X, tuple.location.Y);
                            g.RotateTransform(270);
                            g.DrawString(tuple.text, tuple.font, tuple.brush, new PointF(-textSize.Width / 2, -textSize.Height / 2));
                            g.ResetTransform();
                        }

                        // A 3 px dashed line runs across the full width at y 900, on the boundary
                        // between the two halves. It is drawn last, so it lies over every other
                        // layer.
                        using (var pen = new Pen(Color.Black, 3))
                        {
                            pen.DashStyle = DashStyle.Dash;
                            var p1 = new Point(0, 900);
                            var p2 = new Point(1200, 900);
                            g.DrawLine(pen, p1, p2);
                        }
                    }

                    imagesWithLocationAndSize.Clear();
                    filmImageWithLocationAndSize.Clear();
                    qrWithLocationAndSize.Clear();
                    stickerWithLocationAndSize.Clear();
                    fileNames.Clear();

                    // The response is built the same way as in Photoroll, with a clone of the
                    // sheet and a separate 130×130 QR outside preview mode.
                    return new ImageProcessResponse()
                    {
                        Success = true,
                        Image = (Bitmap)output.Clone(),
                        QR = request.IsPreview ? null : GenerateQRCode(request.FilePath, 130, 130),
                        Message = "Image processed successfully"
                    };
                }
            }
            catch (Exception error)
            {
                return new ImageProcessResponse()
                {
                    Success = false,
                    Image = null,
                    Message = "An error occurred: " + error.Message
                };
            }
        }

        /// <summary>
        /// Places two captures as four 480×420 tiles in two identical columns, and uses the
        /// request's Background image as a fifth and sixth tile (480×660) below them rather than as
        /// a full-sheet backdrop. Background is opened with no emptiness check, so this layout
        /// needs it to name a readable image, otherwise the failure response is returned. The sheet
        /// behind the tiles gets only the optional colour fill.
        /// </summary>
        [LogAspect]
        public static ImageProcessResponse Filmark(ImageProcessRequest request)
        {
            try
            {
                var baseName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "General", "captured_");
                var fileNames = new List<string>();
                fileNames.AddRange(request.Captureds);

                var count = request.Captureds.Count + 1;
                while (fileNames.Count < 2)
                {
                    var pathNew = $"{baseName}{count}.jpg";
                    fileNames.Add(pathNew);
                    count++;
                }

                List<(Bitmap image, Point location, Size size)> imagesWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>();
                // The background image is loaded alongside the captures and copied like them, so
                // all three files are released when this block ends.
                using (var image1 = new Bitmap(fileNames[0]))
                using (var image2 = new Bitmap(fileNames[1]))
                using (var backgroundImage = new Bitmap(request.Background))
                {
                    // The 420 px tiles start at y 60 and 510, leaving a 30 px gap between them.
                    imagesWithLocationAndSize.Add((new Bitmap(image1), new Point(60, 60), new Size(480, 420)));
                    imagesWithLocationAndSize.Add((new Bitmap(image2), new Point(60, 510), new Size(480, 420)));
                    imagesWithLocationAndSize.Add((new Bitmap(image1), new Point(660, 60), new Size(480, 420)));
                    imagesWithLocationAndSize.Add((new Bitmap(image2), new Point(660, 510), new Size(480, 420)));
                    // The background tile runs from y 960 to 1620, which matches the bottom edge
                    // used in Photoroll. It is scaled and centre-cropped like any photo, so its
                    // centre area fills the tile.
                    imagesWithLocationAndSize.Add((new Bitmap(backgroundImage), new Point(60, 960), new Size(480, 660)));
                    imagesWithLocationAndSize.Add((new Bitmap(backgroundImage), new Point(660, 960), new Size(480, 660)));
                }

                List<(Bitmap image, Point location, Size size)> filmImageWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>();
                if (!request.IsPreview) filmImageWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>
                {
                    (new Bitmap(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "General", "cinefoto.png")), new Point(60, 1638), new Size(91, 91)),
                    (new Bitmap(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "General", "cinefoto.png")), new Point(660, 1638), new Size(91, 91))
                };

                List<(Bitmap image, Point location, Size size)> qrWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>();
                if (!request.IsPreview) qrWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>
                {
                    (GenerateQRCode(request.FilePath, 130, 130), new Point(450, 1636), new Size(130, 130)),
                    (GenerateQRCode(request.FilePath, 130, 130), new Point(1050, 1636), new Size(130, 130))
                };

                PrivateFontCollection collection = new PrivateFontCollection();
                collection.AddFontFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Fonts", "PermanentMarker-Regular.ttf"));
                Font arial = new Font(collection.Families[0], 36);

                List<(string text, PointF location, Font font, Brush brush)> textWithLocationAndFont = new List<(string text, PointF location, Font font, Brush brush)>();
                if (!request.IsPreview) textWithLocationAndFont = new List<(string text, PointF location, Font font, Brush brush)>()
                {
                    (DateTime.Now.ToShortDateString(), new PointF(300f, 1687f), arial, string.IsNullOrEmpty(request.Color) ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(request.Foreground))),
                    (DateTime.Now.ToShortDateString(), new PointF(900f, 1687f), arial, string.IsNullOrEmpty(request.Color) ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(request.Foreground)))
                };

                List<(Bitmap image, Point location, Size size)> stickerWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>();
                for (int i = 0; i < request.Stickers.Count; i++)
                {
                    if (i == 0)
                    {
                        // The first sticker sits at the top-left corner of each column, over the
                        // first tile (which starts at 60, 60).
                        stickerWithLocationAndSize.Add((new Bitmap(request.Stickers[i]), new Point(25, 20), new Size(190, 190)));
                        stickerWithLocationAndSize.Add((new Bitmap(request.Stickers[i]), new Point(625, 20), new Size(190, 190)));
                    }
                    if (i == 1)
                    {
                        // The second sticker spans y 755 to 945, over the lower-right area of the
                        // second tile (which ends at y 930), and reaches into the gap above the
                        // background tile.
                        stickerWithLocationAndSize.Add((new Bitmap(request.Stickers[i]), new Point(395, 755), new Size(190, 190)));
                        stickerWithLocationAndSize.Add((new Bitmap(request.Stickers[i]), new Point(999, 755), new Size(190, 190)));
                    };
                }

                using (var output = new Bitmap(1200, 1800))
                {
                    using (var g = Graphics.FromImage(output))
                    {
                        // Unlike most layouts, no full-sheet background is drawn here, only the
                        // optional colour fill behind the tiles.
                        if (!string.IsNullOrEmpty(request.Color))
                        {
                            var color = ColorTranslator.FromHtml(request.Color);
                            g.Clear(color);
                        }

                        foreach (var image in imagesWithLocationAndSize)
                        {
                            using (var imageScale = ScaleByWidth(image.image, image.size.Width))
                            using (var bmp = CropCenter(imageScale, image.size.Width, image.size.Height))
                            {
                                g.DrawImage(bmp, new Rectangle(image.location, image.size));
                            }
                            // Here the frame is drawn after the cropped bitmap has been disposed,
                            // because it only needs the rectangle.
                            using (var pen = new Pen(Color.Black, 5))
                            {
                                g.DrawRectangle(pen, new Rectangle(image.location, image.size));
                            }
                            image.image.Dispose();
                        }

                        foreach (var image in filmImageWithLocationAndSize)
                        {
                            using (var bmp = new Bitmap(image.image))
                            {
                                g.DrawImage(bmp, new Rectangle(image.location, image.size));
                            }
                            image.image.Dispose();
                        }

                        foreach (var image in qrWithLocationAndSize)
                        {
                            using (var bmp = new Bitmap(image.image))
                            {
                                g.DrawImage(bmp, new Rectangle(image.location, image.size));
                            }
                            image.image.Dispose();
                        }

                        foreach (var image in stickerWithLocationAndSize)
                        {
                            using (var bmp = new Bitmap(image.image))
                            {
                                g.DrawImage(bmp, new Rectangle(image.location, image.size));
                            }
                            image.image.Dispose();
                        }

                        // Translating and then drawing at minus half the size centres the date on
                        // its stored point without any rotation. ResetTransform stops the
                        // translation from adding onto the next string's. The centres at x 300 and
                        // 900 are the middles of the two 600 px columns.
                        foreach (var tuple in textWithLocationAndFont)
                        {
                            var textSize = g.MeasureString(tuple.text, tuple.font);
                            g.TranslateTransform(tuple.location.X, tuple.location.Y);
                            g.DrawString(tuple.text, tuple.font, tuple.brush, new PointF(-textSize.Width / 2, -textSize.Height / 2));
                            g.ResetTransform();
                        }
                    }

                    imagesWithLocationAndSize.Clear();
                    filmImageWithLocationAndSize.Clear();
                    qrWithLocationAndSize.Clear();
                    stickerWithLocationAndSize.Clear();
                    fileNames.Clear();

                    return new ImageProcessResponse()
                    {
                        Success = true,
                        Image = (Bitmap)output.Clone(),
                        QR = request.IsPreview ? null : GenerateQRCode(request.FilePath, 130, 130),
                        Message = "Image processed successfully"
                    };
                }
            }
            catch (Exception error)
            {
                return new ImageProcessResponse()
                {
                    Success = false,
                    Image = null,
                    Message = "An error occurred: " + error.Message
                };
            }
        }

        /// <summary>
        /// A single-copy layout: one 1080×1050 photo across the top and two 525×480 photos side by
        /// side beneath it. There is one film image, one QR code and one date, centred at x 600. Up
        /// to three stickers are placed once each.
        /// </summary>
        [LogAspect]
        public static ImageProcessResponse Cinedate(ImageProcessRequest request)
        {
            try
            {
                var baseName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "General", "captured_");
                var fileNames = new List<string>();
                fileNames.AddRange(request.Captureds);

                var count = request.Captureds.Count + 1;
                while (fileNames.Count < 3)
                {
                    var pathNew = $"{baseName}{count}.jpg";
                    fileNames.Add(pathNew);
                    count++;
                }

                List<(Bitmap image, Point location, Size size)> imagesWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>();
                // Each capture is opened, copied and released in its own block, so at most one
                // source file is open at a time.
                using (var image1 = new Bitmap(fileNames[0]))
                {
                    // The top tile spans x 60 to 1140 and y 60 to 1110. The lower pair starts 30
                    // px below it at y 1140 and ends at 1620.
                    imagesWithLocationAndSize.Add((new Bitmap(image1), new Point(60, 60), new Size(1080, 1050)));
                }
                using (var image2 = new Bitmap(fileNames[1]))
                {
                    // The second tile ends at x 585 and the third starts at 615, leaving a 30 px
                    // gap. The third ends at 1140, in line with the top tile's right edge.
                    imagesWithLocationAndSize.Add((new Bitmap(image2), new Point(60, 1140), new Size(525, 480)));
                }
                using (var image3 = new Bitmap(fileNames[2]))
                {
                    imagesWithLocationAndSize.Add((new Bitmap(image3), new Point(615, 1140), new Size(525, 480)));
                }

                List<(Bitmap image, Point location, Size size)> filmImageWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>();
                if (!request.IsPreview) filmImageWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>
                {
                    (new Bitmap(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "General", "cinefoto.png")), new Point(60, 1638), new Size(91, 91))
                };

                List<(Bitmap image, Point location, Size size)> qrWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>();
                // The single QR square spans x 1030 to 1160 and y 1638 to 1768, in the
                // bottom-right corner of the band below the photos.
                if (!request.IsPreview) qrWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>
                {
                    (GenerateQRCode(request.FilePath, 130, 130), new Point(1030, 1638), new Size(130, 130))
                };

                PrivateFontCollection collection = new PrivateFontCollection();
                collection.AddFontFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Fonts", "PermanentMarker-Regular.ttf"));
                Font arial = new Font(collection.Families[0], 36);

                List<(string text, PointF location, Font font, Brush brush)> textWithLocationAndFont = new List<(string text, PointF location, Font font, Brush brush)>();
                // A single date centred at x 600, the middle of the sheet, between the film image
                // on the left and the QR code on the right.
                if (!request.IsPreview) textWithLocationAndFont = new List<(string text, PointF location, Font font, Brush brush)>()
                {
                    (DateTime.Now.ToShortDateString(), new PointF(600f, 1683f), arial, string.IsNullOrEmpty(request.Color) ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(request.Foreground)))
                };

                List<(Bitmap image, Point location, Size size)> stickerWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>();
                // The first sticker sits at the top-right corner of the large photo. The second
                // sits over the top-left corner of the lower-left photo. The third sits near the
                // lower-right corner of the lower-right photo. Each is placed once.
                for (int i = 0; i < request.Stickers.Count; i++)
                {
                    if (i == 0)
                    {
                        stickerWithLocationAndSize.Add((new Bitmap(request.Stickers[i]), new Point(980, 34), new Size(190, 190)));
                    }
                    if (i == 1)
                    {
                        stickerWithLocationAndSize.Add((new Bitmap(request.Stickers[i]), new Point(35, 1125), new Size(190, 190)));
                    };
                    if (i == 2)
                    {
                        stickerWithLocationAndSize.Add((new Bitmap(request.Stickers[i]), new Point(980, 1430), new Size(190, 190)));
                    };
                }

                // The painting order matches Photoroll: colour, stretched background, framed
                // photos, film image, QR code, stickers, then centred text.
                using (var output = new Bitmap(1200, 1800))
                {
                    using (var g = Graphics.FromImage(output))
                    {
                        if (!string.IsNullOrEmpty(request.Color))
                        {
                            var color = ColorTranslator.FromHtml(request.Color);
                            g.Clear(color);
                        }
                        if (!string.IsNullOrEmpty(request.Background))
                        {
                            using (var backgroundImage = new Bitmap(request.Background))
                            {
                                g.DrawImage(backgroundImage, 0, 0, 1200, 1800);
                            }
                        }

                        foreach (var image in imagesWithLocationAndSize)
                        {
                            using (var imageScale = ScaleByWidth(image.image, image.size.Width))
                            using (var bmp = CropCenter(imageScale, image.size.Width, image.size.Height))
                            {
                                g.DrawImage(bmp, new Rectangle(image.location, image.size));
                            }
                            using (var pen = new Pen(Color.Black, 5))
                            {
                                g.DrawRectangle(pen, new Rectangle(image.location, image.size));
                            }
                            image.image.Dispose();
                        }

                        foreach (var image in filmImageWithLocationAndSize)
                        {
                            using (var bmp = new Bitmap(image.image))
                            {
                                g.DrawImage(bmp, new Rectangle(image.location, image.size));
                            }
                            image.image.Dispose();
                        }

                        foreach (var image in qrWithLocationAndSize)
                        {
                            using (var bmp = new Bitmap(image.image))
                            {
                                g.DrawImage(bmp, new Rectangle(image.location, image.size));
                            }
                            image.image.Dispose();
                        }

                        foreach (var image in stickerWithLocationAndSize)
                        {
                            using (var bmp = new Bitmap(image.image))
                            {
                                g.DrawImage(bmp, new Rectangle(image.location, image.size));
                            }
                            image.image.Dispose();
                        }

                        foreach (var tuple in textWithLocationAndFont)
                        {
                            var textSize = g.MeasureString(tuple.text, tuple.font);
                            g.TranslateTransform(tuple.location.X, tuple.location.Y);
                            g.DrawString(tuple.text, tuple.font, tuple.brush, new PointF(-textSize.Width / 2, -textSize.Height / 2));
                            g.ResetTransform();
                        }
                    }

                    imagesWithLocationAndSize.Clear();
                    filmImageWithLocationAndSize.Clear();
                    qrWithLocationAndSize.Clear();
                    stickerWithLocationAndSize.Clear();
                    fileNames.Clear();

                    return new ImageProcessResponse()
                    {
                        Success = true,
                        Image = (Bitmap)output.Clone(),
                        QR = request.IsPreview ? null : GenerateQRCode(request.FilePath, 130, 130),
                        Message = "Image processed successfully"
                    };
                }
            }
            catch (Exception error)
            {
                return new ImageProcessResponse()
                {
                    Success = false,
                    Image = null,
                    Message = "An error occurred: " + error.Message
                };
            }
        }

        /// <summary>
        /// Draws six 470×470 photos (three captures, each used twice), each turned a quarter-turn,
        /// over a full-sheet film frame image from Resources/Images/Retrofilm, and tints them sepia
        /// outside preview. It uses a different bundled font at 28 points, 110 px QR codes in the
        /// top-left corner of each half, and 75 px film images. The film images, stickers and date
        /// are rotated 270 degrees like the photos.
        /// </summary>
        [LogAspect]
        public static ImageProcessResponse Retrofilm(ImageProcessRequest request)
        {
            try
            {
                var baseName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "General", "captured_");
                var fileNames = new List<string>();
                fileNames.AddRange(request.Captureds);

                var count = request.Captureds.Count + 1;
                while (fileNames.Count < 3)
                {
                    var pathNew = $"{baseName}{count}.jpg";
                    fileNames.Add(pathNew);
                    count++;
                }

                List<(Bitmap image, Point location, Size size)> imagesWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>();
                // Preview mode takes a plain copy. Otherwise MakeSepia returns a new tinted bitmap
                // of the same size. Either way the tuple owns a bitmap that does not depend on the
                // file, which this using block then releases.
                using (var image1 = new Bitmap(fileNames[0]))
                {
                    imagesWithLocationAndSize.Add((request.IsPreview ? new Bitmap(image1) : MakeSepia(image1), new Point(95, 105), new Size(470, 470)));
                }
                using (var image2 = new Bitmap(fileNames[1]))
                {
                    imagesWithLocationAndSize.Add((request.IsPreview ? new Bitmap(image2) : MakeSepia(image2), new Point(95, 665), new Size(470, 470)));
                }
                using (var image3 = new Bitmap(fileNames[2]))
                {
                    imagesWithLocationAndSize.Add((request.IsPreview ? new Bitmap(image3) : MakeSepia(image3), new Point(95, 1225), new Size(470, 470)));
                }
                // The right-hand column opens each file again instead of reusing the left-hand
                // bitmap, so every capture is read from disk twice.
                using (var image4 = new Bitmap(fileNames[0]))
                {
                    imagesWithLocationAndSize.Add((request.IsPreview ? new Bitmap(image4) : MakeSepia(image4), new Point(695, 105), new Size(470, 470)));
                }
                using (var image5 = new Bitmap(fileNames[1]))
                {
                    imagesWithLocationAndSize.Add((request.IsPreview ? new Bitmap(image5) : MakeSepia(image5), new Point(695, 665), new Size(470, 470)));
                }
                using (var image6 = new Bitmap(fileNames[2]))
                {
                    imagesWithLocationAndSize.Add((request.IsPreview ? new Bitmap(image6) : MakeSepia(image6), new Point(695, 1225), new Size(470, 470)));
                }

                List<(Bitmap image, Point location, Size size)> filmImageWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>();
                // The film images at x 13 and 613 are 600 px apart, one per half, near the
                // bottom-left corner.
                if (!request.IsPreview) filmImageWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>
                {
                    (new Bitmap(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "General", "cinefoto.png")), new Point(13, 1620), new Size(75, 75)),
                    (new Bitmap(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "General", "cinefoto.png")), new Point(613, 1620), new Size(75, 75))
                };

                List<(Bitmap image, Point location, Size size)> qrWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>();
                // The QR codes at (0, 0) and (600, 0) fill the top-left corner of each half. They
                // are generated at 110 px here, while the response's QR further down is still 130
                // px.
                if (!request.IsPreview) qrWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>
                {
                    (GenerateQRCode(request.FilePath, 110, 110), new Point(0, 0), new Size(110, 110)),
                    (GenerateQRCode(request.FilePath, 110, 110), new Point(600, 0), new Size(110, 110))
                };

                // This layout loads a different bundled font file and uses 28 points instead of
                // 36.
                PrivateFontCollection collection = new PrivateFontCollection();
                collection.AddFontFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Fonts", "Ubuntu-Regular.ttf"));
                Font arial = new Font(collection.Families[0], 28);

                List<(string text, PointF location, Font font, Brush brush)> textWithLocationAndFont = new List<(string text, PointF location, Font font, Brush brush)>();
                // Both dates sit at y 1430, in the left margin of each half. The photos start at x
                // 95 and 695, so the centres at x 57 and 648 lie in the margin to the left of each
                // column, and the 270-degree rotation runs the text up the sheet.
                if (!request.IsPreview) textWithLocationAndFont = new List<(string text, PointF location, Font font, Brush brush)>()
                {
                    (DateTime.Now.ToShortDateString(), new PointF(57f, 1430f), arial, string.IsNullOrEmpty(request.Color) ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(request.Foreground))),
                    (DateTime.Now.ToShortDateString(), new PointF(648f, 1430f), arial, string.IsNullOrEmpty(request.Color) ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(request.Foreground))),
                };

                List<(Bitmap image, Point location, Size size)> stickerWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>();
                for (int i = 0; i < request.Stickers.Count; i++)
                {
                    if (i == 0)
                    {
                        // The first sticker spans x 395 to 585 and y 55 to 245, over the top-right
                        // corner of the first photo (95 to 565, 105 to 575). The right column
                        // repeats it 600 px over.
                        stickerWithLocationAndSize.Add((new Bitmap(request.Stickers[i]), new Point(395, 55), new Size(190, 190)));
                        stickerWithLocationAndSize.Add((new Bitmap(request.Stickers[i]), new Point(995, 55), new Size(190, 190)));
                    }
                    if (i == 1)
                    {
                        stickerWithLocationAndSize.Add((new Bitmap(request.Stickers[i]), new Point(395, 610), new Size(190, 190)));
                        stickerWithLocationAndSize.Add((new Bitmap(request.Stickers[i]), new Point(995, 610), new Size(190, 190)));
                    };
                    if (i == 2)
                    {
                        stickerWithLocationAndSize.Add((new Bitmap(request.Stickers[i]), new Point(395, 1200), new Size(190, 190)));
                        stickerWithLocationAndSize.Add((new Bitmap(request.Stickers[i]), new Point(995, 1200), new Size(190, 190)));
                    };
                }

                using (var output = new Bitmap(1200, 1800))
                {
                    using (var g = Graphics.FromImage(output))
                    {
                        if (!string.IsNullOrEmpty(request.Color))
                        {
                            var color = ColorTranslator.FromHtml(request.Color);
                            g.Clear(color);
                        }
                        if (!string.IsNullOrEmpty(request.Background))
                        {
                            using (var backgroundImage = new Bitmap(request.Background))
                            {
                                g.DrawImage(backgroundImage, 0, 0, 1200, 1800);
                            }
                        }
                        // The frame image is stretched over the whole sheet after the colour and
                        // background and before the photos. Photos cover it where they lie, and it
                        // covers the background wherever its own pixels are opaque.
                        using (var filmImage = new Bitmap(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "Retrofilm", "film.png")))
                        {
                            g.DrawImage(filmImage, 0, 0, 1200, 1800);
                        }

                        // The tiles are square, so swapping width and height for the rotated size
                        // leaves 470×470 unchanged. The code matches Polacard's steps for
                        // non-square tiles.
                        foreach (var image in imagesWithLocationAndSize)
                        {
                            using (var imageScale = ScaleByWidth(image.image, image.size.Width))
                            using (var bmp = CropCenter(imageScale, image.size.Width, image.size.Height))
                            {
                                // The quarter-turn is applied to the sepia or plain copy after
                                // cropping, so the crop always works on the image's original
                                // orientation.
                                bmp.RotateFlip(RotateFlipType.Rotate270FlipNone);
                                var size = new Size(image.size.Height, image.size.Width);
                                g.DrawImage(bmp, new Rectangle(image.location, size));
                                using (var pen = new Pen(Color.Black, 5))
                                {
                                    g.DrawRectangle(pen, new Rectangle(image.location, size));
                                }
                            }
                            image.image.Dispose();
                        }

                        foreach (var image in filmImageWithLocationAndSize)
                        {
                            using (var bmp = new Bitmap(image.image))
                            {
                                bmp.RotateFlip(RotateFlipType.Rotate270FlipNone);
                                g.DrawImage(bmp, new Rectangle(image.location, image.size));
                            }
                            image.image.Dispose();
                        }

                        foreach (var image in qrWithLocationAndSize)
                        {
                            using (var bmp = new Bitmap(image.image))
                            {
                                g.DrawImage(bmp, new Rectangle(image.location, image.size));
                            }
                            image.image.Dispose();
                        }

                        foreach (var image in stickerWithLocationAndSize)
                        {
                            using (var bmp = new Bitmap(image.image))
                            {
                                bmp.RotateFlip(RotateFlipType.Rotate270FlipNone);
                                g.DrawImage(bmp, new Rectangle(image.location, image.size));
                            }
                            image.image.Dispose();
                        }

                        // Same rotate-about-a-point pattern as Polacard. Resetting after each
                        // string keeps the second date from inheriting the first date's
                        // translation and rotation.
                        foreach (var tuple in textWithLocationAndFont)
                        {
                            var textSize = g.MeasureString(tuple.text, tuple.font);
                            g.TranslateTransform(tuple.location.X, tuple.location.Y);
                            g.RotateTransform(270);
                            g.DrawString(tuple.text, tuple.font, tuple.brush, new PointF(-textSize.Width / 2, -textSize.Height / 2));
                            g.ResetTransform();
                        }
                    }

                    imagesWithLocationAndSize.Clear();
                    filmImageWithLocationAndSize.Clear();
                    qrWithLocationAndSize.Clear();
                    stickerWithLocationAndSize.Clear();
                    fileNames.Clear();

                    return new ImageProcessResponse()
                    {
                        Success = true,
                        Image = (Bitmap)output.Clone(),
                        QR = request.IsPreview ? null : GenerateQRCode(request.FilePath, 130, 130),
                        Message = "Image processed successfully"
                    };
                }
            }
            catch (Exception error)
            {
                return new ImageProcessResponse()
                {
                    Success = false,
                    Image = null,
                    Message = "An error occurred: " + error.Message
                };
            }
        }

        /// <summary>
        /// Builds the sheet from an SVG template. Three captures are cropped to their slot sizes
        /// (480×480, 1125×1005, 480×480), embedded as PNG data URIs, and the filled template is
        /// rasterized with SkiaSharp. That PNG is drawn at its own pixel size from the top-left of
        /// a GDI+ sheet over the optional colour and background, followed by film images, QR codes,
        /// stickers and dates. Photo positions come from the template, not from this method.
        /// </summary>
        [LogAspect]
        public static ImageProcessResponse Lovecard(ImageProcessRequest request)
        {
            try
            {
                var baseName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "General", "captured_");
                var fileNames = new List<string>();
                fileNames.AddRange(request.Captureds);

                var count = request.Captureds.Count + 1;
                while (fileNames.Count < 3)
                {
                    var pathNew = $"{baseName}{count}.jpg";
                    fileNames.Add(pathNew);
                    count++;
                }

                // Cropping happens before embedding, so each data URI carries only the pixels of
                // its slot. The template's own image elements decide the final placement and
                // scale.
                string capturedImageUriString1;
                using (var image1 = new Bitmap(fileNames[0]))
                using (var image1Scaled = ScaleByWidth(image1, 480))
                using (var image1Cropped = CropCenter(image1Scaled, 480, 480))
                {
                    capturedImageUriString1 = ConvertBitmapToBase64(image1Cropped);
                }

                string capturedImageUriString2;
                using (var image2 = new Bitmap(fileNames[1]))
                using (var image2Scaled = ScaleByWidth(image2, 1125))
                using (var image2Cropped = CropCenter(image2Scaled, 1125, 1005))
                {
                    capturedImageUriString2 = ConvertBitmapToBase64(image2Cropped);
                }

                string capturedImageUriString3;
                using (var image3 = new Bitmap(fileNames[2]))
                using (var image3Scaled = ScaleByWidth(image3, 480))
                using (var image3Cropped = CropCenter(image3Scaled, 480, 480))
                {
                    capturedImageUriString3 = ConvertBitmapToBase64(image3Cropped);
                }

                // The template is read fresh as UTF-8 text on every call, so edits to the file
                // take effect on the next call without a restart.
                var schemaPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "Lovecard", "Svg", "schema.svg");
                var svgContent = File.ReadAllText(schemaPath, Encoding.UTF8);

                // String.Replace substitutes every occurrence of a placeholder. A template without
                // a given placeholder is left unchanged for that photo, and no error is raised.
                svgContent = svgContent.Replace("{#captured1}", $"data:image/png;base64,{capturedImageUriString1}");
                svgContent = svgContent.Replace("{#captured2}", $"data:image/png;base64,{capturedImageUriString2}");
                svgContent = svgContent.Replace("{#captured3}", $"data:image/png;base64,{capturedImageUriString3}");

                // SKSvg loads from a stream, so the filled text is written into memoryStream
                // first. Disposing the writer also closes memoryStream, which is why loading
                // happens inside the writer's block.
                var svgLoader = new SKSvg();
                using (var memoryStream = new MemoryStream())
                {
                    using (var writer = new StreamWriter(memoryStream))
                    {
                        writer.Write(svgContent);
                        writer.Flush();
                        // Flush pushes the writer's buffered characters into memoryStream, and
                        // resetting Position rewinds it. Without both steps, Load would read from
                        // the end of the stream or miss buffered text.
                        memoryStream.Position = 0;
                        svgLoader.Load(memoryStream);
                    }
                }

                // The raster size is the picture's cull rectangle truncated to whole pixels, so a
                // 1200.6 px wide rectangle gives 1200 columns.
                var svgSize = svgLoader.Picture.CullRect;
                var svgSizeSK = new SKSize(svgSize.Width, svgSize.Height);
                var imageInfo = new SKImageInfo
                {
                    Width = (int)svgSizeSK.Width,
                    Height = (int)svgSizeSK.Height,
                    ColorType = SKColorType.Bgra8888,
                    AlphaType = SKAlphaType.Premul
                };

                // The surface uses premultiplied BGRA pixels, allocated at the template's size,
                // and is disposed at the end of the block after its snapshot has been encoded.
                using (var surface = SKSurface.Create(imageInfo))
                {
                    var canvas = surface.Canvas;
                    // Clearing to transparent lets the GDI+ colour fill and background show
                    // through wherever the template draws nothing.
                    canvas.Clear(SKColors.Transparent);
                    canvas.DrawPicture(svgLoader.Picture);

                    // This second memoryStream holds the encoded PNG. A GDI+ Bitmap built from a
                    // stream needs that stream to stay open while it is used, so the rest of the
                    // layout is nested inside this block.
                    using (var memoryStream = new MemoryStream())
                    {
                        using (SKImage snapshot = surface.Snapshot())
                        using (SKData data = snapshot.Encode(SKEncodedImageFormat.Png, 100))
                        {
                            data.SaveTo(memoryStream);
                        }

                        var imagesWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>();
                        // In this method the film images are stored in imagesWithLocationAndSize,
                        // because the photos themselves are part of the SVG raster.
                        if (!request.IsPreview) imagesWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>
                        {
                            (new Bitmap(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "General", "cinefoto.png")), new Point(40, 1670), new Size(90, 90)),
                            (new Bitmap(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "General", "cinefoto.png")), new Point(640, 1670), new Size(90, 90))
                        };

                        var qrWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>();
                        if (!request.IsPreview) qrWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>()
                        {
                            (GenerateQRCode(request.FilePath, 130, 130), new Point(455, 1650), new Size(130, 130)),
                            (GenerateQRCode(request.FilePath, 130, 130), new Point(1055, 1650), new Size(130, 130))
                        };

                        PrivateFontCollection collection = new PrivateFontCollection();
                        collection.AddFontFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Fonts", "PermanentMarker-Regular.ttf"));
                        Font arial = new Font(collection.Families[0], 36);

                        var textWithLocationAndFont = new List<(string text, PointF location, Font font, Brush brush)>();
                        if (!request.IsPreview) textWithLocationAndFont = new List<(string text, PointF location, Font font, Brush brush)>()
                        {
                            (DateTime.Now.ToShortDateString(), new PointF(304f, 1715f), arial, string.IsNullOrEmpty(request.Color) ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(request.Foreground))),
                            (DateTime.Now.ToShortDateString(), new PointF(900f, 1715f), arial, string.IsNullOrEmpty(request.Color) ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(request.Foreground)))
                        };

                        var stickerWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>();
                        for (var i = 0; i < request.Stickers.Count; i++)
                        {
                            if (i == 0)
                            {
                                stickerWithLocationAndSize.Add((new Bitmap(request.Stickers[i]), new Point(385, 30), new Size(190, 190)));
                                stickerWithLocationAndSize.Add((new Bitmap(request.Stickers[i]), new Point(985, 30), new Size(190, 190)));
                            }
                            if (i == 1)
                            {
                                stickerWithLocationAndSize.Add((new Bitmap(request.Stickers[i]), new Point(505, 605), new Size(190, 190)));
                            };
                            if (i == 2)
                            {
                                stickerWithLocationAndSize.Add((new Bitmap(request.Stickers[i]), new Point(65, 1280), new Size(190, 190)));
                                stickerWithLocationAndSize.Add((new Bitmap(request.Stickers[i]), new Point(665, 1280), new Size(190, 190)));
                            };
                        }

                        using (var output = new Bitmap(1200, 1800))
                        {
                            using (var g = Graphics.FromImage(output))
                            {
                                if (!string.IsNullOrEmpty(request.Color))
                                {
                                    var color = ColorTranslator.FromHtml(request.Color);
                                    g.Clear(color);
                                }
                                if (!string.IsNullOrEmpty(request.Background))
                                {
                                    using (var backgroundImage = new Bitmap(request.Background))
                                    {
                                        g.DrawImage(backgroundImage, 0, 0, 1200, 1800);
                                    }
                                }

                                // The SVG raster is drawn only when encoding produced bytes.
                                // Otherwise the sheet keeps just its colour and background under
                                // the later layers.
                                if (memoryStream != null && memoryStream.Length > 0)
                                {
                                    using (var imageSvg = new Bitmap(memoryStream))
                                    {
                                        // The raster is drawn at its own width and height from the
                                        // top-left, not stretched to 1200×1800. A template whose
                                        // size differs from the sheet therefore leaves an edge
                                        // uncovered, or is cut off at the sheet's bounds.
                                        g.DrawImage(imageSvg, new Rectangle(new Point(0, 0), new Size(imageSvg.Width, imageSvg.Height)));
                                    }
                                }


                                foreach (var image in imagesWithLocationAndSize)
                                {
                                    using (var bmp = new Bitmap(image.image))
                                    {
                                        g.DrawImage(bmp, new Rectangle(image.location, image.size));
                                    }
                                    image.image.Dispose();
                                }

                                foreach (var image in qrWithLocationAndSize)
                                {
                                    using (var bmp = new Bitmap(image.image))
                                    {
                                        g.DrawImage(bmp, new Rectangle(image.location, image.size));
                                    }
                                    image.image.Dispose();
                                }

                                foreach (var image in stickerWithLocationAndSize)
                                {
                                    using (var bmp = new Bitmap(image.image))
                                    {
                                        g.DrawImage(bmp, new Rectangle(image.location, image.size));
                                    }
                                    image.image.Dispose();
                                }

                                foreach (var tuple in textWithLocationAndFont)
                                {
                                    var textSize = g.MeasureString(tuple.text, tuple.font);
                                    g.TranslateTransform(tuple.location.X, tuple.location.Y);
                                    g.DrawString(tuple.text, tuple.font, tuple.brush, new PointF(-textSize.Width / 2, -textSize.Height / 2));
                                    g.ResetTransform();
                                }
                            }

                            // Only three lists exist in this method. The film images share
                            // imagesWithLocationAndSize, so there is no separate film list to
                            // clear.
                            imagesWithLocationAndSize.Clear();
                            qrWithLocationAndSize.Clear();
                            stickerWithLocationAndSize.Clear();
                            fileNames.Clear();

                            // The response is built inside the nested blocks so that output can be
                            // cloned before the surface, stream and bitmap are disposed.
                            return new ImageProcessResponse()
                            {
                                Success = true,
                                Image = (Bitmap)output.Clone(),
                                QR = request.IsPreview ? null : GenerateQRCode(request.FilePath, 130, 130),
                                Message = "Image processed successfully"
                            };
                        }
                    }
                }
            }
            catch (Exception error)
            {
                return new ImageProcessResponse()
                {
                    Success = false,
                    Image = null,
                    Message = "An error occurred: " + error.Message
                };
            }
        }

        /// <summary>
        /// Same SVG route as Lovecard, with four captures cropped to 600×600, 475×570, 472×567 and
        /// 642×790, and a single film image, QR code and date. Up to four stickers are placed once
        /// each. The template decides where the photos land.
        /// </summary>
        [LogAspect]
        public static ImageProcessResponse Postcard(ImageProcessRequest request)
        {
            try
            {
                var baseName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "General", "captured_");
                var fileNames = new List<string>();
                fileNames.AddRange(request.Captureds);

                var count = request.Captureds.Count + 1;
                // Four paths are required. With two captures supplied, the loop appends
                // captured_3.jpg and captured_4.jpg.
                while (fileNames.Count < 4)
                {
                    var pathNew = $"{baseName}{count}.jpg";
                    fileNames.Add(pathNew);
                    count++;
                }

                string capturedImageUriString1;
                using (var image1 = new Bitmap(fileNames[0]))
                using (var image1Scaled = ScaleByWidth(image1, 600))
                using (var image1Cropped = CropCenter(image1Scaled, 600, 600))
                {
                    capturedImageUriString1 = ConvertBitmapToBase64(image1Cropped);
                }

                string capturedImageUriString2;
                // The target sizes are slot sizes in the template's pixels. Each is cropped
                // exactly, so a differently sized slot in the SVG rescales the embedded image.
                using (var image2 = new Bitmap(fileNames[1]))
                using (var image2Scaled = ScaleByWidth(image2, 475))
                using (var image2Cropped = CropCenter(image2Scaled, 475, 570))
                {
                    capturedImageUriString2 = ConvertBitmapToBase64(image2Cropped);
                }

                string capturedImageUriString3;
                // Example: a 1080×1920 portrait scaled to width 472 becomes 472×839, and a 567 px
                // crop gives offsetY (839 − 567) / 2 = 136, keeping rows 136 to 702.
                using (var image3 = new Bitmap(fileNames[2]))
                using (var image3Scaled = ScaleByWidth(image3, 472))
                using (var image3Cropped = CropCenter(image3Scaled, 472, 567))
                {
                    capturedImageUriString3 = ConvertBitmapToBase64(image3Cropped);
                }

                string capturedImageUriString4;
                // The fourth slot is the largest of the four, so the capture is scaled to 642 px
                // wide before a 790 px tall centre crop.
                using (var image4 = new Bitmap(fileNames[3]))
                using (var image4Scaled = ScaleByWidth(image4, 642))
                using (var image4Cropped = CropCenter(image4Scaled, 642, 790))
                {
                    capturedImageUriString4 = ConvertBitmapToBase64(image4Cropped);
                }

                var schemaPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "Postcard", "Svg", "schema.svg");
                var svgContent = File.ReadAllText(schemaPath, Encoding.UTF8);

                svgContent = svgContent.Replace("{#captured1}", $"data:image/png;base64,{capturedImageUriString1}");
                svgContent = svgContent.Replace("{#captured2}", $"data:image/png;base64,{capturedImageUriString2}");
                svgContent = svgContent.Replace("{#captured3}", $"data:image/png;base64,{capturedImageUriString3}");
                // Four placeholders are replaced. Any further placeholder in the template keeps
                // its literal text.
                svgContent = svgContent.Replace("{#captured4}", $"data:image/png;base64,{capturedImageUriString4}");

                var svgLoader = new SKSvg();
                using (var memoryStream = new MemoryStream())
                {
                    using (var writer = new StreamWriter(memoryStream))
                    {
                        writer.Write(svgContent);
                        writer.Flush();
                        memoryStream.Position = 0;
                        svgLoader.Load(memoryStream);
                    }
                }

                var svgSize = svgLoader.Picture.CullRect;
                var svgSizeSK = new SKSize(svgSize.Width, svgSize.Height);
                var imageInfo = new SKImageInfo
                {
                    Width = (int)svgSizeSK.Width,
                    Height = (int)svgSizeSK.Height,
                    ColorType = SKColorType.Bgra8888,
                    AlphaType = SKAlphaType.Premul
                };

                using (var surface = SKSurface.Create(imageInfo))
                {
                    var canvas = surface.Canvas;
                    canvas.Clear(SKColors.Transparent);
                    canvas.DrawPicture(svgLoader.Picture);

                    using (var memoryStream = new MemoryStream())
                    {
                        using (SKImage snapshot = surface.Snapshot())
                        using (SKData data = snapshot.Encode(SKEncodedImageFormat.Png, 100))
                        {
                            data.SaveTo(memoryStream);
                        }

                        var imagesWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>();
                        // One film image at the bottom-left. The QR code is at the bottom-right,
                        // with its square spanning x 1030 to 1160.
                        if (!request.IsPreview) imagesWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>
                        {
                            (new Bitmap(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "General", "cinefoto.png")), new Point(60, 1670), new Size(90, 90))
                        };

                        var qrWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>();
                        if (!request.IsPreview) qrWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>()
                        {
                            (GenerateQRCode(request.FilePath, 130, 130), new Point(1030, 1638), new Size(130, 130))
                        };

                        PrivateFontCollection collection = new PrivateFontCollection();
                        collection.AddFontFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Fonts", "PermanentMarker-Regular.ttf"));
                        Font arial = new Font(collection.Families[0], 36);

                        var textWithLocationAndFont = new List<(string text, PointF location, Font font, Brush brush)>();
                        if (!request.IsPreview) textWithLocationAndFont = new List<(string text, PointF location, Font font, Brush brush)>()
                        {
                            (DateTime.Now.ToShortDateString(), new PointF(300f, 1715f), arial, string.IsNullOrEmpty(request.Color) ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(request.Foreground))),
                        };

                        // Each of the first four stickers is placed once at its own position. A
                        // fifth or later sticker is never opened.
                        var stickerWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>();
                        for (var i = 0; i < request.Stickers.Count; i++)
                        {
                            if (i == 0)
                            {
                                stickerWithLocationAndSize.Add((new Bitmap(request.Stickers[i]), new Point(510, 75), new Size(190, 190)));
                            }
                            if (i == 1)
                            {
                                stickerWithLocationAndSize.Add((new Bitmap(request.Stickers[i]), new Point(975, 550), new Size(190, 190)));
                            };
                            if (i == 2)
                            {
                                stickerWithLocationAndSize.Add((new Bitmap(request.Stickers[i]), new Point(540, 800), new Size(190, 190)));
                            }
                            // The fourth sticker sits near the lower-left edge at y 1260 to 1450,
                            // over whatever the template draws there.
                            if (i == 3)
                            {
                                stickerWithLocationAndSize.Add((new Bitmap(request.Stickers[i]), new Point(45, 1260), new Size(190, 190)));
                            };
                        }

                        using (var output = new Bitmap(1200, 1800))
                        {
                            using (var g = Graphics.FromImage(output))
                            {
                                if (!string.IsNullOrEmpty(request.Color))
                                {
                                    var color = ColorTranslator.FromHtml(request.Color);
                                    g.Clear(color);
                                }
                                if (!string.IsNullOrEmpty(request.Background))
                                {
                                    using (var backgroundImage = new Bitmap(request.Background))
                                    {
                                        g.DrawImage(backgroundImage, 0, 0, 1200, 1800);
                                    }
                                }

                                // As in Lovecard, the template raster is drawn at its own pixel
                                // size from the top-left and only when the PNG stream is
                                // non-empty.
                                if (memoryStream != null && memoryStream.Length > 0)
                                {
                                    using (var imageSvg = new Bitmap(memoryStream))
                                    {
                                        g.DrawImage(imageSvg, new Rectangle(new Point(0, 0), new Size(imageSvg.Width, imageSvg.Height)));
                                    }
                                }


                                foreach (var image in imagesWithLocationAndSize)
                                {
                                    using (var bmp = new Bitmap(image.image))
                                    {
                                        g.DrawImage(bmp, new Rectangle(image.location, image.size));
                                    }
                                    image.image.Dispose();
                                }

                                foreach (var image in qrWithLocationAndSize)
                                {
                                    using (var bmp = new Bitmap(image.image))
                                    {
                                        g.DrawImage(bmp, new Rectangle(image.location, image.size));
                                    }
                                    image.image.Dispose();
                                }

                                foreach (var image in stickerWithLocationAndSize)
                                {
                                    using (var bmp = new Bitmap(image.image))
                                    {
                                        g.DrawImage(bmp, new Rectangle(image.location, image.size));
                                    }
                                    image.image.Dispose();
                                }

                                foreach (var tuple in textWithLocationAndFont)
                                {
                                    var textSize = g.MeasureString(tuple.text, tuple.font);
                                    g.TranslateTransform(tuple.location.X, tuple.location.Y);
                                    g.DrawString(tuple.text, tuple.font, tuple.brush, new PointF(-textSize.Width / 2, -textSize.Height / 2));
                                    g.ResetTransform();
                                }
                            }

                            // The film image list and the QR list were emptied of live bitmaps by
                            // the draw loops. Clearing just drops their references.
                            imagesWithLocationAndSize.Clear();
                            qrWithLocationAndSize.Clear();
                            stickerWithLocationAndSize.Clear();
                            fileNames.Clear();

                            return new ImageProcessResponse()
                            {
                                Success = true,
                                Image = (Bitmap)output.Clone(),
                                QR = request.IsPreview ? null : GenerateQRCode(request.FilePath, 130, 130),
                                Message = "Image processed successfully"
                            };
                        }
                    }
                }
            }
            catch (Exception error)
            {
                return new ImageProcessResponse()
                {
                    Success = false,
                    Image = null,
                    Message = "An error occurred: " + error.Message
                };
            }
        }

        /// <summary>
        /// SVG route with two 480×480 captures. It uses the same film image and QR positions as
        /// Lovecard, dates centred at x 300 and 900, and two large 350×350 stickers, one centred in
        /// each half.
        /// </summary>
        [LogAspect]
        public static ImageProcessResponse Bookmark(ImageProcessRequest request)
        {
            try
            {
                var baseName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "General", "captured_");
                var fileNames = new List<string>();
                fileNames.AddRange(request.Captureds);

                var count = request.Captureds.Count + 1;
                // Only two captures are needed. Extra entries in Captureds are accepted but
                // ignored.
                while (fileNames.Count < 2)
                {
                    var pathNew = $"{baseName}{count}.jpg";
                    fileNames.Add(pathNew);
                    count++;
                }

                // Both captures are cut to the same 480×480 square before being embedded into the
                // Bookmark template.
                string capturedImageUriString1;
                using (var image1 = new Bitmap(fileNames[0]))
                using (var image1Scaled = ScaleByWidth(image1, 480))
                using (var image1Cropped = CropCenter(image1Scaled, 480, 480))
                {
                    capturedImageUriString1 = ConvertBitmapToBase64(image1Cropped);
                }

                string capturedImageUriString2;
                using (var image2 = new Bitmap(fileNames[1]))
                using (var image2Scaled = ScaleByWidth(image2, 480))
                using (var image2Cropped = CropCenter(image2Scaled, 480, 480))
                {
                    capturedImageUriString2 = ConvertBitmapToBase64(image2Cropped);
                }

                var schemaPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "Bookmark", "Svg", "schema.svg");
                var svgContent = File.ReadAllText(schemaPath, Encoding.UTF8);

                svgContent = svgContent.Replace("{#captured1}", $"data:image/png;base64,{capturedImageUriString1}");
                svgContent = svgContent.Replace("{#captured2}", $"data:image/png;base64,{capturedImageUriString2}");

                var svgLoader = new SKSvg();
                using (var memoryStream = new MemoryStream())
                {
                    using (var writer = new StreamWriter(memoryStream))
                    {
                        writer.Write(svgContent);
                        writer.Flush();
                        memoryStream.Position = 0;
                        svgLoader.Load(memoryStream);
                    }
                }

                var svgSize = svgLoader.Picture.CullRect;
                var svgSizeSK = new SKSize(svgSize.Width, svgSize.Height);
                var imageInfo = new SKImageInfo
                {
                    Width = (int)svgSizeSK.Width,
                    Height = (int)svgSizeSK.Height,
                    ColorType = SKColorType.Bgra8888,
                    AlphaType = SKAlphaType.Premul
                };

                using (var surface = SKSurface.Create(imageInfo))
                {
                    var canvas = surface.Canvas;
                    canvas.Clear(SKColors.Transparent);
                    canvas.DrawPicture(svgLoader.Picture);

                    using (var memoryStream = new MemoryStream())
                    {
                        using (SKImage snapshot = surface.Snapshot())
                        using (SKData data = snapshot.Encode(SKEncodedImageFormat.Png, 100))
                        {
                            data.SaveTo(memoryStream);
                        }

                        var imagesWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>();
                        // Two film images at x 40 and 640, 600 px apart, one at the bottom-left of
                        // each half.
                        if (!request.IsPreview) imagesWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>
                        {
                            (new Bitmap(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "General", "cinefoto.png")), new Point(40, 1670), new Size(90, 90)),
                            (new Bitmap(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "General", "cinefoto.png")), new Point(640, 1670), new Size(90, 90))
                        };

                        var qrWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>();
                        if (!request.IsPreview) qrWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>()
                        {
                            (GenerateQRCode(request.FilePath, 130, 130), new Point(455, 1650), new Size(130, 130)),
                            (GenerateQRCode(request.FilePath, 130, 130), new Point(1055, 1650), new Size(130, 130))
                        };

                        PrivateFontCollection collection = new PrivateFontCollection();
                        collection.AddFontFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Fonts", "PermanentMarker-Regular.ttf"));
                        Font arial = new Font(collection.Families[0], 36);

                        var textWithLocationAndFont = new List<(string text, PointF location, Font font, Brush brush)>();
                        if (!request.IsPreview) textWithLocationAndFont = new List<(string text, PointF location, Font font, Brush brush)>()
                        {
                            (DateTime.Now.ToShortDateString(), new PointF(300f, 1715f), arial, string.IsNullOrEmpty(request.Color) ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(request.Foreground))),
                            (DateTime.Now.ToShortDateString(), new PointF(900f, 1715f), arial, string.IsNullOrEmpty(request.Color) ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(request.Foreground)))
                        };

                        var stickerWithLocationAndSize = new List<(Bitmap image, Point location, Size size)>();
                        // Stickers here are 350 px, almost twice the size used elsewhere, and each
                        // index maps to one half of the sheet.
                        for (var i = 0; i < request.Stickers.Count; i++)
                        {
                            if (i == 0)
                            {
                                // A 350 px square at x 125 has its centre at 125 + 175 = 300, the
                                // middle of the left half. The second, at x 725, is centred at
                                // 900.
                                stickerWithLocationAndSize.Add((new Bitmap(request.Stickers[i]), new Point(125, 655), new Size(350, 350)));
                            }
                            if (i == 1)
                            {
                                stickerWithLocationAndSize.Add((new Bitmap(request.Stickers[i]), new Point(725, 655), new Size(350, 350)));
                            };
                        }

                        using (var output = new Bitmap(1200, 1800))
                        {
                            using (var g = Graphics.FromImage(output))
                            {
                                if (!string.IsNullOrEmpty(request.Color))
                                {
                                    var color = ColorTranslator.FromHtml(request.Color);
                                    g.Clear(color);
                                }
                                if (!string.IsNullOrEmpty(request.Background))
                                {
                                    using (var backgroundImage = new Bitmap(request.Background))
                                    {
                                        g.DrawImage(backgroundImage, 0, 0, 1200, 1800);
                                    }
                                }

                                // The raster from the Bookmark template is drawn at its own size
                                // from the top-left, and the film images, QR codes, stickers and
                                // dates go on top of it.
                                if (memoryStream != null && memoryStream.Length > 0)
                                {
                                    using (var imageSvg = new Bitmap(memoryStream))
                                    {
                                        g.DrawImage(imageSvg, new Rectangle(new Point(0, 0), new Size(imageSvg.Width, imageSvg.Height)));
                                    }
                                }


                                foreach (var image in imagesWithLocationAndSize)
                                {
                                    using (var bmp = new Bitmap(image.image))
                                    {
                                        g.DrawImage(bmp, new Rectangle(image.location, image.size));
                                    }
                                    image.image.Dispose();
                                }

                                foreach (var image in qrWithLocationAndSize)
                                {
                                    using (var bmp = new Bitmap(image.image))
                                    {
                                        g.DrawImage(bmp, new Rectangle(image.location, image.size));
                                    }
                                    image.image.Dispose();
                                }

                                foreach (var image in stickerWithLocationAndSize)
                                {
                                    using (var bmp = new Bitmap(image.image))
                                    {
                                        g.DrawImage(bmp, new Rectangle(image.location, image.size));
                                    }
                                    image.image.Dispose();
                                }

                                foreach (var tuple in textWithLocationAndFont)
                                {
                                    var textSize = g.MeasureString(tuple.text, tuple.font);
                                    g.TranslateTransform(tuple.location.X, tuple.location.Y);
                                    g.DrawString(tuple.text, tuple.font, tuple.brush, new PointF(-textSize.Width / 2, -textSize.Height / 2));
                                    g.ResetTransform();
                                }
                            }

                            imagesWithLocationAndSize.Clear();
                            qrWithLocationAndSize.Clear();
                            stickerWithLocationAndSize.Clear();
                            fileNames.Clear();

                            // As in the other layouts, the response gets a clone of the sheet,
                            // plus a separate QR code outside preview mode.
                            return new ImageProcessResponse()
                            {
                                Success = true,
                                Image = (Bitmap)output.Clone(),
                                QR = request.IsPreview ? null : GenerateQRCode(request.FilePath, 130, 130),
                                Message = "Image processed successfully"
                            };
                        }
                    }
                }
            }
            catch (Exception error)
            {
                return new ImageProcessResponse()
                {
                    Success = false,
                    Image = null,
                    Message = "An error occurred: " + error.Message
                };
            }
        }

        /// <summary>
        /// Builds a QR code for a chat link to a phone number, with the message as its text
        /// parameter. It then rounds the corners and shrinks the code to 200×200 as a WPF
        /// BitmapImage. The phone is placed right after a literal plus sign, so a value that
        /// already starts with one produces two.
        /// </summary>
        [LogAspect]
        public static BitmapImage GenerateWhatsAppQR(string phone, string message)
        {
            // UrlEncode turns spaces into plus signs and escapes reserved characters, so an
            // ampersand or a question mark in the message cannot end the text parameter early.
            var encodedMessage = HttpUtility.UrlEncode(message);
            var whatsappUrl = $"https://wa.me/+{phone}?text={encodedMessage}";

            // ECC level Q lets a reader recover from roughly a quarter of the modules being
            // damaged. At 20 px per module with quiet zones on, the raw bitmap is large (a
            // 29-module code with a 4-module border on each side is 740 px), so the 100 px corner
            // radius applies at that scale before the resize.
            using (var qrGenerator = new QRCoder.QRCodeGenerator())
            using (var qrCodeData = qrGenerator.CreateQrCode(whatsappUrl, QRCoder.QRCodeGenerator.ECCLevel.Q))
            using (var qrCode = new QRCoder.QRCode(qrCodeData))
            using (var qrCodeBitmap = qrCode.GetGraphic(20, Color.Black, ColorTranslator.FromHtml("#FFF9D9"), true))
            {
                // The rounded and resized bitmaps are owned here and disposed after conversion.
                // The returned BitmapImage keeps its own decoded pixels.
                var qrCodeBitmapCornerRounded = MakeCornersRounded(qrCodeBitmap, 100);
                var qrCodeBitmapCrop = ResizeImage(qrCodeBitmapCornerRounded, 200, 200);
                var qrCodeBitmapImage = ConvertBitmapToBitmapImage(qrCodeBitmapCrop);
                qrCodeBitmapCrop.Dispose();
                qrCodeBitmapCornerRounded.Dispose();
                return qrCodeBitmapImage;
            }
        }

        /// <summary>
        /// Returns a new width × height bitmap cut from the middle of bmp, and the caller keeps
        /// ownership of bmp. Offsets use integer division, so an odd difference drops the extra
        /// pixel on the right or bottom: cropping a width of 481 to 480 gives offset 0. When bmp is
        /// smaller than the target in a dimension, the offset is negative and the source rectangle
        /// reaches past bmp's edges there.
        /// </summary>
        [LogAspect]
        private static Bitmap CropCenter(Bitmap bmp, int width, int height)
        {
            // Example: a 480×853 input cropped to 480×480 gives offsetX 0 and offsetY (853 − 480)
            // / 2 = 186.
            var offsetX = (bmp.Width - width) / 2;
            var offsetY = (bmp.Height - height) / 2;

            using (var croppedBitmap = new Bitmap(width, height))
            {
                using (var g = Graphics.FromImage(croppedBitmap))
                {
                    g.DrawImage(bmp, new Rectangle(0, 0, width, height), offsetX, offsetY, width, height, GraphicsUnit.Pixel);
                }

                // Clone copies the bitmap before the using block disposes croppedBitmap. The
                // caller owns the clone and must dispose it.
                return (Bitmap)croppedBitmap.Clone();
            }
        }

        /// <summary>
        /// Resizes to a fixed height while keeping the aspect ratio. No interpolation mode is set,
        /// unlike in ResizeImage.
        /// </summary>
        [LogAspect]
        private static Bitmap ScaleByHeight(Bitmap bmp, int height)
        {
            // The width is truncated toward zero. Example: 1920×1080 to height 480 gives 1920 ×
            // 0.444… = 853.3, which becomes 853 columns.
            var width = (int)(bmp.Width * ((float)height / bmp.Height));

            using (var scaledBitmap = new Bitmap(width, height))
            {
                using (var g = Graphics.FromImage(scaledBitmap))
                {
                    g.DrawImage(bmp, new Rectangle(0, 0, width, height));
                }
                return (Bitmap)scaledBitmap.Clone();
            }
        }

        /// <summary>
        /// Resizes to a fixed width while keeping the aspect ratio. Every layout method uses it
        /// before CropCenter, so the tile height comes from the crop, not from this step.
        /// </summary>
        [LogAspect]
        private static Bitmap ScaleByWidth(Bitmap bmp, int width)
        {
            // Example: 4000×3000 to width 480 gives 3000 × 0.12 = 360. A very wide, short source
            // can truncate to height 0, and new Bitmap(width, 0) then throws.
            var height = (int)(bmp.Height * ((float)width / bmp.Width));

            using (var scaledBitmap = new Bitmap(width, height))
            {
                using (var g = Graphics.FromImage(scaledBitmap))
                {
                    g.DrawImage(bmp, new Rectangle(0, 0, width, height));
                }
                return (Bitmap)scaledBitmap.Clone();
            }
        }

        /// <summary>
        /// Loads a file and returns a portrait-or-square copy. The clone lets the file be released
        /// when bmp is disposed.
        /// </summary>
        [LogAspect]
        private static Bitmap SetDimentation(string path)
        {
            using (var bmp = new Bitmap(path))
            {
                // Rotate90FlipNone turns a landscape image a quarter-turn clockwise. Square and
                // portrait images are returned unrotated.
                if (bmp.Width > bmp.Height) bmp.RotateFlip(RotateFlipType.Rotate90FlipNone);
                return (Bitmap)bmp.Clone();
            }
        }

        /// <summary>
        /// Returns a new bitmap of the same size with a sepia tone, and leaves original untouched
        /// and owned by the caller. Alpha passes through unchanged.
        /// </summary>
        [LogAspect]
        public static Bitmap MakeSepia(Bitmap original)
        {
            using (var sepiaBitmap = new Bitmap(original.Width, original.Height))
            {
                using (var g = Graphics.FromImage(sepiaBitmap))
                {
                    // GDI+ multiplies each pixel as a row vector by this matrix, so each column
                    // gives one output channel: new red = 0.393 R + 0.769 G + 0.189 B. Results
                    // above 1 are clamped. Mid-grey 0.5 becomes about 172, 153, 119 in bytes, and
                    // white clips to full red and green with blue near 239.
                    ColorMatrix matrix = new ColorMatrix(new float[][]
                    {
                        new float[] { 0.393f, 0.349f, 0.272f, 0, 0 },
                        new float[] { 0.769f, 0.686f, 0.534f, 0, 0 },
                        new float[] { 0.189f, 0.168f, 0.131f, 0, 0 },
                        new float[] { 0,      0,      0,      1, 0 },
                        new float[] { 0,      0,      0,      0, 1 }
                    });

                    using (var imgAttr = new ImageAttributes())
                    {
                        // The matrix applies only through this ImageAttributes. Drawing the full
                        // source rectangle into the same-sized destination keeps the mapping 1:1,
                        // with no scaling.
                        imgAttr.SetColorMatrix(matrix);
                        g.DrawImage(original, new Rectangle(0, 0, original.Width, original.Height), 0, 0, original.Width, original.Height, GraphicsUnit.Pixel, imgAttr);
                    }
                }

                return (Bitmap)sepiaBitmap.Clone();
            }
        }

        /// <summary>
        /// PNG-encodes the bitmap and returns plain base64 without a data-URI prefix, which the
        /// callers add.
        /// </summary>
        [LogAspect]
        private static string ConvertBitmapToBase64(Bitmap bitmap)
        {
            using (var ms = new MemoryStream())
            {
                bitmap.Save(ms, ImageFormat.Png);
                var byteArray = ms.ToArray();
                // Base64 turns every 3 bytes into 4 characters, so a 300,000-byte PNG becomes a
                // 400,000-character string inside the SVG text.
                var result = Convert.ToBase64String(byteArray);

                return result;
            }
        }

        /// <summary>
        /// Encodes a link made of a fixed base address and the file name from text, with the folder
        /// and extension removed. The QR bitmap and its rounded copy are disposed by the using
        /// chain, and only the resized result is returned, owned by the caller. Width and height
        /// are applied exactly, so unequal values stretch the code.
        /// </summary>
        [LogAspect]
        public static Bitmap GenerateQRCode(string text, int width, int height)
        {
            // Only the bare name is kept. Example: a path ending in shots\abc123.jpg contributes
            // abc123, so two files with the same name in different folders give the same link.
            var fileName = Path.GetFileNameWithoutExtension(text);
            var baseURL = "https://api.photobooth.example/images";
            var textFull = $"{baseURL}/{fileName}";

            using (var qrGenerator = new QRCoder.QRCodeGenerator())
            using (var qrCodeData = qrGenerator.CreateQrCode(textFull, QRCoder.QRCodeGenerator.ECCLevel.Q))
            using (var qrCode = new QRCoder.QRCode(qrCodeData))
            using (Bitmap qrCodeBitmap = qrCode.GetGraphic(20, Color.Black, ColorTranslator.FromHtml("#FFF9D9"), true))
            using (Bitmap qrCodeBitmapCornerRounded = MakeCornersRounded(qrCodeBitmap, 100))
            {
                // The resize runs while the rounded bitmap is still alive. The returned bitmap is
                // independent of both disposed intermediates.
                var qrCodeBitmapResized = ResizeImage(qrCodeBitmapCornerRounded, width, height);
                return qrCodeBitmapResized;
            }
        }

        /// <summary>
        /// Returns a copy of bitmap clipped to a rounded rectangle of the same size, with
        /// transparent corners. The caller keeps ownership of bitmap and must dispose the result.
        /// </summary>
        [LogAspect]
        public static Bitmap MakeCornersRounded(Bitmap bitmap, int cornerRadius)
        {
            using (var roundedBitmap = new Bitmap(bitmap.Width, bitmap.Height))
            {
                using (var graphics = Graphics.FromImage(roundedBitmap))
                {
                    graphics.Clear(Color.Transparent);
                    graphics.SmoothingMode = SmoothingMode.AntiAlias;

                    using (var path = new GraphicsPath())
                    {
                        // Four arcs of diameter 2 × cornerRadius trace the corners clockwise from
                        // the top-left, and CloseFigure joins them with straight edges. If a side
                        // is shorter than 2 × cornerRadius, the arcs overlap and the shape stops
                        // being a rounded rectangle.
                        path.AddArc(0, 0, cornerRadius * 2, cornerRadius * 2, 180, 90);
                        path.AddArc(bitmap.Width - cornerRadius * 2, 0, cornerRadius * 2, cornerRadius * 2, 270, 90);
                        path.AddArc(bitmap.Width - cornerRadius * 2, bitmap.Height - cornerRadius * 2, cornerRadius * 2, cornerRadius * 2, 0, 90);
                        path.AddArc(0, bitmap.Height - cornerRadius * 2, cornerRadius * 2, cornerRadius * 2, 90, 90);
                        path.CloseFigure();

                        // The TextureBrush tiles the source from the origin, so filling the path
                        // copies its pixels 1:1, and everything outside the path stays transparent
                        // from the earlier Clear. Anti-aliasing gives the curved edges partly
                        // transparent pixels.
                        using (var brush = new TextureBrush(bitmap))
                            graphics.FillPath(brush, path);
                    }
                }

                // Clone copies the result before the using block disposes roundedBitmap.
                return (Bitmap)roundedBitmap.Clone();
            }
        }

        /// <summary>
        /// Stretches the whole image to exactly width × height without keeping the aspect ratio.
        /// Example: a 740×740 QR bitmap becomes 130×130, a scale of about 0.176. The caller keeps
        /// ownership of image and receives a new bitmap.
        /// </summary>
        [LogAspect]
        private static Bitmap ResizeImage(Bitmap image, int width, int height)
        {
            using (var bmpTemp = new Bitmap(width, height))
            {
                using (var graphics = Graphics.FromImage(bmpTemp))
                {
                    graphics.SmoothingMode = SmoothingMode.HighQuality;
                    // High-quality bicubic sampling averages the many source pixels that fall into
                    // each output pixel when a large QR code is shrunk, instead of picking single
                    // pixels.
                    graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;

                    graphics.DrawImage(image, 0, 0, width, height);
                }

                return (Bitmap)bmpTemp.Clone();
            }
        }

        /// <summary>
        /// Round-trips the bitmap through PNG into a WPF BitmapImage. The stream is rewound before
        /// BeginInit so that decoding starts at the PNG header.
        /// </summary>
        [LogAspect]
        private static BitmapImage ConvertBitmapToBitmapImage(Bitmap bitmap)
        {
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                stream.Seek(0, SeekOrigin.Begin);
                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = stream;
                // OnLoad makes EndInit decode the whole image at once. That is what lets the
                // stream be disposed as soon as this method returns while the BitmapImage stays
                // usable.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();

                return bitmapImage;
            }
        }
    }
}
