/*
 * Straightens skewed images with the ImagXpress toolkit and writes the result back to the same
 * place it was read from: either the same stream or the same file path. There are two kinds of
 * operation. One is a general deskew chosen by a type name that keeps the source format. The other
 * is a document deskew for TIFF only that saves only if the toolkit reports a change. The Start
 * methods load the image once to read its format, then pass JPEG to the general deskew in "normal"
 * mode and TIFF to the document deskew. Each method creates, unlocks and disposes its own toolkit
 * instance, and reports failures as ClsException carrying the step name current when the error
 * occurred.
 */
using System;

namespace Evreria.IPSLib
{
    using System.IO;
    using Accusoft.ImagXpressSdk;
    using Resources;
    using Exceptions;

    /// <summary>
    /// Holds no instance state besides the shared unlock constants, so one instance can serve any
    /// number of sequential calls; every method builds its toolkit objects locally.
    /// </summary>
    public class ClsDeskew
    {
        // Runtime unlock codes of the imaging toolkit (placeholders).
        private const int UnlockCode1 = 0;
        private const int UnlockCode2 = 0;
        private const int UnlockCode3 = 0;
        private const int UnlockCode4 = 0;

        /// <summary>
        /// Nothing needs initialising here because each operation acquires and releases its own
        /// toolkit resources.
        /// </summary>
        public ClsDeskew()
        {
           
        }

       #region Public Methods.


