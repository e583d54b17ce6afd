/*
 * Converts a JPEG image, read from a stream or from a file, into a TIFF using the ImagXpress SDK,
 * optionally resampling it to a requested DPI and changing its color depth. Both Execute overloads
 * run the same steps in the same order: validate input, unlock the SDK runtime, build TIFF save
 * options from the compression choice, load the image into a Processor, resample, change color
 * depth, then save. The stream overload writes the TIFF back into the stream it read from, while
 * the file overload writes to a separate path. A local stage string records the step reached and
 * is attached to every exception thrown. Each call creates and disposes its own SDK objects, so no
 * state is shared between calls.
 */
using System;
using System.IO;
using Evreria.Resources;
using Evreria.Exceptions;
using System.Drawing;
using Evreria.Logging;

namespace Evreria.IPSLib
{
    /// <summary>
    /// The class has no fields, so instances carry no state between Execute calls.
    /// </summary>
    public class ClsConvertJPEGToTIFF
    {
        public ClsConvertJPEGToTIFF()
        { }

        /// <summary>
        /// Convert a stream with JPEG to a stream with TIFF.
        /// </summary>
        public void Execute(System.IO.Stream pMediumStream, bool UseOriginalDpi, int Dpi, ClsConvertTools.BitPerPixel Bpp, ClsConvertTools.TiffCompression compression, Evreria.Logging.ClsLogManager2 logmanager)
        {
            // Each step overwrites stage before it runs, so a wrapped exception names the step
            // that failed; steps with no assignment of their own are reported under the previous
            // stage.
            string stage = "Start";
            Accusoft.ImagXpressSdk.ImagXpress ImagXpress1 = null;
            Accusoft.ImagXpressSdk.ImageX ImageXToBinarize = null;
            Accusoft.ImagXpressSdk.Processor Processor1 = null;

            try
            {
                // Only a null stream is rejected here; content the SDK cannot decode fails later
                // in FromStream and is reported under "Create imageX".
                if (pMediumStream == null)
                {
                    throw new Evreria.Exceptions.ClsExplicitException(ClsIpsGlobal.Rm.GetMessage(Evreria.Resources.enResource.argument_empty, new
                        object[] { "pMediumStream" }), stage);
                }

                stage = "Licensing";
                ImagXpress1 = new Accusoft.ImagXpressSdk.ImagXpress();
                // The runtime is unlocked on the same ImagXpress instance that FromStream and the
                // Processor are given below, so unlocking has to come before the image is created.
                ImagXpress1.Licensing.UnlockRuntime(1908224323, 373676816, 1341834559, 9743);

                Accusoft.ImagXpressSdk.SaveOptions _SaveOptions = new Accusoft.ImagXpressSdk.SaveOptions();
                _SaveOptions.Format = Accusoft.ImagXpressSdk.ImageXFormat.Tiff;
                // Native and NoCompression both map to Compression.None. Any value not listed here
                // leaves the compression as SaveOptions set it at construction.
                switch (compression)
                {
                    case ClsConvertTools.TiffCompression.Native:
                        _SaveOptions.Tiff.Compression = Accusoft.ImagXpressSdk.Compression.None;
                        break;
                    case ClsConvertTools.TiffCompression.NoCompression:
                        _SaveOptions.Tiff.Compression = Accusoft.ImagXpressSdk.Compression.None;
                        break;
                    case ClsConvertTools.TiffCompression.Lzw:
                        _SaveOptions.Tiff.Compression = Accusoft.ImagXpressSdk.Compression.LZW;
                        break;
                    case ClsConvertTools.TiffCompression.PackBits:
                        _SaveOptions.Tiff.Compression = Accusoft.ImagXpressSdk.Compression.PackBits;
                        break;
                    case ClsConvertTools.TiffCompression.Jpeg:
                        _SaveOptions.Tiff.Compression = Accusoft.ImagXpressSdk.Compression.JPEG;
                        break;
                    case ClsConvertTools.TiffCompression.Rle:
                        _SaveOptions.Tiff.Compression = Accusoft.ImagXpressSdk.Compression.RLE;
                        break;
                    case ClsConvertTools.TiffCompression.Group3Fax1d:
                        _SaveOptions.Tiff.Compression = Accusoft.ImagXpressSdk.Compression.Group3_1d;
                        break;
                    case ClsConvertTools.TiffCompression.Group3Fax2d:
                        _SaveOptions.Tiff.Compression = Accusoft.ImagXpressSdk.Compression.Group3_2d;
                        break;
                    case ClsConvertTools.TiffCompression.Group4:
                        _SaveOptions.Tiff.Compression = Accusoft.ImagXpressSdk.Compression.Group4;
                        break;
                }

                stage = "Create imageX";
                // The image is decoded from pMediumStream before the stream is truncated at Save,
                // and the code relies on this order because the same stream is both source and
                // target.
                ImageXToBinarize = Accusoft.ImagXpressSdk.ImageX.FromStream(ImagXpress1, pMediumStream);
                Processor1 = new Accusoft.ImagXpressSdk.Processor(ImagXpress1, ImageXToBinarize);

                // When UseOriginalDpi is true, both the pixel size and the stored resolution stay
                // as loaded.
                if (!UseOriginalDpi)
                {
                    // Derived from the stored resolution height in dots per millimetre, truncated to
                    // int. For example, a height of 11.8 gives 11.8 / 0.0393 = 300.25, which
                    // becomes 300.
                    Processor1.Image.ImageXData.Resolution.Units = System.Drawing.GraphicsUnit.Millimeter;
                    int sourcedpi = (int)(Processor1.Image.Resolution.Dimensions.Height / 0.0393);
                    // Resampling happens only when the truncated source DPI differs from Dpi; if
                    // they are equal, the image and its resolution data are left unchanged.
                    if (sourcedpi != Dpi)
                    {
                        //Change the resize factor
                        Size _NewSize = new Size();
                        // Each side is scaled by Dpi / sourcedpi and truncated. For example, 2480
                        // x 3508 pixels at 300 DPI with Dpi 200 gives 3508 / 300 * 200 = 2338.67,
                        // so 2338 high, and 2480 / 300 * 200 = 1653.33, so 1653 wide.
                        _NewSize.Height = (int)(((double)Processor1.Image.ImageXData.Height / (double)sourcedpi) * Dpi);
                        _NewSize.Width = (int)(((double)Processor1.Image.ImageXData.Width / (double)sourcedpi) * Dpi);
                        Processor1.Resize(_NewSize, Accusoft.ImagXpressSdk.ResizeType.Quality);

                        //Change or set the dpi-information
                        Processor1.Image.ImageXData.Resolution.Units = System.Drawing.GraphicsUnit.Inch;
                        // The resolution is rewritten in inches after the resize, so the saved
                        // TIFF reports the requested DPI on both axes.
                        Processor1.Image.ImageXData.Resolution.Dimensions = new SizeF(Dpi, Dpi);
                    }
                }

                //Change colordepth
                switch (Bpp)
                {
                    // Bpp2 is produced by Binarize with fixed arguments. If Binarize throws, the
                    // failure is logged through logmanager and not rethrown, and the image is
                    // reduced to 1 bit with halftone dithering instead.
                    case ClsConvertTools.BitPerPixel.Bpp2:
                        try
                        {
                            stage = "Binarize";
                            Processor1.Binarize(0, 140, 140, 0, 1, 0, 100, 0);
                        }
                        catch (Exception ex)
                        {
                            ClsException _ClsException = new ClsException(ex, ClsIpsGlobal.Rm.GetMessage("AutoBinarizeMemoryFailed"), stage);
                            logmanager.Log(_ClsException, ClsLogging.enEntryTyp.Error);
                            //Failed - reduce the colordepth instead
                            stage = "ColorDepth 1";
                            // If this fallback also throws, the exception reaches the outer catch
                            // with stage "ColorDepth 1".
                            Processor1.ColorDepth(1, Accusoft.ImagXpressSdk.PaletteType.Optimized, Accusoft.ImagXpressSdk.DitherType.Halftone);
                        }
                        break;
                    // Bpp8 and Bpp24 both use an optimized palette with halftone dithering. Any
                    // BitPerPixel value not handled in this switch leaves the color depth as
                    // loaded.
                    case ClsConvertTools.BitPerPixel.Bpp8:
                        stage = "ColorDepth 8";
                        Processor1.ColorDepth(8, Accusoft.ImagXpressSdk.PaletteType.Optimized, Accusoft.ImagXpressSdk.DitherType.Halftone);
                        break;
                    case ClsConvertTools.BitPerPixel.Bpp24:
                        stage = "ColorDepth 24";
                        Processor1.ColorDepth(24, Accusoft.ImagXpressSdk.PaletteType.Optimized, Accusoft.ImagXpressSdk.DitherType.Halftone);
                        break;
                }

                stage = "Save";
                // The TIFF replaces the JPEG in the stream it was read from.
                pMediumStream.Seek(0, System.IO.SeekOrigin.Begin);
                // Truncating to zero length removes the old JPEG bytes, so a TIFF shorter than the
                // JPEG leaves no trailing data. This step and the Seek above require a stream that
                // can seek and be written.
                pMediumStream.SetLength(0);
                Processor1.Image.SaveStream(pMediumStream, _SaveOptions);
            }
            catch (Evreria.Exceptions.ClsExplicitException e)
            {
                // Validation errors of type ClsExplicitException are caught first, so they reach
                // the caller without being wrapped.
                throw e;
            }
            catch (Evreria.Exceptions.ClsException e)
            {
                // Other failures are wrapped in a new ClsException that keeps the inner exception
                // and the stage reached.
                throw new Evreria.Exceptions.ClsException(e, ClsIpsGlobal.Rm.GetMessage("ConvertByStreamTIFFToJPEGFailed"), stage);
            }
            catch (Exception e)
            {
                throw new Evreria.Exceptions.ClsException(e, ClsIpsGlobal.Rm.GetMessage("ConvertByStreamTIFFToJPEGFailed"), stage);
            }
            finally
            {
                // Objects are disposed in reverse order of creation. The null checks are needed
                // because a failure can occur before any of them has been assigned.
                if (Processor1 != null) Processor1.Dispose();
                if (ImageXToBinarize != null) ImageXToBinarize.Dispose();
                if (ImagXpress1 != null) ImagXpress1.Dispose();

                // Forces a full collection and then blocks until pending finalizers have run, so
                // the call returns only after that.
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Convert a JPEG-file to a TIFF-file.
        /// </summary>
        /// <param name="pJpegFileName">Full-path to JPEG-File.</param>
        /// <param name="pNewTiffFileName">Full-path to TIFF-File.</param>
        /// <param name="Bpp">The colorsettings for the new file</param>
        public void Execute(string pJpegFileName, string pNewTiffFileName, bool UseDpiFromJpeg, int Dpi, ClsConvertTools.BitPerPixel Bpp, ClsConvertTools.TiffCompression compression, Evreria.Logging.ClsLogManager2 logmanager)
        {
            string stage = "Start";
            Accusoft.ImagXpressSdk.ImagXpress ImagXpress1 = null;
            Accusoft.ImagXpressSdk.ImageX ImageXToBinarize = null;
            Accusoft.ImagXpressSdk.Processor Processor1 = null;

            try
            {
                // Inputs are checked in order: source path, target path, then existence of the
                // source file. The first check that fails throws an explicit exception with stage
                // "Start".
                if (string.IsNullOrEmpty(pJpegFileName))
                {
                    throw new Evreria.Exceptions.ClsExplicitException(ClsIpsGlobal.Rm.GetMessage(Evreria.Resources.enResource.argument_empty, new
                        object[] { "pTIFFFileName" }), stage);
                }
                if (string.IsNullOrEmpty(pNewTiffFileName))
                {
                    throw new Evreria.Exceptions.ClsExplicitException(ClsIpsGlobal.Rm.GetMessage(Evreria.Resources.enResource.argument_empty, new
                        object[] { "pNewBMPFileName" }), stage);
                }
                // The source file must exist before any SDK object is created, so a missing file
                // fails without licensing or allocating an image.
                if (!File.Exists(pJpegFileName))
                {
                    const enResource ENFIRE = enResource.FileNotExists;
                    throw new Evreria.Exceptions.ClsExplicitException(ClsIpsGlobal.GetMessage(ENFIRE, new object[] { pJpegFileName }), stage);
                }

                stage = "Licensing";
                ImagXpress1 = new Accusoft.ImagXpressSdk.ImagXpress();
                ImagXpress1.Licensing.UnlockRuntime(1908224323, 373676816, 1341834559, 9743);

                //Save options
                Accusoft.ImagXpressSdk.SaveOptions _SaveOptions = new Accusoft.ImagXpressSdk.SaveOptions();
                _SaveOptions.Format = Accusoft.ImagXpressSdk.ImageXFormat.Tiff;
                // A separate stage is used here, so a failure while setting the compression is
                // reported apart from licensing.
                stage = "set compression";
                switch (compression)
                {
                    case ClsConvertTools.TiffCompression.Native:
                        _SaveOptions.Tiff.Compression = Accusoft.ImagXpressSdk.Compression.None;
                        break;
                    case ClsConvertTools.TiffCompression.NoCompression:
                        _SaveOptions.Tiff.Compression = Accusoft.ImagXpressSdk.Compression.None;
                        break;
                    case ClsConvertTools.TiffCompression.Lzw:
                        _SaveOptions.Tiff.Compression = Accusoft.ImagXpressSdk.Compression.LZW;
                        break;
                    case ClsConvertTools.TiffCompression.PackBits:
                        _SaveOptions.Tiff.Compression = Accusoft.ImagXpressSdk.Compression.PackBits;
                        break;
                    case ClsConvertTools.TiffCompression.Jpeg:
                        _SaveOptions.Tiff.Compression = Accusoft.ImagXpressSdk.Compression.JPEG;
                        break;
                    case ClsConvertTools.TiffCompression.Rle:
                        _SaveOptions.Tiff.Compression = Accusoft.ImagXpressSdk.Compression.RLE;
                        break;
                    case ClsConvertTools.TiffCompression.Group3Fax1d:
                        _SaveOptions.Tiff.Compression = Accusoft.ImagXpressSdk.Compression.Group3_1d;
                        break;
                    case ClsConvertTools.TiffCompression.Group3Fax2d:
                        _SaveOptions.Tiff.Compression = Accusoft.ImagXpressSdk.Compression.Group3_2d;
                        break;
                    case ClsConvertTools.TiffCompression.Group4:
                        _SaveOptions.Tiff.Compression = Accusoft.ImagXpressSdk.Compression.Group4;
                        break;
                }

                stage = "Create imageX";
                // The image is loaded directly from pJpegFileName. A file that exists but cannot
                // be decoded fails here under "Create imageX".
                ImageXToBinarize = Accusoft.ImagXpressSdk.ImageX.FromFile(ImagXpress1, pJpegFileName);

                stage = "new Processor";
                Processor1 = new Accusoft.ImagXpressSdk.Processor(ImagXpress1, ImageXToBinarize);

                // Applies the same DPI rule as the stream overload: the source DPI comes from the
                // stored height resolution, and the image is resampled only when that value
                // differs from Dpi.
                if (!UseDpiFromJpeg)
                {
                    Processor1.Image.ImageXData.Resolution.Units = System.Drawing.GraphicsUnit.Millimeter;
                    int sourcedpi = (int)(Processor1.Image.Resolution.Dimensions.Height / 0.0393);
                    if (sourcedpi != Dpi)
                    {
                        //Change the resize factor
                        Size _NewSize = new Size();
                        _NewSize.Height = (int)(((double)Processor1.Image.ImageXData.Height / (double)sourcedpi) * Dpi);
                        _NewSize.Width = (int)(((double)Processor1.Image.ImageXData.Width / (double)sourcedpi) * Dpi);
                        // The stage is set just before Resize, so a failed resample is reported
                        // apart from the size calculation.
                        stage = "Resize ResizeType.Quality";
                        Processor1.Resize(_NewSize, Accusoft.ImagXpressSdk.ResizeType.Quality);

                        //Change or set the dpi-information
                        Processor1.Image.ImageXData.Resolution.Units = System.Drawing.GraphicsUnit.Inch;
                        Processor1.Image.ImageXData.Resolution.Dimensions = new SizeF(Dpi, Dpi);
                    }
                }

                //Change colordepth
                switch (Bpp)
                {
                    case ClsConvertTools.BitPerPixel.Bpp2:
                        try
                        {
                            stage = "Binarize";
                            Processor1.Binarize(0, 140, 140, 0, 1, 0, 100, 0);
                        }
                        catch (Exception ex)
                        {
                            // This log entry includes the source file path, so a binarize failure
                            // can be traced to its input before the 1-bit fallback runs.
                            ClsException _ClsException = new ClsException(ex, ClsIpsGlobal.Rm.GetMessage("AutoBinarizeFailed", pJpegFileName), stage);
                            logmanager.Log(_ClsException, ClsLogging.enEntryTyp.Error);
                            //Failed - reduce the colordepth instead
                            stage = "ColorDepth 1";
                            Processor1.ColorDepth(1, Accusoft.ImagXpressSdk.PaletteType.Optimized, Accusoft.ImagXpressSdk.DitherType.Halftone);
                        }
                        break;
                    case ClsConvertTools.BitPerPixel.Bpp8:
                        stage = "ColorDepth 8";
                        Processor1.ColorDepth(8, Accusoft.ImagXpressSdk.PaletteType.Optimized, Accusoft.ImagXpressSdk.DitherType.Halftone);
                        break;
                    case ClsConvertTools.BitPerPixel.Bpp24:
                        stage = "ColorDepth 24";
                        Processor1.ColorDepth(24, Accusoft.ImagXpressSdk.PaletteType.Optimized, Accusoft.ImagXpressSdk.DitherType.Halftone);
                        break;
                }

                stage = "Save";
                // The result is written to pNewTiffFileName, and the source JPEG file is not
                // modified.
                Processor1.Image.Save(pNewTiffFileName, _SaveOptions);
            }
            catch (Evreria.Exceptions.ClsExplicitException e)
            {
                throw e;
            }
            catch (Evreria.Exceptions.ClsException e)
            {
                // The wrapped message carries both the source and target paths along with the
                // stage reached.
                throw new Evreria.Exceptions.ClsException(e, ClsIpsGlobal.Rm.GetMessage("ConvertTIFFToJPEGFailed", new object[] { pJpegFileName, pNewTiffFileName }), stage);
            }
            catch (Exception e)
            {
                throw new Evreria.Exceptions.ClsException(e, ClsIpsGlobal.Rm.GetMessage("ConvertTIFFToJPEGFailed", new object[] { pJpegFileName, pNewTiffFileName }), stage);
            }
            finally
            {
                // Uses the same cleanup order and forced collection as the stream overload, and it
                // runs on both success and failure.
                if (Processor1 != null) Processor1.Dispose();
                if (ImageXToBinarize != null) ImageXToBinarize.Dispose();
                if (ImagXpress1 != null) ImagXpress1.Dispose();

                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
            }
        }
    }
}
