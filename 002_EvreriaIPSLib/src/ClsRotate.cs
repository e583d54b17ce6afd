/*
 * Rotates one image page with the ImagXpress SDK, either in place (in a caller's stream or a file
 * on disk) or as a series of rotated copies saved beside a source file. Each overload creates its
 * own ImagXpress instance, unlocks it with the four class constants, loads the image and wraps it
 * in a Processor. It may deskew, then rotates and saves with options taken from the loaded image's
 * format and compression. A step name is updated before each stage and passed into each
 * ClsExplicitException, and the outer catch turns these into the ClsException that callers
 * receive. The copy-generating overloads keep an untouched copy of the loaded page, rotate a fresh
 * copy for each output file and return the full paths they wrote.
 */
using System;
using System.Linq;
using Evreria.ServiceLogging;
using Evreria.Resources;
using Evreria.Exceptions;
using Evreria.Messages;
using System.Drawing;
using Accusoft.ImagXpressSdk;
using Evreria.Logging;
using LuraTech.PDF;
using System.IO;

namespace Evreria.IPSLib
{
    /// <summary>
    /// The class holds only constants, so every Execute overload builds and disposes its own SDK
    /// objects, and one instance can serve repeated calls.
    /// </summary>
    public class ClsRotate

    {
        #region Licensing
        /// <summary>
        /// These four values are passed, in this order, to UnlockRuntime on each new ImagXpress
        /// instance before any image is loaded.
        /// </summary>
        private const int cUnlockCode1 = 0;
        private const int cUnlockCode2 = 0;
        private const int cUnlockCode3 = 0;
        private const int cUnlockCode4 = 0;
        #endregion

        #region Constructor

        /// <summary>
        /// There is nothing to initialise, because the class keeps no instance fields.
        /// </summary>
        public ClsRotate()
        { }
        #endregion

        #region RotateImage
        /// <summary>
        /// Rotates the image in pMediumStream and writes the result back into that same stream,
        /// replacing its contents. The stream must be readable, writable and seekable, because it
        /// is rewound, read, truncated and written in that order.
        /// </summary>
        public void Execute(Stream pMediumStream, double pRotationAngle, Color pPadColor)
        {
            // vcsMethodName records the step in progress and is passed into each exception, so a
            // failure reports a step such as "Rotate" or "Save image" and not just the method.
            string vcsMethodName = "Start";

            try
            {
                #region parameter sanity checking
                // A null stream raises ClsExplicitException. The outer catch turns it into
                // ClsException, so callers see the same exception type here as for every other
                // failure.
                if (pMediumStream == null)
                {
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", new object[] { "pFileName" }), vcsMethodName);
                }
                #endregion

                vcsMethodName = "Licensing";

                // This instance is created outside the inner try but is still disposed in its
                // finally, together with the image and the processor built from it.
                ImagXpress vpImagXpress1 = new ImagXpress();
                vpImagXpress1.Licensing.UnlockRuntime(cUnlockCode1, cUnlockCode2, cUnlockCode3, cUnlockCode4);

                // Both start as null so the finally can tell which objects exist when loading
                // stops part way.
                ImageX vpiImage1 = null;
                Processor vpProcessor1 = null;

                try
                {
                    #region open source file

                    try
                    {
                        // Loading always starts from the beginning, whatever position the caller
                        // left. A stream that cannot seek throws here, and that error is reported
                        // as RotationFailed.
                        pMediumStream.Seek(0, SeekOrigin.Begin);

                        vcsMethodName = "Load image1";
                        // Of all the overloads, only this one turns on the SDK's debug output, at
                        // the library-error level.
                        vpImagXpress1.Debug = true;

                        vpImagXpress1.DebugErrorLevel = Accusoft.ImagXpressSdk.DebugErrorLevel.LibErr;
                        vpiImage1 = ImageX.FromStream(vpImagXpress1, pMediumStream);

                        vcsMethodName = "Create ImageX Processor";

                        // The processor is bound to vpiImage1, so rotating through it changes the
                        // very image that is saved below.
                        vpProcessor1 = new Processor(vpImagXpress1, vpiImage1);
                        // This is set before Rotate, so areas uncovered by a turn that is not a
                        // right angle are filled with the caller's color.
                        vpProcessor1.BackgroundColor = pPadColor;

                        try //try on image op
                        {
                            vcsMethodName = "Rotate";
                            // The angle is passed unchanged. The file-path overloads negate it, so
                            // the same value turns the image the opposite way there.
                            vpProcessor1.Rotate(pRotationAngle);
                        }

                        catch (Accusoft.ImagXpressSdk.ImagXpressException ex)
                        {
                            // SDK errors from the rotation are wrapped with the RotationFailed
                            // message, which carries the stream object and the angle, along with
                            // the step name.
                            throw new ClsExplicitException(ex, ClsIpsGlobal.GetMessage(enResource.RotationFailed, new object[] {pMediumStream,  pRotationAngle }), vcsMethodName);
                        }
                    }
                    catch (ClsExplicitException ex)
                    {
                        // An error already wrapped above is rethrown as it is, so the general
                        // catch below does not wrap it a second time.
                        throw ex;
                    }
                    catch (Exception ex)
                    {
                        // Any other failure while seeking, loading or creating the processor gets
                        // the same RotationFailed message, and vcsMethodName tells which of those
                        // steps failed.
                        throw new ClsExplicitException(ex, ClsIpsGlobal.GetMessage(enResource.RotationFailed, new object[] { pMediumStream, pRotationAngle }), vcsMethodName);
                    }
                    #endregion

                    #region save the file
                    try
                    {
                        vcsMethodName = "CreateSaveOptions";
                        SaveOptions vpiSaveOptions1 = new SaveOptions();
                        // The output keeps the format the image was loaded in, so a TIFF comes
                        // back as a TIFF and a JPEG as a JPEG.
                        vpiSaveOptions1.Format = vpiImage1.ImageXData.Format;
                        if (vpiImage1.ImageXData.Format == ImageXFormat.Tiff)
                        {
                            // The loaded TIFF compression is reused as it is, including none. The
                            // copy-generating overloads instead replace NONE with AUTO.
                            vpiSaveOptions1.Tiff.Compression = vpiImage1.ImageXData.Compression;
                            vpiSaveOptions1.Tiff.MultiPage = false; //only single page operation supported via this method
                        }

                        if (vpiImage1.ImageXData.Format == ImageXFormat.Jpeg)
                        {
                            // Each JPEG save uses the YOnly subsampling setting, whatever the
                            // source used.
                            vpiSaveOptions1.Jpeg.SubSampling = Accusoft.ImagXpressSdk.SubSampling.YOnly;
                        }

                        // Rewinds again, because the load left the position at the end, and empties
                        // the stream, so the save replaces the original bytes.
                        pMediumStream.Seek(0, SeekOrigin.Begin);
                        pMediumStream.SetLength(0);
                        vcsMethodName = "Save image";

                        // Writing starts at position 0 of the emptied stream. If this save fails,
                        // the stream has already been truncated, and the error is reported as
                        // SavingProcessedImageFailed.
                        vpiImage1.SaveStream(pMediumStream, vpiSaveOptions1);
                    }
                    catch (Exception ex)
                    {
                        // Any failure from building the options through to the save is reported
                        // with SavingProcessedImageFailed and the last step reached.
                        throw new ClsExplicitException(ex, ClsIpsGlobal.Rm.GetMessage("SavingProcessedImageFailed", new object[] { pMediumStream }), vcsMethodName);
                    }
                    #endregion
                }
                finally
                {
                    // Disposes the processor first, then the image, then the ImagXpress instance
                    // both were created from. This runs on success and on every exception raised
                    // inside the try.
                    if (vpProcessor1 != null)
                        vpProcessor1.Dispose();

                    if (vpiImage1 != null)
                        vpiImage1.Dispose();

                    if (vpImagXpress1 != null)
                        vpImagXpress1.Dispose();
                }
            }
            catch (ClsExplicitException ex)
            {
                // Explicit errors raised in this method become the ClsException callers receive,
                // with no further message added.
                throw (new ClsException(ex));
            }
            catch (Exception ex)
            {
                // Failures that were not already wrapped, such as one while creating or unlocking
                // the ImagXpress instance, are reported with the UnhandledException message and
                // the last step name.
                throw (new ClsException(ex, ClsIpsGlobal.Rm.GetMessage("UnhandledException"), vcsMethodName));
            }

        }

