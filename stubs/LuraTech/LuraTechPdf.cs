// Stand-in for LuraTech's PDF SDK (LuraTech.PDF, LuraTech.Imaging), which no registry serves: a
// PDF built from page images (bilevel pages CCITT G4, other pages JPEG) or an existing PDF
// recoded, written as PDF or PDF/A through PdfPig. The licence check refuses every licence: the
// stand-in knows no key; only a test may let it accept (PDFLicense.AcceptForTests).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using BitMiracle.LibTiff.Classic;
using LuraTech.Imaging;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Writer;

namespace LuraTech.Imaging
{
    /// <summary>A page image handed to a PDF document.</summary>
    public abstract class LuraImage : IDisposable
    {
        protected LuraImage(Bitmap pBitmap)
        {
            Bitmap = new Bitmap(pBitmap);
            DpiX = pBitmap.HorizontalResolution > 1 ? pBitmap.HorizontalResolution : 96;
            DpiY = pBitmap.VerticalResolution > 1 ? pBitmap.VerticalResolution : 96;
        }

        internal Bitmap Bitmap { get; private set; }
        internal float DpiX { get; private set; }
        internal float DpiY { get; private set; }

        public void Dispose() { Bitmap.Dispose(); }
    }
}

namespace LuraTech.Imaging.ImageTypes
{
    /// <summary>An 8-bit-per-channel page image.</summary>
    public class LuraImage8 : LuraImage
    {
        public LuraImage8(Bitmap pBitmap) : base(pBitmap) { }
    }
}

namespace LuraTech.PDF
{
    public class PDFLicenseException : Exception
    {
        public PDFLicenseException(string pMessage) : base(pMessage) { }
    }

    /// <summary>The SDK's licence check. No key is known here, so every licence is refused.</summary>
    public class PDFLicense
    {
        /// <summary>Set only by tests, to let the check accept.</summary>
        public static bool AcceptForTests { get; set; }

        public PDFLicense(uint pKey1, uint pKey2)
        {
            if (!AcceptForTests)
                throw new PDFLicenseException("The PDF licence is not valid.");
        }

        public void SetJBIG2AddonLicense(uint pKey1, uint pKey2)
        {
            if (!AcceptForTests)
                throw new PDFLicenseException("The JBIG2 licence is not valid.");
        }
    }

    public enum CompressProperty
    {
        COMPRESS_USE_JBIG2_GLOBAL_FILE_FORMAT,
        COMPRESS_ROTATE_IMAGE,
        COMPRESS_IMAGE_TYPE,
        COMPRESS_BACKGROUND_IMAGE_TYPE,
        COMPRESS_BACKGROUND_SUBSAMPLE,
        COMPRESS_BACKGROUND_JPEG_QUALITY,
        COMPRESS_FOREGROUND_IMAGE_TYPE,
        COMPRESS_FOREGROUND_SUBSAMPLE,
        COMPRESS_FOREGROUND_JPEG_QUALITY,
        COMPRESS_PDFA_1_ENABLED,
    }

    public enum RecodeProperty
    {
        PdfAJbig2GlobalCodingMethod,
        Format,
        PdfAJbig2Quality,
        ResolutionThreshold,
        JpegBWFormat,
        JpegBWQuality,
        ColorSpaceResolutionThreshold,
        BWFormat,
        PdfA1,
        PdfAJpx,
    }

    /// <summary>A PDF document: built from page images, or opened from a PDF and recoded.</summary>
    public class PDFDocument
    {
        private readonly Dictionary<CompressProperty, uint> mCompress = new Dictionary<CompressProperty, uint>();
        private readonly Dictionary<RecodeProperty, uint> mRecode = new Dictionary<RecodeProperty, uint>();
        private readonly List<Action<PdfDocumentBuilder>> mPageWriters = new List<Action<PdfDocumentBuilder>>();
        private readonly byte[] mSource;
        private bool mPdfA;

        public PDFDocument(PDFLicense pLicense)
        {
            if (pLicense == null)
                throw new PDFLicenseException("No licence.");
        }

        public PDFDocument(PDFLicense pLicense, Stream pPdf) : this(pLicense)
        {
            MemoryStream data = new MemoryStream();
            pPdf.CopyTo(data);
            mSource = data.ToArray();
            // Opening and disposing at once only checks that the bytes parse as a PDF, so a stream
            // that is not a PDF throws here rather than at Export.
            using (PdfDocument.Open(mSource)) { }
        }

        public void SetCompressProperty(CompressProperty pProperty, uint pValue) { mCompress[pProperty] = pValue; }

        /// <summary>
        /// A property that was never set reads as 0. AddPage takes 0 as JPEG quality 75, and Export
        /// takes it as no PDF/A-1.
        /// </summary>
        public uint GetCompressProperty(CompressProperty pProperty) { uint v; return mCompress.TryGetValue(pProperty, out v) ? v : 0; }

        public void SetRecodeProperty(RecodeProperty pProperty, uint pValue) { mRecode[pProperty] = pValue; }

        public uint GetRecodeProperty(RecodeProperty pProperty) { uint v; return mRecode.TryGetValue(pProperty, out v) ? v : 0; }

        /// <summary>The document is written as PDF/A.</summary>
        public void SetPdfAConform() { mPdfA = true; }

        /// <summary>Whether the opened PDF declares PDF/A conformance in its XMP metadata.</summary>
        public bool IsPdfAConform()
        {
            if (mSource == null)
                return mPdfA;
            using (PdfDocument document = PdfDocument.Open(mSource))
            {
                UglyToad.PdfPig.Content.XmpMetadata xmp;
                return document.TryGetXmpMetadata(out xmp) && xmp.GetXDocument().ToString().Contains("pdfaid");
            }
        }

