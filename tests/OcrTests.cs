/*
 * Runs the OCR classes end to end on synthetic pages under xUnit. Printed German and English lines
 * are drawn, written as G4 TIFFs through ImageFiles, recognized into PDFs or XML, and read back
 * with PdfPig or LINQ to XML. Recognition is judged by WordsFound, which tolerates a few misread
 * words. Each test gets a new temporary folder, and Dispose withdraws the test-only engine
 * acceptance that the OCR tests switch on before creating engines.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Evreria.Exceptions;
using Evreria.IPSLib;
using FREngine;
using UglyToad.PdfPig;
using Xunit;

namespace Evreria.Tests
{
    /// <summary>
    /// Shares a collection with the other tests that change Environment.CurrentDirectory, which is
    /// process-wide, so xUnit does not run them at the same time.
    /// </summary>
    [Collection("CurrentDirectory")]
    public class OcrTests : IDisposable
    {
        private const string English = "The quick brown fox jumps over the lazy dog";
        private const string German = "Der schnelle Fuchs springt heute über den Zaun";
        private readonly string mDir = ImageFiles.NewDir();

        public void Dispose() { EngineLoader.AcceptForTests = false; Directory.Delete(mDir, true); }

        private string File(string pName) { return Path.Combine(mDir, pName); }

        /// <summary>A 300 DPI page with two printed lines, turned by pTurn degrees clockwise.</summary>
        private static Bitmap TextPage(string pText, int pTurn = 0)
        {
            Bitmap page = new Bitmap(1700, 500);
            using (Graphics g = Graphics.FromImage(page))
            using (Font font = new Font("DejaVu Sans", 40, GraphicsUnit.Pixel))
            {
                g.Clear(Color.White);
                g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                g.DrawString(pText, font, Brushes.Black, 80, 120);
                g.DrawString(pText.ToUpperInvariant(), font, Brushes.Black, 80, 260);
            }
            // Only 90 is handled: Rotate90FlipNone turns the 1700 x 500 page into 500 x 1700, and
            // any other value leaves the page upright.
            if (pTurn == 90) page.RotateFlip(RotateFlipType.Rotate90FlipNone);
            return page;
        }

        private static int WordsFound(string pText, string pExpected)
        {
            // Counts expected words found anywhere as case-insensitive substrings, so "The" also
            // matches inside "them". The tests ask for at least 6 of the 8 German or 9 English
            // words.
            return pExpected.Split(' ').Count(w => pText.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private static string PdfText(string pPdf, int pPages)
        {
            using (PdfDocument pdf = PdfDocument.Open(pPdf))
            {
                Assert.Equal(pPages, pdf.NumberOfPages);
                return string.Join(" ", pdf.GetPages().Select(p => string.Join(" ", p.GetWords().Select(w => w.Text))));
            }
        }

        [Fact]
        public void WithoutTheLicenceTheEngineIsNotCreated()
        {
            Assert.IsType<ClsException>(Record.Exception(() => new ClsTiffToPDF()));
            Exception ex = Record.Exception(() => new ClsOcrOnTiffForXmlExport().InitRuntime());
            Assert.IsAssignableFrom<ClsException>(ex);
            // Without AcceptForTests both engines refuse; the code is searched for in the message
            // or the first inner message.
            Assert.Contains("2147746049", ex.Message + (ex.InnerException != null ? ex.InnerException.Message : ""));
        }

        [Fact]
        public void OcrJobsWriteSearchablePdfsAndXml()
        {
            EngineLoader.AcceptForTests = true;
            string twoPages = ImageFiles.Tiff(File("two.tif"), 300, true, TextPage(German), TextPage(English, 90));

            string pdf = new ClsTiffToPDF().OCRImg(twoPages);
            // The PDF takes the TIFF's name with a .pdf extension, in the same folder.
            Assert.Equal(File("two.pdf"), pdf);
            string text = PdfText(pdf, 2);
            Assert.True(WordsFound(text, German) >= 6, text);
            // Words from both pages must be read, and the second page is turned 90 degrees, so the
            // turned page has to be recognized too.
            Assert.True(WordsFound(text, English) >= 6, text);

            ClsTiffToPDF pdfA = new ClsTiffToPDF(true) { PdfaMode = ClsTiffToPDF.enPDFAMode.Pdfa1b };
            string english = ImageFiles.Tiff(File("english.tif"), 300, true, TextPage(English));
            string display = ImageFiles.Jpeg(File("display.jpg"), TextPage(English), 150);
            string withDisplay = pdfA.OCRImg(english, display);
            Assert.True(WordsFound(PdfText(withDisplay, 1), English) >= 6);
            using (PdfDocument document = PdfDocument.Open(withDisplay))
            {
                UglyToad.PdfPig.Content.XmpMetadata xmp;
                Assert.True(document.TryGetXmpMetadata(out xmp));
                Assert.Contains("pdfaid", xmp.GetXDocument().ToString());
            }

            // The German page leaves out the optional SamplesPerPixel tag (default 1), as some writers do.
            byte[] tif = System.IO.File.ReadAllBytes(ImageFiles.Tiff(File("german.tif"), 300, true, TextPage(German)));
            // Takes the first IFD offset from bytes 4 to 7 and its entry count from the 2 bytes at
            // that offset, read with BitConverter, then finds the 12-byte entry with tag 277.
            int ifd = BitConverter.ToInt32(tif, 4), count = BitConverter.ToUInt16(tif, ifd);
            int entry = Enumerable.Range(0, count).Select(k => ifd + 2 + 12 * k).First(e => BitConverter.ToUInt16(tif, e) == 277);
            // Shifts the later entries and the 4-byte next-IFD offset left over the removed entry.
            // With 12 entries and the third removed, 9 entries plus the offset, 112 bytes, move.
            Array.Copy(tif, entry + 12, tif, entry, ifd + 2 + 12 * count + 4 - entry - 12);
            // Only the low byte of the count is rewritten, which holds while the count stays below
            // 256.
            tif[ifd] = (byte)(count - 1);
            System.IO.File.WriteAllBytes(File("german.tif"), tif);
            new ClsTiffToPDF().OCRImg(new[] { english, File("german.tif") }, File("both.pdf"));
            // The source TIFF stays in place after the multi-file call.
            Assert.True(System.IO.File.Exists(english));
            Assert.True(WordsFound(PdfText(File("both.pdf"), 2), German) >= 6);
            english = ImageFiles.Tiff(File("english2.tif"), 300, true, TextPage(English));
            display = ImageFiles.Jpeg(File("display2.jpg"), TextPage(English), 150);
            new ClsTiffToPDF(true).OCRImg(new[] { english }, new[] { display }, File("shown.pdf"));
            Assert.True(System.IO.File.Exists(display));
            Assert.True(WordsFound(PdfText(File("shown.pdf"), 1), English) >= 6);

            english = ImageFiles.Tiff(File("english3.tif"), 300, true, TextPage(English));
            ClsOcrOnTiffForXmlExport xml = new ClsOcrOnTiffForXmlExport { WriteCharAttributes = true };
            xml.InitRuntime();
            string xmlFile = xml.OCRImg(english);
            // An A4 page with one short line has too little text to judge its orientation; it is recognized as it stands.
            Bitmap line = new Bitmap(2480, 3508);
            using (Graphics g = Graphics.FromImage(line))
            using (Font font = new Font("DejaVu Sans", 40, GraphicsUnit.Pixel))
            {
                g.Clear(Color.White);
                g.DrawString("DELIVERY 5521 Kiel", font, Brushes.Black, 200, 300);
            }
            // A bare file name is read from, and its XML written to, the current folder.
            ImageFiles.Tiff(File("line.tif"), 300, true, line);
            string current = Environment.CurrentDirectory;
            Environment.CurrentDirectory = mDir;
            string lineXml = xml.OCRImg("line.tif");
            Environment.CurrentDirectory = current;
            // The returned name stays relative, so File() is needed to load it afterwards.
            Assert.Equal("line.Xml", lineXml);
            string lineWords = string.Join(" ", XElement.Load(File(lineXml)).Descendants("word").Select(w => (string)w.Attribute("text")));
            Assert.Equal(3, WordsFound(lineWords, "DELIVERY 5521 Kiel"));
            xml.Dispose();
            XElement root = XElement.Load(xmlFile);
            string words = string.Join(" ", root.Descendants("word").Select(w => (string)w.Attribute("text")));
            Assert.True(WordsFound(words, English) >= 6, words);
            // WriteCharAttributes makes the XML carry charParams elements.
            Assert.NotEmpty(root.Descendants("charParams"));
        }

        [Fact]
        public void BatchConvertsTheWatchFolderUntilStopped()
        {
            EngineLoader.AcceptForTests = true;
            ClsTiffToPDFBatch batch = new ClsTiffToPDFBatch();
            // A fresh GUID subfolder of the Images folder keeps this run's files apart from
            // others.
            string watch = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "OCRTiffToPDF", "Images", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(watch);
            try
            {
                ImageFiles.Tiff(Path.Combine(watch, "scan.tif"), 300, true, TextPage(English));
                // An image that can't be read is set aside, and the batch goes on.
                System.IO.File.WriteAllText(Path.Combine(watch, "broken.tif"), "not an image");
                batch.Start();
                DateTime until = DateTime.Now.AddSeconds(120);
                // Polls every 200 ms for up to 120 seconds until a .tuff file exists for both
                // inputs, the readable one and the broken one.
                while (!(System.IO.File.Exists(Path.Combine(watch, "scan.tuff")) && System.IO.File.Exists(Path.Combine(watch, "broken.tuff"))) && DateTime.Now < until)
                    Thread.Sleep(200);
                batch.Stop();
                Assert.True(System.IO.File.Exists(Path.Combine(watch, "scan.tuff")));
                Assert.True(System.IO.File.Exists(Path.Combine(watch, "broken.tuff")));
                // The readable input must be gone under its old name, and its PDF must be written
                // beside it.
                Assert.False(System.IO.File.Exists(Path.Combine(watch, "scan.tif")));
                Assert.True(WordsFound(PdfText(Path.Combine(watch, "scan.pdf"), 1), English) >= 6);
            }
            finally
            {
                // Stopping again in finally covers a failure before the first Stop, and the folder
                // is deleted only after the pause.
                batch.Stop();
                Thread.Sleep(2500);
                Directory.Delete(watch, true);
            }
        }
    }
}
