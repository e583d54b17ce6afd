// Stand-in for the FineReader OCR engine (FREngine), which no registry serves: page files are
// split out of image files, pages are recognized by Debian's tesseract (tesseract-ocr with its
// deu/eng data and orientation detection), the layout holds the words with their boxes, and the
// exporter writes searchable PDF or PDF/A (page picture over an invisible text layer, through
// PdfPig) or XML. GetEngineObject is the engine's licence check: it knows no serial number and
// refuses every one, unless a test has set EngineLoader.AcceptForTests.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BitMiracle.LibTiff.Classic;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Writer;

namespace FREngine
{
    /// <summary>Creates the engine; the engine's licence check.</summary>
    public static class EngineLoader
    {
        /// <summary>Set only by tests, to let the licence check accept.</summary>
        public static bool AcceptForTests { get; set; }

        /// <summary>0 and an engine when the licence is accepted, else an error code (0x80040101) and no engine.</summary>
        public static uint GetEngineObject(string pDevSN, string pReserved1, string pReserved2, ref IEngine pEngine)
        {
            if (!AcceptForTests)
                return 0x80040101;
            pEngine = new Engine();
            return 0;
        }
    }

    public interface IImagePasswordCallback { }

    public class documentInfo { }

    public class StringsCollection
    {
        private readonly List<string> mItems = new List<string>();
        public int Count { get { return mItems.Count; } }
        public string Item(int pIndex) { return mItems[pIndex]; }
        public void Add(string pItem) { mItems.Add(pItem); }
    }

    public class PrepareImageMode
    {
        public bool CorrectSkew { get; set; }
    }

    /// <summary>Size and resolution of a page image.</summary>
    public class ImageInfo
    {
        private readonly ImageDocument mDocument;
        internal ImageInfo(ImageDocument pDocument) { mDocument = pDocument; }
        public int Width { get { return mDocument.Bitmap.Width; } }
        public int Height { get { return mDocument.Bitmap.Height; } }
        public int XResolution { get { return (int)Math.Round(mDocument.Bitmap.HorizontalResolution); } }
        public int YResolution { get { return (int)Math.Round(mDocument.Bitmap.VerticalResolution); } }
    }

    /// <summary>An opened page image.</summary>
    public class ImageDocument
    {
        internal ImageDocument(string pFileName)
        {
            FileName = pFileName;
            byte[] bytes = File.ReadAllBytes(pFileName);
            if (Tiffs.IsTiff(bytes))
            {
                // TIFFs are read with LibTiff.NET: System.Drawing does not read every valid TIFF.
                bool bilevel;
                using (Tiff tiff = Tiff.ClientOpen("in", "r", new MemoryStream(bytes), new TiffStream()))
                    Bitmap = Tiffs.Page(tiff, out bilevel);
                Bilevel = bilevel;
            }
            else
            using (Bitmap loaded = new Bitmap(new MemoryStream(bytes)))
            {
                Bitmap = new Bitmap(loaded.Width, loaded.Height, PixelFormat.Format32bppArgb);
                using (Graphics g = Graphics.FromImage(Bitmap))
                {
                    g.Clear(Color.White);
                    g.DrawImage(loaded, new Rectangle(0, 0, loaded.Width, loaded.Height));
                }
                Bitmap.SetResolution(loaded.HorizontalResolution > 1 ? loaded.HorizontalResolution : 300, loaded.VerticalResolution > 1 ? loaded.VerticalResolution : 300);
                Bilevel = Image.GetPixelFormatSize(loaded.PixelFormat) == 1;
            }
            BlackWhiteImage = new ImageInfo(this);
        }

        internal string FileName { get; private set; }
        internal Bitmap Bitmap { get; set; }
        internal bool Bilevel { get; private set; }
        internal bool Modified { get; set; }
        public ImageInfo BlackWhiteImage { get; private set; }

        /// <summary>Turns the page clockwise by a quarter turn multiple.</summary>
        internal void Rotate(int pDegrees)
        {
            RotateFlipType[] turns = { RotateFlipType.RotateNoneFlipNone, RotateFlipType.Rotate90FlipNone, RotateFlipType.Rotate180FlipNone, RotateFlipType.Rotate270FlipNone };
            Bitmap.RotateFlip(turns[((pDegrees / 90) % 4 + 4) % 4]);
            Modified = pDegrees % 360 != 0;
        }

