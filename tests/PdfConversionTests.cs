/*
 * Checks the image-to-PDF, PDF-to-image and PDF/A converters end to end against files built on the
 * fly in a per-test directory. ThreePagePdf writes the shared three-page source with PdfPig. The
 * tests then open each converter's output with PdfPig, count its pages with the pdftoppm
 * command-line renderer, or read back pixels and TIFF tags. Each converter that has Init is given
 * Init before Execute and Dispose after its last call. Error cases are matched as substrings of
 * the text ImageFiles.ErrorChain returns for the failing call.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using Evreria.Exceptions;
using Evreria.IPSLib;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Writer;
using Xunit;
using TiffCompression = BitMiracle.LibTiff.Classic.Compression;

namespace Evreria.Tests
{
    public class PdfConversionTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own directory, and
        /// Dispose deletes it with everything in it.
        /// </summary>
        private readonly string mDir = ImageFiles.NewDir();

        public void Dispose() { Directory.Delete(mDir, true); }

        /// <summary>
        /// This helper hides System.IO.File inside the class, so the static file API has to be
        /// written out in full below.
        /// </summary>
        private string File(string pName) { return Path.Combine(mDir, pName); }

        /// <summary>A 3-page A5 PDF (420 x 595 pt) with a text line on each page and a picture on page 2.</summary>
        private string ThreePagePdf()
        {
            // The JPEG placed on page 2 is written into the test directory first, because AddJpeg
            // below takes its bytes.
            string jpeg = ImageFiles.Jpeg(File("picture.jpg"), ImageFiles.Page(200, 150), 100);
            using (PdfDocumentBuilder builder = new PdfDocumentBuilder())
            {
                var font = builder.AddStandard14Font(UglyToad.PdfPig.Fonts.Standard14Fonts.Standard14Font.Helvetica);
                for (int i = 1; i <= 3; i++)
                {
                    PdfPageBuilder page = builder.AddPage(420, 595);
                    page.AddText("Page number " + i, 24, new UglyToad.PdfPig.Core.PdfPoint(50, 500), font);
                    if (i == 2)
                        page.AddJpeg(System.IO.File.ReadAllBytes(jpeg), new UglyToad.PdfPig.Core.PdfRectangle(50, 100, 350, 325));
                }
                System.IO.File.WriteAllBytes(File("three.pdf"), builder.Build());
            }
            return File("three.pdf");
        }


        /// <summary>
        /// The -r 20 keeps the PNGs small. pdftoppm writes one PNG per page, named from the prefix,
        /// so the file count equals the page count. Taking the prefix from the PDF's name keeps
        /// renders of different PDFs in one directory from matching each other's files.
        /// </summary>
        private int Render(string pPdf)
        {
            string prefix = File("render-" + Path.GetFileNameWithoutExtension(pPdf));
            Process render = Process.Start(new ProcessStartInfo("pdftoppm", "-r 20 -png \"" + pPdf + "\" \"" + prefix + "\"") { UseShellExecute = false });
            render.WaitForExit();
            // The exit code is checked before counting, so a failed render cannot pass as a
            // zero-page result.
            Assert.Equal(0, render.ExitCode);
            return Directory.GetFiles(mDir, Path.GetFileName(prefix) + "*.png").Length;
        }

        private static void AssertPdfA(PdfDocument pPdf)
        {
            UglyToad.PdfPig.Content.XmpMetadata xmp;
            Assert.True(pPdf.TryGetXmpMetadata(out xmp));
            // The presence of the "pdfaid" schema in the XMP packet is the PDF/A marker tested
            // for; conformance level is not checked.
            Assert.Contains("pdfaid", xmp.GetXDocument().ToString());
        }

        [Fact]
        public void ImagesBecomeOnePagePdfsAtTheirSize()
        {
            string jpeg = ImageFiles.Jpeg(File("colour.jpg"), ImageFiles.Page(400, 300), 200);
            new ClsConvertJPGToPDF().Execute(jpeg, File("jpeg.pdf"), "m", "d");
            string tiff = ImageFiles.Tiff(File("g4.tif"), 200, true, ImageFiles.Page(400, 600, false));
            new ClsConvertTIFFToPDF().Execute(tiff, File("tiff.pdf"), "m", "d");
            foreach (string pdf in new[] { File("jpeg.pdf"), File("tiff.pdf") })
                using (PdfDocument document = PdfDocument.Open(pdf))
                {
                    Assert.Equal(1, document.NumberOfPages);
                    // Both images are 400 px wide at 200 dpi, so 400 / 200 × 72 = 144 pt. The
                    // TIFF's 600 px height gives 600 / 200 × 72 = 216 pt, checked below.
                    Assert.Equal(144, document.GetPage(1).Width, 1);
                    Assert.Single(document.GetPage(1).GetImages());
                }
            using (PdfDocument document = PdfDocument.Open(File("tiff.pdf")))
                Assert.Equal(216, document.GetPage(1).Height, 1);
            Assert.Equal(1, Render(File("tiff.pdf")));
        }

        [Fact]
        public void PdfPagesBecomeJpegsAndTiffs()
        {
            string pdf = ThreePagePdf();
            ClsConvertPDFToJPEG toJpeg = new ClsConvertPDFToJPEG();
            toJpeg.Init();
            // Execute runs twice on the same instance, and only the second result is checked. That
            // result therefore comes from a run that finds the first run's output files already
            // present.
            toJpeg.Execute(pdf, mDir, "scan.v2.pdf", "doc", 20, 20, 72, ClsConvertTools.BitPerPixel.Bpp8, null);
            string[] jpegs = toJpeg.Execute(pdf, mDir, "scan.v2.pdf", "doc", 20, 20, 72, ClsConvertTools.BitPerPixel.Bpp8, null);
            toJpeg.Dispose();
            Assert.Equal(3, jpegs.Length);
            // The output name takes the third argument without its last extension, adds a 1-based
            // page number and ends in upper-case .JPG.
            Assert.Equal("scan.v2_1.JPG", Path.GetFileName(jpegs[0]));
            Assert.Equal(72, ImageFiles.JpegDpi(jpegs[0]));
            // Reading the bytes into a MemoryStream means GDI+ does not hold the file open, so
            // Dispose can still delete the directory.
            using (Bitmap page = new Bitmap(new MemoryStream(System.IO.File.ReadAllBytes(jpegs[1]))))
            {
                // At 72 dpi one pixel equals one point, so the A5 page of 420 × 595 pt comes out
                // as 420 × 595 px.
                Assert.Equal(new Size(420, 595), page.Size);
                Assert.Equal(System.Drawing.Imaging.PixelFormat.Format8bppIndexed, page.PixelFormat);
                // PDF y counts up from the bottom, so the baseline at y = 500 pt falls on row 595
                // − 500 = 95. Rows 75–96 and columns 50–199 span the 24 pt "Page number 2" text,
                // and at least one dark pixel there shows the text was rendered.
                Assert.Contains(Enumerable.Range(75, 22), y => Enumerable.Range(50, 150).Any(x => page.GetPixel(x, y).GetBrightness() < 0.5f));
            }

            ClsConvertPDFToMTIFF toMtiff = new ClsConvertPDFToMTIFF();
            toMtiff.Init();
            toMtiff.Execute(pdf, mDir, "scan.pdf", "doc");
            // The repeated Execute follows the same pattern as the JPEG case. Here a single
            // multi-page TIFF path comes back.
            string mtiff = toMtiff.Execute(pdf, mDir, "scan.pdf", "doc");
            toMtiff.Dispose();
            var pages = ImageFiles.ReadTiff(mtiff);
            Assert.Equal(3, pages.Count);
            Assert.All(pages, p => Assert.Equal(TiffCompression.CCITTFAX4, p.Compression));
            // More than 100 dark pixels on every page shows that each page's text survived the
            // bilevel G4 encoding.
            Assert.All(pages, p => Assert.True(p.DarkPixels > 100));

            ClsConvertPDFToTIF toTif = new ClsConvertPDFToTIF();
            toTif.Init();
            // A DPI of 100 is rejected with this message, while 200 is accepted below.
            Assert.Contains("Invalid DPI: 100.", ImageFiles.ErrorChain(() => toTif.Execute(pdf, mDir, "scan.pdf", "doc", 100)));
            string work = Directory.CreateDirectory(File("work")).FullName;
            // A separate work directory keeps the TIFFs apart from the files already in mDir.
            string[] tiffs = toTif.Execute(pdf, work, "scan.pdf", "doc", 200);
            toTif.Dispose();
            Assert.Equal(3, tiffs.Length);
            // Unlike the JPEG names, these names come from the input PDF's name, count from 0, and
            // are returned without a directory.
            Assert.Equal(new[] { "three_0.TIF", "three_1.TIF", "three_2.TIF" }, tiffs);
            ImageFiles.TiffPage first = ImageFiles.ReadTiff(Path.Combine(work, tiffs[0])).Single();
            Assert.Equal(TiffCompression.CCITTFAX4, first.Compression);
            // 420 pt at 200 dpi is 420 / 72 × 200 ≈ 1166.7 px, so the range allows for either
            // rounding.
            Assert.InRange(first.Width, 1166, 1168);
        }

        [Fact]
        public void PdfAndImagesBecomePdfA()
        {
            string pdf = ThreePagePdf();
            ClsConvertPDFToPDF_A_Pegasus toPdfA = new ClsConvertPDFToPDF_A_Pegasus();
            toPdfA.Init();
            toPdfA.Execute(pdf, File("a.pdf"), "FAX_G4", "m", "d", 100);
            using (PdfDocument document = PdfDocument.Open(File("a.pdf")))
            {
                Assert.Equal(3, document.NumberOfPages);
                // The 420 pt width shows the PDF/A conversion keeps the source page size.
                Assert.Equal(420, document.GetPage(1).Width, 1);
                AssertPdfA(document);
            }
            Assert.Equal(3, Render(File("a.pdf")));
            // Only the compression name differs from the successful call above, which isolates the
            // "Unknown compression" message.
            Assert.Contains("Unknown compression \"LZW\".", ImageFiles.ErrorChain(() => toPdfA.Execute(pdf, File("b.pdf"), "LZW", "m", "d", 100)));
            toPdfA.Dispose();

            string[] images = { ImageFiles.Tiff(File("1.tif"), 200, true, ImageFiles.Page(400, 600, false)), ImageFiles.Jpeg(File("2.jpg"), ImageFiles.Page(300, 300), 100) };
            ClsConvertTIFToPDFA_Pegasus imagesToPdfA = new ClsConvertTIFToPDFA_Pegasus();
            // This converter is prepared with InitializePDFExpress, which must report success,
            // instead of Init.
            Assert.True(imagesToPdfA.InitializePDFExpress());
            imagesToPdfA.Execute(images, File("images.pdf"));
            using (PdfDocument document = PdfDocument.Open(File("images.pdf")))
            {
                Assert.Equal(2, document.NumberOfPages);
                // Page 2 is the JPEG, which must arrive as exactly one image.
                Assert.Single(document.GetPage(2).GetImages());
                AssertPdfA(document);
            }
            Assert.Equal(2, Render(File("images.pdf")));
            // The message names the file that could not be read, even though the first file in the
            // list is valid.
            Assert.Contains("Convert TIFF to PDF pegasus failed: " + File("gone.tif") + ".", ImageFiles.ErrorChain(() => imagesToPdfA.Execute(new[] { images[0], File("gone.tif") }, File("gone.pdf"))));
        }

        [Fact]
        public void PdfConversionErrorsEndInTheirOwnMessages()
        {
            ClsConvertPDFToJPEG toJpeg = new ClsConvertPDFToJPEG();
            toJpeg.Init();
            // A path to a file that does not exist must show up in the error text.
            Assert.Contains(File("missing.pdf"), ImageFiles.ErrorChain(() => toJpeg.Execute(File("missing.pdf"), mDir, "m.pdf", "d", 20, 20, 72, ClsConvertTools.BitPerPixel.Bpp24, null)));
            // An empty name must produce an error that names the pPDFFileName parameter.
            Assert.Contains("pPDFFileName", ImageFiles.ErrorChain(() => toJpeg.Execute("", mDir, "m.pdf", "d", 20, 20, 72, ClsConvertTools.BitPerPixel.Bpp24, null)));
            System.IO.File.WriteAllText(File("broken.pdf"), "this is not a PDF");
            // A file with text content but no PDF structure must fail inside the conversion
            // itself, with this message.
            Assert.Contains("Convert PDF to TIF failed", ImageFiles.ErrorChain(() => toJpeg.Execute(File("broken.pdf"), mDir, "m.pdf", "d", 20, 20, 72, ClsConvertTools.BitPerPixel.Bpp24, null)));
            toJpeg.Dispose();
            // A null output path must produce an error that names the pPdfFile parameter.
            Assert.Contains("pPdfFile", ImageFiles.ErrorChain(() => new ClsConvertJPGToPDF().Execute(File("x.jpg"), null, "m", "d")));
        }
    }
}
