// Stand-in for Accusoft ImagXpress (Accusoft.ImagXpressSdk), which no registry serves: images are
// held as 32-bit bitmaps with their logical bit depth, resolution, format and compression. TIFF is
// read and written through BitMiracle.LibTiff.NET, JPEG written through BitMiracle.LibJpeg.NET (so
// the DPI, sub-sampling and progressive mode are kept), other formats through System.Drawing.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using BitMiracle.LibJpeg.Classic;
using BitMiracle.LibTiff.Classic;

namespace Accusoft.ImagXpressSdk
{
    public enum ImageXFormat { Unknown, Tiff, Jpeg, Bmp, Png, Gif, Pdf, Jbig2 }

    /// <summary>Compression of a saved or loaded image; several spellings name one member.</summary>
    public enum Compression
    {
        Unknown = 0,
        None = 1, Nocompress = None, NoCompression = None,
        LZW = 2, Lzw = LZW,
        PackBits = 3, Packbits = PackBits,
        JPEG = 4, Jpeg = JPEG,
        RLE = 5, Rle = RLE,
        Group3_1d = 6, G3fax1D = Group3_1d,
        Group3_2d = 7, G3fax2D = Group3_2d,
        Group4 = 8, G4fax2D = Group4, CCITT4 = Group4, Group4Fax = Group4, CcittFaxG4 = Group4,
        Deflate = 9,
        /// <summary>Chosen on save: G4 for bilevel pages, LZW for others.</summary>
        Auto = 10, AUTO = Auto,
        NONE = None,
    }

    public enum DebugErrorLevel { None, LibErr, All }

    public enum ResizeType { Normal, Quality, Fast, Standard = Normal, StandardResize = Normal }

    public enum PaletteType { Optimized, Fixed, Gray, OptimizedPalette = Optimized }

    public enum DitherType { None, FloydSteinberg, Halftone, Ordered, JarvisDitherErrorDiffusion = FloydSteinberg }

    public enum BinarizeMode { QuickText, moe, PhotoHalftone }

    public enum BinarizeBlur { None, Mild, Strong, Gaussian, Smart, Off = None, NoBlur = None }

    public enum SubSampling { Default, SubSampling111, SubSampling211, SubSampling411, YOnly, Subsample_1x1_1x1_1x1 = SubSampling111, Ssf111 = SubSampling111 }

    public enum EnhancementDirection { AutoDirection, Horizontal, Vertical, Both }

    /// <summary>Whether a merged image is cropped to the area or scaled to it.</summary>
    public enum MergeSize { Crop, TargetImage }

    public enum MergeStyle { Normal, And, Difference }

    /// <summary>A rubber band drawn in a viewer; nothing shows one here, so it stays empty.</summary>
    public class Rubberband
    {
        public RectangleF Dimensions { get; set; }
    }

    /// <summary>A viewer holding an image and its rubber band.</summary>
    public class ImageXView : IDisposable
    {
        public ImageXView(ImagXpress pImagXpress) { Rubberband = new Rubberband(); }
        public ImageX Image { get; set; }
        public Rubberband Rubberband { get; private set; }
        public void Dispose() { }
    }

    public enum DeskewType { Normal, AdjustSize, Preserve_Crop, Preserve_PicResize, Preserve_Resample, Preserve_Resize }

    public enum CropType { Automatic = 0, Edges = 1, Black = 2, White = 3 }

    /// <summary>An error of the processor with its number (1027: nothing could be cropped).</summary>
    public class ProcessorException : Exception
    {
        public ProcessorException(int pNumber, string pMessage) : base(pMessage) { Number = pNumber; }
        public int Number { get; private set; }
    }

    public class ImagXpressException : Exception
    {
        public ImagXpressException(string pMessage) : base(pMessage) { }
        public ImagXpressException(string pMessage, Exception pInner) : base(pMessage, pInner) { }
    }

    /// <summary>The SDK's licensing calls; nothing is checked and no key is made.</summary>
    public class Licensing
    {
        public void UnlockRuntime(int pKey1, int pKey2, int pKey3, int pKey4) { }
    }

    /// <summary>The SDK instance every image and processor belongs to.</summary>
    public class ImagXpress : IDisposable
    {
        public ImagXpress() { Licensing = new Licensing(); }
        public Licensing Licensing { get; private set; }
        public bool Debug { get; set; }
        public DebugErrorLevel DebugErrorLevel { get; set; }
        public void Dispose() { }
    }

    /// <summary>A resolution kept in dots per inch and shown in the chosen unit (millimetre unless set).</summary>
    public class Resolution
    {
        internal SizeF Dpi = new SizeF(96, 96);

        public GraphicsUnit Units { get; set; } = GraphicsUnit.Millimeter;

        public SizeF Dimensions
        {
            get { float f = PerInch(Units); return new SizeF(Dpi.Width / f, Dpi.Height / f); }
            set { float f = PerInch(Units); Dpi = new SizeF(value.Width * f, value.Height * f); }
        }

        private static float PerInch(GraphicsUnit pUnit)
        {
            switch (pUnit)
            {
                case GraphicsUnit.Millimeter: return 25.4f;
                case GraphicsUnit.Point: return 1f / 72f;
                case GraphicsUnit.Document: return 1f / 300f;
                default: return 1f;
            }
        }
    }

    public class ImageXData
    {
        private readonly ImageX mImage;
        internal ImageXData(ImageX pImage) { mImage = pImage; Resolution = new Resolution(); }
        public int Width { get { return mImage.Bitmap.Width; } }
        public int Height { get { return mImage.Bitmap.Height; } }
        public int BitsPerPixel { get { return mImage.Bpp; } }
        public Resolution Resolution { get; private set; }
        public ImageXFormat Format { get; internal set; }
        public Compression Compression { get; internal set; }
    }

    public class TiffOptions
    {
        public Compression Compression { get; set; } = Compression.None;
        public bool MultiPage { get; set; }
    }

