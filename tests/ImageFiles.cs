/*
 * Generates synthetic page bitmaps and writes them as JPEG through LibJpeg.Classic or as single-
 * or multi-page TIFF through LibTiff.Classic. It then decodes written TIFFs with LibTiff again, so
 * tests can check size, depth, compression, resolution and ink without relying on the code under
 * test. Page supplies the bitmaps that Jpeg and Tiff read pixel by pixel, and ReadTiff turns every
 * TIFF directory into a TiffPage. The remaining helpers collect an exception chain, copy a file
 * into a stream and read a JPEG's stored density.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using BitMiracle.LibJpeg.Classic;
using BitMiracle.LibTiff.Classic;

namespace Evreria.Tests
{
    /// <summary>Makes test pages and reads written TIFFs back, independently of the library.</summary>
    internal static class ImageFiles
    {
        public static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ips-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>A white page with a black frame and a few dark text bars, optionally on a coloured patch.</summary>
        public static Bitmap Page(int pWidth, int pHeight, bool pColour = true)
        {
            Bitmap bitmap = new Bitmap(pWidth, pHeight, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                if (pColour)
                    g.FillRectangle(Brushes.SteelBlue, pWidth / 2, pHeight / 2, pWidth / 4, pHeight / 4);
                // Bars start an eighth of the way down and repeat every twelfth of the height
                // until the middle, each at least 2 pixels tall; for a height of 820 that gives y
                // = 102, 170, 238, 306 and 374, five bars 20 pixels tall.
                for (int y = pHeight / 8; y < pHeight / 2; y += pHeight / 12)
                    g.FillRectangle(Brushes.Black, pWidth / 8, y, pWidth * 3 / 4, Math.Max(2, pHeight / 40));
            }
            return bitmap;
        }

        /// <summary>Writes the bitmap as a JPEG with the DPI (grey when asked).</summary>
        public static string Jpeg(string pPath, Bitmap pBitmap, int pDpi, bool pGray = false)
        {
            using (FileStream stream = File.Create(pPath))
            {
                jpeg_compress_struct cinfo = new jpeg_compress_struct(new jpeg_error_mgr());
                cinfo.jpeg_stdio_dest(stream);
                cinfo.Image_width = pBitmap.Width;
                cinfo.Image_height = pBitmap.Height;
                cinfo.Input_components = pGray ? 1 : 3;
                cinfo.In_color_space = pGray ? J_COLOR_SPACE.JCS_GRAYSCALE : J_COLOR_SPACE.JCS_RGB;
                // jpeg_set_defaults reads the colour space and component count set above and
                // resets quality and density, so those two are set after it.
                cinfo.jpeg_set_defaults();
                cinfo.jpeg_set_quality(90, true);
                cinfo.Density_unit = DensityUnit.DotsInch;
                cinfo.X_density = (short)pDpi;
                cinfo.Y_density = (short)pDpi;
                cinfo.jpeg_start_compress(true);
                byte[][] row = { new byte[pBitmap.Width * cinfo.Input_components] };
                for (int y = 0; y < pBitmap.Height; y++)
                {
                    for (int x = 0; x < pBitmap.Width; x++)
                    {
                        Color c = pBitmap.GetPixel(x, y);
                        // Integer luma weights per thousand: steel blue (70, 130, 180) gives
                        // (20930 + 76310 + 20520) / 1000 = 117.
                        if (pGray) row[0][x] = (byte)((c.R * 299 + c.G * 587 + c.B * 114) / 1000);
                        else { row[0][x * 3] = c.R; row[0][x * 3 + 1] = c.G; row[0][x * 3 + 2] = c.B; }
                    }
                    cinfo.jpeg_write_scanlines(row, 1);
                }
                cinfo.jpeg_finish_compress();
            }
            return pPath;
        }

        /// <summary>Writes the bitmaps as the pages of one bilevel G4 TIFF, or 24-bit LZW when not bilevel.</summary>
        public static string Tiff(string pPath, int pDpi, bool pBilevel, params Bitmap[] pPages)
        {
            using (BitMiracle.LibTiff.Classic.Tiff tiff = BitMiracle.LibTiff.Classic.Tiff.Open(pPath, "w"))
            {
                foreach (Bitmap page in pPages)
                {
                    tiff.SetField(TiffTag.IMAGEWIDTH, page.Width);
                    tiff.SetField(TiffTag.IMAGELENGTH, page.Height);
                    tiff.SetField(TiffTag.BITSPERSAMPLE, pBilevel ? 1 : 8);
                    tiff.SetField(TiffTag.SAMPLESPERPIXEL, pBilevel ? 1 : 3);
                    tiff.SetField(TiffTag.PHOTOMETRIC, pBilevel ? Photometric.MINISWHITE : Photometric.RGB);
                    tiff.SetField(TiffTag.COMPRESSION, pBilevel ? Compression.CCITTFAX4 : Compression.LZW);
                    tiff.SetField(TiffTag.ROWSPERSTRIP, page.Height);
                    tiff.SetField(TiffTag.XRESOLUTION, (double)pDpi);
                    tiff.SetField(TiffTag.YRESOLUTION, (double)pDpi);
                    tiff.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.INCH);
                    tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                    // Bilevel rows pack 8 pixels per byte, rounded up, so 580 pixels take (580 +
                    // 7) / 8 = 73 bytes; colour rows take 3 bytes per pixel.
                    byte[] row = new byte[pBilevel ? (page.Width + 7) / 8 : page.Width * 3];
                    for (int y = 0; y < page.Height; y++)
                    {
                        // Bilevel pixels are only ORed in, so without clearing, the previous row's
                        // dark bits would remain in this one.
                        Array.Clear(row, 0, row.Length);
                        for (int x = 0; x < page.Width; x++)
                        {
                            Color c = page.GetPixel(x, y);
                            if (!pBilevel) { row[x * 3] = c.R; row[x * 3 + 1] = c.G; row[x * 3 + 2] = c.B; }
                            else if (c.GetBrightness() < 0.5) row[x / 8] |= (byte)(0x80 >> (x % 8));
                        }
                        tiff.WriteScanline(row, y);
                    }
                    // Tags must be set before a page's first scanline; closing the directory here
                    // lets the next bitmap start a new page of the same file.
                    tiff.WriteDirectory();
                }
            }
            return pPath;
        }

        /// <summary>What a TIFF page holds, read with LibTiff.</summary>
        public class TiffPage
        {
            public int Width, Height, BitsPerPixel;
            public Compression Compression;
            public double Dpi;
            public int DarkPixels;
        }

        public static List<TiffPage> ReadTiff(string pPath) { return ReadTiffBytes(File.ReadAllBytes(pPath)); }

        public static List<TiffPage> ReadTiffBytes(byte[] pBytes)
        {
            List<TiffPage> pages = new List<TiffPage>();
            using (BitMiracle.LibTiff.Classic.Tiff tiff = BitMiracle.LibTiff.Classic.Tiff.ClientOpen("in", "r", new MemoryStream(pBytes), new TiffStream()))
            {
                // Decodes the directory selected on opening first; ReadDirectory then steps to the
                // next and returns false after the last, giving one TiffPage per page in file
                // order.
                do
                {
                    TiffPage page = new TiffPage();
                    page.Width = tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
                    page.Height = tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
                    // A missing SamplesPerPixel counts as 1, the TIFF default: a G4 page gives 1 x
                    // 1 = 1, an RGB page 8 x 3 = 24.
                    page.BitsPerPixel = tiff.GetField(TiffTag.BITSPERSAMPLE)[0].ToInt() * (tiff.GetField(TiffTag.SAMPLESPERPIXEL) == null ? 1 : tiff.GetField(TiffTag.SAMPLESPERPIXEL)[0].ToInt());
                    page.Compression = (Compression)tiff.GetField(TiffTag.COMPRESSION)[0].ToInt();
                    page.Dpi = tiff.GetField(TiffTag.XRESOLUTION) == null ? 0 : tiff.GetField(TiffTag.XRESOLUTION)[0].ToDouble();
                    int[] raster = new int[page.Width * page.Height];
                    // ReadRGBAImage decodes any depth or compression to one int per pixel, with
                    // red in the low byte, then green, then blue.
                    tiff.ReadRGBAImage(page.Width, page.Height, raster);
                    foreach (int p in raster)
                        if ((p & 0xFF) + ((p >> 8) & 0xFF) + ((p >> 16) & 0xFF) < 3 * 128) page.DarkPixels++;
                    pages.Add(page);
                }
                while (tiff.ReadDirectory());
            }
            return pages;
        }

        /// <summary>The messages of the exception the action throws and of all its inner exceptions.</summary>
        public static string ErrorChain(Action pAction)
        {
            // Record.Exception gives null when nothing is thrown, so this assertion also fails
            // when the action succeeds.
            Exception ex = Xunit.Record.Exception(pAction);
            Xunit.Assert.IsAssignableFrom<Evreria.Exceptions.ClsException>(ex);
            string text = "";
            // Collects the outer message first, each followed by " | ", so a Contains check
            // matches a message at any depth.
            for (; ex != null; ex = ex.InnerException) text += ex.Message + " | ";
            return text;
        }

        /// <summary>A growable memory stream holding the file, as a host hands a medium over.</summary>
        public static MemoryStream Stream(string pFile)
        {
            MemoryStream stream = new MemoryStream();
            byte[] bytes = File.ReadAllBytes(pFile);
            stream.Write(bytes, 0, bytes.Length);
            stream.Position = 0;
            return stream;
        }

        /// <summary>The JFIF density of a JPEG file.</summary>
        public static int JpegDpi(string pPath)
        {
            byte[] bytes = File.ReadAllBytes(pPath);
            // Reads the JFIF X density as a big-endian 16-bit value at offsets 14 and 15, where it
            // stands when the JFIF APP0 segment directly follows the start-of-image marker; 300
            // DPI is stored as 0x01, 0x2C, so 256 + 44 = 300.
            return bytes[14] << 8 | bytes[15];
        }
    }
}