        /// <summary>Writes a page changed by the analysis (rotated) back to its file.</summary>
        public void SaveModified()
        {
            if (!Modified)
                return;
            if (Path.GetExtension(FileName).ToLowerInvariant().StartsWith(".tif"))
                File.WriteAllBytes(FileName, Tiffs.Write(Bitmap, Bilevel));
            else
                using (FileStream stream = File.Create(FileName))
                    Bitmap.Save(stream, Path.GetExtension(FileName).ToLowerInvariant().StartsWith(".jp") ? ImageFormat.Jpeg : ImageFormat.Png);
            Modified = false;
        }
    }

    /// <summary>A recognized word with its box in pixels and its block and line.</summary>
    public class Word
    {
        public string Text;
        public Rectangle Box;
        public int Block, Line, Confidence;
    }

    /// <summary>The layout of a page: its size in pixels, its resolution and its words.</summary>
    public class Layout
    {
        private int mWidth, mHeight;
        internal List<Word> Words = new List<Word>();
        internal float Dpi = 300;

        /// <summary>Setting the size scales the word boxes to it.</summary>
        public int Width
        {
            get { return mWidth; }
            set
            {
                if (mWidth > 0)
                    foreach (Word w in Words)
                        w.Box = new Rectangle(w.Box.X * value / mWidth, w.Box.Y, w.Box.Width * value / mWidth, w.Box.Height);
                mWidth = value;
            }
        }

        public int Height
        {
            get { return mHeight; }
            set
            {
                if (mHeight > 0)
                    foreach (Word w in Words)
                        w.Box = new Rectangle(w.Box.X, w.Box.Y * value / mHeight, w.Box.Width, w.Box.Height * value / mHeight);
                mHeight = value;
            }
        }

        internal void SetSize(int pWidth, int pHeight) { mWidth = pWidth; mHeight = pHeight; }

        public void SaveToFile(string pFileName)
        {
            XElement layout = new XElement("Layout", new XAttribute("Width", mWidth), new XAttribute("Height", mHeight), new XAttribute("Dpi", Dpi.ToString(CultureInfo.InvariantCulture)),
                Words.Select(w => new XElement("Word", new XAttribute("X", w.Box.X), new XAttribute("Y", w.Box.Y), new XAttribute("W", w.Box.Width), new XAttribute("H", w.Box.Height),
                    new XAttribute("Block", w.Block), new XAttribute("Line", w.Line), new XAttribute("Confidence", w.Confidence), w.Text)));
            using (FileStream stream = File.Create(pFileName))
                layout.Save(stream);
        }

        public void LoadFromFile(string pFileName)
        {
            XElement root = XElement.Parse(File.ReadAllText(pFileName));
            SetSize((int)root.Attribute("Width"), (int)root.Attribute("Height"));
            Dpi = float.Parse((string)root.Attribute("Dpi"), CultureInfo.InvariantCulture);
            Words = root.Elements("Word").Select(e => new Word
            {
                Text = e.Value,
                Box = new Rectangle((int)e.Attribute("X"), (int)e.Attribute("Y"), (int)e.Attribute("W"), (int)e.Attribute("H")),
                Block = (int)e.Attribute("Block"),
                Line = (int)e.Attribute("Line"),
                Confidence = (int)e.Attribute("Confidence"),
            }).ToList();
        }
    }

    public class PageAnalysisParams
    {
        /// <summary>
        /// DetectPictures and DetectTables are set but never read here: AnalyzeAndRecognizePage
        /// acts only on DetectOrientation, so every region comes back as words, where the real
        /// engine's analysis finds picture and table blocks.
        /// </summary>
        public bool DetectPictures { get; set; }
        public bool DetectTables { get; set; }
        public bool DetectOrientation { get; set; }
    }