    public class JpegOptions
    {
        public int Luminance { get; set; } = 32;
        public int Chrominance { get; set; } = 36;
        public bool Grayscale { get; set; }
        public bool Progressive { get; set; }
        public SubSampling SubSampling { get; set; }
    }

    public class BmpOptions
    {
        public Compression Compression { get; set; } = Compression.None;
    }

    public class PdfOptions
    {
        public bool MultiPage { get; set; }
        public Compression Compression { get; set; } = Compression.Unknown;
    }

    /// <summary>JBIG2 is not written here: such a save writes a G4 TIFF instead.</summary>
    public class Jbig2Options
    {
        public int LoosenessCompression { get; set; }
    }

    public class SaveOptions
    {
        public PdfOptions Pdf { get; } = new PdfOptions();
        public Jbig2Options Jbig2 { get; } = new Jbig2Options();
        public ImageXFormat Format { get; set; } = ImageXFormat.Tiff;
        public TiffOptions Tiff { get; } = new TiffOptions();
        public JpegOptions Jpeg { get; } = new JpegOptions();
        public BmpOptions Bmp { get; } = new BmpOptions();
    }

    /// <summary>One image (one page) with its bit depth, resolution, format and compression.</summary>
    public class ImageX : IDisposable
    {
        internal Bitmap Bitmap;
        internal int Bpp;
        private Graphics mGraphics;

        internal ImageX(Bitmap pBitmap, int pBpp, float pDpiX, float pDpiY)
        {
            Bitmap = pBitmap;
            Bpp = pBpp;
            ImageXData = new ImageXData(this);
            ImageXData.Resolution.Dpi = new SizeF(pDpiX > 0 ? pDpiX : 96, pDpiY > 0 ? pDpiY : 96);
        }

        /// <summary>A new image of the given size and bit depth, filled with the colour.</summary>
        public ImageX(ImagXpress pImagXpress, int pWidth, int pHeight, int pBitsPerPixel, Color pColor)
            : this(Blank(pWidth, pHeight, pColor), pBitsPerPixel, 96, 96)
        {
        }

        /// <summary>An empty image, to be loaded later.</summary>
        public ImageX(ImagXpress pImagXpress) : this(Blank(1, 1, Color.White), 24, 96, 96) { }

        public ImageXData ImageXData { get; private set; }
        public Resolution Resolution { get { return ImageXData.Resolution; } }

        internal byte[] Source;
        private int mPage = 1;

        /// <summary>The number of pages of the file the image was loaded from.</summary>
        public int PageCount { get { return Source != null && Detect(Source) == ImageXFormat.Tiff ? TiffCodec.PageCount(Source) : 1; } }

        /// <summary>The page shown (1-based); setting it loads that page of the source.</summary>
        public int Page
        {
            get { return mPage; }
            set
            {
                if (value == mPage) return;
                ImageX page = TiffCodec.Read(Source, value);
                Bitmap.Dispose();
                Bitmap = page.Bitmap;
                Bpp = page.Bpp;
                ImageXData.Resolution.Dpi = page.Resolution.Dpi;
                ImageXData.Compression = page.ImageXData.Compression;
                mPage = value;
            }
        }

        public ImageX Copy()
        {
            ImageX copy = new ImageX(new Bitmap(Bitmap), Bpp, Resolution.Dpi.Width, Resolution.Dpi.Height);
            copy.ImageXData.Format = ImageXData.Format;
            copy.ImageXData.Compression = ImageXData.Compression;
            copy.Source = Source;
            copy.Filename = Filename;
            return copy;
        }

        /// <summary>The resolution in the current units.</summary>
        public float HorizontalResolution() { return Resolution.Dimensions.Width; }
        public float VerticalResolution() { return Resolution.Dimensions.Height; }

        /// <summary>The file the image was loaded from, empty for other sources.</summary>
        public string Filename { get; internal set; } = "";

        public GraphicsUnit ResolutionUnits() { return Resolution.Units; }

        private static Bitmap Blank(int pWidth, int pHeight, Color pColor)
        {
            Bitmap bitmap = new Bitmap(pWidth, pHeight, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(bitmap))
                g.Clear(pColor);
            return bitmap;
        }

        public static ImageX FromFile(ImagXpress pImagXpress, string pFileName) { return FromFile(pImagXpress, pFileName, 1); }

        public static ImageX FromFile(ImagXpress pImagXpress, string pFileName, int pPageNumber)
        {
            if (!File.Exists(pFileName))
                throw new ImagXpressException("File not found: " + pFileName);
            using (FileStream stream = File.OpenRead(pFileName))
            {
                ImageX image = FromStream(pImagXpress, stream, pPageNumber);
                image.Filename = pFileName;
                return image;
            }
        }

        public static ImageX FromStream(ImagXpress pImagXpress, Stream pStream) { return FromStream(pImagXpress, pStream, 1); }

        /// <summary>Loads page pPageNumber (1-based) of the image in the stream.</summary>
        public static ImageX FromStream(ImagXpress pImagXpress, Stream pStream, int pPageNumber)
        {
            MemoryStream data = new MemoryStream();
            pStream.CopyTo(data);
            byte[] bytes = data.ToArray();
            ImageXFormat format = Detect(bytes);
            if (format == ImageXFormat.Tiff)
            {
                ImageX page = TiffCodec.Read(bytes, pPageNumber);
                page.Source = bytes;
                page.mPage = pPageNumber;
                return page;
            }
            if (format == ImageXFormat.Unknown || format == ImageXFormat.Pdf)
                throw new ImagXpressException("Unsupported image format.");
            if (pPageNumber != 1)
                throw new ImagXpressException("Page " + pPageNumber + " does not exist.");
            using (Bitmap loaded = new Bitmap(new MemoryStream(bytes)))
            {
                ImageX image = FromBitmap(pImagXpress, loaded);
                image.ImageXData.Format = format;
                image.ImageXData.Compression = format == ImageXFormat.Jpeg ? Compression.JPEG : Compression.None;
                if ((loaded.PixelFormat & PixelFormat.Indexed) != 0)
                    image.Bpp = Image.GetPixelFormatSize(loaded.PixelFormat);
                return image;
            }
        }