        /// <summary>
        /// This function deskews an image, can be use to deskew bitmap, JEPG and tiff image.
        /// </summary>
        /// <param name="pMediumStream">The stream holding the image.</param>
        /// <param name="pDeskewType">The deskew operation type must be one of the following:
        /// normal, adjustsize, preserve_crop, preserve_resize, preserve_picresize, preserve_resample.</param>
        public void Execute(Stream pMediumStream, string pDeskewType, System.Drawing.Color pPadColor)
        {
            // Tracks the stage reached so every wrapped exception can report where the failure
            // happened; it is reassigned before each toolkit call below.
            string m_strStep = "Start";

            ImagXpress m_ix        = null;
            ImageX     m_imx       = null;
            Processor  m_impro     = null;
            ImageXView m_ixView    = null;
            // Normal is only an initial value; the switch below either overwrites it or throws, so
            // no unmatched name reaches the deskew call.
            DeskewType m_DeskewType = DeskewType.Normal;
            SaveOptions m_saveOpt  = null;

            try
            {
                if (pMediumStream == null)
                {
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pFileName"), m_strStep);
                }
                if (pDeskewType == null)
                {
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pDeskewType"), m_strStep);
                }

                m_strStep = "Licensing";

                m_ix = new ImagXpress();
                // The toolkit instance must be unlocked before any image is loaded or processed
                // through it; every later ImageX, Processor and ImageXView in this method is
                // created against this one instance.
                m_ix.Licensing.UnlockRuntime(UnlockCode1, UnlockCode2, UnlockCode3, UnlockCode4);

                // Create the various Accusoft.ImagXpressSdk objects. 
                m_imx = null;
                m_impro = null;
                m_ixView = null;

                // The comparison ignores case, so for example "Preserve_Crop" maps to
                // DeskewType.Preserve_Crop; any name outside the six listed, including an empty
                // string, throws UnknownDeskewType before the stream is touched.
                switch (pDeskewType.ToLower())
                {
                    case "normal":
                        m_DeskewType = DeskewType.Normal;
                        break;
                    case "adjustsize":
                        m_DeskewType = DeskewType.AdjustSize;
                        break;
                    case "preserve_crop":
                        m_DeskewType = DeskewType.Preserve_Crop;
                        break;
                    case "preserve_picresize":
                        m_DeskewType = DeskewType.Preserve_PicResize;
                        break;
                    case "preserve_resample":
                        m_DeskewType = DeskewType.Preserve_Resample;
                        break;
                    case "preserve_resize":
                        m_DeskewType = DeskewType.Preserve_Resize;
                        break;
                    default:
                        throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("UnknownDeskewType", pDeskewType), m_strStep);
                }

                // Everything that reads or writes the stream sits in this block so that any
                // failure, whatever its type, is wrapped as DeskewFailed with the current step.
                try
                {
                    //Seek File Stream
                    pMediumStream.Seek(0, System.IO.SeekOrigin.Begin);
                    // Load the image.
                    m_strStep = "Load image";
                    // Reading starts from position 0 whatever position the caller left the stream
                    // at, so a stream that was just written or probed can be passed straight in.
                    m_imx = ImageX.FromStream(m_ix, pMediumStream);

                    //
                    // Create SaveOptions object and set the desired properties.
                    //
                    m_strStep = "CreateSaveOptions";
                    m_saveOpt = new SaveOptions();

                    // The output keeps the input's format, so a BMP is saved as BMP and a TIFF as
                    // TIFF. Only TIFF and JPEG receive extra settings below; every other format is
                    // saved with format alone.
                    m_saveOpt.Format = m_imx.ImageXData.Format;
                    // For TIFF the original compression is reused and MultiPage is turned off, so
                    // the output holds the single loaded page.
                    if (m_imx.ImageXData.Format == ImageXFormat.Tiff)
                    {
                        m_saveOpt.Tiff.Compression = m_imx.ImageXData.Compression;
                        m_saveOpt.Tiff.MultiPage = false;
                    }
                    // JPEG output is written progressive with SubSampling111, meaning no chroma
                    // subsampling is applied to the re-encoded image.
                    if (m_imx.ImageXData.Format == ImageXFormat.Jpeg)
                    {
                        m_saveOpt.Jpeg.SubSampling = Accusoft.ImagXpressSdk.SubSampling.SubSampling111;
                        m_saveOpt.Jpeg.Progressive = true;
                    }

                    //
                    // Create a Processor object.
                    //
                    m_strStep = "Create ImageX Processor";
                    m_impro = new Processor(m_ix, m_imx);

                    //
                    // Invoke the DeskewImage method.
                    //
                    m_strStep = "Deskew";
                    // The pad colour must be set before Deskew, because it fills the corners left
                    // uncovered when the image is rotated.
                    m_impro.BackgroundColor = pPadColor;
                    m_impro.Deskew(m_DeskewType);
                    m_ixView = new ImageXView(m_ix);
                    // The view takes the processor's result image, and the copy made from it on
                    // the next line is the image that gets saved and disposed.
                    m_ixView.Image = m_impro.Image;
                    // From here on m_imx refers to the copied deskewed image, so the save and the
                    // dispose calls below act on the copy and not on the image that was first
                    // loaded.
                    m_imx = m_ixView.Image.Copy();

                    //
                    // Save the deskewed image
                    //
                    //
                    // Save the result.
                    //
                    pMediumStream.Seek(0, System.IO.SeekOrigin.Begin);
                    // Truncating after rewinding makes the saved image replace the old bytes
                    // entirely; if the new image were shorter, the stream would otherwise keep
                    // trailing bytes of the original.
                    pMediumStream.SetLength(0);

                    m_strStep = "Save image";
                    // The deskewed image is written into the caller's stream, so the stream must
                    // be seekable and writable as well as readable.
                    m_imx.SaveStream(pMediumStream, m_saveOpt);


                    // Each dispose sets its own step name first, so that a failure while releasing
                    // a toolkit object is reported under that object.
                    m_strStep = "DisposeProcessor";
                    m_impro.Dispose();
                    m_strStep = "DisposeImageX";
                    m_imx.Dispose();
                    m_strStep = "DisposeImageXView";
                    m_ixView.Dispose();
                    m_strStep = "DisposeImageXPress";
                    m_ix.Dispose();
                }
                catch (Exception e)
                {
                    // Any failure in loading, processing or saving, including toolkit exceptions,
                    // becomes a ClsExplicitException with the DeskewFailed message and the stage
                    // recorded in m_strStep.
                    throw new ClsExplicitException(e, ClsIpsGlobal.Rm.GetMessage("DeskewFailed", pMediumStream), m_strStep);
                }
                finally
                {
                    // Always call Dispose to clean up these unmanaged resources.
                    if (m_impro != null) m_impro.Dispose();
                    // This finally block runs on success and on failure, so the processor, the
                    // image and the toolkit instance are released even when an exception leaves
                    // the explicit dispose steps unreached.
                    if (m_imx != null)   m_imx.Dispose();
                    if (m_ix != null)    m_ix.Dispose();
                }
            }
            catch (ClsExplicitException e)
            {
                // Explicit errors raised by this method, whether from the argument checks, the
                // type name or the wrapped processing failures, reach the caller as ClsException
                // built from that error.
                throw new ClsException(e);
            }
            catch (ClsException e)
            {
                // This catch and the next one give the generic UnhandledException message together
                // with the last recorded step.
                throw new ClsException(e, ClsIpsGlobal.Rm.GetMessage("UnhandledException"), m_strStep);
            }
            catch (Exception e)
            {
                throw new ClsException(e, ClsIpsGlobal.Rm.GetMessage("UnhandledException"), m_strStep);
            }
        }


