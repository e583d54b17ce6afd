using System;

namespace Evreria.IPSLib
{
    /// <summary>
    /// Options shared by the conversion classes.
    /// </summary>
    public class ClsConvertTools
    {
        /// <summary>
        /// Colour depth of a converted image; Bpp2 is black and white (1 bit per pixel).
        /// </summary>
        public enum BitPerPixel
        {
            Bpp2,
            Bpp8,
            Bpp24
        }

        /// <summary>
        /// Compression of a written TIFF; Native keeps the image uncompressed.
        /// </summary>
        public enum TiffCompression
        {
            Native,
            NoCompression,
            Lzw,
            PackBits,
            Jpeg,
            Rle,
            Group3Fax1d,
            Group3Fax2d,
            Group4
        }
    }
}