    public class RecognizerParams
    {
        private static readonly Dictionary<string, string> sLanguages = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "German", "deu" }, { "GermanNewSpelling", "deu" }, { "English", "eng" },
        };

        internal string Languages = "eng";

        /// <summary>
        /// FastMode is never read: tesseract is always run the same way, whereas the real engine
        /// trades accuracy for speed when it is set.
        /// </summary>
        public bool FastMode { get; set; }

        /// <summary>One language name or several separated by commas (German, English).</summary>
        public void SetPredefinedTextLanguage(string pLanguages)
        {
            // Only German, GermanNewSpelling and English are mapped (German and GermanNewSpelling
            // both give deu); any other name throws ArgumentException, though the real engine
            // knows many more predefined languages.
            string[] codes = pLanguages.Split(',', ';').Select(l => l.Trim()).Where(l => l.Length > 0)
                .Select(l => { string c; if (!sLanguages.TryGetValue(l, out c)) throw new ArgumentException("Unknown language: " + l); return c; }).Distinct().ToArray();
            Languages = string.Join("+", codes);
        }
    }

    public class PageProcessingParams
    {
        public PageAnalysisParams PageAnalysisParams { get; set; } = new PageAnalysisParams();
        public RecognizerParams RecognizerParams { get; set; } = new RecognizerParams();
    }

    public enum ExportPictureFormatEnum { EPF_Auto, EPF_CCITT4, EPF_JpegColor, EPF_JpegGray }

    public enum FileExportFormatEnum { FEF_PDF, FEF_PDFA, FEF_XML }

    public class PDFExportParams
    {
        public PDFExportModeEnum ExportMode { get; set; } = PDFExportModeEnum.PEM_ImageOnText;
        public bool KeepTextAndBackgroundColor { get; set; }
        public ExportPictureFormatEnum PictureFormat { get; set; }
        public int PictureResolution { get; set; }
        public string Author { get; set; }
        public int Quality { get; set; } = 75;
    }

    public class PDFAExportParams : PDFExportParams
    {
        public bool WritePDFA1A { get; set; }
    }

    public class XMLExportParams
    {
        public bool WriteCharAttributes { get; set; }
        public bool WriteCharFormatting { get; set; }
    }

    /// <summary>Writes the recognized pages, pulling each page's picture and layout back through IRecognizedPages.</summary>
    public class Exporter
    {
        private static readonly string sFontFile = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";

        public void ExportPagesEx(FileExportFormatEnum pFormat, string pFileName, int pFlags, IRecognizedPages pPages, object pParams)
        {
            if (pFormat == FileExportFormatEnum.FEF_XML)
            {
                ExportXml(pFileName, pPages, pParams as XMLExportParams ?? new XMLExportParams());
                return;
            }
            PDFExportParams options = pParams as PDFExportParams ?? new PDFExportParams();
            using (PdfDocumentBuilder builder = new PdfDocumentBuilder())
            {
                if (pFormat == FileExportFormatEnum.FEF_PDFA)
                    builder.ArchiveStandard = options is PDFAExportParams && ((PDFAExportParams)options).WritePDFA1A ? PdfAStandard.A1A : PdfAStandard.A1B;
                if (!string.IsNullOrEmpty(options.Author))
                    builder.DocumentInformation.Author = options.Author;
                PdfDocumentBuilder.AddedFont font = builder.AddTrueTypeFont(File.ReadAllBytes(sFontFile));
                for (int i = 0; i < pPages.Count; i++)
                {
                    ImageDocument image = pPages.get_ImageDocument(i);
                    Layout layout = pPages.get_Layout(i);
                    double dpiX = image.Bitmap.HorizontalResolution, dpiY = image.Bitmap.VerticalResolution;
                    double width = image.Bitmap.Width * 72 / dpiX, height = image.Bitmap.Height * 72 / dpiY;
                    PdfPageBuilder page = builder.AddPage(width, height);
                    PdfRectangle box = new PdfRectangle(0, 0, width, height);
                    if (options.ExportMode != PDFExportModeEnum.PEM_TextOnly)
                    {
                        if (options.PictureFormat == ExportPictureFormatEnum.EPF_CCITT4)
                            page.AddCcittG4(Tiffs.G4(image.Bitmap), image.Bitmap.Width, image.Bitmap.Height, box, false);
                        else
                            page.AddJpeg(Jpeg(image.Bitmap, options.Quality), box);
                    }
                    if (options.ExportMode != PDFExportModeEnum.PEM_ImageOnly)
                    {
                        double sx = width / Math.Max(1, layout.Width > 0 ? layout.Width : image.Bitmap.Width), sy = height / Math.Max(1, layout.Height > 0 ? layout.Height : image.Bitmap.Height);
                        page.SetTextRenderingMode(options.ExportMode == PDFExportModeEnum.PEM_TextOnly ? TextRenderingMode.Fill : TextRenderingMode.Neither);
                        foreach (Word word in layout.Words)
                        {
                            // The size that makes the word's text as wide as its ink, so the words of a line read as one line.
                            IReadOnlyList<UglyToad.PdfPig.Content.Letter> letters = page.MeasureText(word.Text, 10, new PdfPoint(0, 0), font);
                            double measured = letters.Count > 0 ? letters[letters.Count - 1].EndBaseLine.X - letters[0].StartBaseLine.X : 0;
                            double size = measured > 0 ? Math.Max(1, 10 * word.Box.Width * sx / measured) : Math.Max(1, word.Box.Height * sy);
                            page.AddText(word.Text, size, new PdfPoint(word.Box.X * sx, height - (word.Box.Y + word.Box.Height) * sy + size * 0.2), font);
                        }
                        page.SetTextRenderingMode(TextRenderingMode.Fill);
                    }
                    pPages.ReleasePage(i);
                }
                File.WriteAllBytes(pFileName, builder.Build());
            }
        }

        private static byte[] Jpeg(Bitmap pBitmap, int pQuality)
        {
            ImageCodecInfo codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
            using (EncoderParameters parameters = new EncoderParameters(1))
            using (Bitmap rgb = new Bitmap(pBitmap.Width, pBitmap.Height, PixelFormat.Format24bppRgb))
            using (MemoryStream stream = new MemoryStream())
            {
                using (Graphics g = Graphics.FromImage(rgb))
                    g.DrawImage(pBitmap, new Rectangle(0, 0, pBitmap.Width, pBitmap.Height));
                parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)Math.Max(1, Math.Min(100, pQuality)));
                rgb.Save(stream, codec, parameters);
                return stream.ToArray();
            }
        }

        /// <summary>Pages, blocks, lines and words with their boxes; characters when asked.</summary>
        private static void ExportXml(string pFileName, IRecognizedPages pPages, XMLExportParams pParams)
        {
            XElement document = new XElement("document");
            for (int i = 0; i < pPages.Count; i++)
            {
                Layout layout = pPages.get_Layout(i);
                XElement page = new XElement("page", new XAttribute("width", layout.Width), new XAttribute("height", layout.Height), new XAttribute("resolution", (int)layout.Dpi));
                foreach (var block in layout.Words.GroupBy(w => w.Block))
                {
                    // Every block is written with blockType Text, since this stub never finds
                    // tables or pictures; the real engine's XML gives such blocks their own type.
                    XElement blockElement = new XElement("block", new XAttribute("blockType", "Text"));
                    foreach (var line in block.GroupBy(w => w.Line))
                    {
                        XElement lineElement = new XElement("line", Bounds(line));
                        foreach (Word word in line)
                        {
                            XElement wordElement = new XElement("word", Bounds(new[] { word }), new XAttribute("text", word.Text));
                            if (pParams.WriteCharAttributes || pParams.WriteCharFormatting)
                            {
                                double step = (double)word.Box.Width / Math.Max(1, word.Text.Length);
                                for (int c = 0; c < word.Text.Length; c++)
                                {
                                    XElement charElement = new XElement("charParams", word.Text[c].ToString());
                                    if (pParams.WriteCharAttributes)
                                        charElement.Add(new XAttribute("l", (int)(word.Box.X + c * step)), new XAttribute("t", word.Box.Y), new XAttribute("r", (int)(word.Box.X + (c + 1) * step)), new XAttribute("b", word.Box.Bottom), new XAttribute("charConfidence", word.Confidence));
                                    if (pParams.WriteCharFormatting)
                                        charElement.Add(new XAttribute("fontSize", (int)Math.Round(word.Box.Height * 72.0 / layout.Dpi)), new XAttribute("lang", "auto"));
                                    wordElement.Add(charElement);
                                }
                            }
                            lineElement.Add(wordElement);
                        }
                        blockElement.Add(lineElement);
                    }
                    page.Add(blockElement);
                }
                document.Add(page);
                pPages.ReleasePage(i);
            }
            using (FileStream stream = File.Create(pFileName))
                document.Save(stream);
        }

        private static object[] Bounds(IEnumerable<Word> pWords)
        {
            return new object[] { new XAttribute("l", pWords.Min(w => w.Box.Left)), new XAttribute("t", pWords.Min(w => w.Box.Top)), new XAttribute("r", pWords.Max(w => w.Box.Right)), new XAttribute("b", pWords.Max(w => w.Box.Bottom)) };
        }
    }

    /// <summary>The engine: prepares page files, opens pages, recognizes them with tesseract.</summary>
    public class Engine : IEngine
    {
        public PageAnalysisParams CreatePageAnalysisParams() { return new PageAnalysisParams(); }
        public RecognizerParams CreateRecognizerParams() { return new RecognizerParams(); }
        public PageProcessingParams CreatePageProcessingParams() { return new PageProcessingParams(); }
        public PrepareImageMode CreatePrepareImageMode() { return new PrepareImageMode(); }
        public Layout CreateLayout() { return new Layout(); }
        public StringsCollection CreateStringsCollection() { return new StringsCollection(); }
        public PDFExportParams CreatePDFExportParams() { return new PDFExportParams(); }
        public PDFAExportParams CreatePDFAExportParams() { return new PDFAExportParams(); }
        public XMLExportParams CreateXMLExportParams() { return new XMLExportParams(); }
        public Exporter CreateExporter() { return new Exporter(); }
        public void CleanDocumentAnalyzer() { }

        /// <summary>Writes each page of the image file (or the page asked, 1-based) to the folder; returns their paths.</summary>
        public StringsCollection PrepareImage(string FileName, string DestinationFolder, PrepareImageMode PrepareMode, int PageNumber, IImagePasswordCallback passwordCallback, ref documentInfo pdfInfo)
        {
            StringsCollection result = new StringsCollection();
            byte[] bytes = File.ReadAllBytes(FileName);
            string name = Path.GetFileNameWithoutExtension(FileName);
            if (Tiffs.IsTiff(bytes))
            {
                List<byte[]> pages = Tiffs.Split(bytes);
                for (int i = 0; i < pages.Count; i++)
                {
                    if (PageNumber > 0 && PageNumber != i + 1) continue;
                    string page = Path.Combine(DestinationFolder, name + "_" + (i + 1) + ".tif");
                    File.WriteAllBytes(page, pages[i]);
                    result.Add(page);
                }
            }
            else
            {
                string page = Path.Combine(DestinationFolder, name + "_1" + Path.GetExtension(FileName));
                File.WriteAllBytes(page, bytes);
                result.Add(page);
            }
            if (PrepareMode != null && PrepareMode.CorrectSkew)
                for (int i = 0; i < result.Count; i++)
                    Deskew(result.Item(i));
            return result;
        }

        public ImageDocument PrepareAndOpenImage(string FileName, PrepareImageMode PrepareMode, IImagePasswordCallback passwordCallback, ref documentInfo pdfInfo)
        {
            if (PrepareMode != null && PrepareMode.CorrectSkew)
                Deskew(FileName);
            return new ImageDocument(FileName);
        }

        /// <summary>
        /// Straightens the page file by the median slope of its recognized lines of two or more
        /// words; the file is rewritten only when the page is skewed by a tenth of a degree or more.
        /// </summary>
        private void Deskew(string pFileName)
        {
            ImageDocument page = new ImageDocument(pFileName);
            Layout layout = new Layout();
            AnalyzeAndRecognizePage(page, new PageProcessingParams(), layout);
            List<double> slopes = layout.Words.GroupBy(w => w.Block * 1000000 + w.Line).Where(l => l.Count() > 1).Select(l =>
            {
                Word first = l.OrderBy(w => w.Box.X).First(), last = l.OrderBy(w => w.Box.X).Last();
                return Math.Atan2(last.Box.Y + last.Box.Height / 2.0 - first.Box.Y - first.Box.Height / 2.0, last.Box.X - first.Box.X) * 180 / Math.PI;
            }).OrderBy(a => a).ToList();
            if (slopes.Count == 0 || Math.Abs(slopes[slopes.Count / 2]) < 0.1)
                return;
            Bitmap straight = new Bitmap(page.Bitmap.Width, page.Bitmap.Height, PixelFormat.Format32bppArgb);
            straight.SetResolution(page.Bitmap.HorizontalResolution, page.Bitmap.VerticalResolution);
            using (Graphics g = Graphics.FromImage(straight))
            {
                g.Clear(Color.White);
                g.TranslateTransform(straight.Width / 2f, straight.Height / 2f);
                g.RotateTransform((float)-slopes[slopes.Count / 2]);
                g.DrawImage(page.Bitmap, -straight.Width / 2f, -straight.Height / 2f, straight.Width, straight.Height);
            }
            page.Bitmap.Dispose();
            page.Bitmap = straight;
            page.Modified = true;
            page.SaveModified();
        }

        /// <summary>Turns the page upright when asked, then recognizes its words in the languages set.</summary>
        public void AnalyzeAndRecognizePage(ImageDocument ImageDocument, PageProcessingParams processingParams, Layout Layout, documentInfo pdfInfo = null)
        {
            string dir = TempDir();
            try
            {
                string png = Path.Combine(dir, "page.png");
                int dpi = (int)Math.Round(ImageDocument.Bitmap.HorizontalResolution);
                if (processingParams.PageAnalysisParams != null && processingParams.PageAnalysisParams.DetectOrientation)
                {
                    ImageDocument.Bitmap.Save(png, ImageFormat.Png);
                    string osd;
                    try
                    {
                        osd = Tesseract("\"" + png + "\" - --psm 0 --dpi " + dpi);
                    }
                    catch (InvalidOperationException ex) when (ex.Message.Contains("Too few characters"))
                    {
                        osd = ""; // too little text to judge the orientation: the page is left as it is
                    }
                    string rotate = osd.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.StartsWith("Rotate:"));
                    int degrees;
                    if (rotate != null && int.TryParse(rotate.Substring(7).Trim(), out degrees) && degrees % 360 != 0)
                        ImageDocument.Rotate(degrees);
                }
                ImageDocument.Bitmap.Save(png, ImageFormat.Png);
                string languages = processingParams.RecognizerParams != null ? processingParams.RecognizerParams.Languages : "eng";
                Tesseract("\"" + png + "\" \"" + Path.Combine(dir, "out") + "\" -l " + languages + " --dpi " + dpi + " tsv");
                Layout.Words.Clear();
                foreach (string line in File.ReadAllLines(Path.Combine(dir, "out.tsv")).Skip(1))
                {
                    string[] f = line.Split('\t');
                    if (f.Length < 12 || f[0] != "5" || string.IsNullOrWhiteSpace(f[11])) continue;
                    Layout.Words.Add(new Word
                    {
                        Text = f[11],
                        Box = new Rectangle(int.Parse(f[6]), int.Parse(f[7]), int.Parse(f[8]), int.Parse(f[9])),
                        Block = int.Parse(f[2]),
                        Line = int.Parse(f[3]) * 1000 + int.Parse(f[4]),
                        Confidence = (int)double.Parse(f[10], CultureInfo.InvariantCulture),
                    });
                }
                Layout.SetSize(ImageDocument.Bitmap.Width, ImageDocument.Bitmap.Height);
                Layout.Dpi = ImageDocument.Bitmap.HorizontalResolution;
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        private static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "frengine-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Runs tesseract in its own folder and returns what it printed.</summary>
        private static string Tesseract(string pArguments)
        {
            ProcessStartInfo start = new ProcessStartInfo("tesseract", pArguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            start.EnvironmentVariables["OMP_THREAD_LIMIT"] = "1";
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException("tesseract failed: " + error);
                return output + error;
            }
        }
    }

    /// <summary>TIFF page files through LibTiff.</summary>
    internal static class Tiffs
    {
        /// <summary>Whether the bytes start as a TIFF does (either byte order).</summary>
        public static bool IsTiff(byte[] pBytes)
        {
            return pBytes.Length > 1 && ((pBytes[0] == 'I' && pBytes[1] == 'I') || (pBytes[0] == 'M' && pBytes[1] == 'M'));
        }

        /// <summary>Each page of a TIFF as a TIFF of its own, with its original data.</summary>
        public static List<byte[]> Split(byte[] pTiff)
        {
            List<byte[]> pages = new List<byte[]>();
            using (Tiff tiff = Tiff.ClientOpen("in", "r", new MemoryStream(pTiff), new TiffStream()))
            {
                int count = tiff.NumberOfDirectories();
                for (short i = 0; i < count; i++)
                {
                    tiff.SetDirectory(i);
                    bool bilevel;
                    using (Bitmap page = Page(tiff, out bilevel))
                        pages.Add(Write(page, bilevel));
                }
            }
            return pages;
        }

        /// <summary>The current page of the TIFF as a 32-bit bitmap with its DPI, and whether it is bilevel.</summary>
        public static Bitmap Page(Tiff pTiff, out bool pBilevel)
        {
            int width = pTiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt(), height = pTiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
            int[] raster = new int[width * height];
            pTiff.ReadRGBAImageOriented(width, height, raster, Orientation.TOPLEFT);
            FieldValue[] bits = pTiff.GetField(TiffTag.BITSPERSAMPLE);
            float dpi = pTiff.GetField(TiffTag.XRESOLUTION) != null ? pTiff.GetField(TiffTag.XRESOLUTION)[0].ToFloat() : 300;
            Bitmap page = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            BitmapData data = page.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int abgr = raster[y * width + x];
                    System.Runtime.InteropServices.Marshal.WriteInt32(data.Scan0 + y * data.Stride + x * 4, (abgr & unchecked((int)0xFF00FF00)) | ((abgr & 0xFF) << 16) | ((abgr >> 16) & 0xFF));
                }
            page.UnlockBits(data);
            page.SetResolution(dpi, dpi);
            pBilevel = bits == null || bits[0].ToInt() == 1;
            return page;
        }

        /// <summary>A one-page TIFF of the bitmap: bilevel G4, else 24-bit LZW; with its DPI.</summary>
        public static byte[] Write(Bitmap pBitmap, bool pBilevel)
        {
            MemoryStream stream = new MemoryStream();
            using (Tiff tiff = Tiff.ClientOpen("out", "w", stream, new TiffStream()))
            {
                int width = pBitmap.Width, height = pBitmap.Height;
                tiff.SetField(TiffTag.IMAGEWIDTH, width);
                tiff.SetField(TiffTag.IMAGELENGTH, height);
                tiff.SetField(TiffTag.BITSPERSAMPLE, pBilevel ? 1 : 8);
                tiff.SetField(TiffTag.SAMPLESPERPIXEL, pBilevel ? 1 : 3);
                tiff.SetField(TiffTag.PHOTOMETRIC, pBilevel ? Photometric.MINISWHITE : Photometric.RGB);
                tiff.SetField(TiffTag.COMPRESSION, pBilevel ? Compression.CCITTFAX4 : Compression.LZW);
                tiff.SetField(TiffTag.ROWSPERSTRIP, height);
                tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                tiff.SetField(TiffTag.XRESOLUTION, (double)pBitmap.HorizontalResolution);
                tiff.SetField(TiffTag.YRESOLUTION, (double)pBitmap.VerticalResolution);
                tiff.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.INCH);
                byte[] row = new byte[pBilevel ? (width + 7) / 8 : width * 3];
                for (int y = 0; y < height; y++)
                {
                    Array.Clear(row, 0, row.Length);
                    for (int x = 0; x < width; x++)
                    {
                        Color c = pBitmap.GetPixel(x, y);
                        if (!pBilevel) { row[x * 3] = c.R; row[x * 3 + 1] = c.G; row[x * 3 + 2] = c.B; }
                        else if (c.GetBrightness() < 0.5f) row[x >> 3] |= (byte)(0x80 >> (x & 7));
                    }
                    tiff.WriteScanline(row, y);
                }
                tiff.WriteDirectory();
            }
            return stream.ToArray();
        }

        /// <summary>The raw CCITT G4 data of the bitmap, thresholded.</summary>
        public static byte[] G4(Bitmap pBitmap)
        {
            using (Tiff tiff = Tiff.ClientOpen("g4", "r", new MemoryStream(Write(pBitmap, true)), new TiffStream()))
            {
                int size = tiff.GetField(TiffTag.STRIPBYTECOUNTS)[0].ToIntArray()[0];
                byte[] raw = new byte[size];
                tiff.ReadRawStrip(0, raw, 0, size);
                return raw;
            }
        }
    }
}