        /// <summary>
        /// Loads a TIFF from the stream, runs the toolkit's document deskew and rewrites the stream
        /// only if the image changed. pRotationAngle returns the angle the toolkit applied, or 0
        /// when nothing changed.
        /// </summary>
        public void DeskewBinaryImage(Stream pMediumStream, double pMinimumAngle, short pMinimumConfidence, System.Drawing.Color pPadColor,
            bool pMaintainOriginalSize, short pQuality, out double pRotationAngle)
        {
            string m_strStep = "Start";

            ImagXpress m_ix       = null;
            ImageX     m_imx      = null;
            Processor  m_impro    = null;
            bool       bModified  = false;
            
            try
            {
                if (pMediumStream == null)
                {
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pTiffFileName"), m_strStep);
                }

                m_strStep = "Licensing";

                // This method has its own toolkit instance, unlocked exactly as in the general
                // deskew, and disposes it in the finally block below.
                m_ix = new ImagXpress();
                m_ix.Licensing.UnlockRuntime(UnlockCode1, UnlockCode2, UnlockCode3, UnlockCode4);

                // Create the various Accusoft.ImagXpressSdk objects. 
                m_imx    = null;
                m_impro  = null;
                bModified = false;

                try
                {
                    try
                    {
                        //Seek File Stream
                        pMediumStream.Seek(0, System.IO.SeekOrigin.Begin);
                        //
                        // Load the image.
                        //
                        m_strStep = "Load image";
                        // Loading always starts at position 0 of the stream, because of the seek
                        // just above.
                        m_imx = ImageX.FromStream(m_ix, pMediumStream);
                        
                        //
                        // Verify if this is a TIFF image
                        //
                        if (m_imx.ImageXData.Format != ImageXFormat.Tiff)
                        {
                            // Only TIFF input is accepted. Any other format, including JPEG,
                            // raises WrongImageFormat naming the actual format and "TIFF", and the
                            // stream is left unwritten.
                            throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("WrongImageFormat", m_imx.ImageXData.Format, "TIFF" ), m_strStep);
                        }


                        //
                        // Create a Processor object.
                        //
                        m_strStep = "Create ImageX Processor";
                        m_impro = new Processor(m_ix, m_imx);
                        //
                        // Invoke the DeskewImage method.
                        //
                        m_strStep = "Deskew";
                        
                        try 
                        {
                            // The pad colour is reduced to a number: the named Color.Black maps to
                            // 0 and any other colour maps to Int32.MaxValue. For example,
                            // Color.White gives Int32.MaxValue, and so does a black built with
                            // Color.FromArgb(0, 0, 0), because System.Drawing.Color equality also
                            // compares the colour's name.
                            m_impro.DocumentDeskew(pMinimumAngle, pMinimumConfidence, pPadColor == System.Drawing.Color.Black ? 0 : Int32.MaxValue, pMaintainOriginalSize, pQuality);
                        }
                        catch (Accusoft.ImagXpressSdk.ImagXpressException e)
                        {
                            // Toolkit errors from the deskew itself are reported with every input
                            // parameter included in the message, which lets a failing call be
                            // reproduced.
                            throw new ClsExplicitException(e, ClsIpsGlobal.Rm.GetMessage("DeskewOnBinaryFailed", pMediumStream, pMinimumAngle, pMinimumConfidence, pPadColor, pMaintainOriginalSize, pQuality), m_strStep);
                        }
                        // The toolkit may decide not to rotate, for instance when the detected
                        // angle or confidence is below the given minimums. In that case the
                        // reported angle is 0 and the save step below is skipped.
                        bModified = m_impro.ImageWasModified;
                        if (bModified)
                            pRotationAngle = m_impro.RotationAngle;
                        else
                            pRotationAngle = 0d;
                    }                
                    catch (ClsExplicitException e)
                    {
                        // Explicit errors thrown above pass through unchanged, so they are not
                        // wrapped a second time by the general catch that follows.
                        throw e;
                    }
                    catch (Exception e)
                    {
                        throw new ClsExplicitException(e, ClsIpsGlobal.Rm.GetMessage("DeskewOnBinaryFailed", pMediumStream, pMinimumAngle, pMinimumConfidence, pPadColor, pMaintainOriginalSize, pQuality), m_strStep);
                    }

                    // An unmodified image leaves the stream content exactly as it was, apart from
                    // the read position that loading moved.
                    if (bModified)
                    {

                            try
                            {
                                m_strStep = "CreateSaveOptions";
                                SaveOptions saveOptions = new SaveOptions();

                                saveOptions.Format = m_imx.ImageXData.Format;
                                // The saved TIFF keeps the source compression and is written
                                // single-page.
                                saveOptions.Tiff.Compression = m_imx.ImageXData.Compression;
                                saveOptions.Tiff.MultiPage = false;

                                //Seek File Stream
                                pMediumStream.Seek(0, System.IO.SeekOrigin.Begin);
                                // The stream is truncated before writing so that the new TIFF
                                // fully replaces the old bytes.
                                pMediumStream.SetLength(0);
                                m_strStep = "SaveTiffImage";
                                m_imx.SaveStream(pMediumStream, saveOptions);
                            }
                            catch (Exception e)
                            {
                                // A save failure is raised as a plain ClsException. The
                                // ClsException catch further down wraps it once more, adding the
                                // UnhandledException message and the current step.
                                throw new ClsException(e, ClsIpsGlobal.Rm.GetMessage("SavingProcessedImageFailed", pMediumStream), m_strStep);
                            }
                    }
                }
                finally
                {
                    // Always call Dispose to clean up these unmanaged resources.
                    if (m_impro != null) m_impro.Dispose();
                    // The finally block releases the processor, the image and the toolkit instance
                    // whether the deskew succeeded, was skipped or threw.
                    if (m_imx   != null) m_imx.Dispose();
                    if (m_ix    != null) m_ix.Dispose();
                }
            }
            catch (ClsExplicitException e)
            {
                // Callers of this method only ever see ClsException. Explicit errors are converted
                // here, and anything else gets the UnhandledException message below.
                throw new ClsException(e);
            }
            catch (ClsException e)
            {
                throw new ClsException(e, ClsIpsGlobal.Rm.GetMessage("UnhandledException"), m_strStep);
            }
            catch (Exception e)
            {
                throw new ClsException(e, ClsIpsGlobal.Rm.GetMessage("UnhandledException"), m_strStep);
            }
        }


        /// <summary>
        /// Runs the document deskew on a stream and discards the resulting rotation angle. The null
        /// check happens here, before any toolkit object is created.
        /// </summary>
        public void Execute(Stream pMediumStream, double pMinimumAngle, short pMinimumConfidence, System.Drawing.Color pPadColor,
            bool pMaintainOriginalSize, short pQuality)
        {
            String m_strStep = "Start";

            try
            {
                if (pMediumStream == null)
                {
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pTiffFileName"), m_strStep);
                }

                double rotationAngle = 0d;

                try
                {
                    // rotationAngle receives the applied angle, or 0, but nothing in this method
                    // reads it.
                    DeskewBinaryImage(pMediumStream, pMinimumAngle, pMinimumConfidence, pPadColor, pMaintainOriginalSize, pQuality, out rotationAngle);
                }
                catch (Exception e)
                {
                    // Every failure from the delegated call, including the ClsException it already
                    // produced, is wrapped again as DeskewOnBinaryFailed with all parameter
                    // values, then converted to ClsException below.
                    throw new ClsExplicitException(e, ClsIpsGlobal.Rm.GetMessage("DeskewOnBinaryFailed", pMediumStream, pMinimumAngle, pMinimumConfidence, pPadColor, pMaintainOriginalSize, pQuality), m_strStep);
                }
            }
            catch (ClsExplicitException e)
            {
                throw new ClsException(e);
            }
            catch (Exception e)
            {
                throw new ClsException(e, ClsIpsGlobal.Rm.GetMessage("UnhandledException"), m_strStep);
            }
        }


        /// <summary>
        /// Picks a deskew method by the image format. Only JPEG and TIFF are handled; every other
        /// format throws WrongImageFormat with the list "TIF, JPEG".
        /// </summary>
        public void Start(Stream pMediumStream, double pMinimumAngle, short pMinimumConfidence, System.Drawing.Color pPadColor,
            bool pMaintainOriginalSize, short pQuality)
        {
            String m_strStep = "Start";
            // This instance and the image loaded with it are used only to read the format; the
            // method called next loads the stream again through a toolkit instance of its own.
            ImagXpress ix = null;
            ImageX image = null;

            try
            {
                //
                // Unlock the ImagXpress SDK.
                //
                m_strStep = "Licensing";
                ix = new ImagXpress();
                ix.Licensing.UnlockRuntime(UnlockCode1,
                                            UnlockCode2,
                                            UnlockCode3,
                                            UnlockCode4);

                //
                // Load the image
                //
                pMediumStream.Seek(0, System.IO.SeekOrigin.Begin);
                m_strStep = "Load";
                // This probe load moves the stream position, which does not matter because both
                // delegated methods seek back to 0 before reading.
                image = ImageX.FromStream(ix, pMediumStream);

                //
                // Invoke the deskew functions on the ImageX object.
                //
                double rotationAngle;

                switch (image.ImageXData.Format)
                {
                    case ImageXFormat.Jpeg:
                        m_strStep = "Execute Jpeg";
                        // JPEG always gets the general deskew in "normal" mode with the given pad
                        // colour. The minimum angle, minimum confidence, size and quality
                        // arguments do not affect this path.
                        Execute(pMediumStream, "normal", pPadColor);
                        break;

                    case ImageXFormat.Tiff:
                        m_strStep = "DeskewBinaryImage";
                        // TIFF gets the document deskew with every argument, and the returned
                        // angle is not used.
                        DeskewBinaryImage(pMediumStream, pMinimumAngle, pMinimumConfidence, pPadColor, pMaintainOriginalSize, pQuality, out rotationAngle);
                        break;

                    default:
                        // The message here comes from ClsIpsGlobal.GetMessage with an enResource
                        // key, instead of from the Rm lookup by string name used elsewhere in this
                        // class.
                        throw new ClsExplicitException(ClsIpsGlobal.GetMessage(enResource.WrongImageFormat, image.ImageXData.Format, "TIF, JPEG"), m_strStep);
                }

                // The step name is set before each dispose, so a failure while releasing is
                // reported with that resource's name.
                m_strStep = "Image.Dispose";
                image.Dispose();
                m_strStep = "ImagXPress.Dispose";
                ix.Dispose();

            }
            catch (ClsExplicitException e)
            {
                throw new ClsException(e);
            }
            catch (Exception e)
            {
                // Anything other than an explicit error is reported here as StartImagingFailed,
                // with the step reached. That includes ClsException thrown by the delegated
                // methods.
                throw new ClsException(e, ClsIpsGlobal.Rm.GetMessage("StartImagingFailed"), m_strStep);
            }
            finally
            {
                // The finally block releases the probe image and the toolkit instance on every
                // exit path.
                if (image != null) image.Dispose();
                if (ix != null) ix.Dispose();
            }
        }


        /// <summary>
        /// This function deskews an image, can be use to deskew bitmap, JEPG and tiff image.
        /// </summary>
        /// <param name="pFileName">The name of image file with full path.</param>
        /// <param name="pDeskewType">The deskew operation type must be one of the following:
        /// normal, adjustsize, preserve_crop, preserve_resize, preserve_picresize, preserve_resample.</param>
        public void Execute(string pFileName, string pDeskewType, System.Drawing.Color pPadColor)
        {
            // This variant works the same way as the stream version, but it reads the image from a
            // file path and overwrites that same file with the deskewed result.
            string m_strStep = "Start";

            ImagXpress m_ix        = null;
            ImageX     m_imx       = null;
            Processor  m_impro     = null;
            ImageXView m_ixView    = null;
            DeskewType m_DeskewType = DeskewType.Normal;
            SaveOptions m_saveOpt  = null;

            try
            {
                if (pFileName == null)
                {
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pFileName"), m_strStep);
                }
                if (pDeskewType == null)
                {
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pDeskewType"), m_strStep);
                }

                m_strStep = "Licensing";

                m_ix = new ImagXpress();
                m_ix.Licensing.UnlockRuntime(UnlockCode1, UnlockCode2, UnlockCode3, UnlockCode4);

                // Create the various Accusoft.ImagXpressSdk objects. 
                m_imx = null;
                m_impro = null;
                m_ixView = null;

                switch (pDeskewType.ToLower())
                {
                    case "normal":
                        m_DeskewType = DeskewType.Normal;
                        break;
                    case "adjustsize":
                        m_DeskewType = DeskewType.AdjustSize;
                        break;
                    case "preserve_crop":
                        m_DeskewType = DeskewType.Preserve_Crop;
                        break;
                    case "preserve_picresize":
                        m_DeskewType = DeskewType.Preserve_PicResize;
                        break;
                    case "preserve_resample":
                        m_DeskewType = DeskewType.Preserve_Resample;
                        break;
                    case "preserve_resize":
                        m_DeskewType = DeskewType.Preserve_Resize;
                        break;
                    default:
                        throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("UnknownDeskewType", pDeskewType), m_strStep);
                }

                try
                {
                    // Load the image.
                    m_strStep = "Load image";
                    // The file is opened by path, so the path must name an existing image readable
                    // by the toolkit; a load failure is reported at the "Load image" step.
                    m_imx = ImageX.FromFile(m_ix, pFileName);
                    //
                    // Create SaveOptions object and set the desired properties.
                    //
                    m_strStep = "CreateSaveOptions";
                    m_saveOpt = new SaveOptions();

                    // The saved file keeps the source format. TIFF and JPEG get the same extra
                    // save settings as in the stream variant.
                    m_saveOpt.Format = m_imx.ImageXData.Format;
                    if (m_imx.ImageXData.Format == ImageXFormat.Tiff)
                    {
                        m_saveOpt.Tiff.Compression = m_imx.ImageXData.Compression;
                        m_saveOpt.Tiff.MultiPage = false;
                    }
                    if (m_imx.ImageXData.Format == ImageXFormat.Jpeg)
                    {
                        m_saveOpt.Jpeg.SubSampling = Accusoft.ImagXpressSdk.SubSampling.SubSampling111;
                        m_saveOpt.Jpeg.Progressive = true;
                    }

                    //
                    // Create a Processor object.
                    //
                    m_strStep = "Create ImageX Processor";
                    m_impro = new Processor(m_ix, m_imx);

                    //
                    // Invoke the DeskewImage method.
                    //
                    m_strStep = "Deskew";
                    m_impro.BackgroundColor = pPadColor;
                    // The pad colour was set on the line above, before this rotation, so it fills
                    // the uncovered corners.
                    m_impro.Deskew(m_DeskewType);
                    m_ixView = new ImageXView(m_ix);
                    m_ixView.Image = m_impro.Image;
                    // The copy produced from the view becomes the image that is saved and later
                    // disposed.
                    m_imx = m_ixView.Image.Copy();

                    //
                    // Save the deskewed image
                    //
                    //
                    // Save the result.
                    //
                    m_strStep = "Save image";
                    // Saving to the input path replaces the original file in place, so no separate
                    // output path exists and a failed save can affect the source file.
                    m_imx.Save(pFileName, m_saveOpt);


                    m_strStep = "DisposeProcessor";
                    m_impro.Dispose();
                    m_strStep = "DisposeImageX";
                    m_imx.Dispose();
                    m_strStep = "DisposeImageXView";
                    m_ixView.Dispose();
                    m_strStep = "DisposeImageXPress";
                    m_ix.Dispose();
                }
                catch (Exception e)
                {
                    // Load, processing and save failures are all wrapped as DeskewFailed, with the
                    // file path and the current step.
                    throw new ClsExplicitException(e, ClsIpsGlobal.Rm.GetMessage("DeskewFailed", pFileName), m_strStep);
                }
                finally
                {
                    // Always call Dispose to clean up these unmanaged resources.
                    if (m_impro != null) m_impro.Dispose();
                    // This finally block always runs, releasing the processor, the image and the
                    // toolkit instance even when the method fails partway through.
                    if (m_imx != null) m_imx.Dispose();
                    if (m_ix != null) m_ix.Dispose();
                }
            }
            catch (ClsExplicitException e)
            {
                throw new ClsException(e);
            }
            catch (ClsException e)
            {
                throw new ClsException(e, ClsIpsGlobal.Rm.GetMessage("UnhandledException"), m_strStep);
            }
            catch (Exception e)
            {
                throw new ClsException(e, ClsIpsGlobal.Rm.GetMessage("UnhandledException"), m_strStep);
            }
        }

        /// <summary>
        /// This function deskews a binary (Tiff) image.
        /// </summary>
        /// <param name="pTiffFileName">The name of image file with full path.</param>
        /// <param name="pMinimumAngle">The minimum angle to consider when deskewing.
        ///                             Valid values: MinimumAngle is 0.0 or greater.</param>
        /// <param name="pMinimumConfidence">The minimum confidence to consider when deskewing.
        ///                                  Valid values: MinimumConfidence is 0 to 100.</param>
        /// <param name="pPadColor">The color that will be used to pad out the area of the image that is not covered 
        ///                         after the deskew rotation has been performed.</param>
        /// <param name="pMaintainOriginalSize">Specifies whether or not to enlarge the rotated image to contain the
        ///                                     entire original image.</param>
        /// <param name="pQuality">Speed vs. Precision factor to be used in the deskew operation. The possible values are 0 (High Speed) or 1 (High Quality).</param>
        /// <param name="pRotationAngle">The Rotation Angle that was used in the operation.</param>
        public void DeskewBinaryImage(string pTiffFileName, double pMinimumAngle, short pMinimumConfidence, System.Drawing.Color pPadColor,
            bool pMaintainOriginalSize, short pQuality, out double pRotationAngle)
        {
            // Runs like the stream document deskew, but loads the TIFF from a path and, when the
            // image changed, overwrites that same file.
            string m_strStep = "Start";

            ImagXpress m_ix = null;
            ImageX m_imx = null;
            Processor m_impro = null;
            bool bModified = false;

            try
            {
                if (pTiffFileName == null)
                {
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pTiffFileName"), m_strStep);
                }

                m_strStep = "Licensing";

                m_ix = new ImagXpress();
                m_ix.Licensing.UnlockRuntime(UnlockCode1, UnlockCode2, UnlockCode3, UnlockCode4);

                // Create the various Accusoft.ImagXpressSdk objects. 
                m_imx = null;
                m_impro = null;
                bModified = false;

                try
                {
                    try
                    {
                        //
                        // Load the image.
                        //
                        m_strStep = "Load image";
                        // Loading by path needs an existing readable file. A non-TIFF file is
                        // rejected just below, before any processing starts.
                        m_imx = ImageX.FromFile(m_ix, pTiffFileName);

                        //
                        // Verify if this is a TIFF image
                        //
                        if (m_imx.ImageXData.Format != ImageXFormat.Tiff)
                        {
                            throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("WrongImageFormat", m_imx.ImageXData.Format, "TIFF"), m_strStep);
                        }


                        //
                        // Create a Processor object.
                        //
                        m_strStep = "Create ImageX Processor";
                        m_impro = new Processor(m_ix, m_imx);
                        //
                        // Invoke the DeskewImage method.
                        //
                        m_strStep = "Deskew";

                        try
                        {
                            // The pad colour becomes 0 only for the named Color.Black; every other
                            // colour value is passed as Int32.MaxValue.
                            m_impro.DocumentDeskew(pMinimumAngle, pMinimumConfidence, pPadColor == System.Drawing.Color.Black ? 0 : Int32.MaxValue, pMaintainOriginalSize, pQuality);
                        }
                        catch (Accusoft.ImagXpressSdk.ImagXpressException e)
                        {
                            throw new ClsExplicitException(e, ClsIpsGlobal.Rm.GetMessage("DeskewOnBinaryFailed", pTiffFileName, pMinimumAngle, pMinimumConfidence, pPadColor, pMaintainOriginalSize, pQuality), m_strStep);
                        }
                        // When the toolkit leaves the image unchanged, the out angle is 0 and the
                        // file on disk is not rewritten.
                        bModified = m_impro.ImageWasModified;
                        if (bModified)
                            pRotationAngle = m_impro.RotationAngle;
                        else
                            pRotationAngle = 0d;
                    }
                    catch (ClsExplicitException e)
                    {
                        throw e;
                    }
                    catch (Exception e)
                    {
                        throw new ClsExplicitException(e, ClsIpsGlobal.Rm.GetMessage("DeskewOnBinaryFailed", pTiffFileName, pMinimumAngle, pMinimumConfidence, pPadColor, pMaintainOriginalSize, pQuality), m_strStep);
                    }

                    // A save happens only after a real rotation, so an already straight file keeps
                    // its bytes and timestamp.
                    if (bModified)
                    {
                        try
                        {
                            m_strStep = "CreateSaveOptions";
                            SaveOptions saveOptions = new SaveOptions();

                            saveOptions.Format = m_imx.ImageXData.Format;
                            saveOptions.Tiff.Compression = m_imx.ImageXData.Compression;
                            saveOptions.Tiff.MultiPage = false;

                            m_strStep = "SaveTiffImage";
                            // The TIFF is rewritten at the source path with its original
                            // compression and a single page.
                            m_imx.Save(pTiffFileName, saveOptions);
                        }
                        catch (Exception e)
                        {
                            // A save failure becomes a ClsException tagged
                            // SavingProcessedImageFailed, which the outer ClsException catch then
                            // wraps with UnhandledException.
                            throw new ClsException(e, ClsIpsGlobal.Rm.GetMessage("SavingProcessedImageFailed", pTiffFileName), m_strStep);
                        }
                    }
                }
                finally
                {
                    // Always call Dispose to clean up these unmanaged resources.
                    if (m_impro != null) m_impro.Dispose();
                    if (m_imx != null) m_imx.Dispose();
                    if (m_ix != null) m_ix.Dispose();
                }
            }
            catch (ClsExplicitException e)
            {
                // All exits from this method are ClsException; explicit errors are converted here.
                throw new ClsException(e);
            }
            catch (ClsException e)
            {
                throw new ClsException(e, ClsIpsGlobal.Rm.GetMessage("UnhandledException"), m_strStep);
            }
            catch (Exception e)
            {
                throw new ClsException(e, ClsIpsGlobal.Rm.GetMessage("UnhandledException"), m_strStep);
            }
        }

        /// <summary>
        /// Executes a controlled deskew on the image using settings for the minimum angel, minimum confidence level, 
        /// the desired pad color, to maintain original image size, and quality.
        /// </summary>
        /// <param name="pTiffFileName">The name of image file with full path.</param>
        /// <param name="pMinimumAngle">The minimum angle to consider when deskewing.
        ///                             Valid values: MinimumAngle is 0.0 or greater.</param>
        /// <param name="pMinimumConfidence">The minimum confidence to consider when deskewing.
        ///                                  Valid values: MinimumConfidence is 0 to 100.</param>
        /// <param name="pPadColor">The color that will be used to pad out the area of the image that is not covered 
        ///                         after the deskew rotation has been performed.</param>
        /// <param name="pMaintainOriginalSize">Specifies whether or not to enlarge the rotated image to contain the
        ///                                     entire original image.</param>
        /// <param name="pQuality">Speed vs. Precision factor to be used in the deskew operation. The possible values are 0 (High Speed) or 1 (High Quality).</param>
        public void Execute(string pTiffFileName, double pMinimumAngle, short pMinimumConfidence, System.Drawing.Color pPadColor,
            bool pMaintainOriginalSize, short pQuality)
        {
            // Checks the path for null, then runs the document deskew on it, throwing away the
            // returned angle.
            String m_strStep = "Start";

            try
            {
                if (pTiffFileName == null)
                {
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pTiffFileName"), m_strStep);
                }

                double rotationAngle = 0d;

                try
                {
                    // The out angle is received only to satisfy the call signature and is not used
                    // afterwards.
                    DeskewBinaryImage(pTiffFileName, pMinimumAngle, pMinimumConfidence, pPadColor, pMaintainOriginalSize, pQuality, out rotationAngle);
                }
                catch (Exception e)
                {
                    // Any failure from the delegated call is wrapped as DeskewOnBinaryFailed with
                    // every parameter value, before the conversion to ClsException below.
                    throw new ClsExplicitException(e, ClsIpsGlobal.Rm.GetMessage("DeskewOnBinaryFailed", pTiffFileName, pMinimumAngle, pMinimumConfidence, pPadColor, pMaintainOriginalSize, pQuality), m_strStep);
                }
            }
            catch (ClsExplicitException e)
            {
                throw new ClsException(e);
            }
            catch (Exception e)
            {
                throw new ClsException(e, ClsIpsGlobal.Rm.GetMessage("UnhandledException"), m_strStep);
            }
        }

        /// <summary>
        /// File based Execute.
        /// </summary>
        public void Start(string pFileName, double pMinimumAngle, short pMinimumConfidence, System.Drawing.Color pPadColor,
            bool pMaintainOriginalSize, short pQuality)
        {
            // The step stays at "Licensing" while the file is loaded, because no separate load
            // step is set, so a load failure here is reported under "Licensing".
            String m_strStep = "Start";
            ImagXpress ix = null;
            ImageX image = null;

            try
            {
                //
                // Unlock the ImagXpress SDK.
                //
                m_strStep = "Licensing";
                ix = new ImagXpress();
                ix.Licensing.UnlockRuntime(UnlockCode1,
                                            UnlockCode2,
                                            UnlockCode3,
                                            UnlockCode4);

                //
                // Load the image
                //
                image = ImageX.FromFile(ix, pFileName);

                //
                // Invoke the deskew functions on the ImageX object.
                //
                double rotationAngle;

                // The file is loaded only to read its format; the chosen method then opens and
                // rewrites the file itself.
                switch (image.ImageXData.Format)
                {
                    case ImageXFormat.Jpeg:
                        m_strStep = "Execute Jpeg";
                        // JPEG files get the general "normal" deskew with the pad colour only. The
                        // remaining arguments apply to the TIFF path alone.
                        Execute(pFileName, "normal", pPadColor);
                        break;

                    case ImageXFormat.Tiff:
                        m_strStep = "DeskewBinaryImage";
                        // TIFF files get the document deskew, which rewrites the file only when
                        // the image was changed.
                        DeskewBinaryImage(pFileName, pMinimumAngle, pMinimumConfidence, pPadColor, pMaintainOriginalSize, pQuality, out rotationAngle);
                        break;

                    default:
                        // Formats other than JPEG and TIFF, such as BMP, are rejected here,
                        // although the general deskew could process them if called directly.
                        throw new ClsExplicitException(ClsIpsGlobal.GetMessage(enResource.WrongImageFormat, image.ImageXData.Format, "TIF, JPEG"), m_strStep);
                }

                // The probe image is released here after dispatch. The toolkit instance is
                // released only in the finally block below.
                image.Dispose();

            }
            catch (ClsExplicitException e)
            {
                throw new ClsException(e);
            }
            catch (Exception e)
            {
                throw new ClsException(e, ClsIpsGlobal.Rm.GetMessage("StartImagingFailed"), m_strStep);
            }
            finally
            {
                // The finally block disposes the probe image and the toolkit instance on every
                // exit path, including format errors and failures in the delegated call.
                if (image != null) image.Dispose();
                if (ix != null) ix.Dispose();
            }
        }

        #endregion
    }
}
