/*
 * Measures whether a scanned page image is turned by a multiple of 90 degrees, turns it upright,
 * writes it back over the same file and returns the angle used. Init must run first because it
 * creates the OCR engine. Each Execute call then builds a fresh imaging engine and loads the file.
 * If measuring is requested, it uses either the OCR engine's own auto-rotation or recognizes four
 * rotated copies and keeps the one TextCount scores highest. It then deskews and rotates the
 * reloaded original, picks save options from the file's format and saves. The OCR document is
 * shared between calls and emptied at the end of every Execute, failures included; errors are
 * wrapped in ClsException with the step name kept in sMethod.
 */
using System;
using Evreria.Exceptions;
using Evreria.Resources;
using Evreria.Messages;
using PegasusImaging.WinForms.ImagXpress9;
using PegasusImaging.WinForms.OcrXpress2;
using Evreria.Logging;

namespace Evreria.IPSLib
{
    public class ClsAutoRotate
    {
        #region Private Properties
        // Objects
        private ImagXpress mImagXpress;
        /// <summary>
        /// OCR engine created by Init; its Document holds the pages being measured and is emptied
        /// at the end of each Execute call.
        /// </summary>
        private OcrXpress mOCRXpress;
        /// <summary>
        /// Set by Init only after licensing succeeded and cleared by Dispose; Execute refuses to
        /// run while it is false.
        /// </summary>
        private bool mIsInitialized = false;
        /// <summary>
        /// Logger of the current Execute call, kept in a field so that TextCount can log the OCR
        /// error it swallows.
        /// </summary>
        private Evreria.Logging.ClsLogManager2 mLogManager;
        #endregion

        #region ClsAutoRotate MainMethods
        //
        // Constructor method
        //
        public ClsAutoRotate()
        {
        }

        //
        //Dispose-Methode
        //
        public void Dispose()
        {
            string sMethod = "Start";
            try
            {
                //Dispose
                sMethod = "dispose OCRXpress";
                // Each engine is disposed only if it exists, so Dispose can run before Init or
                // Execute created them; both disposals are reported under the same step name.
                if (mOCRXpress != null) mOCRXpress.Dispose();
                if (mImagXpress != null) mImagXpress.Dispose();
                // From here on Execute throws NotInitialized until Init runs again.
                mIsInitialized = false;
            }
            catch (Exception exp)
            {
                throw (new ClsException(exp, ClsIpsGlobal.Rm.GetMessage("DisposeFailed"), sMethod));
            }
        }

        //
        //Init method
        //
        public void Init()
        {
            string sMethod = "Init";

            try
            {
                // Only the OCR engine is created here; the imaging engine is created per call
                // inside Execute.
                sMethod = "OcrXpress Licensing";
                //OCR Objekt
                mOCRXpress = new OcrXpress();
                mOCRXpress.License.LicenseEdition = LicenseEditionType.Professional;
                mOCRXpress.License.UnlockRuntime(0, 0, 0, 0);

                // Reached only when the license calls did not throw, so a failed Init leaves
                // Execute refusing to run.
                mIsInitialized = true;
            }
            catch (ClsExplicitException c1)
            {
                // A ClsExplicitException is rewrapped without extra text, while any other failure
                // gets the InitFailed message and the name of the failing step.
                throw (new ClsException(c1));
            }
            catch (ClsException c2)
            {
                throw (new ClsException(c2, ClsIpsGlobal.Rm.GetMessage("InitFailed"), sMethod));
            }
            catch (Exception exp)
            {
                throw (new ClsException(exp, ClsIpsGlobal.Rm.GetMessage("InitFailed"), sMethod));
            }
        }

