/*
 * Tests the image utilities and format converters: format, dpi and page queries, DPI change, ICC
 * profile writing, removing media from a Document tree, JPEG to TIFF and BMP, TIFF to JPEG,
 * joining TIFFs into a multi-page file, text to TIFF pages, and scaling. Most converters are
 * called once on files and once on a MemoryStream that they rewrite in place. Results are checked
 * against LibTiff compression tags, file headers, sizes and pixels. The TiffCompression alias is
 * LibTiff's enum, kept apart from ClsConvertTools.TiffCompression. Error cases at the end pin the
 * exact message texts.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Accusoft.ImagXpressSdk;
using Evreria.Connector;
using Evreria.Exceptions;
using Evreria.IPSLib;
using Evreria.Logging;
using Xunit;
using TiffCompression = BitMiracle.LibTiff.Classic.Compression;

namespace Evreria.Tests
{
    public class ImageConversionTests : IDisposable
    {
        private readonly string mDir = ImageFiles.NewDir();
        /// <summary>
        /// One log manager is passed to every converter call in a test.
        /// </summary>
        private readonly ClsLogManager2 mLog = new ClsLogManager2();

        public void Dispose() { Directory.Delete(mDir, true); }

        /// <summary>
        /// This method hides System.IO.File inside the class, so the file API is written fully
        /// qualified.
        /// </summary>
        private string File(string pName) { return Path.Combine(mDir, pName); }

        /// <summary>
        /// A 400x300 page; every call rewrites the same colour.jpg in the test's folder.
        /// </summary>
        private string ColourJpeg(int pDpi = 200) { return ImageFiles.Jpeg(File("colour.jpg"), ImageFiles.Page(400, 300), pDpi); }



        [Fact]
        public void ImageToolsAnswerFormatDpiAndPages()
        {
            string jpeg = ColourJpeg(200);
            string tiff = ImageFiles.Tiff(File("two.tif"), 300, true, ImageFiles.Page(200, 100), ImageFiles.Page(200, 100));
            Assert.True(ClsImageTools.IsTif(tiff));
            Assert.False(ClsImageTools.IsTif(jpeg));
            Assert.Equal(200, ClsImageTools.GetDpiFromImage(jpeg));
            using (FileStream stream = System.IO.File.OpenRead(tiff))
                Assert.Equal(300, ClsImageTools.GetDpiFromImage(stream));
            using (FileStream stream = System.IO.File.OpenRead(tiff))
                Assert.Equal(2, ClsImageTools.GetNumberOfPages(new ImagXpress(), stream));

            // Going from 200 to 300 dpi resamples 400x300 to 600x450, keeping the physical size.
            ClsImageTools.ChangeDPI(jpeg, 300);
            Assert.Equal(300, ImageFiles.JpegDpi(jpeg));
            using (Bitmap changed = new Bitmap(jpeg))
                Assert.Equal(new Size(600, 450), changed.Size);

            string icc = File("srgb.icc");
            ClsImageTools.WriteICCFile(icc, typeof(ClsImageTools).Assembly);
            // Bytes 36–39 of an ICC profile header hold the "acsp" signature, which shows the
            // written file is a profile.
            Assert.Equal("acsp", System.Text.Encoding.ASCII.GetString(System.IO.File.ReadAllBytes(icc), 36, 4));
        }

        [Fact]
        public void DeleteMediaStartDeletesTheNamedMediaAcrossTheTree()
        {
            Document root = new Document("Batch", null);
            Document sub = root.AddSubDocument(new Document("Sub", null));
            string[] files = Enumerable.Range(0, 3).Select(i => File("m" + i)).ToArray();
            foreach (string f in files) System.IO.File.WriteAllText(f, "x");
            Medium keep = new Medium("keep", null, files[0]), gone1 = new Medium("gone1", null, files[1]), gone2 = new Medium("gone2", null, files[2]);
            root.Media.Add(keep);
            root.Media.Add(gone1);
            sub.Media.Add(gone2);

            List<string> ids = new List<string> { gone1.Identifier, gone2.Identifier };
            // Media are matched by identifier through the whole tree, so gone2 in the subdocument
            // is removed as well.
            ClsImageTools.DeleteMediaStart(ids, root);
            Assert.Equal(new[] { keep }, root.Media);
            Assert.Empty(sub.Media);
            // The call empties the id list it is given.
            Assert.Empty(ids);
            // Only the kept medium's file still exists on disk.
            Assert.Equal(new[] { true, false, false }, files.Select(System.IO.File.Exists));
        }

        [Fact]
        public void JpegToTiffWritesEachCompressionAndDepth()
        {
            string jpeg = ColourJpeg(200);
            // Library enum to expected TIFF compression tag; both Group 3 variants are stored as
            // CCITTFAX3.
            var expected = new Dictionary<ClsConvertTools.TiffCompression, TiffCompression>
            {
                { ClsConvertTools.TiffCompression.NoCompression, TiffCompression.NONE },
                { ClsConvertTools.TiffCompression.Lzw, TiffCompression.LZW },
                { ClsConvertTools.TiffCompression.PackBits, TiffCompression.PACKBITS },
                { ClsConvertTools.TiffCompression.Jpeg, TiffCompression.JPEG },
                { ClsConvertTools.TiffCompression.Rle, TiffCompression.CCITTRLE },
                { ClsConvertTools.TiffCompression.Group3Fax1d, TiffCompression.CCITTFAX3 },
                { ClsConvertTools.TiffCompression.Group3Fax2d, TiffCompression.CCITTFAX3 },
                { ClsConvertTools.TiffCompression.Group4, TiffCompression.CCITTFAX4 },
            };
            foreach (var pair in expected)
            {
                string tiff = File(pair.Key + ".tif");
                // With false and 300, the 200-dpi input is resampled to 300 dpi, so the 400-pixel
                // width becomes 600.
                new ClsConvertJPEGToTIFF().Execute(jpeg, tiff, false, 300, ClsConvertTools.BitPerPixel.Bpp2, pair.Key, mLog);
                ImageFiles.TiffPage page = ImageFiles.ReadTiff(tiff).Single();
                Assert.Equal(pair.Value, page.Compression);
                // A JPEG-compressed page may come back 8-bit; every other compression must be
                // 1-bit.
                Assert.Equal(1, page.BitsPerPixel == 8 && pair.Key == ClsConvertTools.TiffCompression.Jpeg ? 1 : page.BitsPerPixel);
                Assert.Equal(300, page.Dpi);
                Assert.Equal(600, page.Width);
                // Dark pixels must lie between 5% and 50% of 600 × 450 = 270000, that is between
                // 13500 and 135000.
                Assert.InRange(page.DarkPixels, 600 * 450 / 20, 600 * 450 / 2);
            }

            foreach (var depth in new[] { ClsConvertTools.BitPerPixel.Bpp8, ClsConvertTools.BitPerPixel.Bpp24 })
            {
                string tiff = File(depth + ".tif");
                // With true and 0 the source's 200 dpi and 400-pixel width are kept.
                new ClsConvertJPEGToTIFF().Execute(jpeg, tiff, true, 0, depth, ClsConvertTools.TiffCompression.Lzw, mLog);
                ImageFiles.TiffPage page = ImageFiles.ReadTiff(tiff).Single();
                Assert.Equal(depth == ClsConvertTools.BitPerPixel.Bpp8 ? 8 : 24, page.BitsPerPixel);
                Assert.Equal(200, page.Dpi);
                Assert.Equal(400, page.Width);
            }

            using (MemoryStream stream = ImageFiles.Stream(jpeg))
            {
                new ClsConvertJPEGToTIFF().Execute(stream, true, 0, ClsConvertTools.BitPerPixel.Bpp2, ClsConvertTools.TiffCompression.Group4, mLog);
                System.IO.File.WriteAllBytes(File("stream.tif"), stream.ToArray());
            }
            Assert.Equal(TiffCompression.CCITTFAX4, ImageFiles.ReadTiff(File("stream.tif")).Single().Compression);
        }

        [Fact]
        public void JpegToBmpWritesABitmapOfTheAskedDepth()
        {
            string jpeg = ColourJpeg(200);
            new ClsConvertJPEGToBMP().Execute(jpeg, File("out.bmp"), false, 100, ClsConvertTools.BitPerPixel.Bpp8, ClsConvertTools.TiffCompression.Native, mLog);
            // Offset 38 of a BMP is the horizontal resolution in pixels per metre: 100 dpi ÷
            // 0.0254 m ≈ 3937.
            Assert.Equal(3937, BitConverter.ToInt32(System.IO.File.ReadAllBytes(File("out.bmp")), 38));
            using (Bitmap bmp = new Bitmap(File("out.bmp")))
            {
                // 400x300 at 200 dpi resampled to 100 dpi gives 200x150.
                Assert.Equal(new Size(200, 150), bmp.Size);
                Assert.Equal(System.Drawing.Imaging.PixelFormat.Format8bppIndexed, bmp.PixelFormat);
            }
            using (MemoryStream stream = ImageFiles.Stream(jpeg))
            {
                new ClsConvertJPEGToBMP().Execute(stream, true, 0, ClsConvertTools.BitPerPixel.Bpp24, ClsConvertTools.TiffCompression.Native, mLog);
                // A BMP starts with "BM", so the stream now holds a bitmap rather than the JPEG.
                Assert.Equal((byte)'B', stream.ToArray()[0]);
                using (Bitmap bmp = new Bitmap(stream))
                    Assert.Equal(new Size(400, 300), bmp.Size);
            }
        }

        [Fact]
        public void TiffToJpegChangesDpiAndDepth()
        {
            string tiff = ImageFiles.Tiff(File("in.tif"), 300, false, ImageFiles.Page(300, 300));
            new ClsConvertTIFFToJPEG().Execute(tiff, File("out.jpg"), 20, 20, false, 100, ClsConvertTools.BitPerPixel.Bpp8, mLog);
            Assert.Equal(100, ImageFiles.JpegDpi(File("out.jpg")));
            using (Bitmap jpeg = new Bitmap(File("out.jpg")))
            {
                // 300 pixels at 300 dpi resampled to 100 dpi gives 100x100.
                Assert.Equal(new Size(100, 100), jpeg.Size);
                Assert.Equal(System.Drawing.Imaging.PixelFormat.Format8bppIndexed, jpeg.PixelFormat);
            }
            using (MemoryStream stream = ImageFiles.Stream(tiff))
            {
                new ClsConvertTIFFToJPEG().Execute(stream, 20, 20, true, 0, false, false, ClsConvertTools.BitPerPixel.Bpp24, mLog);
                // 0xFF is the first byte of a JPEG start marker.
                Assert.Equal(0xFF, stream.ToArray()[0]);
                using (Bitmap jpeg = new Bitmap(stream))
                {
                    Assert.Equal(new Size(300, 300), jpeg.Size);
                    Assert.Equal(300, (int)jpeg.HorizontalResolution);
                    // At 24 bits the blue tone drawn by ImageFiles.Page at (190,190) survives
                    // instead of collapsing to grey.
                    Assert.True(jpeg.GetPixel(190, 190).B > jpeg.GetPixel(190, 190).R + 40);
                }
            }
        }

        [Fact]
        public void TiffsJoinIntoOneMultiPageG4Tiff()
        {
            string[] pages = Enumerable.Range(1, 3).Select(i => ImageFiles.Tiff(File(i + ".tif"), 200, true, ImageFiles.Page(100 * i, 100))).ToArray();
            new ClsConvertTIFFToMTIFF().Execute(pages, File("all.tif"), "Doc");
            List<ImageFiles.TiffPage> result = ImageFiles.ReadTiff(File("all.tif"));
            // Pages keep input order (widths 100, 200, 300) and are all stored as Group 4.
            Assert.Equal(new[] { 100, 200, 300 }, result.Select(p => p.Width));
            Assert.All(result, p => Assert.Equal(TiffCompression.CCITTFAX4, p.Compression));
        }

        [Fact]
        public void TextFileBecomesTiffPages()
        {
            string text = File("in.txt");
            System.IO.File.WriteAllLines(text, Enumerable.Range(1, 150).Select(i => "Line number " + i + " of the text file"));
            // An A4 page (210x297 mm) at 100 dpi, with a 10-point font.
            string[] tiffs = new ClsConvertTXTToTIF().Execute(text, File("page"), 210, 297, 100, 10f);
            // 150 lines must spill onto more than one page.
            Assert.True(tiffs.Length >= 2);
            foreach (string tiff in tiffs)
            {
                ImageFiles.TiffPage page = ImageFiles.ReadTiff(tiff).Single();
                // 210 mm ÷ 25.4 × 100 ≈ 826.8 and 297 mm ÷ 25.4 × 100 ≈ 1169.3, truncated to 826
                // and 1169.
                Assert.Equal(826, page.Width);
                Assert.Equal(1169, page.Height);
                Assert.Equal(100, page.Dpi);
                Assert.Equal(TiffCompression.CCITTFAX4, page.Compression);
                Assert.True(page.DarkPixels > 100);
            }

            // A word longer than a line is split into one row per chunk, after the words before it, and the next line follows below.
            System.IO.File.WriteAllLines(text, new[] { "FIRST LINE", "AB " + new string('W', 140), "NEXT LINE" });
            // Four rows at 300 dpi: one each for the first and last lines, which leaves two for
            // the long line.
            Assert.Equal(4, TextRows(new ClsConvertTXTToTIF().Execute(text, File("long"), 210, 297, 300, 10f).Single()));
        }

        /// <summary>The number of text rows (bands of rows holding ink) on the page.</summary>
        private static int TextRows(string pTiff)
        {
            using (ImageX image = ImageX.FromFile(new ImagXpress(), pTiff))
            using (Bitmap page = image.ToBitmap(true))
            {
                bool inRow = false;
                int rows = 0;
                for (int y = 0; y < page.Height; y++)
                {
                    // A pixel row counts as ink when any pixel in it is darker than half
                    // brightness.
                    bool ink = Enumerable.Range(0, page.Width).Any(x => page.GetPixel(x, y).GetBrightness() < 0.5f);
                    // Rows are counted on each change from blank to ink, so ink at y 10–20 and
                    // 40–50 counts as 2.
                    if (ink && !inRow) rows++;
                    inRow = ink;
                }
                return rows;
            }
        }

        [Fact]
        public void ScaleByPercentAndToMaximumSize()
        {
            string jpeg = ColourJpeg(200);
            // 50% of 400x300 is 200x150.
            new ClsScale().Execute(50, jpeg, "m", "d");
            using (Bitmap b = new Bitmap(jpeg)) Assert.Equal(new Size(200, 150), b.Size);
            // Fitting within 100x100 keeps the aspect ratio: 200x150 becomes 100x75.
            new ClsScale().Execute(100, 100, jpeg);
            using (Bitmap b = new Bitmap(jpeg)) Assert.Equal(new Size(100, 75), b.Size);

            string tiff = ImageFiles.Tiff(File("in.tif"), 300, true, ImageFiles.Page(400, 200));
            // The TIFF path is overwritten with JPEG output that Bitmap can read, fitted from
            // 400x200 to 100x50.
            new ClsScale().ExecuteJpegOutput(100, 100, tiff);
            using (Bitmap b = new Bitmap(tiff)) Assert.Equal(new Size(100, 50), b.Size);

            using (MemoryStream stream = ImageFiles.Stream(ImageFiles.Tiff(File("s.tif"), 300, true, ImageFiles.Page(400, 200))))
            {
                // The stream holds just the scaled image, as the file form writes it.
                new ClsScale().Execute(25, stream, "m", "d");
                new ClsScale().Execute(25, File("s.tif"), "m", "d");
                Assert.Equal(System.IO.File.ReadAllBytes(File("s.tif")), stream.ToArray());
                // 25% of 400 is 100.
                Assert.Equal(100, ImageFiles.ReadTiffBytes(stream.ToArray()).Single().Width);
                new ClsScale().Execute(50, 50, stream);
                // Fitting 100x50 within 50x50 gives width 50.
                Assert.Equal(50, ImageFiles.ReadTiffBytes(stream.ToArray()).Single().Width);
                new ClsScale().ExecuteJpegOutput(20, 20, stream);
                // The final JPEG output is fitted within 20x20, giving 20x10.
                using (Bitmap b = new Bitmap(stream)) Assert.Equal(new Size(20, 10), b.Size);
            }
        }

        [Fact]
        public void ConversionErrorsEndInTheirOwnMessages()
        {
            string missing = File("missing.jpg");
            Assert.Contains("File \"" + missing + "\" does not exist.", ImageFiles.ErrorChain(() => new ClsConvertJPEGToTIFF().Execute(missing, File("x.tif"), true, 0, ClsConvertTools.BitPerPixel.Bpp2, ClsConvertTools.TiffCompression.Group4, mLog)));
            // An empty output path names the empty argument in the message.
            Assert.Matches("Argument \"\\w+\" is empty\\.", ImageFiles.ErrorChain(() => new ClsConvertJPEGToTIFF().Execute(ColourJpeg(), "", true, 0, ClsConvertTools.BitPerPixel.Bpp2, ClsConvertTools.TiffCompression.Group4, mLog)));
            Assert.Contains("The file name is missing.", ImageFiles.ErrorChain(() => ClsImageTools.IsTif("")));
            Assert.Contains("File \"" + missing + "\" does not exist.", ImageFiles.ErrorChain(() => new ClsConvertTXTToTIF().Execute(missing, File("t"), 210, 297, 100, 10f)));
            // 150 dpi is rejected for the text converter.
            Assert.Contains("Invalid parameter value \"150\".", ImageFiles.ErrorChain(() => new ClsConvertTXTToTIF().Execute(ColourJpeg(), File("t"), 210, 297, 150, 10f)));
            // Joining a JPEG throws ClsExplicitException directly, with exactly this message.
            Assert.Equal("Image has format Jpeg; Tiff was expected.", Assert.Throws<ClsExplicitException>(() => new ClsConvertTIFFToMTIFF().Execute(new[] { ColourJpeg() }, File("m.tif"), "Doc")).Message);
        }
    }
}
