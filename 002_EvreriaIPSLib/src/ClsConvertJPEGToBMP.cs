/*
 * Converts an image into BMP with ImagXpress, either by rewriting a stream in place or by writing
 * a new file from an input file. Both Execute overloads share one pipeline: unlock the runtime,
 * map the requested TiffCompression onto BMP save options, load the image, optionally rescale it
 * to a target dpi, change its colour depth by the BitPerPixel choice, and save. The log manager
 * passed in is used only to record a failed binarization before falling back to 1-bit dithering.
 * ClsExplicitException passes through unchanged; other errors are wrapped in ClsException with a
 * conversion message. Every call ends by disposing the ImagXpress objects and forcing a garbage
 * collection.
 */
using System;
using System.IO;
using Evreria.Exceptions;
using Evreria.Resources;
using Evreria.Logging;
using Accusoft.ImagXpressSdk;

namespace Evreria.IPSLib
{
    public class ClsConvertJPEGToBMP
    {
        /// <summary>
        /// Holds no state; each Execute call creates and disposes its own ImagXpress objects.
        /// </summary>
        public ClsConvertJPEGToBMP()
        {

        }
        /// <summary>
        /// Konvertiert einen JPEG-Stream in einen BMP-Stream
        /// </summary>
        /// <param name="pMediumStream">JPEG-Datei als Stream</param>
        /// <param name="UseOriginalDpi">Benuetzt originale Dpi-Aufloesung</param>
        /// <param name="Dpi">Gewünschte Aufloesung im Dpi wenn True nicht angegeben ist</param>
        /// <param name="Bpp">Bit Per Pixel</param>
        /// <param name="compression">Kompressionsalgorithmus</param>
        /// <param name="logmanager">Logmanager Objekt</param>
        public void Execute(Stream pMediumStream, bool UseOriginalDpi, int Dpi, ClsConvertTools.BitPerPixel Bpp,
                            ClsConvertTools.TiffCompression compression,
                            ClsLogManager2 logmanager)
        {
            // Names the current stage for the exceptions thrown, and is updated before each step
            // that can fail.
            string sMethodName = "Start";
            ImagXpress ImagXpress1 = null;
            ImageX ImageYold = null;
            Processor processor1 = null;

            try
            {
                // Rejected before any ImagXpress object exists; the first catch passes this
                // exception through as is.
                if (pMediumStream == null)
                    throw new ClsExplicitException
                        (ClsIpsGlobal.Rm.GetMessage(Evreria.Resources.enResource.NullReference, "pMediumStream"), sMethodName);

                sMethodName = "Licensing";
                ImagXpress1 = new ImagXpress();
                // Unlocks the runtime on every call, before any load or save.
                ImagXpress1.Licensing.UnlockRuntime(1908224323, 373676816, 1341834559, 9743);

                //Bestimmung des Speicherformats
                SaveOptions SaveImXO = new SaveOptions();
                // The output is always BMP; nothing here checks that the input really is JPEG.
                SaveImXO.Format = ImageXFormat.Bmp;
                // Native and NoCompression both map to Nocompress. A value not listed leaves
                // Bmp.Compression at the SaveOptions default.
                switch (compression)
                {
                    case ClsConvertTools.TiffCompression.Native:
                        {
                            SaveImXO.Bmp.Compression = Compression.Nocompress;
                            break;
                        }
                    case ClsConvertTools.TiffCompression.NoCompression:
                        {
                            SaveImXO.Bmp.Compression = Compression.Nocompress;
                            break;
                        }
                    case ClsConvertTools.TiffCompression.Lzw:
                        {
                            SaveImXO.Bmp.Compression = Compression.Lzw;
                            break;
                        }
                    case ClsConvertTools.TiffCompression.PackBits:
                        {
                            SaveImXO.Bmp.Compression = Compression.Packbits;
                            break;
                        }
                    case ClsConvertTools.TiffCompression.Jpeg:
                        {
                            SaveImXO.Bmp.Compression = Compression.Jpeg;
                            break;
                        }
                    case ClsConvertTools.TiffCompression.Rle:
                        {
                            SaveImXO.Bmp.Compression = Compression.Rle;
                            break;
                        }
                    case ClsConvertTools.TiffCompression.Group3Fax1d:
                        {
                            SaveImXO.Bmp.Compression = Compression.G3fax1D;
                            break;
                        }
                    case ClsConvertTools.TiffCompression.Group3Fax2d:
                        {
                            SaveImXO.Bmp.Compression = Compression.G3fax2D;
                            break;
                        }
                    case ClsConvertTools.TiffCompression.Group4:
                        {
                            SaveImXO.Bmp.Compression = Compression.G4fax2D;
                            break;
                        }
                }

                sMethodName = "Create imageX";
                // The stream is not rewound before loading, unlike the save step below, which
                // rewinds it.
                ImageYold = ImageX.FromStream(ImagXpress1, pMediumStream);
                processor1 = new Processor(ImagXpress1, ImageYold);
                // Resize?

                if (UseOriginalDpi == false)
                {
                    // The height value in dots per millimetre is divided by 0.0393 to give dots per
                    // inch; a value of 11.79 gives about 300 dpi.
                    processor1.Image.ImageXData.Resolution.Units = System.Drawing.GraphicsUnit.Millimeter;
                    double oldDpi = processor1.Image.Resolution.Dimensions.Height / 0.0393;
                    // The comparison uses the truncated dpi, so 299.9 counts as 299 and will be
                    // rescaled to a target of 300. An image without a resolution keeps its size.
                    if ((int)oldDpi != 0 && (int)oldDpi != Dpi) //Wenn die Aufloesung anders ist als angegeben, dann wird sie angepasst
                    {
                        // Despite their names, these hold the new, scaled dimensions. They are
                        // only computed when the resolution is known and differs from Dpi; with
                        // UseOriginalDpi true the pixel size and resolution stay as loaded.
                        int oldHeight;
                        int oldWidth;
                        // Pixel size is scaled by the ratio of target to source dpi: 2480 pixels
                        // at 300 dpi become 1653 at 200 dpi.
                        oldHeight = (int)(((double)processor1.Image.ImageXData.Height / (double)(int)oldDpi) * Dpi); //Aenderung der Hoehe
                        oldWidth = (int)(((double)processor1.Image.ImageXData.Width / (double)(int)oldDpi) * Dpi); //Aenderung der Breite
                        System.Drawing.Size newSize = new System.Drawing.Size(oldWidth, oldHeight);//Setzen auf die neuen Werte
                        // Resizing goes through the processor, so the new resolution is then
                        // written on processor1.Image, in inches, as Dpi by Dpi.
                        processor1.Resize(newSize, ResizeType.Quality); //Kopie UND zusaetzlich nach Aenderung eines Attributes
                        processor1.Image.ImageXData.Resolution.Units = System.Drawing.GraphicsUnit.Inch;
                        processor1.Image.ImageXData.Resolution.Dimensions = (new System.Drawing.SizeF(Dpi, Dpi)); //Aendern der Daten im Image (Author,Flags,Compression,LookUpTable,Resolution)
                    }
                }
                // Only Bpp2, Bpp8 and Bpp24 change the depth; any other BitPerPixel value keeps
                // the depth the image was loaded with.
                switch (Bpp)
                {
                    case (ClsConvertTools.BitPerPixel.Bpp2):
                        {  //blackwhite
                            try
                            {
                                sMethodName = "Binarize";
                                // The binarization arguments are fixed and do not depend on the
                                // input image.
                                processor1.Binarize(BinarizeMode.moe, 140, 140, 0,
                                               1, 0, 100, BinarizeBlur.Mild);
                            }
                            catch (Exception genEx)
                            {
                                // A failed binarization is not fatal: it is logged as a warning,
                                // and the image is reduced to 1 bit with Floyd–Steinberg dithering
                                // instead, so Bpp2 still yields black and white.
                                ClsException eDay = new ClsException(genEx,
                                    ClsIpsGlobal.Rm.GetMessage("AutoBinarizeMemoryFailed"), sMethodName);
                                logmanager.Log(eDay, ClsLogging.enEntryTyp.Wrn);
                                //Daten konvertiert in Tiff das Schwellwert noch im Datensatz steht ist. 
                                //Daher zurücksetzten auf 1 Bit pro Pixel
                                sMethodName = "ColorDepth 1";
                                processor1.ColorDepth(1, PaletteType.Optimized, DitherType.FloydSteinberg);
                            }
                            break;
                        }
                    case (ClsConvertTools.BitPerPixel.Bpp8):
                        {   //8Bit
                            sMethodName = "ColorDepth 8";
                            // Reduces to 8 bits with an optimized palette and Floyd–Steinberg
                            // dithering.
                            processor1.ColorDepth(8, PaletteType.Optimized, DitherType.FloydSteinberg);
                            break;
                        }
                    case (ClsConvertTools.BitPerPixel.Bpp24):
                        {   //24Bit
                            sMethodName = "ColorDepth 24";
                            // Same call with 24 bits, using the same palette and dither arguments.
                            processor1.ColorDepth(24, PaletteType.Optimized, DitherType.FloydSteinberg);
                            break;
                        }
                }

                sMethodName = "Save";
                // The BMP replaces the JPEG bytes that were read from the stream.
                pMediumStream.Seek(0, System.IO.SeekOrigin.Begin);
                pMediumStream.SetLength(0);
                // Saves processor1.Image, the image after any resize and depth change, as a BMP
                // with the compression chosen above.
                processor1.Image.SaveStream(pMediumStream, SaveImXO);
            }
            catch (ClsExplicitException genEx)
            {
                // Explicit exceptions, such as the null-stream check, reach the caller unchanged.
                throw genEx;
            }
            catch (ClsException genEx)
            {
               // Library and other errors both end as a ClsException with the stream conversion
               // message and the failing stage.
               throw new ClsException(genEx, ClsIpsGlobal.Rm.GetMessage("ConvertByStreamJPEGToBMPFailed"), sMethodName);
            }
            catch (Exception genEx)
            {
                throw new ClsException(genEx, ClsIpsGlobal.Rm.GetMessage("ConvertByStreamJPEGToBMPFailed"), sMethodName);
            }
            finally
            {
                // Runs on success and on failure, disposing only the objects that were created.
                if (processor1 != null) processor1.Dispose();
                if (ImageYold != null) ImageYold.Dispose();
                if (ImagXpress1 != null) ImagXpress1.Dispose();
                //Garbage collection!!!!!!
                GC.Collect();
                // Forces a full collection and waits for finalizers, so memory held by the
                // disposed image objects is reclaimed before the call returns.
                GC.WaitForPendingFinalizers();
            }
        }
        /// <summary>
        /// Konvertiert eine JPEG-Datei in eine BMP-Datei
        /// </summary>
        /// <param name="pJpegFileName">JPEG-Datei</param>
        /// <param name="pNewBMPFileName">Neue BMP-Datei</param>
        /// <param name="UseDpiFromJpeg">Authomatisch Aufloesung der Ausgangsdatei nehmen</param>
        /// <param name="Dpi">Gewünschte Aufloesung im Dpi wenn True nicht angegeben ist</param>
        /// <param name="Bpp">Bit Per Pixel</param>
        /// <param name="compression">Kompressionsalgorithmus</param>
        /// <param name="logmanager">Logmanager Objekt</param>
        public void Execute(string pJpegFileName, string pNewBMPFileName, bool UseDpiFromJpeg, int Dpi, ClsConvertTools.BitPerPixel Bpp,
                            ClsConvertTools.TiffCompression compression, ClsLogManager2 logmanager)
        {
            // Reads pJpegFileName and writes the BMP to pNewBMPFileName; this method does not
            // write to the input file.
            string sMethodName = "Start";
            ImagXpress ImagXpress1 = null;
            ImageX ImageYold = null;
            Processor processor1 = null;

            try
            {
                // Unlike the stream overload, empty strings are rejected too, for both paths.
                if (String.IsNullOrEmpty(pJpegFileName))
                    throw new ClsExplicitException
                        (ClsIpsGlobal.Rm.GetMessage(Evreria.Resources.enResource.NullReference, "pTIFFFileName"), sMethodName);
                if (String.IsNullOrEmpty(pNewBMPFileName))
                    throw new ClsExplicitException
                        (ClsIpsGlobal.Rm.GetMessage(Evreria.Resources.enResource.NullReference, "pNewBMPFileName"), sMethodName);

                // A missing input file ends as ClsExplicitException with FileNotExists, which the
                // first catch rethrows without wrapping.
                if (!File.Exists(pJpegFileName))
                    throw new ClsExplicitException(ClsIpsGlobal.GetMessage(enResource.FileNotExists,
                        pJpegFileName), sMethodName);

                sMethodName = "Licensing";
                ImagXpress1 = new ImagXpress();
                ImagXpress1.Licensing.UnlockRuntime(1908224323, 373676816, 1341834559, 9743);


                //Bestimmung des Speicherformats
                SaveOptions SaveImXO = new SaveOptions();
                SaveImXO.Format = ImageXFormat.Bmp;
                // The compression mapping matches the stream overload: Native and NoCompression
                // both map to Nocompress, and unlisted values keep the default.
                sMethodName = "set compression";
                switch (compression)
                {
                    case ClsConvertTools.TiffCompression.Native:
                        {
                            SaveImXO.Bmp.Compression = Compression.Nocompress;
                            break;
                        }
                    case ClsConvertTools.TiffCompression.NoCompression:
                        {
                            SaveImXO.Bmp.Compression = Compression.Nocompress;
                            break;
                        }
                    case ClsConvertTools.TiffCompression.Lzw:
                        {
                            SaveImXO.Bmp.Compression = Compression.Lzw;
                            break;
                        }
                    case ClsConvertTools.TiffCompression.PackBits:
                        {
                            SaveImXO.Bmp.Compression = Compression.Packbits;
                            break;
                        }
                    case ClsConvertTools.TiffCompression.Jpeg:
                        {
                            SaveImXO.Bmp.Compression = Compression.Jpeg;
                            break;
                        }
                    case ClsConvertTools.TiffCompression.Rle:
                        {
                            SaveImXO.Bmp.Compression = Compression.Rle;
                            break;
                        }
                    case ClsConvertTools.TiffCompression.Group3Fax1d:
                        {
                            SaveImXO.Bmp.Compression = Compression.G3fax1D;
                            break;
                        }
                    case ClsConvertTools.TiffCompression.Group3Fax2d:
                        {
                            SaveImXO.Bmp.Compression = Compression.G3fax2D;
                            break;
                        }
                    case ClsConvertTools.TiffCompression.Group4:
                        {
                            SaveImXO.Bmp.Compression = Compression.G4fax2D;
                            break;
                        }
                }

                sMethodName = "Create imageX";
                // The image is loaded only after the save options are ready, so a bad compression
                // value never reaches the load.
                ImageYold = ImageX.FromFile(ImagXpress1, pJpegFileName);
                sMethodName = "new Processor";
                processor1 = new Processor(ImagXpress1, ImageYold);
                // Resize?
                if (UseDpiFromJpeg == false)
                {
                    // The resolution is read in millimetres and turned into dpi, e.g. 5.9 dots per
                    // mm / 0.0393 ≈ 150.1.
                    processor1.Image.ImageXData.Resolution.Units = System.Drawing.GraphicsUnit.Millimeter;
                    double oldDpi = processor1.Image.Resolution.Dimensions.Height / 0.0393;
                    // The truncated dpi is compared, so 150.1 counts as 150. A file with no stored
                    // resolution, or one already at Dpi, keeps its pixel size.
                    if ((int)oldDpi != 0 && (int)oldDpi != Dpi) //Wenn die Aufloesung anders ist als angegeben, dann wird sie angepasst
                    {
                        int oldHeight;
                        int oldWidth;
                        // Each side is scaled by Dpi / old dpi: 3508 pixels high at 300 dpi with
                        // Dpi 150 gives 3508 / 300 * 150 = 1754.
                        oldHeight = (int)(((double)processor1.Image.ImageXData.Height / (double)(int)oldDpi) * Dpi); //Aenderung der Hoehe
                        oldWidth = (int)(((double)processor1.Image.ImageXData.Width / (double)(int)oldDpi) * Dpi); //Aenderung der Breite
                        System.Drawing.Size newSize = new System.Drawing.Size(oldWidth, oldHeight);//Setzen auf die neuen Werte
                        sMethodName = "Resize ResizeType.Quality";
                        processor1.Resize(newSize, ResizeType.Quality); //Kopie UND zusaetzlich nach Aenderung eines Attributes
                        // After the resize, the stated resolution is set to Dpi in both
                        // directions, in inches, to match the new pixel size.
                        processor1.Image.ImageXData.Resolution.Units = System.Drawing.GraphicsUnit.Inch;
                        processor1.Image.ImageXData.Resolution.Dimensions = (new System.Drawing.SizeF(Dpi, Dpi)); //Aendern der Daten im Image (Author,Flags,Compression,LookUpTable,Resolution)
                    }
                }
                // As in the stream overload, only the three listed depths change the image.
                switch (Bpp)
                {
                    case (ClsConvertTools.BitPerPixel.Bpp2):
                        {  //blackwhite
                            try
                            {
                                sMethodName = "Binarize";
                                processor1.Binarize(BinarizeMode.moe, 140, 140, 0,
                                          1, 0, 100, BinarizeBlur.Mild);
                            }
                            catch (Exception genEx)
                            {
                                // The warning names the input file, and the image is then reduced
                                // to 1 bit by dithering so the conversion can continue.
                                ClsException eDay = new ClsException(genEx,
                                    ClsIpsGlobal.Rm.GetMessage("AutoBinarizeFailed", pJpegFileName), sMethodName);
                                logmanager.Log(eDay, ClsLogging.enEntryTyp.Wrn);
                                //Daten konvertiert in Tiff das Schwellwert noch im Datensatz steht ist. 
                                //Daher zurücksetzten auf 1 Bit pro Pixel
                                sMethodName = "ColorDepth 1";
                                processor1.ColorDepth(1, PaletteType.Optimized, DitherType.FloydSteinberg);
                            }
                            break;
                        }
                    case (ClsConvertTools.BitPerPixel.Bpp8):
                        {   //8Bit
                            sMethodName = "ColorDepth 8";
                            processor1.ColorDepth(8, PaletteType.Optimized, DitherType.FloydSteinberg);
                            break;
                        }
                    case (ClsConvertTools.BitPerPixel.Bpp24):
                        {   //24Bit
                            sMethodName = "ColorDepth 24";
                            processor1.ColorDepth(24, PaletteType.Optimized, DitherType.FloydSteinberg);
                            break;
                        }
                }

                sMethodName = "Save";
                // Saves the processed image to the new path.
                processor1.Image.Save(pNewBMPFileName, SaveImXO);
            }
            catch (ClsExplicitException genEx)
            {
                // Explicit exceptions from the argument and file checks pass through unchanged.
                throw genEx;
            }
            catch (ClsException genEx)
            {
                // The wrapper names both the input and the output file, together with the failing
                // stage.
                throw new ClsException(genEx, ClsIpsGlobal.Rm.GetMessage("ConvertJPEGToBMPFailed",
                    pJpegFileName, pNewBMPFileName), sMethodName);
            }
            catch (Exception genEx)
            {
                throw new ClsException(genEx, ClsIpsGlobal.Rm.GetMessage("ConvertJPEGToBMPFailed",
                    pJpegFileName, pNewBMPFileName), sMethodName);
            }
            finally
            {
                // Disposes in the reverse order of creation: the processor, then the image, then
                // the ImagXpress instance.
                if (processor1 != null) processor1.Dispose();
                if (ImageYold != null) ImageYold.Dispose();
                if (ImagXpress1 != null) ImagXpress1.Dispose();
                //Garbage collection!!!!!!
                GC.Collect();
                // Waits for finalizers after the forced collection, as in the stream overload.
                GC.WaitForPendingFinalizers();
            }
        }
    }
}
