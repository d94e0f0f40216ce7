/*
 * Tests ImageHandler's sheet-building layouts from start to finish. Each test writes solid-colour
 * photos and stickers with Work.Image, builds a request through Request, runs a layout and samples
 * pixels of the 1200 x 1800 result. Colours are compared with Work.Near because JPEG encoding and
 * scaling shift them slightly. The theory reaches every layout by its method name, so one table
 * covers each layout as preview and as print.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using RalveRel.Handlers;
using RalveRel.Models;
using Xunit;

namespace RalveRel.Tests
{
    public class ImageHandlerTests
    {
        /// <summary>
        /// Colour of the fallback image a layout uses when there are fewer photos than tiles; the
        /// two-photo Photoroll sheet's third row is checked against it.
        /// </summary>
        private static readonly Color Fallback = Color.FromArgb(220, 220, 220);

        /// <summary>
        /// Each call makes a new Guid file name for FilePath, so the preview and print runs never
        /// write to the same output file. A null sticker list becomes an empty one.
        /// </summary>
        private static ImageProcessRequest Request(bool preview, List<string> photos, List<string> stickers = null) => new ImageProcessRequest
        {
            Captureds = photos,
            Stickers = stickers ?? new List<string>(),
            Background = Work.Image("theme.png", Color.Yellow, 600, 900),
            FilePath = Work.Path("print", Guid.NewGuid() + ".jpg"),
            IsPreview = preview
        };

        [Fact]
        public void PhotorollFillsThreeRowsFromTwoPhotosAndTheShippedFallback()
        {
            var photos = new List<string> { Work.Image("red.png", Color.Red), Work.Image("green.jpg", Color.Lime) };

            ImageProcessResponse response = ImageHandler.Photoroll(Request(true, photos));

            Assert.True(response.Success, response.Message);
            // The theme image is 600 x 900, yet the sheet is 1200 x 1800, so the sheet size does
            // not follow the background's size.
            Assert.Equal(new Size(1200, 1800), response.Image.Size);
            // Rows at y 60, 600 and 1140, repeated in the right half.
            Assert.True(Work.Near(response.Image.GetPixel(300, 300), Color.Red));
            Assert.True(Work.Near(response.Image.GetPixel(300, 840), Color.Lime));
            // The third row has no photo of its own, so both halves show the fallback colour.
            Assert.True(Work.Near(response.Image.GetPixel(300, 1380), Fallback));
            Assert.True(Work.Near(response.Image.GetPixel(900, 1380), Fallback));
        }

        /// <summary>
        /// The points are sheet pixels, so each row holds only while that layout keeps its
        /// geometry. Moving a tile or a sticker place means updating its row here.
        /// </summary>
        public static IEnumerable<object[]> Layouts() => new[]
        {
            // layout, centre of the first photo's tile, centre of the first sticker's place
            new object[] { "Photoroll", new Point(300, 300), new Point(105, 462) },
            new object[] { "Polacard", new Point(450, 555), new Point(133, 133) },
            new object[] { "Filmark", new Point(300, 270), new Point(120, 115) },
            new object[] { "Cinedate", new Point(600, 585), new Point(1075, 129) },
            new object[] { "Retrofilm", new Point(330, 340), new Point(490, 150) },
            new object[] { "Lovecard", new Point(310, 310), new Point(480, 125) },
            new object[] { "Postcard", new Point(310, 390), new Point(605, 170) },
            new object[] { "Bookmark", new Point(300, 300), new Point(300, 830) },
        };

        /// <summary>
        /// Finds the layout by its exact method name and invokes it as a static method. With a
        /// misspelt name GetMethod returns null and the call fails. An exception thrown inside the
        /// layout arrives wrapped in TargetInvocationException.
        /// </summary>
        private static ImageProcessResponse Run(string layout, ImageProcessRequest request) =>
            (ImageProcessResponse)typeof(ImageHandler).GetMethod(layout).Invoke(null, new object[] { request });

        [Theory]
        [MemberData(nameof(Layouts))]
        public void EachLayoutBuildsItsSheetAsPreviewAndAsPrintWithTheQrOnlyOnThePrint(string layout, Point photo, Point sticker)
        {
            var photos = new List<string> { Work.Image("red.png", Color.Red) };
            // A 190 x 190 blue square, sampled at the first sticker place of each layout.
            var stickers = new List<string> { Work.Image("sticker.png", Color.Blue, 190, 190) };

            ImageProcessResponse preview = Run(layout, Request(true, photos, stickers));
            ImageProcessResponse print = Run(layout, Request(false, photos, stickers));

            Assert.True(preview.Success, preview.Message);
            Assert.True(print.Success, print.Message);
            Assert.Equal(new Size(1200, 1800), preview.Image.Size);
            Assert.Equal(new Size(1200, 1800), print.Image.Size);
            Assert.True(Work.Near(preview.Image.GetPixel(photo.X, photo.Y), Color.Red), layout + " photo " + preview.Image.GetPixel(photo.X, photo.Y));
            Assert.True(Work.Near(preview.Image.GetPixel(sticker.X, sticker.Y), Color.Blue), layout + " sticker " + preview.Image.GetPixel(sticker.X, sticker.Y));
            // Only the print run produces the 130 x 130 QR image; the preview run leaves it null.
            Assert.Null(preview.QR);
            Assert.Equal(new Size(130, 130), print.QR.Size);
        }

        [Fact]
        public void AMissingPhotoFileFailsTheLayoutWithItsMessage()
        {
            // This path names a file that is never created. Cinedate is expected to catch the
            // failure and report it in the response rather than throw.
            ImageProcessResponse response = ImageHandler.Cinedate(Request(true, new List<string> { Work.Path("missing.jpg") }));

            Assert.False(response.Success);
            Assert.Null(response.Image);
            Assert.StartsWith("An error occurred", response.Message);
        }
    }
}
