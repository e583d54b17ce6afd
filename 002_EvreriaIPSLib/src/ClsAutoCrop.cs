/*
 * Trims the borders of an image with the ImagXpress Processor and writes the result back where it
 * came from: either a stream that is emptied and refilled, or the same file path. Both Execute
 * overloads run the same stages: unlock the runtime, load the image into an ImageX, wrap it in a
 * Processor, call CropBorder, and save in the image's own format with TIFF or JPEG options. The
 * context and log manager from the constructor are used only to log processor error 1027 as a
 * warning. The two overloads handle that error differently when it is raised outside the crop and
 * save steps. Each stage sets sMethodName, which is carried into every exception and log entry.
 */
using System;
using System.IO;
using Accusoft.ImagXpressSdk;
using Evreria.Exceptions;
using Evreria.Resources;
using Evreria.Logging;
using Evreria.ServiceLogging;
using Evreria.IPSLib;

namespace Evreria.IPSLib
{
    public class ClsAutoCrop
    {
        /// <summary>
        /// Optional. When null, log entries name the method with a fixed string instead of passing
        /// a context.
        /// </summary>
        private ClsEvreriaContext _context = null;
        /// <summary>
        /// Optional. When null, processor error 1027 from the crop and save steps is dropped
        /// without a log entry.
        /// </summary>
        private ClsLogManager2 _logManager = null;

        /// <summary>
        /// Nothing is checked here; either argument may be null, and both Execute overloads test
        /// them before use.
        /// </summary>
        public ClsAutoCrop(ClsEvreriaContext context, ClsLogManager2 logManager)
        {   //Konstruktor für evreRia -> vorhandener context und logmanager kann weitergereicht werden
            _context = context;
            _logManager = logManager;
        }

