// Stand-in for Accusoft PdfXpress (Accusoft.PdfXpressSdk), which no registry serves: PDF documents
// opened, built from images and saved (also as PDF/A) through PdfPig; pages rendered by Debian's
// pdftoppm (poppler-utils) at the resolution asked. Its licensing calls check nothing.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using Accusoft.ImagXpressSdk;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Writer;

namespace Accusoft.PdfXpressSdk
{
    public enum LicenseChoice { X4, PdfXpressSdkV4FullEdition, ServerLicense, Conversion }

    public enum PdfType { Pdf, PdfA }

    /// <summary>How an image is fitted into its box: stretched (Default) or as large as fits, proportionally.</summary>
    public enum ImageFitSettings { Default, MaximumProportional }

    public class PdfXpressLibraryException : Exception
    {
        public PdfXpressLibraryException(string pMessage, int pErrorCode) : base(pMessage) { ErrorCode = pErrorCode; }
        public int ErrorCode { get; private set; }
    }

    public class Licensing
    {
        public LicenseChoice LicenseEdition { get; set; }
        public void UnlockRuntime(int pKey1, int pKey2, int pKey3, int pKey4) { }
    }

    /// <summary>The open documents.</summary>
    public class DocumentCollection : List<Document>, IDisposable
    {
        private readonly PdfXpress mOwner;
        internal DocumentCollection(PdfXpress pOwner) { mOwner = pOwner; }

        private bool mDisposed;

        public new int Add(Document pDocument)
        {
            if (mDisposed) throw new ObjectDisposedException("DocumentCollection");
            base.Add(pDocument);
            return Count - 1;
        }

        public int Add(string pFileName) { return Add(new Document(mOwner, new OpenOptions { Filename = pFileName })); }

        public void Dispose() { Clear(); mDisposed = true; }
    }

    public class PdfXpress : IDisposable
    {
        public PdfXpress()
        {
            Licensing = new Licensing();
            Documents = new DocumentCollection(this);
        }

        public Licensing Licensing { get; private set; }
        public DocumentCollection Documents { get; private set; }

        public void Initialize() { }
        public void Initialize(string pFontPath, string pCMapPath) { }
        public void Dispose() { Documents.Clear(); }
    }

    public class OpenOptions
    {
        public string Filename { get; set; }
        public string Password { get; set; }
        public bool Repair { get; set; }
    }

    public class RenderOptions
    {
        public bool ProduceDibSection { get; set; }
        public double ResolutionX { get; set; } = 72;
        public double ResolutionY { get; set; } = 72;
        public bool ReduceToBitonal { get; set; }
        public bool RenderAnnotations { get; set; }
    }

    public class PageOptions
    {
        public double MediaWidth { get; set; } = 612;
        public double MediaHeight { get; set; } = 792;
    }

    public class PageInfo
    {
        public double MediaWidth { get; internal set; }
        public double MediaHeight { get; internal set; }
    }

    public class ConvertOptions
    {
        public PdfType PdfType { get; set; }
        public string IccProfileFilename { get; set; }
    }

    public class SaveOptions
    {
        public string Filename { get; set; }
        public bool Overwrite { get; set; }
        public bool Linearized { get; set; }
    }

    /// <summary>A PDF document: opened from a file, or new, with pages made by CreatePage and AddImage.</summary>
    public class Document : IDisposable
    {
        private class NewPage
        {
            public double Width, Height;
            public List<Tuple<byte[], PdfRectangle>> Images = new List<Tuple<byte[], PdfRectangle>>();
        }

        private readonly byte[] mSource;
        private readonly string mFileName;
        private readonly List<NewPage> mPages = new List<NewPage>();
        private PdfType mType = PdfType.Pdf;

        public Document(PdfXpress pPdfXpress) { }

        public Document(PdfXpress pPdfXpress, OpenOptions pOptions)
        {
            if (string.IsNullOrEmpty(pOptions.Filename) || !File.Exists(pOptions.Filename))
                throw new PdfXpressLibraryException("File not found: " + pOptions.Filename, 2);
            mFileName = pOptions.Filename;
            mSource = File.ReadAllBytes(pOptions.Filename);
            try
            {
                using (PdfDocument document = PdfDocument.Open(mSource))
                    foreach (var page in document.GetPages())
                        mPages.Add(new NewPage { Width = page.Width, Height = page.Height });
            }
            catch (Exception ex)
            {
                throw new PdfXpressLibraryException("The PDF cannot be opened: " + ex.Message, 1);
            }
        }