        /// <summary>
        /// Adds the image as a page of its size at its DPI: bilevel images (or an image type of 3,
        /// G4, or 8, JBIG2, which is written as G4) as CCITT G4, others as JPEG.
        /// </summary>
        public void AddPage(LuraImage pImage)
        {
            uint type = GetCompressProperty(CompressProperty.COMPRESS_IMAGE_TYPE);
            Bitmap bitmap = pImage.Bitmap;
            double width = bitmap.Width * 72.0 / pImage.DpiX, height = bitmap.Height * 72.0 / pImage.DpiY;
            // An image type of 3 or 8 forces G4 only while no background image type is set. Any
            // other page that is not strictly pure black and white becomes a JPEG.
            bool bilevel = IsBilevel(bitmap) || ((type == 3 || type == 8) && GetCompressProperty(CompressProperty.COMPRESS_BACKGROUND_IMAGE_TYPE) == 0);
            if (bilevel)
            {
                byte[] g4 = G4.Encode(bitmap);
                int w = bitmap.Width, h = bitmap.Height;
                mPageWriters.Add(b => b.AddPage(width, height).AddCcittG4(g4, w, h, new PdfRectangle(0, 0, width, height), false));
            }
            else
            {
                uint quality = GetCompressProperty(CompressProperty.COMPRESS_BACKGROUND_JPEG_QUALITY);
                byte[] jpeg = Jpeg(bitmap, quality == 0 ? 75 : (int)quality);
                mPageWriters.Add(b => b.AddPage(width, height).AddJpeg(jpeg, new PdfRectangle(0, 0, width, height)));
            }
        }

        private static bool IsBilevel(Bitmap pBitmap)
        {
            for (int y = 0; y < pBitmap.Height; y++)
                for (int x = 0; x < pBitmap.Width; x++)
                {
                    Color c = pBitmap.GetPixel(x, y);
                    if (!((c.R == 0 && c.G == 0 && c.B == 0) || (c.R == 255 && c.G == 255 && c.B == 255)))
                        return false;
                }
            return true;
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
                parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)pQuality);
                rgb.Save(stream, codec, parameters);
                return stream.ToArray();
            }
        }

        /// <summary>Writes the document: the built pages, or the opened PDF's pages recoded; PDF/A when asked.</summary>
        public void Export(Stream pStream)
        {
            // With an opened PDF, the pages are copied through PdfPig as they are. Of the recode
            // properties, only PdfA1 is read, and the rest are stored but unused.
            bool pdfA = mPdfA || GetRecodeProperty(RecodeProperty.PdfA1) != 0;
            using (PdfDocumentBuilder builder = new PdfDocumentBuilder())
            {
                if (pdfA)
                    builder.ArchiveStandard = GetCompressProperty(CompressProperty.COMPRESS_PDFA_1_ENABLED) != 0 || GetRecodeProperty(RecodeProperty.PdfA1) != 0 ? PdfAStandard.A1B : PdfAStandard.A2B;
                if (mSource != null)
                {
                    using (PdfDocument source = PdfDocument.Open(mSource))
                        for (int page = 1; page <= source.NumberOfPages; page++)
                            builder.AddPage(source, page);
                    byte[] recoded = builder.Build();
                    pStream.Write(recoded, 0, recoded.Length);
                    return;
                }
                foreach (Action<PdfDocumentBuilder> writer in mPageWriters)
                    writer(builder);
                byte[] bytes = builder.Build();
                pStream.Write(bytes, 0, bytes.Length);
            }
        }
    }

    /// <summary>CCITT G4 data of a bilevel image, encoded through LibTiff.</summary>
    internal static class G4
    {
        public static byte[] Encode(Bitmap pBitmap)
        {
            int width = pBitmap.Width, height = pBitmap.Height;
            MemoryStream stream = new MemoryStream();
            using (Tiff tiff = Tiff.ClientOpen("g4", "w", stream, new TiffStream()))
            {
                tiff.SetField(TiffTag.IMAGEWIDTH, width);
                tiff.SetField(TiffTag.IMAGELENGTH, height);
                tiff.SetField(TiffTag.BITSPERSAMPLE, 1);
                tiff.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISWHITE);
                tiff.SetField(TiffTag.COMPRESSION, BitMiracle.LibTiff.Classic.Compression.CCITTFAX4);
                tiff.SetField(TiffTag.ROWSPERSTRIP, height);
                byte[] row = new byte[(width + 7) / 8];
                for (int y = 0; y < height; y++)
                {
                    Array.Clear(row, 0, row.Length);
                    for (int x = 0; x < width; x++)
                        if (pBitmap.GetPixel(x, y).GetBrightness() < 0.5f) row[x >> 3] |= (byte)(0x80 >> (x & 7));
                    tiff.WriteScanline(row, y);
                }
                tiff.WriteDirectory();
            }
            using (Tiff tiff = Tiff.ClientOpen("g4", "r", new MemoryStream(stream.ToArray()), new TiffStream()))
            {
                // The TIFF holds all rows in one strip, so the raw bytes of strip 0 are the whole
                // G4 stream that AddCcittG4 takes. With MINISWHITE, the set bits, which are the
                // dark pixels, mean black.
                int size = tiff.GetField(TiffTag.STRIPBYTECOUNTS)[0].ToIntArray()[0];
                byte[] raw = new byte[size];
                tiff.ReadRawStrip(0, raw, 0, size);
                return raw;
            }
        }
    }
}
