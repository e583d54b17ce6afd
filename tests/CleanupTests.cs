/*
 * Exercises the page-cleanup operations (deskew, rotate, binarize, noise removal, punch-hole
 * removal, crop and auto-crop) on TIFF and JPEG files and on MemoryStreams holding them. Each test
 * draws a synthetic page with System.Drawing, writes it through the ImageFiles helpers, runs an
 * operation, then reads the result back. It checks the result by size, bit depth, dark-pixel count
 * or sampled pixels. Skew is measured by TopBarAngle, which finds the first dark pixel in two
 * columns of the page's top bar.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using Evreria.Exceptions;
using Evreria.IPSLib;
using Xunit;

namespace Evreria.Tests
{
    public class CleanupTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for every test, so each test gets its own
        /// scratch folder.
        /// </summary>
        private readonly string mDir = ImageFiles.NewDir();

        /// <summary>
        /// Runs after each test and removes the folder recursively, together with every file the
        /// test wrote.
        /// </summary>
        public void Dispose() { Directory.Delete(mDir, true); }

        /// <summary>
        /// Because this method is named File, the bare name File resolves to it inside the class,
        /// so the static file API has to be written System.IO.File.
        /// </summary>
        private string File(string pName) { return Path.Combine(mDir, pName); }

        /// <summary>A text-like page: one long bar on top, then rows of word blocks; rotated by pAngle degrees.</summary>
        private static Bitmap TextPage(float pAngle)
        {
            // The canvas is 800x1000; TopBarAngle samples columns 200 and 600, which depend on
            // this width.
            Bitmap page = new Bitmap(800, 1000);
            using (Graphics g = Graphics.FromImage(page))
            {
                g.Clear(Color.White);
                // Translate to the centre (400,500), rotate, then translate back, so everything
                // drawn afterwards is turned about the page centre rather than the top-left
                // corner.
                g.TranslateTransform(400, 500);
                g.RotateTransform(pAngle);
                g.TranslateTransform(-400, -500);
                // The bar covers y 150–161 and x 100–699, so columns 200 and 600 both cross it
                // above any word block, which start at y 220.
                g.FillRectangle(Brushes.Black, 100, 150, 600, 12);
                // A fixed seed makes every call draw the same blocks, so a TextPage(0) drawn
                // separately has exactly the same dark-pixel count as the one the noise was added
                // to.
                Random random = new Random(7);
                // Rows start at 220, 260, … 820: sixteen rows of 14-pixel-high blocks.
                for (int y = 220; y < 850; y += 40)
                    for (int x = 100; x < 680; x += 0)
                    {
                        // Next's upper bound is exclusive, so widths run from 20 to 69. The x step
                        // is the width plus a 12-pixel gap, applied at the end of the body.
                        int w = random.Next(20, 70);
                        // The width is clipped at 700 − x so no block passes the bar's right end,
                        // for example x=660 and w=60 give a 40-pixel block ending at 700.
                        g.FillRectangle(Brushes.Black, x, y, Math.Min(w, 700 - x), 14);
                        x += w + 12;
                    }
            }
            // The caller receives the bitmap undisposed and owns it.
            return page;
        }

        /// <summary>The slope of the top edge of the first bar, in degrees, measured at two columns.</summary>
        private static double TopBarAngle(string pTiff)
        {
            // The TIFF is loaded through ImagXpress and converted to a Bitmap so GetPixel can be
            // used.
            using (Accusoft.ImagXpressSdk.ImageX image = Accusoft.ImagXpressSdk.ImageX.FromFile(new Accusoft.ImagXpressSdk.ImagXpress(), pTiff))
            using (Bitmap b = image.ToBitmap(true))
            {
                // Scans one column from the top and returns the first row darker than half
                // brightness. First throws if the column holds no dark pixel.
                Func<int, int> top = x => Enumerable.Range(0, b.Height).First(y => b.GetPixel(x, y).GetBrightness() < 0.5f);
                // For the 800-wide page these are columns 200 and 600, 400 pixels apart.
                int left = b.Width / 2 - 200, right = b.Width / 2 + 200;
                // Rise over run in image coordinates (y grows downward), converted to degrees, for
                // example a 21-pixel rise over 400 gives about 3.0°.
                return Math.Atan2(top(right) - top(left), right - left) * 180 / Math.PI;
            }
        }



        [Fact]
        public void DeskewStraightensATextPage()
        {
            // A 3° skewed page at 200 dpi, reused as the input for every deskew form below.
            string skewed = ImageFiles.Tiff(File("skewed.tif"), 200, true, TextPage(3));
            // Confirms the input really is skewed, so a flat result below can only come from
            // deskewing.
            Assert.InRange(Math.Abs(TopBarAngle(skewed)), 2.5, 3.5);

            double angle;
            string binary = File("binary.tif");
            // DeskewBinaryImage rewrites the file in place, so it works on a copy and leaves the
            // skewed original for the later cases.
            System.IO.File.Copy(skewed, binary);
            new ClsDeskew().DeskewBinaryImage(binary, 0.5, 0, Color.White, true, 80, out angle);
            // The reported angle matches the 3° drawn, within half a degree.
            Assert.InRange(Math.Abs(angle), 2.5, 3.5);
            Assert.InRange(TopBarAngle(binary), -0.5, 0.5);
            // The width stays at 800, so the straightened page keeps its original size.
            Assert.Equal(800, ImageFiles.ReadTiff(binary).Single().Width);

            string typed = File("typed.tif");
            System.IO.File.Copy(skewed, typed);
            // The typed entry point with "normal" must also straighten the page and leave a 1-bit
            // result.
            new ClsDeskew().Execute(typed, "normal", Color.White);
            Assert.InRange(TopBarAngle(typed), -0.5, 0.5);
            Assert.Equal(1, ImageFiles.ReadTiff(typed).Single().BitsPerPixel);

            using (MemoryStream stream = ImageFiles.Stream(skewed))
            {
                // The stream form writes its result back into the same MemoryStream, which is
                // saved to a file so TopBarAngle can load it.
                new ClsDeskew().Execute(stream, "preserve_crop", Color.White);
                System.IO.File.WriteAllBytes(File("stream.tif"), stream.ToArray());
            }
            Assert.InRange(TopBarAngle(File("stream.tif")), -0.5, 0.5);
            Assert.Equal(800, ImageFiles.ReadTiff(File("stream.tif")).Single().Width);

            using (MemoryStream stream = ImageFiles.Stream(skewed))
            {
                new ClsDeskew().DeskewBinaryImage(stream, 0.5, 0, Color.White, true, 80, out angle);
                System.IO.File.WriteAllBytes(File("stream2.tif"), stream.ToArray());
            }
            Assert.InRange(TopBarAngle(File("stream2.tif")), -0.5, 0.5);

            // An unrecognised type string fails, and the message is looked for anywhere in
            // ImageFiles.ErrorChain's text.
            Assert.Contains("Unknown deskew type", ImageFiles.ErrorChain(() => new ClsDeskew().Execute(File("typed.tif"), "sideways", Color.White)));
            string jpeg = ImageFiles.Jpeg(File("page.jpg"), TextPage(3), 200);
            // DeskewBinaryImage refuses JPEG input.
            Assert.Contains("Wrong image format", ImageFiles.ErrorChain(() => new ClsDeskew().DeskewBinaryImage(jpeg, 0.5, 0, Color.White, true, 80, out angle)));
        }

        [Fact]
        public void RotateTurnsThePage()
        {
            // A 400x200 page with a single 40x40 black square at x,y 10–49, so each turn can be
            // located by where the square ends up.
            Bitmap marked = new Bitmap(400, 200);
            using (Graphics g = Graphics.FromImage(marked))
            {
                g.Clear(Color.White);
                g.FillRectangle(Brushes.Black, 10, 10, 40, 40);
            }
            string page = ImageFiles.Tiff(File("page.tif"), 200, true, marked);

            new ClsRotate().Execute(page, 90, Color.White);
            ImageFiles.TiffPage quarter = ImageFiles.ReadTiff(page).Single();
            Assert.Equal(200, quarter.Width);
            Assert.Equal(400, quarter.Height);
            // 40 × 40 = 1600: a quarter turn moves the square's pixels without losing or adding
            // any.
            Assert.Equal(1600, quarter.DarkPixels);

            using (MemoryStream stream = ImageFiles.Stream(ImageFiles.Tiff(File("half.tif"), 200, true, marked)))
            {
                new ClsRotate().Execute(stream, 180, Color.White);
                System.IO.File.WriteAllBytes(File("half-out.tif"), stream.ToArray());
            }
            using (Accusoft.ImagXpressSdk.ImageX image = Accusoft.ImagXpressSdk.ImageX.FromFile(new Accusoft.ImagXpressSdk.ImagXpress(), File("half-out.tif")))
            using (Bitmap b = image.ToBitmap(true))
            {
                Assert.Equal(new Size(400, 200), b.Size);
                // A 180° turn carries the square to x 350–389, y 150–189, so (370,170) is dark and
                // the old spot (30,30) is white.
                Assert.True(b.GetPixel(370, 170).GetBrightness() < 0.5f);
                Assert.True(b.GetPixel(30, 30).GetBrightness() > 0.5f);
            }

            string odd = ImageFiles.Tiff(File("odd.tif"), 200, true, marked);
            new ClsRotate().Execute(odd, 30, Color.White, false);
            ImageFiles.TiffPage turned = ImageFiles.ReadTiff(odd).Single();
            // With the extra false argument the page grows to the turned bounding box: 400·cos30 +
            // 200·sin30 ≈ 446 wide, 400·sin30 + 200·cos30 ≈ 373 high.
            Assert.InRange(turned.Width, 444, 448);
            Assert.InRange(turned.Height, 372, 375);
            string padded = ImageFiles.Tiff(File("padded.tif"), 200, true, marked);
            // Without that argument, corners left bare by the 30° turn take the given colour, so
            // with black both far corners read dark.
            new ClsRotate().Execute(padded, 30, Color.Black);
            using (Accusoft.ImagXpressSdk.ImageX image = Accusoft.ImagXpressSdk.ImageX.FromFile(new Accusoft.ImagXpressSdk.ImagXpress(), padded))
            using (Bitmap b = image.ToBitmap(true))
                Assert.True(b.GetPixel(2, 2).GetBrightness() < 0.5f && b.GetPixel(b.Width - 3, b.Height - 3).GetBrightness() < 0.5f);

            // JPEGs are turned in their file and stream forms and saved as readable JPEGs.
            string jpeg = ImageFiles.Jpeg(File("page.jpg"), marked, 200);
            // JPEG files are turned too: 400x200 becomes 200x400.
            new ClsRotate().Execute(jpeg, 90, Color.White);
            using (Bitmap b = new Bitmap(jpeg))
                Assert.Equal(new Size(200, 400), b.Size);
            using (MemoryStream stream = ImageFiles.Stream(ImageFiles.Jpeg(File("stream.jpg"), marked, 200)))
            {
                new ClsRotate().Execute(stream, 180, Color.White, false);
                using (Bitmap b = new Bitmap(stream))
                    Assert.True(b.GetPixel(370, 170).GetBrightness() < 0.5f && b.GetPixel(30, 30).GetBrightness() > 0.5f);
            }

            // Each copy is turned by the angle in its name: 90, 180, 270, 360, then 0.
            string[] copies = new ClsRotate().Execute(ImageFiles.Tiff(File("copy.tif"), 200, true, marked), 5, 90, true, "copy", "TIFF", null, null);
            // Widths for 90, 180, 270, 360 and 0 degrees on a 400x200 page: 200, 400, 200, 400,
            // 400.
            Assert.Equal(new[] { 200, 400, 200, 400, 400 }, copies.Select(c => ImageFiles.ReadTiff(c).Single().Width));
            // A missing input file surfaces as "Rotation failed" in the error chain.
            Assert.Contains("Rotation failed", ImageFiles.ErrorChain(() => new ClsRotate().Execute(File("missing.tif"), 90, Color.White)));
        }

        [Fact]
        public void BinarizeMakesGreyPagesBlackAndWhite()
        {
            Bitmap grey = new Bitmap(300, 300);
            using (Graphics g = Graphics.FromImage(grey))
            {
                g.Clear(Color.FromArgb(220, 220, 220));
                // A 200x40 dark-grey bar at x 50–249, y 50–89 on a light-grey page: 8000 pixels
                // that should turn black.
                g.FillRectangle(new SolidBrush(Color.FromArgb(60, 60, 60)), 50, 50, 200, 40);
            }
            foreach (string mode in new[] { "QUICKTEXT", "PHOTOHALFTONE" })
            {
                string file = ImageFiles.Jpeg(File(mode + ".jpg"), grey, 200, true);
                string tiff = File(mode + ".tif");
                new ClsConvertJPEGToTIFF().Execute(file, tiff, true, 0, ClsConvertTools.BitPerPixel.Bpp8, ClsConvertTools.TiffCompression.Lzw, new Evreria.Logging.ClsLogManager2());
                // The input is checked to be 8-bit first, so the 1-bit result below comes from
                // binarization itself.
                Assert.Equal(8, ImageFiles.ReadTiff(tiff).Single().BitsPerPixel);
                new ClsBinarize().ExecuteBinarize(tiff, mode, 140, 140, 0, 0, 0, 0, "NONE");
                ImageFiles.TiffPage result = ImageFiles.ReadTiff(tiff).Single();
                Assert.Equal(1, result.BitsPerPixel);
                // 200 × 40 = 8000, with ±1000 allowed for JPEG blurring around the bar's edges.
                Assert.InRange(result.DarkPixels, 7000, 9000);
            }
            using (MemoryStream stream = ImageFiles.Stream(File("QUICKTEXT.jpg")))
            {
                new ClsBinarize().ExecuteBinarize(stream, "QUICKTEXT", 140, 140, 0, 0, 0, 0, "GAUSSIAN");
                using (Bitmap b = new Bitmap(stream))
                    Assert.True(b.GetPixel(150, 70).GetBrightness() < 0.5f && b.GetPixel(150, 200).GetBrightness() > 0.5f);
            }
        }

        [Fact]
        public void NoiseRemovalTakesSpecksAndKeepsText()
        {
            // Twenty 2x2 specks at x 50, 80, … 620 and y 900, 920 or 940 (by i % 3), below the
            // last text row, which ends at y 833.
            Bitmap page = TextPage(0);
            using (Graphics g = Graphics.FromImage(page))
                for (int i = 0; i < 20; i++)
                    g.FillRectangle(Brushes.Black, 50 + i * 30, 900 + (i % 3) * 20, 2, 2);
            // Dark count of the same page without specks, used as the exact target.
            int text = ImageFiles.ReadTiff(ImageFiles.Tiff(File("clean.tif"), 200, true, TextPage(0))).Single().DarkPixels;

            string despeckle = ImageFiles.Tiff(File("despeckle.tif"), 200, true, page);
            new ClsRemoveNoise().ExecuteDespeckle(despeckle, false);
            // Equality means all 80 speck pixels were removed and no text pixel was lost.
            Assert.Equal(text, ImageFiles.ReadTiff(despeckle).Single().DarkPixels);

            using (MemoryStream stream = ImageFiles.Stream(ImageFiles.Tiff(File("doc.tif"), 200, true, page)))
            {
                new ClsRemoveNoise().ExecuteDocumentDespeckle(stream, 3, 3, false);
                Assert.Equal(text, ImageFiles.ReadTiffBytes(stream.ToArray()).Single().DarkPixels);
            }

            // Three pages, two noisy and one clean; the page count is checked to stay at three.
            string multi = ImageFiles.Tiff(File("multi.tif"), 200, true, page, page, TextPage(0));
            new ClsRemoveNoise().ExecuteMedian(multi, true);
            var pages = ImageFiles.ReadTiff(multi);
            Assert.Equal(3, pages.Count);
            // The median filter may wear block edges, so down to 90% of the text count (integer
            // division) is accepted, but any leftover speck would push it above the count.
            Assert.All(pages, p => Assert.InRange(p.DarkPixels, text * 9 / 10, text));

            using (MemoryStream stream = ImageFiles.Stream(ImageFiles.Tiff(File("multi2.tif"), 200, true, page, TextPage(0))))
            {
                new ClsRemoveNoise().ExecuteMedian(stream, true);
                var streamed = ImageFiles.ReadTiffBytes(stream.ToArray());
                Assert.Equal(2, streamed.Count);
                Assert.All(streamed, p => Assert.InRange(p.DarkPixels, text * 9 / 10, text));
            }
        }

        [Fact]
        public void PunchHolesAreRemovedAndTheLimitReported()
        {
            Bitmap page = TextPage(0);
            using (Graphics g = Graphics.FromImage(page))
            {
                // Two 40-pixel discs at x 55–94, left of the text, which starts at x 100.
                g.FillEllipse(Brushes.Black, 55, 300, 40, 40);
                g.FillEllipse(Brushes.Black, 55, 650, 40, 40);
            }
            int text = ImageFiles.ReadTiff(ImageFiles.Tiff(File("clean.tif"), 200, true, TextPage(0))).Single().DarkPixels;
            string holes = ImageFiles.Tiff(File("holes.tif"), 200, true, page);
            bool exceeded;
            new ClsRemovePunchHoles().Execute(holes, "m", "d", true, false, false, false, true, 5, out exceeded, null);
            Assert.False(exceeded);
            // No hole exceeded the limit of 5, and the exact count shows the discs went while the
            // text stayed.
            Assert.Equal(text, ImageFiles.ReadTiff(holes).Single().DarkPixels);

            using (MemoryStream stream = ImageFiles.Stream(ImageFiles.Tiff(File("limit.tif"), 200, true, page)))
            {
                new ClsRemovePunchHoles().Execute(stream, "m", "d", true, true, true, true, true, 1, out exceeded, null);
                // The same two-hole page with a limit of 1 reports that the limit was exceeded.
                Assert.True(exceeded);
            }
        }

        [Fact]
        public void CropAndAutoCropCutThePage()
        {
            string page = ImageFiles.Tiff(File("crop.tif"), 200, true, TextPage(0));
            new ClsCrop().Execute(page, 100, 100, 200, 300, ClsPage.EUnit.pixel, null, "m", "d", null);
            ImageFiles.TiffPage cropped = ImageFiles.ReadTiff(page).Single();
            // The first and third values come off the width (800 − 100 − 200 = 500) and the second
            // and fourth off the height (1000 − 100 − 300 = 600).
            Assert.Equal(500, cropped.Width);
            Assert.Equal(600, cropped.Height);

            Bitmap bordered = new Bitmap(600, 500);
            using (Graphics g = Graphics.FromImage(bordered))
            {
                g.Clear(Color.Black);
                // A 500x420 white area at (40,30) inside a black border, with a black bar inside
                // that must not be mistaken for border.
                g.FillRectangle(Brushes.White, 40, 30, 500, 420);
                g.FillRectangle(Brushes.Black, 100, 100, 200, 20);
            }
            string auto = ImageFiles.Tiff(File("auto.tif"), 200, true, bordered);
            new ClsAutoCrop(null, null).Execute(auto, 2, 90, "m", "d");
            ImageFiles.TiffPage trimmed = ImageFiles.ReadTiff(auto).Single();
            Assert.Equal(500, trimmed.Width);
            // Auto-crop cuts exactly to the white area.
            Assert.Equal(420, trimmed.Height);
            using (MemoryStream stream = ImageFiles.Stream(ImageFiles.Tiff(File("auto2.tif"), 200, true, bordered)))
            {
                new ClsAutoCrop(null, null).Execute(stream, 2, 90, "m", "d");
                // The stream form must give byte-for-byte the same output as the file form.
                Assert.Equal(System.IO.File.ReadAllBytes(auto), stream.ToArray());
            }
        }
    }
}