        //
        //Execute method
        //
        public double Execute(string pFileName, bool pDefaultTopDown, bool pDefaultLeftRight, bool pRearSideRotation, bool pOperation, bool pMeasureImage, double pMeasuredAngle, string pOrigMediumName, string pOrigMediumFormatName, Evreria.Logging.ClsLogManager2 pLogMgr, string pMediumName, bool pAdvancedMode)
        {
            // sMethod is updated before each step so that a wrapped exception or log entry names
            // the step that failed. The returned angle is in degrees: 0, 90, 180 or 270 from the
            // four-copy search, the value AutoRotate reports in simple mode, and 0 when measuring
            // is off. It is also 0 on OCR error 19007, in which case the file is not saved.
            string sMethod = "Start";
            // x1 is the page image and p1 the processor that edits it in place; the finally block
            // disposes both if they are still set, which is why the success path nulls them after
            // disposing.
            ImageX x1 = null;
            Processor p1 = null;
            try
            {
                if (!mIsInitialized) throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NotInitialized"), sMethod);
                if (pFileName == null) throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pFileName"), sMethod);

                ClsPage.EUnit e1 = ClsPage.EUnit.pixel;
                // Stored in the field so that TextCount, which has no logger parameter, can log
                // through it.
                mLogManager = pLogMgr;

                sMethod = "ImagXpress9 Licensing";
                // A fresh imaging engine per call; the one left from the previous call is disposed
                // first.
                if (mImagXpress != null) mImagXpress.Dispose();
                mImagXpress = new ImagXpress();
                mImagXpress.Licensing.UnlockRuntime(0, 0, 0, 0);

                x1 = new ImageX(mImagXpress);
                sMethod = "Load page";
                x1 = ImageX.FromFile(mImagXpress, pFileName);
                // Binarize, Deskew and Rotate on p1 change x1 itself, and x1 is what is finally
                // saved.
                p1 = new Processor(mImagXpress, x1);

                ClsPage.ImgPoint oPixelPoint = new ClsPage.ImgPoint();
                oPixelPoint.eUnit = ClsPage.EUnit.pixel;
                ClsPage.AutoRotateBackImgOp eAutoRotateBackImgOp;

                // true selects equal, which later rotates by the negated angle; false selects
                // mirrorInverted, which rotates by the angle as measured.
                if (pRearSideRotation)
                    eAutoRotateBackImgOp = ClsPage.AutoRotateBackImgOp.equal;
                else
                    eAutoRotateBackImgOp = ClsPage.AutoRotateBackImgOp.mirrorInverted;

                ClsPage.AutoRotateResult oResult = new ClsPage.AutoRotateResult();
                // Stays 0 unless a measurement succeeds; it is also the result when pMeasureImage
                // is false.
                int iRotationPegAngle = 0;
                if (pMeasureImage)
                {
                    ClsPage.AutoRotateROI oROIPixel = new ClsPage.AutoRotateROI(0, 0, 0, 0, 0, 0, e1);

                    sMethod = "Rotation with pegasus";

                    try
                    {
                        iRotationPegAngle = 0;

                        if (pAdvancedMode)
                        {

                            sMethod = "Load page";
                            // The first page added is the unprocessed image; it becomes the
                            // starting candidate aktPage that the rotated copies must outscore.
                            mOCRXpress.Document.AddPage(x1.ToBitmap(false));
                            sMethod = "Get actual page";
                            PegasusImaging.WinForms.OcrXpress2.Page aktPage = mOCRXpress.Document.GetPage(0);
                            // Slot 0 starts as that page but is overwritten by the first copy in
                            // the loop, so after a full loop the array holds exactly the four
                            // rotated copies.
                            PegasusImaging.WinForms.OcrXpress2.Page[] pages = new Page[] { aktPage, null, null, null };

                            // Copy i is rotated by -(i-1)*90 degrees, that is 0, -90, -180 and
                            // -270 for i = 1..4. Each copy is loaded fresh from the file, so the
                            // rotations never add up.
                            for (int i = 1; i <= 4; i++)
                            {
                                // The finally blocks below dispose tmpImg and p2 even when a step
                                // throws or the method returns early.
                                ImageX tmpImg = ImageX.FromFile(mImagXpress, pFileName);
                                try
                                {

                                    Processor p2 = new Processor(mImagXpress, tmpImg);
                                    try
                                    {
                                        try
                                        {
                                            //Binarize to erase background
                                            sMethod = "Binarize" + i.ToString();
                                            // Binarizing and removing lines prepare the copy for
                                            // recognition. A failure is wrapped as a ClsException
                                            // with medium and file name; it then reaches the
                                            // generic handler of the measuring block, which logs
                                            // it and lets Execute go on.
                                            p2.Binarize(BinarizeMode.CCHigh, 100, 100, (int)BinarizeAreaFill.None, 1, 0, 163, BinarizeBlur.Minimum);

                                            sMethod = "DocumentLineRemoval" + i.ToString();
                                            p2.DocumentLineRemoval(50, 20, 12, 1, 20);

                                        }
                                        catch (Exception ex)
                                        {
                                            throw new ClsException(ex, ClsIpsGlobal.Rm.GetMessage("ImagePreProcessingFailed", pMediumName, pFileName), sMethod);
                                        }

                                        sMethod = "Rotate";
                                        p2.Rotate((i - 1) * 90 * -1);

                                        try
                                        {
                                            sMethod = "AddPage";
                                            // Each copy is added, deskewed and recognized;
                                            // TextCount later reads the recognition result through
                                            // GetResult.
                                            pages[i - 1] = mOCRXpress.Document.AddPage(tmpImg.ToBitmap(false));
                                            sMethod = "Deskew " + i.ToString();
                                            mOCRXpress.Document.Deskew(pages[i - 1]);
                                            sMethod = "Recognize " + i.ToString();
                                            mOCRXpress.Document.Recognize(pages[i - 1]);
                                        }
                                        catch(OcrXpressException oxe)
                                        {
                                            // On error 19007 the failure is logged with file and
                                            // medium names and Execute returns 0 at once: nothing
                                            // is rotated or saved, and the finally blocks still
                                            // dispose the images and clear the OCR pages. Any
                                            // other OCR error is rethrown and ends up in the
                                            // measuring block's OcrXpressException handler.
                                            if (oxe.ErrorNumber == 19007)
                                            {
                                                //Endlosschleife
                                                if (pLogMgr != null)
                                                {
                                                    string sMessage = oxe.Message + " /PegasusOcr.Error.Number:" + oxe.ErrorNumber;
                                                    if (oxe.InnerException != null)
                                                        sMessage += " / " + oxe.InnerException.Message;
                                                    ClsMessage oMessage = new ClsMessage(ClsIpsGlobal.Rm.GetMessage("RecognizeFailedError19007", new object[] { pFileName + " /MediumName: " + pMediumName + " /OriginalMediumName: " + pOrigMediumName, sMessage }), sMethod);
                                                    pLogMgr.Log(oMessage, ClsLogging.enEntryTyp.Error);
                                                }
                                                return 0;
                                            }
                                            else
                                                throw oxe;
                                        }
                                    }
                                    finally
                                    {
                                        if (p2 != null)
                                            p2.Dispose();
                                    }
                                }
                                finally
                                {
                                    if (tmpImg != null)
                                        tmpImg.Dispose();
                                }
                            }

                            // iAuxAngle runs 0, 90, 180, 270 in step with the page index, so the
                            // recorded angle equals the size of the rotation applied to the
                            // winning copy.
                            int iAuxAngle = 0;
                            //lösen
                            foreach (Page p in pages)
                            {
                                // The test is strictly less-than, so on a tie the earlier
                                // candidate stays. Example: the starting page scores 0 and the
                                // copies score 40, 120, 120 and 10. Index 0 wins first with angle
                                // 0, index 1 replaces it with angle 90, and index 2 does not
                                // replace it, so the result is 90.
                                long zaehl = TextCount(aktPage);
                                long neu = TextCount(p);
                                if (zaehl < neu)
                                {
                                    aktPage = p;
                                    iRotationPegAngle = iAuxAngle;
                                }
                                iAuxAngle += 90;
                            }
                            // Every copy other than the winner is removed; whatever remains is
                            // cleared at the end of Execute in any case.
                            foreach (Page p in pages)
                            {
                                if (p != aktPage)
                                    mOCRXpress.Document.RemovePage(p);
                            }
                        }
                        else
                        {
                            try
                            {
                                //Binarize to erase background
                                sMethod = "Binaries";
                                // Simple mode preprocesses x1 itself, which is why the image is
                                // reloaded from the file before rotating and saving.
                                p1.Binarize(BinarizeMode.CCHigh, 100, 100, (int)BinarizeAreaFill.None, 1, 0, 163, BinarizeBlur.Minimum);

                                sMethod = "Remove Lines";
                                p1.DocumentLineRemoval(50, 20, 12, 1, 20);
                            }
                            catch (Exception oExp2)
                            {
                                throw oExp2;
                            }

                            sMethod = "AddPage";
                            mOCRXpress.Document.AddPage(x1.ToBitmap(false));
                            sMethod = "AutoRotate";
                            // The value AutoRotate returns is used directly as the angle and is
                            // not limited to the four values of advanced mode.
                            iRotationPegAngle = mOCRXpress.Document.AutoRotate(mOCRXpress.Document.GetPage(0));
                        }
                    }
                    catch(OcrXpressException oxe)
                    {
                        //OcrXpressException
                        if (pLogMgr != null)
                        {
                            // Each library exception type is logged the same way, with its own
                            // error number, the file, the medium names and the failing step, and
                            // is then swallowed. Execute therefore goes on with the angle reached
                            // so far.
                            string sMessage = oxe.Message + " /PegasusOcr.Error.Number:" + oxe.ErrorNumber;
                            if (oxe.InnerException != null)
                                sMessage += " / " + oxe.InnerException.Message;
                            ClsMessage oMessage = new ClsMessage(ClsIpsGlobal.Rm.GetMessage("AutoRotateFailed", new object[] { pFileName + " /MediumName: " + pMediumName + " /OriginalMediumName: " + pOrigMediumName, sMessage }), sMethod);
                            pLogMgr.Log(oMessage, ClsLogging.enEntryTyp.Error);
                        }
                        //in some Cases IO-Exceptions may occur 
                        //these will be not longer thrown
                    }
                    catch (IcmException icme)
                    {
                        //IcmException
                        if (pLogMgr != null)
                        {
                            string sMessage = icme.Message + " /PegasusIcm.Error.Number:" + icme.Number;
                            if (icme.InnerException != null)
                                sMessage += " / " + icme.InnerException.Message;
                            ClsMessage oMessage = new ClsMessage(ClsIpsGlobal.Rm.GetMessage("AutoRotateFailed", new object[] { pFileName + " /MediumName: " + pMediumName + " /OriginalMediumName: " + pOrigMediumName, sMessage }), sMethod);
                            pLogMgr.Log(oMessage, ClsLogging.enEntryTyp.Error);
                        }
                    }
                    catch (ImageXException imgXe)
                    {
                        //ImageXException
                        if (pLogMgr != null)
                        {
                            string sMessage = imgXe.Message + " /PegasusImageX.Error.Number:" + imgXe.Number;
                            if (imgXe.InnerException != null)
                                sMessage += " / " + imgXe.InnerException.Message;
                            ClsMessage oMessage = new ClsMessage(ClsIpsGlobal.Rm.GetMessage("AutoRotateFailed", new object[] { pFileName + " /MediumName: " + pMediumName + " /OriginalMediumName: " + pOrigMediumName, sMessage }), sMethod);
                            pLogMgr.Log(oMessage, ClsLogging.enEntryTyp.Error);
                        }
                    }
                    catch (ImageXViewException imgXve)
                    {
                        //ImageXViewException
                        if (pLogMgr != null)
                        {
                            string sMessage = imgXve.Message + " /PegasusImageXView.Error.Number:" + imgXve.Number;
                            if (imgXve.InnerException != null)
                                sMessage += " / " + imgXve.InnerException.Message;
                            ClsMessage oMessage = new ClsMessage(ClsIpsGlobal.Rm.GetMessage("AutoRotateFailed", new object[] { pFileName + " /MediumName: " + pMediumName + " /OriginalMediumName: " + pOrigMediumName, sMessage }), sMethod);
                            pLogMgr.Log(oMessage, ClsLogging.enEntryTyp.Error);

                        }
                    }
                    catch (ProcessorException pe)
                    {
                        //ProcessorsException
                        if (pLogMgr != null)
                        {
                            string sMessage = pe.Message + " /PegasusProcessor.Error.Number:" + pe.Number;
                            if (pe.InnerException != null)
                                sMessage += " / " + pe.InnerException.Message;
                            ClsMessage oMessage = new ClsMessage(ClsIpsGlobal.Rm.GetMessage("AutoRotateFailed", new object[] { pFileName + " /MediumName: " + pMediumName + " /OriginalMediumName: " + pOrigMediumName, sMessage }), sMethod);
                            pLogMgr.Log(oMessage, ClsLogging.enEntryTyp.Error);
                        }
                    }
                    catch (ImagXpressException ie)
                    {
                        //ImagXpressException
                        if (pLogMgr != null)
                        {
                            string sMessage = ie.Message + " /PegasusImageXpress.Error.Number:" + ie.Number;
                            if (ie.InnerException != null)
                                sMessage += " / " + ie.InnerException.Message;
                            ClsMessage oMessage = new ClsMessage(ClsIpsGlobal.Rm.GetMessage("AutoRotateFailed", new object[] { pFileName + " /MediumName: " + pMediumName + " /OriginalMediumName: " + pOrigMediumName, sMessage }), sMethod);
                            pLogMgr.Log(oMessage, ClsLogging.enEntryTyp.Error);
                        }
                    }
                    catch (Exception oExp)
                    {
                        //Exception
                        if (pLogMgr != null)
                        {
                            // Catches everything else, including ClsException from preprocessing
                            // or TextCount; the message carries no error number.
                            string sMessage = oExp.Message;
                            if (oExp.InnerException != null)
                                sMessage += " / " + oExp.InnerException.Message;
                            ClsMessage oMessage = new ClsMessage(ClsIpsGlobal.Rm.GetMessage("AutoRotateFailed", new object[] { pFileName + " /MediumName: " + pMediumName + " /OriginalMediumName: " + pOrigMediumName, sMessage }), sMethod);
                            pLogMgr.Log(oMessage, ClsLogging.enEntryTyp.Error);
                        }
                    }

                    // Disposing and reloading drops any binarization done while measuring, so the
                    // saved file keeps the original pixels, only deskewed and rotated below.
                    oResult.dRotAngle = iRotationPegAngle;
                    sMethod = "Reload image";
                    p1.Dispose();
                    x1.Dispose();
                    x1 = ImageX.FromFile(mImagXpress, pFileName);
                    p1 = new Processor(mImagXpress, x1);
                }
                else
                {
                    // Without measuring, the angle is 0 and the result is marked error-free, so
                    // only the optional deskew below can run.
                    oResult.dRotAngle = iRotationPegAngle;
                    oResult.bError = false;
                    oResult.sErrorMsg = "";
                }

                // In the measuring branch bError is not set here and keeps the value the new
                // AutoRotateResult started with.
                if (oResult.bError == false)
                {
                    // Any nonzero angle, positive or negative, is handled by a deskew followed by
                    // a rotation. Example: with an angle of 90, pRearSideRotation false gives
                    // Rotate(90) and true gives Rotate(-90).
                    if (Math.Abs(oResult.dRotAngle) > 0)
                    {
                        sMethod = "Deskew";
                        p1.Deskew();

                        sMethod = "Rotate";
                        if (eAutoRotateBackImgOp == ClsPage.AutoRotateBackImgOp.mirrorInverted)
                        {
                            p1.Rotate(oResult.dRotAngle);
                        }
                        else
                        {
                            p1.Rotate(oResult.dRotAngle * -1);
                        }
                        
                    }
                    else
                    {
                        // With an angle of 0, only pOperation triggers an automatic deskew, and
                        // areas uncovered by it are filled with white.
                        if(pOperation)
                        {
                            sMethod = "deskew";
                            p1.BackgroundColor = System.Drawing.Color.White;
                            p1.Deskew(PegasusImaging.WinForms.ImagXpress9.DeskewType.Auto);
                        }

                    }
                }
                else
                {
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("MeasureRotationFailed", pFileName, oResult.sErrorMsg), sMethod);
                }

                SaveOptions oSaveOptions = new SaveOptions();

                try
                {
                    // The format is copied from the loaded image, so the file is rewritten in its
                    // own format.
                    oSaveOptions.Format = x1.ImageXData.Format;

                    switch (x1.ImageXData.Format)
                    {
                        case ImageXFormat.Tiff:
                            // For TIFF, a compression that reads as 0xffff is replaced by Group4,
                            // any other value is kept, and the output is a single page.
                            if ((ushort)x1.ImageXData.Compression == (ushort)0xffff)
                            {
                                oSaveOptions.Tiff.Compression = Compression.Group4;
                            }
                            else
                            {
                                oSaveOptions.Tiff.Compression = x1.ImageXData.Compression;
                            }

                            oSaveOptions.Tiff.MultiPage = false;
                            break;
                        case ImageXFormat.Jfif_Jpeg:
                            // JPEG gets automatic subsampling; any other format carries only the
                            // format setting.
                            oSaveOptions.Jpeg.SubSampling = SubSampling.Auto;
                            break;
                    }
                }
                catch
                {
                    // If reading the image's format or compression throws, the medium's format
                    // name decides instead. The switch matches only exactly "TIFF" or "JPEG" and
                    // logs a warning; any other name fails the call with ErrImgFormat.
                    sMethod = "set filetype from medium";
                    switch (pOrigMediumFormatName)
                    {
                        case "TIFF":
                            oSaveOptions.Format = ImageXFormat.Tiff;
                            if ((ushort)x1.ImageXData.Compression == (ushort)0xffff)
                            {
                                oSaveOptions.Tiff.Compression = Compression.Group4;
                            }
                            else
                            {
                                oSaveOptions.Tiff.Compression = x1.ImageXData.Compression;
                            }

                            oSaveOptions.Tiff.MultiPage = false;
                            if (pLogMgr != null)
                                pLogMgr.Log(new ClsMessage(ClsIpsGlobal.Rm.GetMessage("WrnImgFormat", pOrigMediumName, x1.ImageXData.Format.ToString(), pOrigMediumFormatName), sMethod), ClsLogging.enEntryTyp.Warning);
                            break;
                        case "JPEG":
                            oSaveOptions.Format = ImageXFormat.Jfif_Jpeg;
                            oSaveOptions.Jpeg.SubSampling = SubSampling.Auto;
                            if (pLogMgr != null)
                                pLogMgr.Log(new ClsMessage(ClsIpsGlobal.Rm.GetMessage("WrnImgFormat", pOrigMediumName, x1.ImageXData.Format.ToString(), pOrigMediumFormatName), sMethod), ClsLogging.enEntryTyp.Warning);
                            break;
                        default:
                            throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("ErrImgFormat", x1.ImageXData.Format.ToString()), sMethod);
                    }

                }

