// Stand-in for J4L RBarcode (J4L.RBarcode.Rbarcode1D), which no registry serves: the barcode is
// drawn by ZXing.Net for the symbologies ZXing.Net writes; any other symbology ends in an error.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using ZXing;
using ZXing.Common;

namespace J4L.RBarcode
{
    public class Rbarcode1D
    {
        public const int BAR39 = 0, BAR39EXT = 1, INTERLEAVED25 = 2, CODE11 = 3, CODABAR = 4, MSI = 5, UPCA = 6, IND25 = 7, MAT25 = 8,
            CODE93 = 9, EAN13 = 10, EAN8 = 11, UPCE = 12, CODE128 = 13, CODE93EXT = 14, POSTNET = 15, EAN128 = 16;

        /// <summary>The value to encode.</summary>
        public string code = "";
        public int BarType = CODE128;
        /// <summary>Width of the narrowest bar in pixels.</summary>
        public double Xsize = 1;
        public bool BarDrawText = true;
        public int BarHeight = 50;
        public int leftMargin = 10;
        public int topMargin = 10;
        /// <summary>Right and bottom edge of the last painted barcode, margins included.</summary>
        public int paintedWidth;
        public int paintedHeight;

        private static BarcodeFormat Format(int pType)
        {
            switch (pType)
            {
                case BAR39: return BarcodeFormat.CODE_39;
                case INTERLEAVED25: return BarcodeFormat.ITF;
                case CODABAR: return BarcodeFormat.CODABAR;
                case MSI: return BarcodeFormat.MSI;
                case UPCA: return BarcodeFormat.UPC_A;
                case CODE93: return BarcodeFormat.CODE_93;
                case EAN13: return BarcodeFormat.EAN_13;
                case EAN8: return BarcodeFormat.EAN_8;
                case UPCE: return BarcodeFormat.UPC_E;
                case CODE128: return BarcodeFormat.CODE_128;
                default: throw new NotSupportedException("Barcode type " + pType + " cannot be drawn.");
            }
        }

        /// <summary>Modules of white kept on each side of the bars and caption.</summary>
        private const int QuietZone = 10;

        /// <summary>
        /// Draws the barcode with wide margins, so that a caption wider than the bars (the EAN and
        /// UPC digits outside the guards) is not cut, then trims it to the bars and caption with the
        /// quiet zone on each side and scales it by Xsize.
        /// </summary>
        private Bitmap Render()
        {
            BarcodeWriter writer = new BarcodeWriter
            {
                Format = Format(BarType),
                Options = new EncodingOptions { Height = BarHeight, Width = 1, Margin = 5 * QuietZone, PureBarcode = !BarDrawText },
            };
            Bitmap minimal = writer.Write(code);
            int left = minimal.Width, right = 0;
            for (int y = 0; y < minimal.Height; y++)
                for (int x = 0; x < minimal.Width; x++)
                    if (minimal.GetPixel(x, y).GetBrightness() < 0.5f) { left = Math.Min(left, x); right = Math.Max(right, x); }
            left = Math.Max(0, left - QuietZone);
            right = Math.Min(minimal.Width - 1, right + QuietZone);
            int scale = Math.Max(1, (int)Math.Round(Xsize));
            Bitmap scaled = new Bitmap((right - left + 1) * scale, minimal.Height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(scaled))
            {
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
                g.DrawImage(minimal, new Rectangle(0, 0, scaled.Width, scaled.Height), new Rectangle(left, 0, right - left + 1, minimal.Height), GraphicsUnit.Pixel);
            }
            minimal.Dispose();
            return scaled;
        }

        /// <summary>Paints the barcode at the margins and records the painted size.</summary>
        public void paintBarcode(Graphics pGraphics)
        {
            using (Bitmap barcode = Render())
            {
                pGraphics.DrawImage(barcode, new Rectangle(leftMargin, topMargin, barcode.Width, barcode.Height));
                paintedWidth = leftMargin + barcode.Width;
                paintedHeight = barcode.Height;
            }
        }

        /// <summary>
        /// The page as 8-bit grey levels with a palette of all 256 greys, so that a GIF keeps its
        /// black and white exactly (System.Drawing's own GIF palette turns white into a light grey).
        /// </summary>
        private static Bitmap Gray(Bitmap pPage)
        {
            Bitmap gray = new Bitmap(pPage.Width, pPage.Height, PixelFormat.Format8bppIndexed);
            ColorPalette palette = gray.Palette;
            for (int i = 0; i < 256; i++) palette.Entries[i] = Color.FromArgb(i, i, i);
            gray.Palette = palette;
            BitmapData data = gray.LockBits(new Rectangle(0, 0, gray.Width, gray.Height), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            byte[] row = new byte[data.Stride];
            for (int y = 0; y < gray.Height; y++)
            {
                for (int x = 0; x < gray.Width; x++)
                {
                    Color c = pPage.GetPixel(x, y);
                    row[x] = (byte)((c.R * 299 + c.G * 587 + c.B * 114) / 1000);
                }
                System.Runtime.InteropServices.Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, row.Length);
            }
            gray.UnlockBits(data);
            return gray;
        }

        /// <summary>Writes the barcode with its margins to an image file (GIF, PNG, JPEG or BMP).</summary>
        public void saveToFile(string pFileName, string pFormat)
        {
            using (Bitmap barcode = Render())
            using (Bitmap page = new Bitmap(barcode.Width + 2 * leftMargin, barcode.Height + 2 * topMargin + 10, PixelFormat.Format32bppArgb))
            {
                using (Graphics g = Graphics.FromImage(page))
                {
                    g.Clear(Color.White);
                    paintBarcode(g);
                }
                string format = pFormat.ToUpperInvariant();
                using (System.IO.FileStream stream = System.IO.File.Create(pFileName))
                    if (format == "GIF")
                        using (Bitmap gray = Gray(page))
                            gray.Save(stream, ImageFormat.Gif);
                    else
                        page.Save(stream, format == "PNG" ? ImageFormat.Png : format == "JPEG" || format == "JPG" ? ImageFormat.Jpeg : ImageFormat.Bmp);
            }
        }
    }
}