        public int PageCount { get { return mPages.Count; } }

        public PageInfo GetInfo(int pPageIndex)
        {
            return new PageInfo { MediaWidth = mPages[pPageIndex].Width, MediaHeight = mPages[pPageIndex].Height };
        }

        /// <summary>Renders the page (0-based) with pdftoppm at the resolution asked, bilevel when asked.</summary>
        public Bitmap RenderPageToBitmap(int pPageIndex, RenderOptions pOptions)
        {
            string file = mFileName;
            string temp = null;
            if (file == null)
            {
                temp = Path.GetTempFileName();
                File.WriteAllBytes(temp, Build());
                file = temp;
            }
            string prefix = Path.Combine(Path.GetTempPath(), "pdfx-" + Guid.NewGuid().ToString("N"));
            try
            {
                string args = string.Format(System.Globalization.CultureInfo.InvariantCulture, "-f {0} -l {0} -rx {1} -ry {2} {3} -png -singlefile \"{4}\" \"{5}\"",
                    pPageIndex + 1, pOptions.ResolutionX, pOptions.ResolutionY, pOptions.ReduceToBitonal ? "-mono" : "", file, prefix);
                using (Process render = Process.Start(new ProcessStartInfo("pdftoppm", args) { UseShellExecute = false, RedirectStandardError = true }))
                {
                    string error = render.StandardError.ReadToEnd();
                    render.WaitForExit();
                    if (render.ExitCode != 0)
                        throw new PdfXpressLibraryException("Rendering page " + (pPageIndex + 1) + " failed: " + error, render.ExitCode);
                }
                Bitmap bitmap;
                using (MemoryStream png = new MemoryStream(File.ReadAllBytes(prefix + ".png")))
                using (Bitmap loaded = new Bitmap(png))
                    bitmap = new Bitmap(loaded);
                bitmap.SetResolution((float)pOptions.ResolutionX, (float)pOptions.ResolutionY);
                return bitmap;
            }
            finally
            {
                if (File.Exists(prefix + ".png")) File.Delete(prefix + ".png");
                if (temp != null) File.Delete(temp);
            }
        }

        /// <summary>Inserts a new page after the page index given (-1: at the start).</summary>
        public void CreatePage(int pAfterPageIndex, PageOptions pOptions)
        {
            mPages.Insert(pAfterPageIndex + 1, new NewPage { Width = pOptions.MediaWidth, Height = pOptions.MediaHeight });
        }

        public void AddImage(int pPageIndex, double pX, double pY, double pWidth, double pHeight, ImageFitSettings pFit, string pFileName, int pFlags)
        {
            AddImage(pPageIndex, pX, pY, pWidth, pHeight, pFit, File.ReadAllBytes(pFileName), pFlags);
        }

        /// <summary>Places an image (JPEG, PNG, TIFF, BMP) in the box, measured from the page's top left.</summary>
        public void AddImage(int pPageIndex, double pX, double pY, double pWidth, double pHeight, ImageFitSettings pFit, byte[] pImage, int pFlags)
        {
            NewPage page = mPages[pPageIndex];
            double width = pWidth, height = pHeight;
            if (pFit == ImageFitSettings.MaximumProportional)
            {
                using (ImageX image = ImageX.FromStream(new ImagXpress(), new MemoryStream(pImage)))
                {
                    double scale = Math.Min(pWidth / image.ImageXData.Width, pHeight / image.ImageXData.Height);
                    width = image.ImageXData.Width * scale;
                    height = image.ImageXData.Height * scale;
                }
            }
            page.Images.Add(Tuple.Create(pImage, new PdfRectangle(pX, page.Height - pY - height, pX + width, page.Height - pY)));
        }

        public void ConvertToPdfA(ConvertOptions pOptions)
        {
            if (pOptions.PdfType == PdfType.PdfA && !string.IsNullOrEmpty(pOptions.IccProfileFilename) && !File.Exists(pOptions.IccProfileFilename))
                throw new PdfXpressLibraryException("ICC profile not found: " + pOptions.IccProfileFilename, 3);
            mType = pOptions.PdfType;
        }