        /// <summary>
        /// Works like the three-argument stream overload, but can straighten the page before
        /// rotating. Unlike that overload, it leaves the SDK's debug output off.
        /// </summary>
        public void Execute(Stream pMediumStream, double pRotationAngle, Color pPadColor, bool pDeskew)
        {
            string vcsMethodName = "Start";

            try
            {
                #region parameter sanity checking
                if (pMediumStream == null)
                {
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", new object[] { "pFileName" }), vcsMethodName);
                }
                #endregion

                vcsMethodName = "Licensing";

                ImagXpress vpImagXpress1 = new ImagXpress();
                vpImagXpress1.Licensing.UnlockRuntime(cUnlockCode1, cUnlockCode2, cUnlockCode3, cUnlockCode4);

                ImageX vpiImage1 = null;
                Processor vpProcessor1 = null;

                try
                {
                    #region open source

                    try
                    {
                        // Rewinding here lets a caller pass in a stream it has just written,
                        // without resetting the position first.
                        pMediumStream.Seek(0, SeekOrigin.Begin);
                        vcsMethodName = "Load image2";

                        vpiImage1 = ImageX.FromStream(vpImagXpress1, pMediumStream);
                        vcsMethodName = "Create ImageX Processor";

                        vpProcessor1 = new Processor(vpImagXpress1, vpiImage1);
                        vpProcessor1.BackgroundColor = pPadColor;
                        try  //try on image op
                        {
                            // Deskew runs before Rotate, so the requested angle applies to the
                            // straightened page. Both calls share one SDK catch, and the step name
                            // shows which of the two failed.
                            if (pDeskew)
                            {
                                vcsMethodName = "Deskew";
                                vpProcessor1.Deskew();
                            }
                            vcsMethodName = "Rotate";
                            // As in the other stream overload, the angle is not negated.
                            vpProcessor1.Rotate(pRotationAngle);
                        }
                        catch (Accusoft.ImagXpressSdk.ImagXpressException ex)
                        {
                            throw new ClsExplicitException(ex, ClsIpsGlobal.GetMessage(enResource.RotationFailed, new object[] { pMediumStream, pRotationAngle }), vcsMethodName);
                        }
                    }
                    catch (ClsExplicitException ex)
                    {
                        // This rethrow keeps errors from the deskew or rotation from being wrapped
                        // twice.
                        throw ex;
                    }
                    catch (Exception ex)
                    {
                        throw new ClsExplicitException(ex, ClsIpsGlobal.GetMessage(enResource.RotationFailed, new object[] { pMediumStream, pRotationAngle }), vcsMethodName);
                    }
                    #endregion

                    #region save the file
                    try
                    {
                        vcsMethodName = "CreateSaveOptions";
                        SaveOptions vpiSaveOptions1 = new SaveOptions();
                        // The save options follow the same rules as the first stream overload:
                        // same format, TIFF compression kept as loaded, JPEG with YOnly
                        // subsampling.
                        vpiSaveOptions1.Format = vpiImage1.ImageXData.Format;
                        if (vpiImage1.ImageXData.Format == ImageXFormat.Tiff)
                        {
                            vpiSaveOptions1.Tiff.Compression = vpiImage1.ImageXData.Compression;
                            vpiSaveOptions1.Tiff.MultiPage = false; //only single page operation supported via this method
                        }

                        if (vpiImage1.ImageXData.Format == ImageXFormat.Jpeg)
                        {
                            vpiSaveOptions1.Jpeg.SubSampling = Accusoft.ImagXpressSdk.SubSampling.YOnly;
                        }

                        // The stream is rewound and emptied before saving, so the rotated bytes
                        // replace the loaded ones instead of being appended after them.
                        pMediumStream.Seek(0, SeekOrigin.Begin);
                        pMediumStream.SetLength(0);
                        vcsMethodName = "Save image";
                        vpiImage1.SaveStream(pMediumStream, vpiSaveOptions1);
                    }
                    catch (Exception ex)
                    {
                        throw new ClsExplicitException(ex, ClsIpsGlobal.Rm.GetMessage("SavingProcessedImageFailed", new object[] { pMediumStream }), vcsMethodName);
                    }
                    #endregion
                }
                finally
                {
                    // The finally releases the processor, the image and the SDK instance in that
                    // order, whether or not loading or saving failed.
                    if (vpProcessor1 != null)
                        vpProcessor1.Dispose();

                    if (vpiImage1 != null)
                        vpiImage1.Dispose();

                    if (vpImagXpress1 != null)
                        vpImagXpress1.Dispose();
                }
            }
            catch (ClsExplicitException ex)
            {
                throw (new ClsException(ex));
            }
            catch (Exception ex)
            {
                // Errors outside the inner blocks, such as during licensing, are reported with the
                // UnhandledException message.
                throw (new ClsException(ex, ClsIpsGlobal.Rm.GetMessage("UnhandledException"), vcsMethodName));
            }

        }
        #endregion