        /// <summary>An image made from a bitmap, with its resolution.</summary>
        public static ImageX FromBitmap(ImagXpress pImagXpress, Bitmap pBitmap)
        {
            Bitmap copy = new Bitmap(pBitmap.Width, pBitmap.Height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(copy))
                g.DrawImage(pBitmap, new Rectangle(0, 0, pBitmap.Width, pBitmap.Height));
            int bpp = Image.GetPixelFormatSize(pBitmap.PixelFormat);
            return new ImageX(copy, bpp >= 24 ? 24 : bpp, pBitmap.HorizontalResolution, pBitmap.VerticalResolution);
        }

        internal static ImageXFormat Detect(byte[] pBytes)
        {
            if (pBytes.Length < 4) return ImageXFormat.Unknown;
            if ((pBytes[0] == 'I' && pBytes[1] == 'I') || (pBytes[0] == 'M' && pBytes[1] == 'M')) return ImageXFormat.Tiff;
            if (pBytes[0] == 0xFF && pBytes[1] == 0xD8) return ImageXFormat.Jpeg;
            if (pBytes[0] == 'B' && pBytes[1] == 'M') return ImageXFormat.Bmp;
            if (pBytes[0] == 0x89 && pBytes[1] == 'P') return ImageXFormat.Png;
            if (pBytes[0] == 'G' && pBytes[1] == 'I') return ImageXFormat.Gif;
            if (pBytes[0] == '%' && pBytes[1] == 'P') return ImageXFormat.Pdf;
            return ImageXFormat.Unknown;
        }

        /// <summary>A graphics object to draw on the image; ReleaseGraphics ends the drawing.</summary>
        public Graphics GetGraphics()
        {
            mGraphics = Graphics.FromImage(Bitmap);
            return mGraphics;
        }

        public void ReleaseGraphics(bool pUpdate)
        {
            if (mGraphics != null)
                mGraphics.Dispose();
            mGraphics = null;
            if (Bpp == 1)
                Pixels.Threshold(Bitmap, 128);
        }

        /// <summary>A copy of the image as a bitmap with its resolution.</summary>
        public Bitmap ToBitmap(bool pCopy)
        {
            Bitmap copy = new Bitmap(Bitmap);
            copy.SetResolution(Resolution.Dpi.Width, Resolution.Dpi.Height);
            return copy;
        }

        public void Save(string pFileName)
        {
            SaveOptions options = new SaveOptions { Format = FormatOf(pFileName) };
            options.Tiff.Compression = ImageXData.Compression == Compression.Unknown ? Compression.None : ImageXData.Compression;
            Save(pFileName, options);
        }

        public void Save(string pFileName, SaveOptions pOptions)
        {
            bool exists = File.Exists(pFileName) && new FileInfo(pFileName).Length > 0;
            if (pOptions.Format == ImageXFormat.Pdf)
            {
                File.WriteAllBytes(pFileName, PdfCodec.Write(this, pOptions.Pdf, pOptions.Pdf.MultiPage && exists ? File.ReadAllBytes(pFileName) : null));
                return;
            }
            bool append = pOptions.Format == ImageXFormat.Tiff && pOptions.Tiff.MultiPage && exists;
            if (append)
            {
                List<ImageX> pages = TiffCodec.ReadAll(File.ReadAllBytes(pFileName));
                pages.Add(this);
                File.WriteAllBytes(pFileName, TiffCodec.Write(pages, pOptions.Tiff.Compression));
                return;
            }
            using (FileStream stream = File.Create(pFileName))
                SaveStream(stream, pOptions);
        }

        /// <summary>Writes the image to the stream at its position, in the format of the options; a
        /// multi-page TIFF save rewrites the TIFF the stream holds with the page appended.</summary>
        public void SaveStream(Stream pStream, SaveOptions pOptions)
        {
            byte[] bytes;
            switch (pOptions.Format)
            {
                case ImageXFormat.Tiff:
                    List<ImageX> pages = new List<ImageX>();
                    if (pOptions.Tiff.MultiPage && pStream.CanSeek && pStream.Length > 0)
                    {
                        // A multi-page save appends the page to the TIFF the stream holds.
                        MemoryStream existing = new MemoryStream();
                        pStream.Position = 0;
                        pStream.CopyTo(existing);
                        pages.AddRange(TiffCodec.ReadAll(existing.ToArray()));
                        pStream.Position = 0;
                    }
                    pages.Add(this);
                    bytes = TiffCodec.Write(pages, pages.Count > 1 ? Compression.Unknown : pOptions.Tiff.Compression);
                    break;
                case ImageXFormat.Jpeg:
                    bytes = JpegCodec.Write(this, pOptions.Jpeg);
                    break;
                case ImageXFormat.Jbig2:
                    bytes = TiffCodec.Write(new List<ImageX> { this }, Compression.Group4);
                    break;
                case ImageXFormat.Pdf:
                    bytes = PdfCodec.Write(this, pOptions.Pdf, null);
                    break;
                case ImageXFormat.Bmp:
                case ImageXFormat.Png:
                case ImageXFormat.Gif:
                    bytes = GdiWrite(pOptions.Format);
                    break;
                default:
                    throw new ImagXpressException("Saving as " + pOptions.Format + " is not supported.");
            }
            pStream.Write(bytes, 0, bytes.Length);
        }

