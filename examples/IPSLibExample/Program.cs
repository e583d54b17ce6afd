// Library example: converts the JPEG named on the command line into a black-and-white G4 TIFF
// beside it at 300 DPI and prints what ClsImageTools tells of the result.
using System;
using System.IO;
using Evreria.IPSLib;
using Evreria.Logging;

namespace IPSLibExample
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: IPSLibExample <image.jpg>");
                return 2;
            }
            try
            {
                string tiff = Path.ChangeExtension(args[0], ".tif");
                new ClsConvertJPEGToTIFF().Execute(args[0], tiff, false, 300, ClsConvertTools.BitPerPixel.Bpp2, ClsConvertTools.TiffCompression.Group4, new ClsLogManager2());
                Console.WriteLine("{0}: TIFF {1}, {2} DPI, {3} page(s)", tiff, ClsImageTools.IsTif(tiff), ClsImageTools.GetDpiFromImage(tiff), CountPages(tiff));
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Conversion failed: " + ex.Message);
                for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
                    Console.Error.WriteLine("  " + inner.Message);
                return 1;
            }
        }

        private static int CountPages(string pFile)
        {
            using (FileStream stream = File.OpenRead(pFile))
                return ClsImageTools.GetNumberOfPages(new Accusoft.ImagXpressSdk.ImagXpress(), stream);
        }
    }
}