                sMethod = "Save image";

                // Overwrites the input file. If saving throws, the finally below releases p1, x1
                // and the OCR pages.
                x1.Save(pFileName, oSaveOptions);
                // The overwrite has succeeded here; the processor and image are disposed and
                // nulled so the finally block does not dispose them a second time.
                oSaveOptions = null;

                if (p1 != null)
                {
                    p1.Dispose();
                    p1 = null;
                }

                if (x1 != null)
                {
                    x1.Dispose();
                    x1 = null;
                }

                sMethod = "OCRXpress.Document.PageCount";
                // Pages are only cleared when there are any; the finally block repeats this check
                // for the paths that skip this line.
                if (mOCRXpress.Document.PageCount > 0) mOCRXpress.Document.ClearPages();
                sMethod = "GC.Collect";
                // Forces a collection and waits for pending finalizers before returning, so the
                // engine objects released above are finalized within this call.
                GC.Collect();
                GC.WaitForPendingFinalizers();


                return oResult.dRotAngle;

            }
            catch (ClsExplicitException c1)
            {
                // A ClsExplicitException, such as a missing Init or an unknown format, is
                // rewrapped as is; anything else gets the MethodFailed message and the step name.
                throw (new ClsException(c1));
            }
            catch (ClsException c2)
            {
                throw (new ClsException(c2, ClsIpsGlobal.Rm.GetMessage("MethodFailed", "IPSLib.ClsAutoRotate.Execute"), sMethod));

            }
            catch (Exception exp)
            {
                throw (new ClsException(exp, ClsIpsGlobal.Rm.GetMessage("MethodFailed", "IPSLib.ClsAutoRotate.Execute"), sMethod));
            }
            finally
            {
                // Also on an error or the early return, so the next call's GetPage(0) finds an
                // empty OCR document.
                if (p1 != null) p1.Dispose();
                if (x1 != null) x1.Dispose();
                if (mOCRXpress != null && mOCRXpress.Document.PageCount > 0) mOCRXpress.Document.ClearPages();
            }
        }
        #endregion

        #region private Methods and Functions
        /// <summary>
        /// Converts a point given in millimetres to pixels by multiplying the resolution, the
        /// coordinate and a factor chosen by the resolution unit, then rounding. Pixel points come
        /// back unchanged, and any other unit throws. Example: an inch-based resolution of 300 and
        /// iX of 10 give 300 × 10 × 0.039 = 117 pixels, 0.039 being close to 1/25.4 inches per
        /// millimetre.
        /// </summary>
        private ClsPage.ImgPoint ConvertToPixel(ImageX pImage, ClsPage.ImgPoint oImgPoint)
        {
            string sMethod = "Start";
            try
            {
                if (oImgPoint.eUnit == ClsPage.EUnit.mm)
                {
                    ClsPage.ImgPoint oPixelPoint;
                    oPixelPoint.eUnit = ClsPage.EUnit.pixel;

                    double fFakt;

                    // Only inch and millimetre resolution units have a factor; any other unit
                    // throws, and the catch below wraps that as a ClsException.
                    System.Drawing.GraphicsUnit eResUnits = pImage.ResolutionUnits();

                    switch (eResUnits)
                    {
                        case System.Drawing.GraphicsUnit.Inch:
                            fFakt = 0.039;
                            break;
                        case System.Drawing.GraphicsUnit.Millimeter:
                            fFakt = 0.1;
                            break;
                        default:
                            throw new ApplicationException("Unbekannte Bildauflösungseinheit: " + pImage.ResolutionUnits().ToString());
                    }

                    // X uses the horizontal resolution and Y the vertical one, so images with
                    // different resolutions per axis convert correctly.
                    oPixelPoint.iX = (int)Math.Round(pImage.ImageXData.Resolution.Dimensions.Width * oImgPoint.iX * fFakt);
                    oPixelPoint.iY = (int)Math.Round(pImage.ImageXData.Resolution.Dimensions.Height * oImgPoint.iY * fFakt);

                    return oPixelPoint;
                }
                else if (oImgPoint.eUnit == ClsPage.EUnit.pixel)
                {
                    return oImgPoint;
                }
                else
                {
                    throw (new ApplicationException("Conversion not implemented."));
                }
            }
            catch (ClsException c1)
            {
                throw (new ClsException(c1, ClsIpsGlobal.Rm.GetMessage("UnhandledException"), sMethod));
            }
            catch (Exception exp)
            {
                throw (new ClsException(exp, ClsIpsGlobal.Rm.GetMessage("UnhandledException"), sMethod));
            }
        }

        /// <summary>
        /// Saves the processor's current image over pFileName in its own format, with the same TIFF
        /// compression rule as Execute; the TIFF settings are filled in whatever the format is.
        /// </summary>
        private void SaveImage(Processor pProcessor, string pFileName)
        {
            SaveOptions oSaveOptions = new SaveOptions();

            if ((ushort)pProcessor.Image.ImageXData.Compression == (ushort)0xffff)
            {
                oSaveOptions.Tiff.Compression = Compression.Group4;
            }
            else
            {
                oSaveOptions.Tiff.Compression = pProcessor.Image.ImageXData.Compression;
            }

            oSaveOptions.Tiff.MultiPage = false;

            oSaveOptions.Format = pProcessor.Image.ImageXData.Format;
            pProcessor.Image.Save(pFileName, oSaveOptions);
            oSaveOptions = null;
        }


        /// <summary>
        /// Scores how much readable text OCR found on a page; a higher score marks the better
        /// orientation. Each line adds twice its length minus its suspect characters, and lines
        /// that look like noise are skipped. A page without a result scores 0, and the score can be
        /// negative.
        /// </summary>
        private int TextCount(PegasusImaging.WinForms.OcrXpress2.Page pPage)
        {
            string sMethod = "Start";
            try
            {
                int iCount = 0;
                PageResult oPageResult = pPage.GetResult();
                if (oPageResult != null)
                {
                    for (int i = 0; i < oPageResult.TextBlockCount; i++)
                    {
                        sMethod = "GetTextBlockResult";
                        TextBlockResult oTextBlock = oPageResult.GetTextBlockResult(i);
                        for (int j = 0; j < oTextBlock.TextLineCount; j++)
                        {
                            string sText = oTextBlock.GetTextLineResult(j).Text;
                            // Splitting on single spaces means consecutive spaces produce empty
                            // tokens; they count toward the line's token total but are neither
                            // lonely nor disallowed.
                            string[] oSplittedText = sText.Split(' ');

                            double iDisallowedChars = 0;
                            double iLonelyChars = 0;
                            foreach (string sToken in oSplittedText)
                            {
                                // The two tests together flag any token that contains '~'
                                // anywhere.
                                if (sToken.IndexOf('~') > 0 || sToken.StartsWith("~"))
                                {
                                    iDisallowedChars++;
                                }
                                if (sToken.Length == 1)
                                    iLonelyChars++;
                            }

                            bool CountIt = true;
                            if (iDisallowedChars > 0)
                            {
                                // A line is skipped when more than 30 percent of its tokens
                                // contain '~' or are a single character. Example: "ab c ~d e" has
                                // 4 tokens, 1 with '~' (0.25, kept) but 2 single characters (0.5),
                                // so it is skipped.
                                if ((iDisallowedChars / oSplittedText.Length) > 0.3)
                                {
                                    CountIt = false;
                                }
                            }

                            bool CountIt2 = true;
                            if (iLonelyChars > 0)
                            {
                                if ((iLonelyChars / oSplittedText.Length) > 0.3)
                                {
                                    CountIt2 = false;
                                }
                            }

                            // Example: "Hello world text" has length 16 and 2 suspect characters,
                            // so it adds 16 × 2 - 2 = 30.
                            if (CountIt && CountIt2)
                            {
                                //plus text
                                iCount += oTextBlock.GetTextLineResult(j).Text.Length * 2;

                                //minus Verdächtiges
                                iCount -= oTextBlock.GetTextLineResult(j).SuspectCharacterCount;
                            }

                        }
                    }
                }
                return iCount;
            }
            catch (OcrXpressException oxe)
            {
                //OcrXpressException
                if (oxe.ErrorNumber == 19007)
                {
                    //Endlosschleife
                    if (mLogManager != null)
                    {
                        string sMessage = oxe.Message + " /PegasusOcr.Error.Number:" + oxe.ErrorNumber;
                        if (oxe.InnerException != null)
                            sMessage += " / " + oxe.InnerException.Message;
                        ClsMessage oMessage = new ClsMessage(ClsIpsGlobal.Rm.GetMessage("PegasusError", sMessage), sMethod);
                        mLogManager.Log(oMessage, ClsLogging.enEntryTyp.Error);
                    }

                    return 0;
                }
                else
                    throw oxe;
            }
            catch (ClsException c1)
            {
                // Other failures, including an empty token list or missing line text, are wrapped
                // with the UnhandledException message and the last step name.
                throw (new ClsException(c1, ClsIpsGlobal.Rm.GetMessage("UnhandledException"), sMethod));
            }
            catch (Exception exp)
            {
                throw (new ClsException(exp, ClsIpsGlobal.Rm.GetMessage("UnhandledException"), sMethod));
            }
        }
        #endregion

    }
}