        private byte[] GdiWrite(ImageXFormat pFormat)
        {
            using (Bitmap bitmap = Bpp == 24 ? new Bitmap(Bitmap.Width, Bitmap.Height, PixelFormat.Format24bppRgb) : Pixels.ToIndexed(Bitmap, Bpp))
            using (MemoryStream stream = new MemoryStream())
            {
                if (Bpp == 24)
                    using (Graphics g = Graphics.FromImage(bitmap))
                        g.DrawImage(Bitmap, new Rectangle(0, 0, Bitmap.Width, Bitmap.Height));
                bitmap.SetResolution(Resolution.Dpi.Width, Resolution.Dpi.Height);
                bitmap.Save(stream, pFormat == ImageXFormat.Bmp ? ImageFormat.Bmp : pFormat == ImageXFormat.Png ? ImageFormat.Png : ImageFormat.Gif);
                byte[] bytes = stream.ToArray();
                if (pFormat == ImageXFormat.Bmp)
                {
                    // libgdiplus always writes 96 DPI: the header's pixels per metre get the image's resolution.
                    BitConverter.GetBytes((int)Math.Round(Resolution.Dpi.Width / 0.0254)).CopyTo(bytes, 38);
                    BitConverter.GetBytes((int)Math.Round(Resolution.Dpi.Height / 0.0254)).CopyTo(bytes, 42);
                }
                return bytes;
            }
        }

        internal static ImageXFormat FormatOf(string pFileName)
        {
            switch (Path.GetExtension(pFileName).ToLowerInvariant())
            {
                case ".jpg": case ".jpeg": return ImageXFormat.Jpeg;
                case ".bmp": return ImageXFormat.Bmp;
                case ".png": return ImageXFormat.Png;
                case ".gif": return ImageXFormat.Gif;
                case ".pdf": return ImageXFormat.Pdf;
                default: return ImageXFormat.Tiff;
            }
        }

        /// <summary>Inserts page 1 of pSourceFile into the TIFF pDestinationFile as page pPageNumber.</summary>
        public static void InsertPage(ImagXpress pImagXpress, string pSourceFile, string pDestinationFile, int pPageNumber)
        {
            List<ImageX> pages = TiffCodec.ReadAll(File.ReadAllBytes(pDestinationFile));
            ImageX page = FromFile(pImagXpress, pSourceFile);
            pages.Insert(Math.Max(0, Math.Min(pages.Count, pPageNumber - 1)), page);
            File.WriteAllBytes(pDestinationFile, TiffCodec.Write(pages, Compression.Unknown));
        }

        /// <summary>Removes page pPageNumber (1-based) from the TIFF file.</summary>
        public static void DeletePage(ImagXpress pImagXpress, string pFileName, int pPageNumber)
        {
            List<ImageX> pages = TiffCodec.ReadAll(File.ReadAllBytes(pFileName));
            if (pPageNumber < 1 || pPageNumber > pages.Count)
                throw new ImagXpressException("Page " + pPageNumber + " does not exist.");
            pages.RemoveAt(pPageNumber - 1);
            File.WriteAllBytes(pFileName, TiffCodec.Write(pages, Compression.Unknown));
        }

        public void Dispose()
        {
            if (Bitmap != null)
                Bitmap.Dispose();
        }
    }