        private byte[] Build()
        {
            using (PdfDocumentBuilder builder = new PdfDocumentBuilder())
            {
                if (mType == PdfType.PdfA)
                    builder.ArchiveStandard = PdfAStandard.A2B;
                using (PdfDocument source = mSource != null ? PdfDocument.Open(mSource) : null)
                    for (int i = 0; i < mPages.Count; i++)
                    {
                        if (source != null)
                        {
                            builder.AddPage(source, i + 1);
                            continue;
                        }
                        PdfPageBuilder page = builder.AddPage(mPages[i].Width, mPages[i].Height);
                        foreach (var image in mPages[i].Images)
                            PdfCodec.Place(page, image.Item1, image.Item2);
                    }
                return builder.Build();
            }
        }

        public void Save(SaveOptions pOptions)
        {
            if (File.Exists(pOptions.Filename) && !pOptions.Overwrite)
                throw new PdfXpressLibraryException("File exists: " + pOptions.Filename, 4);
            File.WriteAllBytes(pOptions.Filename, Build());
        }

        public void Dispose() { }
    }
}

namespace Accusoft.ImagXpressSdk
{
    /// <summary>PDF pages from images through PdfPig: G4 stays CCITT, JPEG stays DCT, the rest Flate (PNG).</summary>
    internal static class PdfCodec
    {
        /// <summary>A PDF of the existing pages (when given) and one page for the image, at its DPI.</summary>
        public static byte[] Write(ImageX pImage, PdfOptions pOptions, byte[] pExisting)
        {
            using (PdfDocumentBuilder builder = new PdfDocumentBuilder())
            {
                using (PdfDocument existing = pExisting != null ? PdfDocument.Open(pExisting) : null)
                    if (existing != null)
                        for (int i = 1; i <= existing.NumberOfPages; i++)
                            builder.AddPage(existing, i);
                double width = pImage.Bitmap.Width * 72.0 / pImage.Resolution.Dpi.Width, height = pImage.Bitmap.Height * 72.0 / pImage.Resolution.Dpi.Height;
                Compression compression = pOptions.Compression == Compression.Unknown ? pImage.ImageXData.Compression : pOptions.Compression;
                PdfRectangle box = new PdfRectangle(0, 0, width, height);
                PdfPageBuilder page = builder.AddPage(width, height);
                if (pImage.Bpp == 1 && (compression == Compression.Group4 || compression == Compression.Group3_1d || compression == Compression.Group3_2d || compression == Compression.RLE))
                    page.AddCcittG4(G4Data(pImage), pImage.Bitmap.Width, pImage.Bitmap.Height, box, false);
                else if (compression == Compression.JPEG)
                    page.AddJpeg(JpegCodec.Write(pImage, new JpegOptions()), box);
                else
                    page.AddPng(Png(pImage), box);
                return builder.Build();
            }
        }

        /// <summary>Places encoded image bytes in the box of a page.</summary>
        public static void Place(PdfPageBuilder pPage, byte[] pImage, PdfRectangle pBox)
        {
            ImageXFormat format = ImageX.Detect(pImage);
            if (format == ImageXFormat.Jpeg) { pPage.AddJpeg(pImage, pBox); return; }
            if (format == ImageXFormat.Png) { pPage.AddPng(pImage, pBox); return; }
            using (ImageX image = ImageX.FromStream(new ImagXpress(), new MemoryStream(pImage)))
            {
                if (image.Bpp == 1)
                    pPage.AddCcittG4(G4Data(image), image.Bitmap.Width, image.Bitmap.Height, pBox, false);
                else
                    pPage.AddPng(Png(image), pBox);
            }
        }

        private static byte[] Png(ImageX pImage)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                pImage.Bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                return stream.ToArray();
            }
        }

        /// <summary>The raw CCITT G4 data of a bilevel image.</summary>
        private static byte[] G4Data(ImageX pImage)
        {
            byte[] tiff = TiffCodec.Write(new List<ImageX> { pImage }, Compression.Group4);
            using (BitMiracle.LibTiff.Classic.Tiff reader = BitMiracle.LibTiff.Classic.Tiff.ClientOpen("g4", "r", new MemoryStream(tiff), new BitMiracle.LibTiff.Classic.TiffStream()))
            {
                int size = reader.GetField(BitMiracle.LibTiff.Classic.TiffTag.STRIPBYTECOUNTS)[0].ToIntArray()[0];
                byte[] raw = new byte[size];
                reader.ReadRawStrip(0, raw, 0, size);
                return raw;
            }
        }
    }
}