        #region Generate Images to identify OCR results

        /// <summary>Generate rotated image in OCX supported file formats</summary>
        /// <param name="pFileName">Full path and file name of original image file</param>
        /// <param name="pCount">Number of images desired</param>
        /// <param name="pRotation">Number of degrees to increment rotation by.  This value can be changed with each iteration when pUseAutoIncrement param = true</param>
        /// <param name="pUseAutoIncrement">Default value is false</param>
        /// <returns>Array of fully qualified file names</returns>
        /// <see cref="Accusoft.ImagXpressSdk.ImageXFormat"/>
        /// <example>{FullPath}/{OriginalFileName_{iteration}_{degrees}.{extension}}</example>
        public string[] Execute(
              string pFileName
            , Stream pMediumStream
            , int pCount
            , double pRotation
            , bool pUseAutoIncrement
            , string pMediumName
            , string pMediumFormatName
            , ClsLogManager2 pLogMgr
            , ClsEvreriaContext pEvreriaContext)
        {
            //Initial Step logging
            string vcsMethodName = "Start";

            //set up the ImagXpress Environment.
            ImagXpress vpImagXpress1 = null;
            ImageX vpiImage1 = null;
            Processor vpProcessor1 = null;
            // vcResults gets one entry per copy written, each holding the full path of that copy.
            string[] vcResults;
            double vcRotation;
            int i;
            string vcNewFile;
            SaveOptions vpiSaveOptions1;

            #region try...catch
            try
            {
                #region parameter sanity checking
                // Only the stream is checked. pFileName is used just to build output names, so a
                // null there makes GetFullPath throw later, and that is reported as MethodFailed.
                if (pMediumStream == null)
                {
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", new object[] { "pFileName" }), vcsMethodName, pEvreriaContext);
                }
                #endregion

                vcsMethodName = "Licensing";
                vpImagXpress1 = new ImagXpress();
                vpImagXpress1.Licensing.UnlockRuntime(cUnlockCode1, cUnlockCode2, cUnlockCode3, cUnlockCode4);

                #region read source file

                vpiImage1 = new ImageX(vpImagXpress1);
                vpProcessor1 = new Processor(vpImagXpress1);

                // Rewinds so the page is read from the start of the stream, whatever position the
                // caller left.
                pMediumStream.Seek(0, SeekOrigin.Begin);

                vcsMethodName = "Load page";

                vpiImage1 = Accusoft.ImagXpressSdk.ImageX.FromStream(vpImagXpress1, pMediumStream);
                vpProcessor1 = new Processor(vpImagXpress1, vpiImage1);
                
                #endregion

                // There is one slot per requested copy. A pCount of zero gives an empty array and
                // writes no files, and a negative pCount throws here, which is reported as
                // MethodFailed.
                vcResults = new string[pCount];
                vcRotation = 0;
                // vpiOriginal is a separate copy of the loaded page that every iteration copies
                // from again, so no rotation builds on an earlier one.
                ImageX vpiOriginal = vpiImage1.Copy();

                for (i = 0; i < pCount; i++)
                {
                    // With auto-increment, each copy turns pRotation degrees further than the last
                    // and wraps to 0 once the total passes 360. For pRotation 90 and pCount 6 the
                    // angles are 90, 180, 270, 360, 0 and 90. Without auto-increment, every copy
                    // uses pRotation.
                    if (pUseAutoIncrement)
                    {
                        vcRotation = vcRotation + pRotation;
                        if (vcRotation > 360) vcRotation = 0;
                    }
                    else vcRotation = pRotation;

                    // The name adds the index and the angle to the full source path, keeping the
                    // source's own extension. "C:\scan\page.tif" with i = 2 and angle 45 gives
                    // "C:\scan\page.tif_2_45" before an extension is added below. The angle is
                    // formatted with the current culture, so 22.5 may appear as "22,5".
                    vcNewFile = System.IO.Path.GetFullPath(pFileName) + "_" + i + "_" + vcRotation + "";

                    vcsMethodName = "Rotate";

                    // Each copy is turned from the page as loaded, by the angle its name carries.
                    vpiImage1.Dispose();
                    vpiImage1 = vpiOriginal.Copy();
                    // Attaching the fresh copy to the processor makes the following Rotate and
                    // Resize act on it and not on the image just disposed.
                    vpProcessor1.Image = vpiImage1;
                    vpProcessor1.Rotate(vcRotation);

                    vpProcessor1.Resize(new System.Drawing.Size(vpiImage1.ImageXData.Width, vpiImage1.ImageXData.Height), Accusoft.ImagXpressSdk.ResizeType.StandardResize);

                    // New options are built for every copy, so no setting carries over from one
                    // iteration to the next.
                    vpiSaveOptions1 = new SaveOptions();

                    try
                    {
                        // If the format reads as neither TIFF nor JPEG and nothing throws, no
                        // extension is added and the copy is saved under the bare name in its
                        // loaded format.
                        vpiSaveOptions1.Format = vpiImage1.ImageXData.Format;

                        //If the file is a Tiff, defile if it is MultiPage then save as a Tiff.  
                        //If the file is a jpeg then save as a jpeg.
                        if (vpiImage1.ImageXData.Format == ImageXFormat.Tiff)
                        {
                            vcNewFile = vcNewFile + ".tif";
                            // A TIFF loaded without compression is saved with AUTO, leaving the
                            // choice to the SDK. Any other compression is kept.
                            if (vpiImage1.ImageXData.Compression == Accusoft.ImagXpressSdk.Compression.NONE)
                                vpiSaveOptions1.Tiff.Compression = Accusoft.ImagXpressSdk.Compression.AUTO;
                            else vpiSaveOptions1.Tiff.Compression = vpiImage1.ImageXData.Compression;
                            vpiSaveOptions1.Tiff.MultiPage = false; //only single page operation supported via this method
                        }

                        if (vpiImage1.ImageXData.Format == ImageXFormat.Jpeg)
                        {
                            vcNewFile = vcNewFile + ".jpg";
                            vpiSaveOptions1.Jpeg.SubSampling = Accusoft.ImagXpressSdk.SubSampling.YOnly;
                        }
                    }
                    catch (Exception)
                    {//unrecognized file format.  infer from initial medium design characteristics.

                        // From here on, any error is reported under this step name, so a failed
                        // fallback is easy to tell apart from a failed rotation or save.
                        vcsMethodName = "set filetype from medium";

                        // When the loaded format cannot be used, the caller's medium format name
                        // decides. Only "TIFF" and "JPEG", matched exactly and case-sensitively,
                        // are accepted; any other value, an empty string or null throws
                        // ErrImgFormat.
                        if (!string.IsNullOrEmpty(pMediumFormatName))
                        {
                            //map known format values
                            switch (pMediumFormatName)
                            {
                                case "TIFF":
                                    //If the file is a Tiff, defile if it is MultiPage then save as a Tiff.  
                                    //If the file is a jpeg then save as a jpeg.
                                    vcNewFile = vcNewFile + ".tif";
                                    if (vpiImage1.ImageXData.Compression == Accusoft.ImagXpressSdk.Compression.NONE)
                                        vpiSaveOptions1.Tiff.Compression = Accusoft.ImagXpressSdk.Compression.AUTO;
                                    else vpiSaveOptions1.Tiff.Compression = vpiImage1.ImageXData.Compression;
                                    vpiSaveOptions1.Tiff.MultiPage = false; //only single page operation supported via this method
                                    // The fallback is logged as a WrnImgFormat context entry that
                                    // names the medium, the format ImagXpress reported and the
                                    // format used. A null pLogMgr skips only the logging, not the
                                    // save.
                                    if (pLogMgr != null)
                                    {
                                        pLogMgr.Log(
                                              new ClsMessage(ClsIpsGlobal.Rm.GetMessage("WrnImgFormat", new object[] { pMediumName, vpiImage1.ImageXData.Format.ToString(), pMediumFormatName }), vcsMethodName, pEvreriaContext)
                                            , ClsLogging.enEntryTyp.Context, 0);
                                    }
                                    break;
                                case "JPEG":
                                    vcNewFile = vcNewFile + ".jpg";
                                    vpiSaveOptions1.Jpeg.SubSampling = Accusoft.ImagXpressSdk.SubSampling.YOnly;
                                    if (pLogMgr != null)
                                    {
                                        pLogMgr.Log(
                                              new ClsMessage(ClsIpsGlobal.Rm.GetMessage("WrnImgFormat", new object[] { pMediumName, vpiImage1.ImageXData.Format.ToString(), pMediumFormatName }), vcsMethodName, pEvreriaContext)
                                            , ClsLogging.enEntryTyp.Context, 0);
                                    }
                                    break;
                                default:
                                    // This exception leaves the loop and ends the whole call.
                                    // Copies already saved in earlier iterations stay on disk, and
                                    // no array is returned.
                                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("ErrImgFormat",
                                                                                              new object[] { vpiImage1.ImageXData.Format.ToString() }),
                                                                   vcsMethodName, pEvreriaContext);
                            }

                        }
                        else
                        {
                            throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("ErrImgFormat",
                                                                                           new object[] { vpiImage1.ImageXData.Format.ToString() }),
                                vcsMethodName, pEvreriaContext);
                        }
                    }

                    pMediumStream.Seek(0, SeekOrigin.Begin);

                    vcsMethodName = "Save image";
                    // Each copy goes to its own file next to the source, and the input stream is
                    // not written to.
                    vpiImage1.Save(vcNewFile, vpiSaveOptions1);

                    // Slot i holds the path of the i-th copy, in the order the angles were
                    // applied.
                    vcResults[i] = vcNewFile;
                }
                // After the loop, the master copy, the processor, the current image and the SDK
                // instance are released before the paths are returned.
                vpiOriginal.Dispose();
                //Dispose the resources.
                if (vpProcessor1 != null)
                    vpProcessor1.Dispose();

