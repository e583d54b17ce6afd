/*
 * Drives blank-page detection, rear-page preparation, JPEG to G4 TIFF conversion, millimetre to
 * pixel conversion, PDF/A output and barcode stamping on pages made by ImageFiles. Results are
 * checked with ImageFiles.ReadTiff, PdfPig, the pdftoppm renderer, ImagXpress and ZXing. PDF/A
 * jobs run first while the licence is not accepted, and again after PDFLicense.AcceptForTests is
 * set. Dispose clears that flag again and deletes the test folder.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using Evreria.Exceptions;
using Evreria.IPSLib;
using Evreria.Logging;
using LuraTech.PDF;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace Evreria.Tests
{
    /// <summary>
    /// Shares the collection of tests that change the process-wide current directory, so xUnit runs
    /// them one at a time.
    /// </summary>
    [Collection("CurrentDirectory")]
    public class PageTests : IDisposable
    {
        private readonly string mDir = ImageFiles.NewDir();

        public void Dispose() { PDFLicense.AcceptForTests = false; Directory.Delete(mDir, true); }

        private string File(string pName) { return Path.Combine(mDir, pName); }

        /// <summary>A white A5-ish page at 100 DPI with a few specks of dirt.</summary>
        private static Bitmap DirtyBlank()
        {
            Bitmap page = ImageFiles.Page(580, 820, false);
            using (Graphics g = Graphics.FromImage(page))
            {
                // Clearing to white removes the bars Page drew, leaving only a 2 x 2 and a 3 x 2
                // black speck.
                g.Clear(Color.White);
                g.FillRectangle(Brushes.Black, 100, 100, 2, 2);
                g.FillRectangle(Brushes.Black, 400, 700, 3, 2);
            }
            return page;
        }


        [Fact]
        public void IsEmptyTellsBlankFromTextPages()
        {
            string blankTif = ImageFiles.Tiff(File("blank.tif"), 100, true, DirtyBlank());
            string textTif = ImageFiles.Tiff(File("text.tif"), 100, true, ImageFiles.Page(580, 820, false));
            string blankJpg = ImageFiles.Jpeg(File("blank.jpg"), DirtyBlank(), 100);
            string textJpg = ImageFiles.Jpeg(File("text.jpg"), ImageFiles.Page(580, 820), 100);
            ClsPage page = new ClsPage(mDir);
            double average, relative, distance;

            // The same six numeric thresholds are passed to every call. Blank pages report a
            // negative distance and an average below 0.1; text pages report a positive distance,
            // an average above 1 and a positive relative value.
            Assert.True(page.IsEmpty(blankTif, null, 1, 10, 16, 4, 10, 1, out average, out relative, out distance));
            Assert.True(distance < 0 && average < 0.1);
            Assert.False(page.IsEmpty(textTif, null, 1, 10, 16, 4, 10, 1, out average, out relative, out distance));
            Assert.True(distance > 0 && average > 1 && relative > 0);

            // Either a logger or null may be passed; the JPEG calls add a final true argument that
            // the TIFF calls leave out.
            Assert.True(page.IsEmpty(blankJpg, new ClsLogManager2(), 1, 10, 16, 4, 10, 1, out average, out relative, out distance, true));
            Assert.False(page.IsEmpty(textJpg, null, 1, 10, 16, 4, 10, 1, out average, out relative, out distance, true));
            // The stream overloads must give the same verdict as the file overloads for the same
            // pages.
            using (FileStream stream = System.IO.File.OpenRead(textJpg))
                Assert.False(page.IsEmpty(stream, null, 1, 10, 16, 4, 10, 1, out average, out relative, out distance, true));
            using (FileStream stream = System.IO.File.OpenRead(blankTif))
                Assert.True(page.IsEmpty(stream, null, 1, 10, 16, 4, 10, 1, out average, out relative, out distance));

            ClsDetectEmptyPages detect = new ClsDetectEmptyPages();
            // ClsDetectEmptyPages takes the logger first and otherwise the same arguments.
            Assert.True(detect.Execute(null, blankTif, 1, 10, 16, 4, 10, 1, out average, out relative, out distance));
            Assert.False(detect.Execute(null, textJpg, 1, 10, 16, 4, 10, 1, out average, out relative, out distance, true));
            using (FileStream stream = System.IO.File.OpenRead(textTif))
                Assert.False(detect.Execute(null, stream, 1, 10, 16, 4, 10, 1, out average, out relative, out distance));
        }

        [Fact]
        public void PrepareImageWritesTheMergedRearPage()
        {
            Bitmap front = ImageFiles.Page(300, 400, false);
            // The rear is the front mirrored left to right, plus a 100 x 20 black bar near its
            // bottom; both are written as G4 at 200 DPI.
            Bitmap rear = new Bitmap(front);
            rear.RotateFlip(RotateFlipType.RotateNoneFlipX);
            using (Graphics g = Graphics.FromImage(rear))
                g.FillRectangle(Brushes.Black, 20, 350, 100, 20);
            string frontFile = ImageFiles.Tiff(File("front.tif"), 200, true, front);
            string rearFile = ImageFiles.Tiff(File("rear.tif"), 200, true, rear);
            byte[] before = System.IO.File.ReadAllBytes(rearFile);
            // PrepareImage rewrites the rear file in place: its bytes change, but it stays one G4
            // page 300 pixels wide.
            new ClsDetectEmptyPages().PrepareImage(null, rearFile, frontFile, 2);
            ImageFiles.TiffPage merged = ImageFiles.ReadTiff(rearFile).Single();
            Assert.NotEqual(before, System.IO.File.ReadAllBytes(rearFile));
            Assert.Equal(300, merged.Width);
            Assert.Equal(BitMiracle.LibTiff.Classic.Compression.CCITTFAX4, merged.Compression);
        }

        [Fact]
        public void JpegBecomesG4TiffAndMillimetresBecomePixels()
        {
            string tiff = new ClsPage(mDir).ConvertJpgToTIFF(ImageFiles.Jpeg(File("scan.jpg"), ImageFiles.Page(300, 200), 300));
            // The TIFF is written beside the JPEG under the same name, with an upper-case .TIF
            // extension.
            Assert.Equal(File("scan.TIF"), tiff);
            // A bare file name stands in the current folder.
            string current = Environment.CurrentDirectory;
            Environment.CurrentDirectory = mDir;
            // The result comes back as a full path in the current folder, not as the bare name
            // passed in.
            tiff = new ClsPage(mDir).ConvertJpgToTIFF("scan.jpg");
            Environment.CurrentDirectory = current;
            Assert.Equal(File("scan.TIF"), tiff);
            Assert.Equal(BitMiracle.LibTiff.Classic.Compression.CCITTFAX4, ImageFiles.ReadTiff(tiff).Single().Compression);

            using (Accusoft.ImagXpressSdk.ImageX image = Accusoft.ImagXpressSdk.ImageX.FromFile(new Accusoft.ImagXpressSdk.ImagXpress(), tiff))
            {
                ClsPage.ImgPoint pixels = ClsPage.ConvertToPixel(new ClsPage.ImgPoint(100, 10, ClsPage.EUnit.mm), image);
                // The JPEG was written at 300 DPI, so 100 mm is 100 / 25.4 x 300 = 1181.1 pixels
                // and 10 mm is 118.1 pixels, expected as 1181 and 118.
                Assert.Equal(1181, pixels.iX);
                Assert.Equal(118, pixels.iY);
            }
        }

        [Fact]
        public void PdfAJobsNeedTheLicenceAndWritePdfA()
        {
            string g4 = ImageFiles.Tiff(File("p1.tif"), 200, true, ImageFiles.Page(400, 600, false));
            string jpg = ImageFiles.Jpeg(File("p2.jpg"), ImageFiles.Page(300, 300), 100);
            string pdfA = File("out.pdf");
            ClsPage page = new ClsPage(mDir);
            // Before the licence is accepted, both the image-to-PDF/A and the PDF-to-PDF/A
            // conversions fail, and the refusal text appears somewhere in the exception chain.
            Assert.Contains("The LuraTech PDF licence was refused.", ImageFiles.ErrorChain(() => page.ConvertTIFFsJPGsToPDF_A(new[] { g4, jpg }, pdfA, "jpeg", "jpeg", "fax_g4", 1, 2, 3, 4)));
            string source = File("source.pdf");
            // PdfPig builds a two-page A4 source whose pages carry the text Page 1 and Page 2 in
            // Helvetica.
            using (PdfDocumentBuilder builder = new PdfDocumentBuilder())
            {
                var font = builder.AddStandard14Font(UglyToad.PdfPig.Fonts.Standard14Fonts.Standard14Font.Helvetica);
                for (int i = 1; i <= 2; i++)
                    builder.AddPage(UglyToad.PdfPig.Content.PageSize.A4).AddText("Page " + i, 20, new UglyToad.PdfPig.Core.PdfPoint(50, 700), font);
                System.IO.File.WriteAllBytes(source, builder.Build());
            }
            ClsConvertPDFToPDF_A recoder = new ClsConvertPDFToPDF_A("1", "2", "3", "4");
            Assert.Contains("The LuraTech PDF licence was refused.", ImageFiles.ErrorChain(() => recoder.Execute(source, File("a.pdf"), "jpeg", "jpeg", "fax_g4", "m", "d")));

            PDFLicense.AcceptForTests = true;
            page.ConvertTIFFsJPGsToPDF_A(new[] { g4, jpg }, pdfA, "jpeg", "jpeg", "fax_g4", 1, 2, 3, 4);
            using (PdfDocument pdf = PdfDocument.Open(pdfA))
            {
                Assert.Equal(2, pdf.NumberOfPages);
                // Page size in points is pixels / DPI x 72. Page 1 is 400 x 600 at 200 DPI, giving
                // 144 x 216 points; page 2 is 300 pixels at 100 DPI, giving 216 points wide.
                Assert.Equal(144, pdf.GetPage(1).Width, 1);
                Assert.Equal(216, pdf.GetPage(1).Height, 1);
                Assert.Equal(216, pdf.GetPage(2).Width, 1);
                // The JPEG page is placed as a single image.
                Assert.Single(pdf.GetPage(2).GetImages());
                UglyToad.PdfPig.Content.XmpMetadata xmp;
                Assert.True(pdf.TryGetXmpMetadata(out xmp));
                Assert.Contains("pdfaid", xmp.GetXDocument().ToString());
            }
            Assert.Equal(2, Render(pdfA));

            recoder.Execute(source, File("a.pdf"), "jpeg", "jpeg", "fax_g4", "m", "d");
            using (PdfDocument pdf = PdfDocument.Open(File("a.pdf")))
            {
                Assert.Equal(2, pdf.NumberOfPages);
                // The recoded file keeps the source's text.
                Assert.Contains("Page 2", pdf.GetPage(2).Text);
                UglyToad.PdfPig.Content.XmpMetadata xmp;
                Assert.True(pdf.TryGetXmpMetadata(out xmp));
            }

            // Unsupported compression or segmentation names, a null file list and an empty source
            // file each fail with a message naming the value, the parameter or the file.
            Assert.Contains("Unknown compression \"lzw\".", ImageFiles.ErrorChain(() => page.ConvertTIFFsJPGsToPDF_A(new[] { g4 }, pdfA, "jpeg", "jpeg", "lzw", 1, 2, 3, 4)));
            Assert.Contains("Unknown segmentation \"png\".", ImageFiles.ErrorChain(() => page.ConvertTIFFsJPGsToPDF_A(new[] { g4 }, pdfA, "png", "jpeg", "fax_g4", 1, 2, 3, 4)));
            Assert.Contains("Unknown segmentation \"png\".", ImageFiles.ErrorChain(() => recoder.Execute(source, File("a.pdf"), "png", "jpeg", "fax_g4", "m", "d")));
            Assert.Contains("\"pFileNames\"", ImageFiles.ErrorChain(() => page.ConvertTIFFsJPGsToPDF_A(null, pdfA, "jpeg", "jpeg", "fax_g4", 1, 2, 3, 4)));
            System.IO.File.WriteAllBytes(File("empty.pdf"), new byte[0]);
            Assert.Contains("File \"" + File("empty.pdf") + "\" is empty.", ImageFiles.ErrorChain(() => recoder.Execute(File("empty.pdf"), File("a.pdf"), "jpeg", "jpeg", "fax_g4", "m", "d")));
        }

        /// <summary>The columns holding ink in the area, as a rectangle of the area's height.</summary>
        private static Rectangle Ink(Bitmap pPage, Rectangle pArea)
        {
            // Keeps each column of the area that has at least one pixel darker than half
            // brightness; an area without ink leaves the array empty, and Min then throws.
            int[] columns = Enumerable.Range(pArea.Left, pArea.Width).Where(x => Enumerable.Range(pArea.Top, pArea.Height).Any(y => pPage.GetPixel(x, y).GetBrightness() < 0.5f)).ToArray();
            return Rectangle.FromLTRB(columns.Min(), pArea.Top, columns.Max(), pArea.Bottom);
        }

        /// <summary>Renders the PDF with pdftoppm and returns the number of pages it wrote.</summary>
        private int Render(string pPdf)
        {
            // pdftoppm renders at 30 DPI to PNG files whose names start with "render" in the test
            // folder; the test waits for it and requires exit code 0.
            Process render = Process.Start(new ProcessStartInfo("pdftoppm", "-r 30 -png \"" + pPdf + "\" \"" + File("render") + "\"") { UseShellExecute = false });
            render.WaitForExit();
            Assert.Equal(0, render.ExitCode);
            string[] pages = Directory.GetFiles(mDir, "render*.png").OrderBy(f => f).ToArray();
            using (Bitmap first = new Bitmap(pages[0]))
            {
                int dark = 0;
                for (int y = 0; y < first.Height; y++)
                    for (int x = 0; x < first.Width; x++)
                        if (first.GetPixel(x, y).GetBrightness() < 0.5f) dark++;
                // The first rendered page must hold some dark pixels but no more than half of
                // them, so neither a blank nor an all-black render passes.
                Assert.InRange(dark, 1, first.Width * first.Height / 2);
            }
            return pages.Length;
        }

        [Fact]
        public void BarcodesAreStampedAndReadBack()
        {
            var codes = new[]
            {
                new { Type = "CODE128", Value = "EVR-2026-42", Format = ZXing.BarcodeFormat.CODE_128, Width = 400, Height = 120 },
                new { Type = "EAN13", Value = "4006381333931", Format = ZXing.BarcodeFormat.EAN_13, Width = 300, Height = 150 },
                new { Type = "BAR39", Value = "IPS-39", Format = ZXing.BarcodeFormat.CODE_39, Width = 300, Height = 80 },
            };
            // Each of the three code types is stamped on each of four page kinds, twelve pages in
            // all.
            foreach (var kind in new[] { new { Name = "g4.tif", Bpp = 1 }, new { Name = "grey.tif", Bpp = 8 }, new { Name = "colour.tif", Bpp = 24 }, new { Name = "colour.jpg", Bpp = 24 } })
                foreach (var code in codes)
                {
                    string page = File(code.Type + kind.Name);
                    if (kind.Name.EndsWith(".jpg")) ImageFiles.Jpeg(page, ImageFiles.Page(800, 1000), 200);
                    else ImageFiles.Tiff(page, 200, kind.Bpp == 1, ImageFiles.Page(800, 1000));
                    // The grey kind starts as a 24-bit LZW TIFF, since Bpp 8 is not bilevel.
                    // ImagXpress then reduces it to an 8-bit grey palette without dithering and
                    // saves it over the same file.
                    if (kind.Bpp == 8)
                        using (Accusoft.ImagXpressSdk.ImageX grey = Accusoft.ImagXpressSdk.ImageX.FromFile(new Accusoft.ImagXpressSdk.ImagXpress(), page))
                        {
                            new Accusoft.ImagXpressSdk.Processor(new Accusoft.ImagXpressSdk.ImagXpress(), grey).ColorDepth(8, Accusoft.ImagXpressSdk.PaletteType.Gray, Accusoft.ImagXpressSdk.DitherType.None);
                            grey.Save(page);
                        }
                    new ClsAddBarcode().Execute(page, code.Value, code.Type, true, 100, 50, code.Width, code.Height, "left", "top", "m", "d");
                    using (Accusoft.ImagXpressSdk.ImageX image = Accusoft.ImagXpressSdk.ImageX.FromFile(new Accusoft.ImagXpressSdk.ImagXpress(), page))
                    using (Bitmap stamped = image.ToBitmap(true))
                    {
                        // The stamped file must keep its original bit depth.
                        Assert.Equal(kind.Bpp, image.ImageXData.BitsPerPixel);
                        // ZXing is limited to the expected format and tries harder; a failed read
                        // puts the page name into the assertion message.
                        ZXing.Result result = new ZXing.BarcodeReader { Options = { PossibleFormats = new[] { code.Format }, TryHarder = true } }.Decode(stamped);
                        Assert.Equal(code.Value, result == null ? "nothing read on " + page : result.Text);
                        if (code.Format == ZXing.BarcodeFormat.EAN_13)
                        {
                            // The caption's first and last digits stand beyond the bars: none is cut off.
                            Rectangle bars = Ink(stamped, new Rectangle(100, 60, 300, 60)), caption = Ink(stamped, new Rectangle(100, 150, 300, 48));
                            Assert.True(caption.Left < bars.Left - 4 && caption.Right > bars.Right + 4, caption + " beside " + bars);
                        }
                    }
                }
            // POSTNET is not accepted as a type, and the error chain names it.
            Assert.Contains("POSTNET", ImageFiles.ErrorChain(() => new ClsAddBarcode().Execute(ImageFiles.Tiff(File("p.tif"), 200, true, ImageFiles.Page(400, 400)), "12345", "POSTNET", false, 10, 10, 100, 40, "left", "top", "m", "d")));
        }
    }
}