        //pCropBorderType: 0=Entfernt Ränder die nicht mindestens einen Bildpunkt haben
        //1=Entfernt Ränder die einer bestimmt Farbe entsprechen, wie nur weiße Bildpunbkte zu entfernen 
        public void Execute(Stream pMediumStream, int pCropBorderType, int pCropColorPercentage, string pMediumName, string pDocumentName)
        {   //Automatiches Beschneiden eines Bildes
            // Names the current stage for error reports, so it is reassigned before each call that
            // can fail.
            string sMethodName = "Start";
            ImagXpress ImagXpress1 = null;
            ImageX ImageYold = null;
            Processor processor1 = null;
            try
            {
                // This ClsExplicitException reaches the caller unchanged, because the outer catch
                // for that type rethrows it as is.
                if (pMediumStream == null)
                    throw new ClsExplicitException
                        (ClsIpsGlobal.Rm.GetMessage("NullReference", "pMediumStream"), sMethodName);

                sMethodName = "Licensing";
                ImagXpress1 = new ImagXpress();
                // The runtime is unlocked on every call, before any image is loaded; each
                // ImagXpress instance lives only for one call.
                ImagXpress1.Licensing.UnlockRuntime(1908224323, 373676816, 1341834559, 9743);

                // Loading starts at the beginning of the stream, whatever position the caller left
                // it at.
                pMediumStream.Seek(0, SeekOrigin.Begin);
                sMethodName = "Load";
                ImageYold = ImageX.FromStream(ImagXpress1, pMediumStream);

                sMethodName = "Create ImageX Processor";
                // The processor works on ImageYold, and that same object is what gets saved
                // afterwards.
                processor1 = new Processor(ImagXpress1, ImageYold);
                try
                {
                    sMethodName = "Get CropType";
                    // The int is cast straight to CropType without a range check; the comment
                    // above the method gives the meaning of 0 and 1.
                    CropType eCropType = (CropType)pCropBorderType;

                    sMethodName = "CropBorder";
                    // The percentage becomes a fraction for CropBorder: 85 gives 0.85f, and 100
                    // gives 1.0f.
                    processor1.CropBorder((float)((double)pCropColorPercentage / 100), eCropType);

                    sMethodName = "CreateSaveOptions";
                    SaveOptions SaveImXO = new SaveOptions();
                    // The output keeps the format the image was loaded in.
                    SaveImXO.Format = ImageYold.ImageXData.Format;
                    if (SaveImXO.Format == ImageXFormat.Tiff)
                    {
                        // A TIFF keeps its source compression and is written as a single page.
                        SaveImXO.Tiff.Compression =
                            ImageYold.ImageXData.Compression;
                        SaveImXO.Tiff.MultiPage = false;
                    }
                    if (SaveImXO.Format == ImageXFormat.Jpeg)
                    {
                        // A JPEG is written progressive with SubSampling set to 0.
                        SaveImXO.Jpeg.SubSampling = 0;
                        SaveImXO.Jpeg.Progressive = true;
                    }
                    // The stream is rewound and emptied, so the cropped image replaces the input.
                    pMediumStream.Seek(0, SeekOrigin.Begin);
                    pMediumStream.SetLength(0);
                    sMethodName = "Save image";
                    ImageYold.SaveStream(pMediumStream, SaveImXO);

                    sMethodName = "Dispose";
                    processor1.Dispose();
                    ImageYold.Dispose();
                    ImagXpress1.Dispose();
                }
                catch (ProcessorException genEx)
                {
                    // Error 1027 is logged as a warning and swallowed, and Execute returns
                    // normally. If it comes from CropBorder, the stream has not yet been emptied
                    // and still holds the original image. Other processor errors go to the outer
                    // catch, which wraps them with the AutoCropFailed message.
                    if (genEx.Number == 1027)
                    {
                        if (_logManager != null)
                        {
                            // Without a context, the entry names the method by a fixed string;
                            // with one, the context is passed in its place.
                            if (_context == null)
                                _logManager.Log(new ClsException(
                                    genEx, ClsIpsGlobal.Rm.GetMessage("AutoCropStreamFailed",
                                    pMediumName, pDocumentName),
                                    "Evreria.IPSLib.ClsAutoCrop.Execute", sMethodName),
                                ClsLogging.enEntryTyp.Wrn);
                            else
                                _logManager.Log(new ClsException(
                                    genEx, ClsIpsGlobal.Rm.GetMessage("AutoCropStreamFailed",
                                    pMediumName, pDocumentName),
                                    sMethodName, _context),
                                ClsLogging.enEntryTyp.Wrn);
                        }
                    }
                    else
                        throw genEx;
                }
                catch (ClsException eCrop)
                {
                    // The wrapper adds the stream-crop message. The outer catch for ClsException
                    // then wraps it once more with MethodFailed.
                    throw 
                        new ClsException(eCrop,
                                         ClsIpsGlobal.Rm.GetMessage("AutoCropStreamFailed", 
                                                                    pMediumName, 
                                                                    pDocumentName),                                                                                
                                         sMethodName);
                }
                catch(Exception genEx)
                {
                    // Other errors get the same stream-crop message and then the same outer
                    // MethodFailed wrapping.
                    throw new ClsException(genEx, ClsIpsGlobal.Rm.GetMessage("AutoCropStreamFailed",
                        pMediumName, pDocumentName), sMethodName);
                }
                finally
                {
                    // Disposes whatever was created, whether the crop and save steps succeeded or
                    // failed.
                    sMethodName = "Dispose 2";
                    if (processor1 != null) processor1.Dispose();
                    if (ImageYold != null) ImageYold.Dispose();
                    if (ImagXpress1 != null) ImagXpress1.Dispose();
                }
            }
            catch (ProcessorException genEx)
            {
                // Also receives ProcessorException raised while loading or creating the processor,
                // plus non-1027 errors rethrown by the inner catch. Here 1027 is likewise only
                // logged, so a stream that cannot be cropped leaves Execute without an error.
                if (genEx.Number == 1027)
                {
                    if (_logManager != null)
                    {
                        if (_context == null)
                            _logManager.Log(new ClsException(
                                genEx, ClsIpsGlobal.Rm.GetMessage("AutoCropStreamFailed",
                                pMediumName, pDocumentName), 
                                "Evreria.IPSLib.ClsAutoCrop.Execute", sMethodName),
                            ClsLogging.enEntryTyp.Wrn);
                        else
                            _logManager.Log(new ClsException(
                                genEx, ClsIpsGlobal.Rm.GetMessage("AutoCropStreamFailed",
                                pMediumName, pDocumentName), 
                                sMethodName, _context), 
                            ClsLogging.enEntryTyp.Wrn);
                    }
                }
                else
                {
                    // AutoCropFailed takes a file name first, as in the file overload; a stream
                    // has none, so an empty string fills that slot.
                    throw new ClsExplicitException(genEx, ClsIpsGlobal.Rm.GetMessage
                    ("AutoCropFailed", "", pMediumName, pDocumentName), sMethodName);
                }
            }
            catch (ClsExplicitException genEx)
            {
                // Explicit exceptions, such as the null-stream check, pass through without another
                // wrapper.
                throw genEx;
            }
            catch (ClsException genEx)
            {
                // Everything else is wrapped with MethodFailed and the stage that was running.
                throw new ClsException(genEx, ClsIpsGlobal.Rm.GetMessage
                   ("MethodFailed", "Evreria.IPSLib.ClsAutoCrop.Execute"), sMethodName);
            }
            catch (Exception genEx)
            {
                throw new ClsException(genEx, ClsIpsGlobal.Rm.GetMessage
                   ("MethodFailed", "Evreria.IPSLib.ClsAutoCrop.Execute"), sMethodName);
            }
            finally
            {
                // Also when loading the stream or creating the processor fails.
                if (processor1 != null) processor1.Dispose();
                if (ImageYold != null) ImageYold.Dispose();
                if (ImagXpress1 != null) ImagXpress1.Dispose();
            }
        }
        //pCropBorderType: 0=Entfernt Ränder die nicht mindestens einen Bildpunkt haben
        //1=Entfernt Ränder die einer bestimmt Farbe entsprechen, wie nur weiße Bildpunbkte zu entfernen 
        public void Execute(string pFileName, int pCropBorderType, int pCropColorPercentage, string pMediumName, string pDocumentName)
        {   //Automatiches Beschneiden eines Bildes
            // Runs the same stages as the stream overload, but reads the image from pFileName and
            // saves the cropped result over that same file.
            string sMethodName = "Start";
            Processor processor1 = null;
            ImageX ImageYold = null;
            ImagXpress ImagXpress1 = null;

            try
            {
                // Only null is rejected here; an empty or missing path fails at the load stage
                // instead.
                if (pFileName == null)
                    throw new ClsExplicitException
                        (ClsIpsGlobal.Rm.GetMessage("NullReference", "pFileName"), sMethodName);

                sMethodName = "Licensing";
                ImagXpress1 = new ImagXpress();
                ImagXpress1.Licensing.UnlockRuntime(1908224323, 373676816, 1341834559, 9743);

                sMethodName = "Load";
                // The file is read once here and overwritten at the save stage below, so a failed
                // crop leaves it as loaded.
                ImageYold = ImageX.FromFile(ImagXpress1, pFileName);

                sMethodName = "Create ImageX Processor";
                processor1 = new Processor(ImagXpress1, ImageYold);

                try
                {
                    sMethodName = "Get CropType";
                    CropType eCropType = (CropType)pCropBorderType;

                    sMethodName = "CropBorder";
                    // Same conversion as in the stream overload: pCropColorPercentage 50 becomes
                    // 0.5f.
                    processor1.CropBorder((float)((double)pCropColorPercentage / 100), eCropType);

                    sMethodName = "CreateSaveOptions";
                    SaveOptions SaveImXO = new SaveOptions();
                    SaveImXO.Format = ImageYold.ImageXData.Format;
                    if (SaveImXO.Format == ImageXFormat.Tiff)
                    {
                        SaveImXO.Tiff.Compression =
                            ImageYold.ImageXData.Compression;
                        SaveImXO.Tiff.MultiPage = false;
                    }
                    if (SaveImXO.Format == ImageXFormat.Jpeg)
                    {
                        SaveImXO.Jpeg.SubSampling = 0;
                        SaveImXO.Jpeg.Progressive = true;
                    }

                    sMethodName = "Save image";
                    // Writes over the source file using the options built above.
                    ImageYold.Save(pFileName, SaveImXO);

                    sMethodName = "Dispose";
                    processor1.Dispose();
                    ImageYold.Dispose();
                    ImagXpress1.Dispose();
                }
                catch (ProcessorException genEx)
                {
                    // Here error 1027 is logged and swallowed, and the file is left as it was
                    // loaded; any other processor error is rethrown.
                    if (genEx.Number == 1027)
                    {
                        if (_logManager != null)
                        {
                            if (_context == null)
                                _logManager.Log(new ClsException(
                                    genEx, ClsIpsGlobal.Rm.GetMessage("AutoCropFailed",
                                    pFileName, pMediumName, pDocumentName),
                                    "Evreria.IPSLib.ClsAutoCrop.Execute", sMethodName),
                                ClsLogging.enEntryTyp.Wrn);
                            else
                                _logManager.Log(new ClsException(
                                    genEx, ClsIpsGlobal.Rm.GetMessage("AutoCropFailed",
                                    pFileName, pMediumName, pDocumentName),
                                    sMethodName, _context),
                                ClsLogging.enEntryTyp.Wrn);
                        }
                    }
                    else
                        throw genEx;
                }
                catch (Exception genEx)
                {
                    // Any non-processor error is logged as a warning with the file name and then
                    // rethrown. The outer catches decide the final exception type.
                    if (_logManager != null)
                    {
                        if (_context == null)
                            _logManager.Log(new ClsException(
                                genEx, ClsIpsGlobal.Rm.GetMessage("AutoCropFailed",
                                pFileName, pMediumName, pDocumentName),
                                "Evreria.IPSLib.ClsAutoCrop.Execute", sMethodName),
                            ClsLogging.enEntryTyp.Wrn);
                        else
                            _logManager.Log(new ClsException(
                                genEx, ClsIpsGlobal.Rm.GetMessage("AutoCropFailed",
                                pFileName, pMediumName, pDocumentName),
                                sMethodName, _context),
                            ClsLogging.enEntryTyp.Wrn);
                    }
                    throw genEx;
                }
                finally
                {
                    sMethodName = "Dispose 2";
                    if (processor1 != null) processor1.Dispose();
                    if (ImageYold != null) ImageYold.Dispose();
                    if (ImagXpress1 != null) ImagXpress1.Dispose();
                }
            }
            catch (ProcessorException genEx)
            {
                // The inner catch swallows 1027 from the crop and save steps, so it reaches this
                // point when raised earlier, for example while creating the processor. Unlike the
                // stream overload, it becomes an UnableToCrop ClsExplicitException with an empty
                // stage name, so the caller sees it.
                if (genEx.Number == 1027)
                {
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage
                        ("UnableToCrop"), "");
                }
                else
                {
                    // Other processor errors carry the file, medium and document names, together
                    // with the stage that failed.
                    throw new ClsExplicitException(genEx, ClsIpsGlobal.Rm.GetMessage
                    ("AutoCropFailed", pFileName, pMediumName, pDocumentName), sMethodName);
                }
            }
            catch (ClsExplicitException genEx)
            {
                // Explicit exceptions pass through unchanged.
                throw genEx;
            }
            catch (ClsException genEx)
            {
                // Library and other errors are wrapped with MethodFailed.
                throw new ClsException(genEx, ClsIpsGlobal.Rm.GetMessage
                   ("MethodFailed", "Evreria.IPSLib.ClsAutoCrop.Execute"), sMethodName);
            }
            catch (Exception genEx)
            {
                throw new ClsException(genEx, ClsIpsGlobal.Rm.GetMessage
                   ("MethodFailed", "Evreria.IPSLib.ClsAutoCrop.Execute"), sMethodName);
            }
        }
    }
}