    /// <summary>Pixel work shared by the image and the processor.</summary>
    internal static class Pixels
    {
        public static int[] Read(Bitmap pBitmap)
        {
            BitmapData data = pBitmap.LockBits(new Rectangle(0, 0, pBitmap.Width, pBitmap.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            int[] pixels = new int[pBitmap.Width * pBitmap.Height];
            for (int y = 0; y < pBitmap.Height; y++)
                System.Runtime.InteropServices.Marshal.Copy(data.Scan0 + y * data.Stride, pixels, y * pBitmap.Width, pBitmap.Width);
            pBitmap.UnlockBits(data);
            return pixels;
        }

        public static void Write(Bitmap pBitmap, int[] pPixels)
        {
            BitmapData data = pBitmap.LockBits(new Rectangle(0, 0, pBitmap.Width, pBitmap.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            for (int y = 0; y < pBitmap.Height; y++)
                System.Runtime.InteropServices.Marshal.Copy(pPixels, y * pBitmap.Width, data.Scan0 + y * data.Stride, pBitmap.Width);
            pBitmap.UnlockBits(data);
        }

        public static int Luminance(int pArgb)
        {
            return (((pArgb >> 16) & 0xFF) * 299 + ((pArgb >> 8) & 0xFF) * 587 + (pArgb & 0xFF) * 114) / 1000;
        }

        public static int Gray(int pLevel) { return unchecked((int)0xFF000000) | (pLevel << 16) | (pLevel << 8) | pLevel; }

        public static readonly int Black = Gray(0);
        public static readonly int White = Gray(255);

        /// <summary>Every pixel darker than the threshold becomes black, the rest white.</summary>
        public static void Threshold(Bitmap pBitmap, int pThreshold)
        {
            int[] pixels = Read(pBitmap);
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = Luminance(pixels[i]) < pThreshold ? Black : White;
            Write(pBitmap, pixels);
        }

        /// <summary>An indexed bitmap of 1 or 8 bits with the image's colours.</summary>
        public static Bitmap ToIndexed(Bitmap pBitmap, int pBpp)
        {
            int[] pixels = Read(pBitmap);
            List<int> palette = pBpp == 1 ? new List<int> { Black, White } : pixels.Distinct().Take(256).ToList();
            Dictionary<int, int> index = new Dictionary<int, int>();
            for (int i = 0; i < palette.Count; i++) index[palette[i]] = i;
            Bitmap result = new Bitmap(pBitmap.Width, pBitmap.Height, pBpp == 1 ? PixelFormat.Format1bppIndexed : PixelFormat.Format8bppIndexed);
            ColorPalette colors = result.Palette;
            for (int i = 0; i < palette.Count && i < colors.Entries.Length; i++) colors.Entries[i] = Color.FromArgb(palette[i]);
            result.Palette = colors;
            BitmapData data = result.LockBits(new Rectangle(0, 0, result.Width, result.Height), ImageLockMode.WriteOnly, result.PixelFormat);
            byte[] row = new byte[data.Stride];
            for (int y = 0; y < result.Height; y++)
            {
                Array.Clear(row, 0, row.Length);
                for (int x = 0; x < result.Width; x++)
                {
                    int p = pixels[y * result.Width + x];
                    if (pBpp == 1) { if (Luminance(p) >= 128) row[x >> 3] |= (byte)(0x80 >> (x & 7)); }
                    else { int k; row[x] = (byte)(index.TryGetValue(p, out k) ? k : 0); }
                }
                System.Runtime.InteropServices.Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, row.Length);
            }
            result.UnlockBits(data);
            return result;
        }
    }

    /// <summary>TIFF reading and writing through LibTiff.NET.</summary>
    internal static class TiffCodec
    {
        private static Tiff Open(byte[] pBytes)
        {
            Tiff tiff = Tiff.ClientOpen("in", "r", new MemoryStream(pBytes), new TiffStream());
            if (tiff == null)
                throw new ImagXpressException("The TIFF cannot be read.");
            return tiff;
        }

        /// <summary>The number of pages, without decoding them.</summary>
        public static int PageCount(byte[] pBytes)
        {
            using (Tiff tiff = Open(pBytes))
                return tiff.NumberOfDirectories();
        }

        /// <summary>Page pPageNumber (1-based), decoded alone.</summary>
        public static ImageX Read(byte[] pBytes, int pPageNumber)
        {
            using (Tiff tiff = Open(pBytes))
            {
                if (pPageNumber < 1 || pPageNumber > tiff.NumberOfDirectories() || !tiff.SetDirectory((short)(pPageNumber - 1)))
                    throw new ImagXpressException("Page " + pPageNumber + " does not exist.");
                return ReadPage(tiff);
            }
        }

        /// <summary>All pages of the TIFF.</summary>
        public static List<ImageX> ReadAll(byte[] pBytes)
        {
            List<ImageX> pages = new List<ImageX>();
            using (Tiff tiff = Open(pBytes))
                do
                    pages.Add(ReadPage(tiff));
                while (tiff.ReadDirectory());
            return pages;
        }

        /// <summary>The page of the current directory.</summary>
        private static ImageX ReadPage(Tiff pTiff)
        {
            int width = pTiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
            int height = pTiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
            int[] raster = new int[width * height];
            if (!pTiff.ReadRGBAImageOriented(width, height, raster, Orientation.TOPLEFT))
                throw new ImagXpressException("The TIFF page cannot be decoded.");
            for (int i = 0; i < raster.Length; i++)
            {
                int abgr = raster[i];
                raster[i] = (abgr & unchecked((int)0xFF00FF00)) | ((abgr & 0xFF) << 16) | ((abgr >> 16) & 0xFF);
            }
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            Pixels.Write(bitmap, raster);
            FieldValue[] bits = pTiff.GetField(TiffTag.BITSPERSAMPLE);
            FieldValue[] samples = pTiff.GetField(TiffTag.SAMPLESPERPIXEL);
            int bpp = (bits != null ? bits[0].ToInt() : 1) * (samples != null ? samples[0].ToInt() : 1);
            float dpiX = Float(pTiff, TiffTag.XRESOLUTION), dpiY = Float(pTiff, TiffTag.YRESOLUTION);
            FieldValue[] unit = pTiff.GetField(TiffTag.RESOLUTIONUNIT);
            if (unit != null && (ResUnit)unit[0].ToInt() == ResUnit.CENTIMETER) { dpiX *= 2.54f; dpiY *= 2.54f; }
            ImageX image = new ImageX(bitmap, bpp > 24 ? 24 : bpp, dpiX, dpiY);
            image.ImageXData.Format = ImageXFormat.Tiff;
            FieldValue[] compression = pTiff.GetField(TiffTag.COMPRESSION);
            image.ImageXData.Compression = FromTiff(compression != null ? (BitMiracle.LibTiff.Classic.Compression)compression[0].ToInt() : BitMiracle.LibTiff.Classic.Compression.NONE);
            return image;
        }

        private static float Float(Tiff pTiff, TiffTag pTag)
        {
            FieldValue[] value = pTiff.GetField(pTag);
            return value != null ? value[0].ToFloat() : 0;
        }

        private static Compression FromTiff(BitMiracle.LibTiff.Classic.Compression pCompression)
        {
            switch (pCompression)
            {
                case BitMiracle.LibTiff.Classic.Compression.LZW: return Compression.LZW;
                case BitMiracle.LibTiff.Classic.Compression.PACKBITS: return Compression.PackBits;
                case BitMiracle.LibTiff.Classic.Compression.JPEG:
                case BitMiracle.LibTiff.Classic.Compression.OJPEG: return Compression.JPEG;
                case BitMiracle.LibTiff.Classic.Compression.CCITTRLE: return Compression.RLE;
                case BitMiracle.LibTiff.Classic.Compression.CCITTFAX3: return Compression.Group3_1d;
                case BitMiracle.LibTiff.Classic.Compression.CCITTFAX4: return Compression.Group4;
                case BitMiracle.LibTiff.Classic.Compression.DEFLATE:
                case BitMiracle.LibTiff.Classic.Compression.ADOBE_DEFLATE: return Compression.Deflate;
                default: return Compression.None;
            }
        }

        private static bool IsBilevel(Compression pCompression)
        {
            return pCompression == Compression.RLE || pCompression == Compression.Group3_1d || pCompression == Compression.Group3_2d || pCompression == Compression.Group4;
        }

        /// <summary>
        /// Writes the pages as one TIFF. Compression.Unknown keeps each page's own compression; the
        /// CCITT compressions write the page bilevel, JPEG writes 1-bit pages as 8-bit grey.
        /// </summary>
        public static byte[] Write(List<ImageX> pPages, Compression pCompression)
        {
            MemoryStream stream = new MemoryStream();
            using (Tiff tiff = Tiff.ClientOpen("out", "w", stream, new TiffStream()))
            {
                foreach (ImageX page in pPages)
                {
                    Compression compression = pCompression == Compression.Unknown ? page.ImageXData.Compression : pCompression;
                    if (compression == Compression.Auto)
                        compression = page.Bpp == 1 ? Compression.Group4 : Compression.LZW;
                    int bpp = IsBilevel(compression) ? 1 : page.Bpp;
                    if (compression == Compression.JPEG && bpp < 8)
                        bpp = 8;
                    if (bpp > 1 && bpp < 8)
                        bpp = 8;
                    WritePage(tiff, page, bpp, compression, pPages.Count);
                    tiff.WriteDirectory();
                }
            }
            return stream.ToArray();
        }

        private static void WritePage(Tiff pTiff, ImageX pPage, int pBpp, Compression pCompression, int pPageCount)
        {
            int width = pPage.Bitmap.Width, height = pPage.Bitmap.Height;
            int[] pixels = Pixels.Read(pPage.Bitmap);
            bool gray = pBpp == 8 && pixels.All(p => ((p >> 16) & 0xFF) == (p & 0xFF) && ((p >> 8) & 0xFF) == (p & 0xFF));
            List<int> palette = pBpp == 8 && !gray ? pixels.Distinct().Take(256).ToList() : null;
            if (palette != null && pCompression == Compression.JPEG)
            {
                pBpp = 24;
                palette = null;
            }
            pTiff.SetField(TiffTag.IMAGEWIDTH, width);
            pTiff.SetField(TiffTag.IMAGELENGTH, height);
            pTiff.SetField(TiffTag.BITSPERSAMPLE, pBpp == 24 ? 8 : pBpp);
            pTiff.SetField(TiffTag.SAMPLESPERPIXEL, pBpp == 24 ? 3 : 1);
            pTiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
            pTiff.SetField(TiffTag.ROWSPERSTRIP, height);
            pTiff.SetField(TiffTag.XRESOLUTION, (double)pPage.Resolution.Dpi.Width);
            pTiff.SetField(TiffTag.YRESOLUTION, (double)pPage.Resolution.Dpi.Height);
            pTiff.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.INCH);
            if (pPageCount > 1)
                pTiff.SetField(TiffTag.SUBFILETYPE, FileType.PAGE);
            pTiff.SetField(TiffTag.COMPRESSION, ToTiff(pCompression));
            if (pBpp == 1)
                pTiff.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISWHITE);
            else if (pBpp == 24)
                pTiff.SetField(TiffTag.PHOTOMETRIC, pCompression == Compression.JPEG ? Photometric.YCBCR : Photometric.RGB);
            else if (palette != null)
            {
                pTiff.SetField(TiffTag.PHOTOMETRIC, Photometric.PALETTE);
                short[] r = new short[256], g = new short[256], b = new short[256];
                for (int i = 0; i < palette.Count; i++)
                {
                    r[i] = (short)(((palette[i] >> 16) & 0xFF) * 257);
                    g[i] = (short)(((palette[i] >> 8) & 0xFF) * 257);
                    b[i] = (short)((palette[i] & 0xFF) * 257);
                }
                pTiff.SetField(TiffTag.COLORMAP, r, g, b);
            }
            else
                pTiff.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK);
            if (pCompression == Compression.JPEG)
            {
                pTiff.SetField(TiffTag.JPEGQUALITY, 85);
                if (pBpp == 24)
                    pTiff.SetField(TiffTag.JPEGCOLORMODE, JpegColorMode.RGB);
            }
            if (pCompression == Compression.Group3_2d)
                pTiff.SetField(TiffTag.GROUP3OPTIONS, Group3Opt.ENCODING2D);

            Dictionary<int, int> index = palette == null ? null : palette.Select((c, i) => new { c, i }).ToDictionary(e => e.c, e => e.i);
            int stride = pBpp == 1 ? (width + 7) / 8 : pBpp == 24 ? width * 3 : width;
            byte[] row = new byte[stride];
            for (int y = 0; y < height; y++)
            {
                Array.Clear(row, 0, row.Length);
                for (int x = 0; x < width; x++)
                {
                    int p = pixels[y * width + x];
                    if (pBpp == 1) { if (Pixels.Luminance(p) < 128) row[x >> 3] |= (byte)(0x80 >> (x & 7)); }
                    else if (pBpp == 24) { row[x * 3] = (byte)(p >> 16); row[x * 3 + 1] = (byte)(p >> 8); row[x * 3 + 2] = (byte)p; }
                    else if (index != null) row[x] = (byte)index[p];
                    else row[x] = (byte)Pixels.Luminance(p);
                }
                pTiff.WriteScanline(row, y);
            }
        }