                if (vpiImage1 != null)
                    vpiImage1.Dispose();

                if (vpImagXpress1 != null)
                    vpImagXpress1.Dispose();

                // Every slot is filled once the loop completes, because any failure throws before
                // reaching this return.
                return vcResults;
            }
            catch (ClsExplicitException crExp)
            {
                // Explicit errors, such as a null stream or an unusable format, become
                // ClsException with no added message.
                throw (new ClsException(crExp));
            }
            catch (ClsException crExp)
            {
                // An existing ClsException is wrapped again with MethodFailed, which names this
                // method and the step that failed.
                throw (new ClsException(crExp, ClsIpsGlobal.Rm.GetMessage("MethodFailed", new object[] { "IPSLib.ClsRotate.Execute" }), vcsMethodName, pEvreriaContext));
            }
            catch (Exception crExp)
            {
                // Any other error, including SDK failures during rotation or saving, gets the same
                // MethodFailed wrapper and step name.
                throw (new ClsException(crExp, ClsIpsGlobal.Rm.GetMessage("MethodFailed", new object[] { "IPSLib.ClsRotate.Execute" }), vcsMethodName, pEvreriaContext));
            }
            #endregion


        }



        /// <summary>
        /// Makes the same series of rotated copies as the stream overload above, but reads the page
        /// straight from pFileName. The source file is left unchanged, because every copy is saved
        /// under a new name.
        /// </summary>
        public string[] Execute(
              string pFileName
            , int pCount
            , double pRotation
            , bool pUseAutoIncrement
            , string pMediumName
            , string pMediumFormatName
            , ClsLogManager2 pLogMgr
            , ClsEvreriaContext pEvreriaContext)
        {
            //Initial Step logging
            string vcsMethodName = "Start";

            //set up the ImagXpress Environment.
            ImagXpress vpImagXpress1 = null;
            ImageX vpiImage1 = null;
            Processor vpProcessor1 = null;
            string[] vcResults;
            double vcRotation;
            int i;
            string vcNewFile;
            SaveOptions vpiSaveOptions1;

            #region try...catch
            try
            {
                #region parameter sanity checking
                // A null file name is caught here, before any SDK object is created.
                if (pFileName == null)
                {
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", new object[] { "pFileName" }), vcsMethodName, pEvreriaContext);
                }
                #endregion

                vcsMethodName = "Licensing";
                vpImagXpress1 = new ImagXpress();
                vpImagXpress1.Licensing.UnlockRuntime(cUnlockCode1, cUnlockCode2, cUnlockCode3, cUnlockCode4);

                vpiImage1 = new ImageX(vpImagXpress1);
                vpProcessor1 = new Processor(vpImagXpress1);

                vcsMethodName = "Load page";

                // The page is read from disk, so no stream position is involved. A missing or
                // unreadable file throws here and is reported as MethodFailed with the step "Load
                // page".
                vpiImage1 = Accusoft.ImagXpressSdk.ImageX.FromFile(vpImagXpress1, pFileName);
                vpProcessor1 = new Processor(vpImagXpress1, vpiImage1);

                // As in the stream overload, pCount sets both the array size and the number of
                // iterations.
                vcResults = new string[pCount];
                vcRotation = 0;
                // This untouched master copy is what each iteration starts from, so every angle is
                // measured from the page as loaded.
                ImageX vpiOriginal = vpiImage1.Copy();

                for (i = 0; i < pCount; i++)
                {
                    // With pRotation 120 and auto-increment, four copies use 120, 240, 360 and 0
                    // degrees, because 480 exceeds 360 and resets to 0.
                    if (pUseAutoIncrement)
                    {
                        vcRotation = vcRotation + pRotation;
                        if (vcRotation > 360) vcRotation = 0;
                    }
                    else vcRotation = pRotation;

                    // For a source "page.jpg" at index 0 and angle 15, the copy becomes the full
                    // path of page.jpg followed by "_0_15", and then ".jpg" is added below.
                    vcNewFile = System.IO.Path.GetFullPath(pFileName) + "_" + i + "_" + vcRotation + "";

                    vcsMethodName = "Rotate";

                    // Each copy is turned from the page as loaded, by the angle its name carries.
                    vpiImage1.Dispose();
                    vpiImage1 = vpiOriginal.Copy();
                    // The processor is rebound to each fresh copy before rotating, which keeps
                    // earlier copies from affecting later ones.
                    vpProcessor1.Image = vpiImage1;
                    vpProcessor1.Rotate(vcRotation);

                    vpProcessor1.Resize(new System.Drawing.Size(vpiImage1.ImageXData.Width, vpiImage1.ImageXData.Height), Accusoft.ImagXpressSdk.ResizeType.StandardResize);

                    vpiSaveOptions1 = new SaveOptions();

                    try
                    {
                        vpiSaveOptions1.Format = vpiImage1.ImageXData.Format;

                        //If the file is a Tiff, defile if it is MultiPage then save as a Tiff.  
                        //If the file is a jpeg then save as a jpeg.
                        if (vpiImage1.ImageXData.Format == ImageXFormat.Tiff)
                        {
                            vcNewFile = vcNewFile + ".tif";
                            // An uncompressed TIFF is saved with AUTO compression, and any other
                            // compression is kept as loaded.
                            if (vpiImage1.ImageXData.Compression == Accusoft.ImagXpressSdk.Compression.NONE)
                                vpiSaveOptions1.Tiff.Compression = Accusoft.ImagXpressSdk.Compression.AUTO;
                            else vpiSaveOptions1.Tiff.Compression = vpiImage1.ImageXData.Compression;
                            vpiSaveOptions1.Tiff.MultiPage = false; //only single page operation supported via this method
                        }

                        if (vpiImage1.ImageXData.Format == ImageXFormat.Jpeg)
                        {
                            vcNewFile = vcNewFile + ".jpg";
                            vpiSaveOptions1.Jpeg.SubSampling = Accusoft.ImagXpressSdk.SubSampling.YOnly;
                        }
                    }
                    catch (Exception)
                    {    
                        //unrecognized file format.  infer from initial medium design characteristics.
                           
                        vcsMethodName = "set filetype from medium";

                        // If the loaded format is unusable, only an exact "TIFF" or "JPEG" in
                        // pMediumFormatName lets the copy be saved. Anything else stops the call
                        // with ErrImgFormat.
                        if (!string.IsNullOrEmpty(pMediumFormatName))
                        {
                            //map known format values
                            switch (pMediumFormatName)
                            {
                                case "TIFF":
                                    //If the file is a Tiff, defile if it is MultiPage then save as a Tiff.  
                                    //If the file is a jpeg then save as a jpeg.
                                    vcNewFile = vcNewFile + ".tif";
                                    if (vpiImage1.ImageXData.Compression == Accusoft.ImagXpressSdk.Compression.NONE)
                                        vpiSaveOptions1.Tiff.Compression = Accusoft.ImagXpressSdk.Compression.AUTO;
                                    else vpiSaveOptions1.Tiff.Compression = vpiImage1.ImageXData.Compression;
                                    vpiSaveOptions1.Tiff.MultiPage = false; //only single page operation supported via this method
                                    // This logs a warning that the medium's format name was used
                                    // instead of the detected one, but only when a log manager was
                                    // given.
                                    if (pLogMgr != null)
                                    {
                                        pLogMgr.Log(
                                              new ClsMessage(ClsIpsGlobal.Rm.GetMessage("WrnImgFormat", new object[] { pMediumName, vpiImage1.ImageXData.Format.ToString(), pMediumFormatName }), vcsMethodName, pEvreriaContext)
                                            , ClsLogging.enEntryTyp.Context, 0);
                                    }
                                    break;
                                case "JPEG":
                                    vcNewFile = vcNewFile + ".jpg";
                                    vpiSaveOptions1.Jpeg.SubSampling = Accusoft.ImagXpressSdk.SubSampling.YOnly;
                                    if (pLogMgr != null)
                                    {
                                        pLogMgr.Log(
                                              new ClsMessage(ClsIpsGlobal.Rm.GetMessage("WrnImgFormat", new object[] { pMediumName, vpiImage1.ImageXData.Format.ToString(), pMediumFormatName }), vcsMethodName, pEvreriaContext)
                                            , ClsLogging.enEntryTyp.Context, 0);
                                    }
                                    break;
                                default:
                                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("ErrImgFormat",
                                                                                              new object[] { vpiImage1.ImageXData.Format.ToString() }),
                                                                   vcsMethodName, pEvreriaContext);
                            }

                        }
                        else
                        {
                            // With no medium format name to fall back on, the call stops, and
                            // copies saved earlier remain on disk.
                            throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("ErrImgFormat",
                                                                                           new object[] { vpiImage1.ImageXData.Format.ToString() }),
                                                            vcsMethodName, pEvreriaContext);
                        }
                    }

                    vcsMethodName = "Save image";
                    // Saves the copy to its own new path, and that path is recorded only after the
                    // save succeeds.
                    vpiImage1.Save(vcNewFile, vpiSaveOptions1);
                    vcResults[i] = vcNewFile;
                }
                vpiOriginal.Dispose();
                //Dispose the resources.
                if (vpProcessor1 != null)
                    vpProcessor1.Dispose();

                if (vpiImage1 != null)
                    vpiImage1.Dispose();

                if (vpImagXpress1 != null)
                    vpImagXpress1.Dispose();

                return vcResults;
            }
            catch (ClsExplicitException crExp)
            {
                // Explicit errors from this method reach callers as ClsException with no added
                // message.
                throw (new ClsException(crExp));
            }
            catch (ClsException crExp)
            {
                throw (new ClsException(crExp, ClsIpsGlobal.Rm.GetMessage("MethodFailed", new object[] { "IPSLib.ClsRotate.Execute" }), vcsMethodName, pEvreriaContext));
            }
            catch (Exception crExp)
            {
                // Other failures are wrapped with MethodFailed, the step reached and the context.
                throw (new ClsException(crExp, ClsIpsGlobal.Rm.GetMessage("MethodFailed", new object[] { "IPSLib.ClsRotate.Execute" }), vcsMethodName, pEvreriaContext));
            }
            #endregion


        }


        #endregion

        #region Generate Images to identify OCR results

        /// <summary>Generate rotated image in OCX supported file formats</summary>
        /// <param name="pFileName">Full path and file name of original image file</param>
        /// <param name="pRotationAngle">rotation factor - i.e.  -15, 15, 25 45</param>
        /// <param name="pPadColor">Pad color.  Use white as default.  Color.White</param>
        /// <see cref="Accusoft.ImagXpressSdk.ImageXFormat"/>
        public void Execute(string pFileName, double pRotationAngle, Color pPadColor)
        {

            // Rotates the image at pFileName and saves the result over that same path. The angle
            // is negated before rotating, and the pad color fills the uncovered corners as in the
            // stream overloads.
            string vcsMethodName = "Start";

            try
            {
                #region parameter sanity checking
                if (pFileName == null)
                {
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", new object[] { "pFileName" }), vcsMethodName);
                }
                #endregion

                vcsMethodName = "Licensing";
                ImagXpress vpImagXpress1 = new ImagXpress();
                vpImagXpress1.Licensing.UnlockRuntime(cUnlockCode1, cUnlockCode2, cUnlockCode3, cUnlockCode4);

                ImageX vpiImage1 = null;
                Processor vpProcessor1 = null;

                try
                {
                    #region open source file

                    try
                    {
                        vcsMethodName = "Load image3";
                        // The page is loaded from disk, and nothing is written back until the
                        // rotation has succeeded.
                        vpiImage1 = ImageX.FromFile(vpImagXpress1, pFileName);
                        vcsMethodName = "Create ImageX Processor";

                        vpProcessor1 = new Processor(vpImagXpress1, vpiImage1);
                        vpProcessor1.BackgroundColor = pPadColor;

                        try //try on image op
                        {
                            vcsMethodName = "Rotate";
                            // The sign is flipped, so a pRotationAngle of 15 is passed as -15, the
                            // opposite of what the stream overloads pass for the same value.
                            vpProcessor1.Rotate(pRotationAngle * -1);
                        }

                        catch (Accusoft.ImagXpressSdk.ImagXpressException ex)
                        {
                            // The error message carries the file name and the angle the caller
                            // gave, not the negated value.
                            throw new ClsExplicitException(ex, ClsIpsGlobal.GetMessage(enResource.RotationFailed, new object[] { pFileName, pRotationAngle }), vcsMethodName);
                        }

                    }
                    catch (ClsExplicitException ex)
                    {
                        throw ex;
                    }
                    catch (Exception ex)
                    {
                        throw new ClsExplicitException(ex, ClsIpsGlobal.GetMessage(enResource.RotationFailed, new object[] { pFileName, pRotationAngle }), vcsMethodName);
                    }
                    #endregion

                    #region save the file
                    try
                    {
                        vcsMethodName = "CreateSaveOptions";
                        SaveOptions vpiSaveOptions1 = new SaveOptions();
                        vpiSaveOptions1.Format = vpiImage1.ImageXData.Format;
                        if (vpiImage1.ImageXData.Format == ImageXFormat.Tiff)
                        {
                            // The loaded TIFF compression is kept, including none, exactly as in
                            // the stream overloads.
                            vpiSaveOptions1.Tiff.Compression = vpiImage1.ImageXData.Compression;
                            vpiSaveOptions1.Tiff.MultiPage = false; //only single page operation supported via this method
                        }

                        if (vpiImage1.ImageXData.Format == ImageXFormat.Jpeg)
                        {
                            vpiSaveOptions1.Jpeg.SubSampling = Accusoft.ImagXpressSdk.SubSampling.YOnly;
                        }


                        vcsMethodName = "Save image";
                        // Saves over the source path, so the original file is replaced by the
                        // rotated image. A failed save is reported as SavingProcessedImageFailed
                        // with the file name.
                        vpiImage1.Save(pFileName, vpiSaveOptions1);
                    }
                    catch (Exception ex)
                    {
                        throw new ClsExplicitException(ex, ClsIpsGlobal.Rm.GetMessage("SavingProcessedImageFailed", new object[] { pFileName }), vcsMethodName);
                    }
                    #endregion
                }
                finally
                {
                    // The finally releases the processor, the image and the SDK instance whether
                    // the load, the rotation or the save failed.
                    if (vpProcessor1 != null)
                        vpProcessor1.Dispose();

                    if (vpiImage1 != null)
                        vpiImage1.Dispose();

                    if (vpImagXpress1 != null)
                        vpImagXpress1.Dispose();
                }
            }
            catch (ClsExplicitException ex)
            {
                throw (new ClsException(ex));
            }
            catch (Exception ex)
            {
                // Failures outside the inner blocks, such as during licensing, are reported with
                // UnhandledException and the last step name.
                throw (new ClsException(ex, ClsIpsGlobal.Rm.GetMessage("UnhandledException"), vcsMethodName));
            }

        }

        public void Execute(string pFileName, double pRotationAngle, Color pPadColor, bool pDeskew)
        {

            // Works like the file overload above, but can deskew the page before the negated
            // rotation, and it also overwrites pFileName.
            string vcsMethodName = "Start";

            try
            {
                #region parameter sanity checking
                if (pFileName == null)
                {
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", new object[] { "pFileName" }), vcsMethodName);
                }
                #endregion

                vcsMethodName = "Licensing";
                ImagXpress vpImagXpress1 = new ImagXpress();
                vpImagXpress1.Licensing.UnlockRuntime(cUnlockCode1, cUnlockCode2, cUnlockCode3, cUnlockCode4);

                ImageX vpiImage1 = null;
                Processor vpProcessor1 = null;

                try
                {
                    #region open source file

                    try
                    {
                        vcsMethodName = "Load image4";
                        // A missing or unreadable file fails here with step "Load image4" and is
                        // reported as RotationFailed.
                        vpiImage1 = ImageX.FromFile(vpImagXpress1, pFileName);
                        vcsMethodName = "Create ImageX Processor";

                        vpProcessor1 = new Processor(vpImagXpress1, vpiImage1);
                        vpProcessor1.BackgroundColor = pPadColor;

                        try //try on image op
                        {
                            // Deskewing first means the negated angle is applied to the
                            // straightened page, not the skewed one.
                            if (pDeskew)
                            {
                                vcsMethodName = "Deskew";
                                vpProcessor1.Deskew();
                            }
                            vcsMethodName = "Rotate";
                            // The sign is flipped as in the three-argument file overload, so a
                            // pRotationAngle of -15 rotates by 15.
                            vpProcessor1.Rotate(pRotationAngle * -1);
                        }

                        catch (Accusoft.ImagXpressSdk.ImagXpressException ex)
                        {
                            throw new ClsExplicitException(ex, ClsIpsGlobal.GetMessage(enResource.RotationFailed, new object[] { pFileName, pRotationAngle }), vcsMethodName);
                        }

                    }
                    catch (ClsExplicitException ex)
                    {
                        throw ex;
                    }
                    catch (Exception ex)
                    {
                        throw new ClsExplicitException(ex, ClsIpsGlobal.GetMessage(enResource.RotationFailed, new object[] { pFileName, pRotationAngle }), vcsMethodName);
                    }
                    #endregion

                    #region save the file
                    try
                    {
                        vcsMethodName = "CreateSaveOptions";
                        SaveOptions vpiSaveOptions1 = new SaveOptions();
                        vpiSaveOptions1.Format = vpiImage1.ImageXData.Format;
                        if (vpiImage1.ImageXData.Format == ImageXFormat.Tiff)
                        {
                            vpiSaveOptions1.Tiff.Compression = vpiImage1.ImageXData.Compression;
                            vpiSaveOptions1.Tiff.MultiPage = false; //only single page operation supported via this method
                        }

                        if (vpiImage1.ImageXData.Format == ImageXFormat.Jpeg)
                        {
                            vpiSaveOptions1.Jpeg.SubSampling = Accusoft.ImagXpressSdk.SubSampling.YOnly;
                        }

                        vcsMethodName = "Save image";
                        // Overwrites the source file with the deskewed and rotated result.
                        vpiImage1.Save(pFileName, vpiSaveOptions1);
                    }
                    catch (Exception ex)
                    {
                        throw new ClsExplicitException(ex, ClsIpsGlobal.Rm.GetMessage("SavingProcessedImageFailed", new object[] { pFileName }), vcsMethodName);
                    }
                    #endregion
                }
                finally
                {
                    // The finally disposes the processor, the image and the SDK instance in
                    // reverse order of creation, whether or not an earlier step failed.
                    if (vpProcessor1 != null)
                        vpProcessor1.Dispose();

                    if (vpiImage1 != null)
                        vpiImage1.Dispose();

                    if (vpImagXpress1 != null)
                        vpImagXpress1.Dispose();
                }
            }
            catch (ClsExplicitException ex)
            {
                throw (new ClsException(ex));
            }
            catch (Exception ex)
            {
                throw (new ClsException(ex, ClsIpsGlobal.Rm.GetMessage("UnhandledException"), vcsMethodName));
            }

        }
        #endregion

    }



}