        private static BitMiracle.LibTiff.Classic.Compression ToTiff(Compression pCompression)
        {
            switch (pCompression)
            {
                case Compression.LZW: return BitMiracle.LibTiff.Classic.Compression.LZW;
                case Compression.PackBits: return BitMiracle.LibTiff.Classic.Compression.PACKBITS;
                case Compression.JPEG: return BitMiracle.LibTiff.Classic.Compression.JPEG;
                case Compression.RLE: return BitMiracle.LibTiff.Classic.Compression.CCITTRLE;
                case Compression.Group3_1d:
                case Compression.Group3_2d: return BitMiracle.LibTiff.Classic.Compression.CCITTFAX3;
                case Compression.Group4: return BitMiracle.LibTiff.Classic.Compression.CCITTFAX4;
                case Compression.Deflate: return BitMiracle.LibTiff.Classic.Compression.DEFLATE;
                default: return BitMiracle.LibTiff.Classic.Compression.NONE;
            }
        }
    }

    /// <summary>JPEG writing through LibJpeg.NET, with the DPI, quality, sub-sampling and progressive mode.</summary>
    internal static class JpegCodec
    {
        public static byte[] Write(ImageX pImage, JpegOptions pOptions)
        {
            bool gray = pOptions.Grayscale || pImage.Bpp < 24 || pOptions.SubSampling == SubSampling.YOnly;
            int width = pImage.Bitmap.Width, height = pImage.Bitmap.Height;
            int[] pixels = Pixels.Read(pImage.Bitmap);
            MemoryStream stream = new MemoryStream();
            jpeg_compress_struct cinfo = new jpeg_compress_struct(new jpeg_error_mgr());
            cinfo.jpeg_stdio_dest(stream);
            cinfo.Image_width = width;
            cinfo.Image_height = height;
            cinfo.Input_components = gray ? 1 : 3;
            cinfo.In_color_space = gray ? J_COLOR_SPACE.JCS_GRAYSCALE : J_COLOR_SPACE.JCS_RGB;
            cinfo.jpeg_set_defaults();
            // Luminance is the SDK's compression factor (0 best .. 255 smallest); quality runs the other way.
            cinfo.jpeg_set_quality(Math.Max(1, Math.Min(100, 100 - pOptions.Luminance * 100 / 255)), true);
            cinfo.Density_unit = DensityUnit.DotsInch;
            cinfo.X_density = (short)Math.Round(pImage.Resolution.Dpi.Width);
            cinfo.Y_density = (short)Math.Round(pImage.Resolution.Dpi.Height);
            // YOnly keeps the luminance alone. LibJpeg.NET writes 1x1 and 2x2 sampling only (2x1 and
            // 4x1 need DCT sizes it lacks), so 211 and 411 keep its default 2x2.
            if (!gray && pOptions.SubSampling == SubSampling.SubSampling111)
            {
                cinfo.Component_info[0].H_samp_factor = 1;
                cinfo.Component_info[0].V_samp_factor = 1;
            }
            if (pOptions.Progressive)
                cinfo.jpeg_simple_progression();
            cinfo.jpeg_start_compress(true);
            byte[][] row = { new byte[width * cinfo.Input_components] };
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int p = pixels[y * width + x];
                    if (gray) row[0][x] = (byte)Pixels.Luminance(p);
                    else { row[0][x * 3] = (byte)(p >> 16); row[0][x * 3 + 1] = (byte)(p >> 8); row[0][x * 3 + 2] = (byte)p; }
                }
                cinfo.jpeg_write_scanlines(row, 1);
            }
            cinfo.jpeg_finish_compress();
            return stream.ToArray();
        }
    }

    /// <summary>Image processing on one image, in place.</summary>
    public partial class Processor : IDisposable
    {
        public Processor(ImagXpress pImagXpress) { }

        public Processor(ImagXpress pImagXpress, ImageX pImage)
        {
            Image = pImage;
        }

        public ImageX Image { get; set; }

        /// <summary>Scales the image to the size; a 1-bit image stays 1-bit.</summary>
        public void Resize(Size pSize, ResizeType pType)
        {
            Resize(pSize, pType, false, false);
        }

        /// <summary>
        /// Scales the image; with pMaintainAspectRatio it fits into the size keeping its proportions,
        /// with pAntiAlias it is smoothed as by ResizeType.Quality. Normal (Standard) enlarges by
        /// repeating pixels, so sharp edges such as a barcode's bars stay sharp, and shrinks bilinearly.
        /// </summary>
        public void Resize(Size pSize, ResizeType pType, bool pMaintainAspectRatio, bool pAntiAlias)
        {
            if (pMaintainAspectRatio)
            {
                double scale = Math.Min((double)pSize.Width / Image.Bitmap.Width, (double)pSize.Height / Image.Bitmap.Height);
                pSize = new Size(Math.Max(1, (int)Math.Round(Image.Bitmap.Width * scale)), Math.Max(1, (int)Math.Round(Image.Bitmap.Height * scale)));
            }
            if (pAntiAlias)
                pType = ResizeType.Quality;
            Bitmap resized = new Bitmap(pSize.Width, pSize.Height, PixelFormat.Format32bppArgb);
            int width = Image.Bitmap.Width, height = Image.Bitmap.Height;
            if (pType == ResizeType.Fast || (pType == ResizeType.Normal && pSize.Width >= width && pSize.Height >= height))
            {
                // Each pixel is the nearest source pixel (libgdiplus smooths even in NearestNeighbor mode).
                int[] source = Pixels.Read(Image.Bitmap), pixels = new int[pSize.Width * pSize.Height];
                for (int y = 0; y < pSize.Height; y++)
                    for (int x = 0; x < pSize.Width; x++)
                        pixels[y * pSize.Width + x] = source[(int)((long)y * height / pSize.Height) * width + (int)((long)x * width / pSize.Width)];
                Pixels.Write(resized, pixels);
            }
            else
            using (Graphics g = Graphics.FromImage(resized))
            {
                g.InterpolationMode = pType == ResizeType.Quality ? InterpolationMode.HighQualityBicubic : InterpolationMode.Bilinear;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                using (ImageAttributes attributes = new ImageAttributes())
                {
                    attributes.SetWrapMode(WrapMode.TileFlipXY);
                    g.DrawImage(Image.Bitmap, new Rectangle(0, 0, pSize.Width, pSize.Height), 0, 0, Image.Bitmap.Width, Image.Bitmap.Height, GraphicsUnit.Pixel, attributes);
                }
            }
            Image.Bitmap.Dispose();
            Image.Bitmap = resized;
            if (Image.Bpp == 1)
                Pixels.Threshold(resized, 128);
        }

        /// <summary>
        /// Changes the bit depth: 1 bit by thresholding or dithering, 8 bits grey (Gray palette or grey
        /// content) or an optimized palette of the most used colours, 24 bits true colour.
        /// </summary>
        public void ColorDepth(int pBitsPerPixel, PaletteType pPalette, DitherType pDither)
        {
            int width = Image.Bitmap.Width, height = Image.Bitmap.Height;
            int[] pixels = Pixels.Read(Image.Bitmap);
            if (pBitsPerPixel == 1)
            {
                float[] levels = pixels.Select(p => (float)Pixels.Luminance(p)).ToArray();
                int[] bayer = { 0, 8, 2, 10, 12, 4, 14, 6, 3, 11, 1, 9, 15, 7, 13, 5 };
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                    {
                        int i = y * width + x;
                        float threshold = pDither == DitherType.Halftone || pDither == DitherType.Ordered ? (bayer[(y & 3) * 4 + (x & 3)] + 0.5f) * 16 : 128;
                        bool black = levels[i] < threshold;
                        pixels[i] = black ? Pixels.Black : Pixels.White;
                        if (pDither == DitherType.FloydSteinberg)
                        {
                            float error = levels[i] - (black ? 0 : 255);
                            if (x + 1 < width) levels[i + 1] += error * 7 / 16;
                            if (y + 1 < height)
                            {
                                if (x > 0) levels[i + width - 1] += error * 3 / 16;
                                levels[i + width] += error * 5 / 16;
                                if (x + 1 < width) levels[i + width + 1] += error / 16;
                            }
                        }
                    }
            }
            else if (pBitsPerPixel == 8)
            {
                bool gray = pPalette == PaletteType.Gray || pixels.All(p => ((p >> 16) & 0xFF) == (p & 0xFF) && ((p >> 8) & 0xFF) == (p & 0xFF));
                if (gray)
                    for (int i = 0; i < pixels.Length; i++) pixels[i] = Pixels.Gray(Pixels.Luminance(pixels[i]));
                else
                {
                    // Popularity palette over colours reduced to 5 bits per channel.
                    Func<int, int> bucket = p => ((p >> 19) & 0x1F) << 10 | ((p >> 11) & 0x1F) << 5 | ((p >> 3) & 0x1F);
                    int[] palette = pixels.GroupBy(bucket).OrderByDescending(g => g.Count()).Take(256)
                        .Select(g => unchecked((int)0xFF000000) | ((g.Key >> 10) << 19) | (((g.Key >> 5) & 0x1F) << 11) | ((g.Key & 0x1F) << 3) | 0x040404).ToArray();
                    Dictionary<int, int> nearest = new Dictionary<int, int>();
                    for (int i = 0; i < pixels.Length; i++)
                    {
                        int p = pixels[i], c;
                        if (!nearest.TryGetValue(p, out c))
                        {
                            c = palette.OrderBy(q => Distance(p, q)).First();
                            nearest[p] = c;
                        }
                        pixels[i] = c;
                    }
                }
            }
            Pixels.Write(Image.Bitmap, pixels);
            Image.Bpp = pBitsPerPixel;
        }

        private static int Distance(int pA, int pB)
        {
            int r = ((pA >> 16) & 0xFF) - ((pB >> 16) & 0xFF), g = ((pA >> 8) & 0xFF) - ((pB >> 8) & 0xFF), b = (pA & 0xFF) - (pB & 0xFF);
            return r * r + g * g + b * b;
        }

        /// <summary>
        /// Makes the image 1-bit. QuickText cuts at the middle of the thresholds; the other modes
        /// take the Otsu threshold of the image, kept between the low and high threshold. A blur
        /// (Mild 3x3, Strong 5x5) smooths the grey levels first.
        /// </summary>
        public void Binarize(BinarizeMode pMode, int pLowThreshold, int pHighThreshold, int pEccentricity, int pGridPitch, int pGridAngle, int pLceFactor, BinarizeBlur pBlur)
        {
            int width = Image.Bitmap.Width, height = Image.Bitmap.Height;
            int[] pixels = Pixels.Read(Image.Bitmap);
            int[] levels = pixels.Select(Pixels.Luminance).ToArray();
            int radius = pBlur == BinarizeBlur.Mild ? 1 : pBlur == BinarizeBlur.Strong ? 2 : 0;
            if (radius > 0)
                levels = BoxBlur(levels, width, height, radius);
            int threshold = (pLowThreshold + pHighThreshold) / 2;
            if (pMode != BinarizeMode.QuickText)
                threshold = Math.Max(Math.Min(pLowThreshold, pHighThreshold), Math.Min(Math.Max(pLowThreshold, pHighThreshold), Otsu(levels)));
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = levels[i] < threshold ? Pixels.Black : Pixels.White;
            Pixels.Write(Image.Bitmap, pixels);
            Image.Bpp = 1;
        }

        internal static int Otsu(int[] pLevels)
        {
            int[] histogram = new int[256];
            foreach (int level in pLevels) histogram[level]++;
            long total = pLevels.Length, sum = 0;
            for (int i = 0; i < 256; i++) sum += (long)i * histogram[i];
            long sumBack = 0, weightBack = 0;
            double best = -1;
            int threshold = 128;
            for (int t = 0; t < 256; t++)
            {
                weightBack += histogram[t];
                if (weightBack == 0) continue;
                long weightFore = total - weightBack;
                if (weightFore == 0) break;
                sumBack += (long)t * histogram[t];
                double meanBack = (double)sumBack / weightBack, meanFore = (double)(sum - sumBack) / weightFore;
                double between = (double)weightBack * weightFore * (meanBack - meanFore) * (meanBack - meanFore);
                if (between > best) { best = between; threshold = t + 1; }
            }
            return threshold;
        }

        internal static int[] BoxBlur(int[] pLevels, int pWidth, int pHeight, int pRadius)
        {
            int[] result = new int[pLevels.Length];
            for (int y = 0; y < pHeight; y++)
                for (int x = 0; x < pWidth; x++)
                {
                    int sum = 0, count = 0;
                    for (int dy = -pRadius; dy <= pRadius; dy++)
                        for (int dx = -pRadius; dx <= pRadius; dx++)
                        {
                            int xx = x + dx, yy = y + dy;
                            if (xx < 0 || yy < 0 || xx >= pWidth || yy >= pHeight) continue;
                            sum += pLevels[yy * pWidth + xx];
                            count++;
                        }
                    result[y * pWidth + x] = sum / count;
                }
            return result;
        }

        public void Dispose() { }
    }
}
