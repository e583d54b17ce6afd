/*
 * Turns a raster image into a black-and-white one with the ImagXpress Binarize filter and writes
 * the result back over its source, which is either a stream or a file on disk. Both overloads
 * follow the same sequence: unlock the runtime, load the image, map the mode and blur strings onto
 * SDK enums, then binarize once, or page by page for a TIFF with more than one page. Each saved
 * result keeps the format and compression of the loaded image. A step label is updated as work
 * proceeds and carried into every wrapped exception, and the three SDK objects are disposed before
 * the method returns.
 */
using System;
using System.IO;
using Accusoft.ImagXpressSdk;
using Evreria.Exceptions;
using Evreria.Resources;


namespace Evreria.IPSLib
{
	/// <summary>Methods for process for conversion of images into other formats</summary>
	public class ClsBinarize
    {
        //ImagXpress runtime unlock codes (placeholders)
        private const int UnlockKey1 = 0;
        /// <summary>
        /// The four values are passed in this order to UnlockRuntime in both overloads, before any
        /// image is loaded.
        /// </summary>
        private const int UnlockKey2 = 0;
        private const int UnlockKey3 = 0;
        private const int UnlockKey4 = 0;

        /// <summary>
        /// Method for binarize a image (ImagXpress)
        /// </summary>
        /// <param name="pMediumStream"></param>
        /// <param name="pBinarizeMode"></param>
        /// <param name="pLowThreshold"></param>
        /// <param name="pHighTrashhold"></param>
        /// <param name="pGridPitch"></param>
        /// <param name="pGridAngle"></param>
        /// <param name="pEccentricity"></param>
        /// <param name="pLceFactor"></param>
        /// <param name="pBlur"></param>
        public void ExecuteBinarize(Stream pMediumStream, string pBinarizeMode, int pLowThreshold, int pHighTrashhold, int pGridPitch, int pGridAngle, int pEccentricity, int pLceFactor, string pBlur)
        {
            //local variables
            string LocalCurrentMethod = "Start";
            // Declared outside the try so the finally block can reach whatever was created before
            // a failure; each stays null until its creation step has succeeded.
            ImagXpress _objImagXpress = null;
            ImageX _objImageX = null;
            Processor _objImageProcessor = null;

            try
            {
                //Param check
                if (pMediumStream == null)
                {
                    // Raised as ClsExplicitException so the outer handler wraps it without adding
                    // the generic MethodFailed text.
                    throw (new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pFileName"), LocalCurrentMethod));
                }

                // The label is changed before each step so a wrapped exception names the step that
                // was running, e.g. "Load image" if FromStream fails.
                LocalCurrentMethod = "Licensing";
                //create new ImagingXpress Object and licensing
                _objImagXpress = new ImagXpress();
                // Unlocking comes before loading and processing, and the image and processor below
                // are both created with this ImagXpress instance.
                _objImagXpress.Licensing.UnlockRuntime(UnlockKey1, UnlockKey2, UnlockKey3, UnlockKey4);

                // Rewinds so loading starts at the first byte, whatever position the caller left
                // the stream at.
                pMediumStream.Seek(0, SeekOrigin.Begin);
                LocalCurrentMethod = "Load image";
                //create new ImageX Object and load image (from stream)
                _objImageX = ImageX.FromStream(_objImagXpress, pMediumStream);
                LocalCurrentMethod = "Create ImageX Processor";
                //create a new processor object
                _objImageProcessor = new Processor(_objImagXpress, _objImageX);

                //set binarizemode for processing
                BinarizeMode _bm = 0;
                // Matching is case-insensitive through ToUpper, so "quicktext" selects QuickText;
                // any other text leaves _bm at the enum's zero value, and a null string throws
                // here and ends in the generic catch with the "Create ImageX Processor" label.
                switch (pBinarizeMode.ToUpper())
                {
                    case "QUICKTEXT":
                        _bm = BinarizeMode.QuickText;
                        break;
                    case "PHOTOHALFTONE":
                        _bm = BinarizeMode.PhotoHalftone;
                        break;
                }

                BinarizeBlur _binarizeBlur = 0;
                // Same mapping for the blur: "gaussian" becomes Gaussian, and unknown text keeps
                // the zero value.
                switch (pBlur.ToUpper())
                {
                    case "NONE":
                        _binarizeBlur = BinarizeBlur.None;
                        break;
                    case "GAUSSIAN":
                        _binarizeBlur = BinarizeBlur.Gaussian;
                        break;
                    case "SMART":
                        _binarizeBlur = BinarizeBlur.Smart;
                        break;
                }

                bool _fMuliPage = false;

                // Only a TIFF with two or more pages goes through the page loop; a one-page TIFF
                // or any other format takes the single-image branch.
                if ((_objImageX.ImageXData.Format == ImageXFormat.Tiff) && (_objImageX.PageCount > 1))
                    _fMuliPage = true;

                if (_fMuliPage)
                {
                    #region Multipage
                    LocalCurrentMethod = "CreateSaveOptionsForMultiTiff";
                    // The options copy the loaded image's format and compression, so the rewritten
                    // pages are stored the same way as the input, with MultiPage set so the output
                    // can hold several pages.
                    SaveOptions _so = new SaveOptions();
                    _so.Format = _objImageX.ImageXData.Format;
                    _so.Tiff.Compression = _objImageX.ImageXData.Compression;
                    _so.Tiff.MultiPage = true;
                    // This reads the stream while it still holds the source image, before it is
                    // emptied on the next step.
                    int _PageCount = ClsImageTools.GetNumberOfPages(_objImagXpress, pMediumStream);

                    LocalCurrentMethod = "WorkOnMultitiff";
                    // From here on the stream no longer holds the source, so a failure inside the
                    // loop leaves the caller with an empty or partly written stream.
                    pMediumStream.SetLength(0); // every page is appended to the emptied stream
                    // Pages are numbered from 1: for a three-page TIFF j runs 1, 2, 3, and each
                    // pass selects the page, binarizes it and saves it.
                    for (int j = 1; j <= _objImageX.PageCount; j++)
                    {
                        LocalCurrentMethod = "WorkOnMultitiffNumber:" + j.ToString();
                        // Setting Page switches the loaded image to page j, and the processor is
                        // given the image again so Binarize works on the page just selected.
                        _objImageX.Page = j;
                        _objImageProcessor.Image = _objImageX;

                        LocalCurrentMethod = "BinarizeOnTiff:" + j.ToString();

                        try
                        {
                            // The save below writes _objImageX, so the binarized result is taken
                            // from the image the processor was given.
                            _objImageProcessor.Binarize(_bm, pLowThreshold, pHighTrashhold, pGridAngle, pGridPitch, pEccentricity, pLceFactor, _binarizeBlur);
                        }
                        catch (Accusoft.ImagXpressSdk.ImagXpressException _e)
                        {
                            // An SDK failure on a page releases all three objects here and
                            // rethrows with the image's format and compression; the label still
                            // names the failing page, e.g. "BinarizeOnTiff:2".
                            string _Compression = "";
                            string _Format = "";


                            // Format and compression are read before the image is disposed, since
                            // the message needs both names.
                            if (_objImageX != null)
                            {
                                _Format = _objImageX.ImageXData.Format.ToString();
                                _Compression = _objImageX.ImageXData.Compression.ToString();
                            }

                            //destroy image
                            _objImageX.Dispose();
                            //destroy imagXpress Object
                            _objImagXpress.Dispose();
                            //destroy processor object
                            _objImageProcessor.Dispose();

                            // Thrown as ClsExplicitException so the outer handler wraps it once,
                            // without adding the MethodFailed text.
                            throw new ClsExplicitException(_e, ClsIpsGlobal.Rm.GetMessage("UnsupportedImageCompressionFoundForMultiTiff", _Format, _Compression), LocalCurrentMethod);

                        }
                        catch (Exception _e)
                        {
                            // Any other exception from Binarize is released and reported in the
                            // same way, with the same multi-page message.
                            string _Compression = "";
                            string _Format = "";


                            if (_objImageX != null)
                            {
                                _Format = _objImageX.ImageXData.Format.ToString();
                                _Compression = _objImageX.ImageXData.Compression.ToString();
                            }

                            //destroy image
                            _objImageX.Dispose();
                            //destroy imagXpress Object
                            _objImagXpress.Dispose();
                            //destroy processor object
                            _objImageProcessor.Dispose();

                            throw new ClsExplicitException(_e, ClsIpsGlobal.Rm.GetMessage("UnsupportedImageCompressionFoundForMultiTiff", _Format, _Compression), LocalCurrentMethod);
                        }

                        pMediumStream.Seek(0, SeekOrigin.Begin);

                        LocalCurrentMethod = "SaveOnTiff:" + j.ToString();
                        // The label records the page being saved, so a write failure on page 4 is
                        // reported as "SaveOnTiff:4".
                        _objImageX.SaveStream(pMediumStream, _so);
                    }
                    #endregion
                }
                else
                {
                    #region Singlepage
                    // Single images, including one-page TIFFs and all non-TIFF formats, are
                    // binarized once.
                    LocalCurrentMethod = "WorkOnSingleTiff";
                    _objImageProcessor.Image = _objImageX;

                    //do a binarize
                    try
                    {
                        LocalCurrentMethod = "Binarize";
                        _objImageProcessor.Binarize(_bm, pLowThreshold, pHighTrashhold, pGridAngle, pGridPitch, pEccentricity, pLceFactor, _binarizeBlur);
                    }
                    catch (Accusoft.ImagXpressSdk.ImagXpressException _e)
                    {
                        // Failure handling mirrors the page loop but uses the message for a single
                        // image.
                        string _Compression = "";
                        string _Format = "";


                        if (_objImageX != null)
                        {
                            _Format = _objImageX.ImageXData.Format.ToString();
                            _Compression = _objImageX.ImageXData.Compression.ToString();
                        }

                        //destroy image
                        _objImageX.Dispose();
                        //destroy imagXpress Object
                        _objImagXpress.Dispose();
                        //destroy processor object
                        _objImageProcessor.Dispose();

                        throw new ClsExplicitException(_e, ClsIpsGlobal.Rm.GetMessage("UnsupportedImageCompressionFound", _Format, _Compression), LocalCurrentMethod);
                    }
                    catch (Exception _e)
                    {
                        string _Compression = "";
                        string _Format = "";


                        if (_objImageX != null)
                        {
                            _Format = _objImageX.ImageXData.Format.ToString();
                            _Compression = _objImageX.ImageXData.Compression.ToString();
                        }

                        //destroy image
                        _objImageX.Dispose();
                        //destroy imagXpress Object
                        _objImagXpress.Dispose();
                        //destroy processor object
                        _objImageProcessor.Dispose();

                        throw new ClsExplicitException(_e, ClsIpsGlobal.Rm.GetMessage("UnsupportedImageCompressionFound", _Format, _Compression), LocalCurrentMethod);
                    }


                    // The stream is emptied only after Binarize has succeeded, so a processing
                    // failure leaves the caller's original bytes in place.
                    LocalCurrentMethod = "CreateSaveOptions";
                    SaveOptions _so = new SaveOptions();
                    // The output keeps the source format and compression, and MultiPage is off
                    // because only one image is written.
                    _so.Format = _objImageX.ImageXData.Format;
                    _so.Tiff.Compression = _objImageX.ImageXData.Compression;
                    _so.Tiff.MultiPage = false;
                    // save the image
                    pMediumStream.Seek(0, SeekOrigin.Begin);
                    // Truncating after the rewind means a result shorter than the input leaves no
                    // trailing bytes of the original.
                    pMediumStream.SetLength(0);
                    LocalCurrentMethod = "Image.Save";
                    // On success the caller's stream is overwritten with the binarized image.
                    _objImageX.SaveStream(pMediumStream, _so);
                    #endregion
                }

                // Release happens here on success; failures inside Binarize release the objects in
                // their own catch blocks, and the finally below covers every other failure.
                LocalCurrentMethod = "DisposeProcessor";
                //destroy processor object
                _objImageProcessor.Dispose();
                // Disposal runs in reverse order of creation: processor, then image, then the
                // ImagXpress instance both were built from.
                LocalCurrentMethod = "DisposeImageX";
                //destroy image
                _objImageX.Dispose();
                LocalCurrentMethod = "DisposeImageXPress";
                //destroy imagXpress Object
                _objImagXpress.Dispose();

            }
            catch (ClsExplicitException _E)
            {
                // Explicit exceptions, from the null check or the Binarize handlers, are wrapped
                // without further text and keep their own message and step.
                throw new ClsException(_E);
            }
            catch (ClsException _e)
            {
                // Other library exceptions get a MethodFailed message naming this method, together
                // with the last step label.
                throw (new ClsException(_e, ClsIpsGlobal.Rm.GetMessage("MethodFailed", "IPSLib.ClsBinarize.ExecuteBinarize"), LocalCurrentMethod));
            }
            catch (Exception _e)
            {
                // Any unexpected exception, e.g. a corrupt image rejected by FromStream, is
                // wrapped the same way with the step label current at the time of failure.
                throw (new ClsException(_e, ClsIpsGlobal.Rm.GetMessage("MethodFailed", "IPSLib.ClsBinarize.ExecuteBinarize"), LocalCurrentMethod));
            }
            finally
            {
                // Also on the error paths that the catches above do not release.
                if (_objImageProcessor != null) _objImageProcessor.Dispose();
                // Each object is released only if its creation step was reached; a failure in
                // UnlockRuntime, for example, leaves only the ImagXpress instance to dispose.
                if (_objImageX != null) _objImageX.Dispose();
                if (_objImagXpress != null) _objImagXpress.Dispose();
            }
        }

        /// <summary>
        /// Method for binarize a image (ImagXpress)
        /// </summary>
        /// <param name="pFileName"></param>
        /// <param name="pBinarizeMode"></param>
        /// <param name="pLowThreshold"></param>
        /// <param name="pHighTrashhold"></param>
        /// <param name="pGridPitch"></param>
        /// <param name="pGridAngle"></param>
        /// <param name="pEccentricity"></param>
        /// <param name="pLceFactor"></param>
        /// <param name="pBlur"></param>
        public void ExecuteBinarize(string pFileName, string pBinarizeMode, int pLowThreshold, int pHighTrashhold, int pGridPitch, int pGridAngle, int pEccentricity, int pLceFactor, string pBlur)
        {
            //local variables
            string LocalCurrentMethod = "Start";
            // The same three objects as in the stream overload, kept outside the try so the
            // finally block can reach them.
            ImagXpress _objImagXpress = null;
            ImageX _objImageX = null;
            Processor _objImageProcessor = null;

            try
            {
                //Param check
                if (pFileName == null)
                {
                    // Only null is rejected here; an empty or missing path is left to FromFile,
                    // whose failure is wrapped by the generic catch under the "Load image" label.
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pFileName"), LocalCurrentMethod);
                }

                LocalCurrentMethod = "Licensing";
                //create new ImagingXpress Object and licensing
                _objImagXpress = new ImagXpress();
                _objImagXpress.Licensing.UnlockRuntime(UnlockKey1, UnlockKey2, UnlockKey3, UnlockKey4);

                // The image is read from pFileName, which is also the file the results are written
                // back to.
                LocalCurrentMethod = "Load image";
                //create new ImageX Object and load image
                _objImageX = ImageX.FromFile(_objImagXpress, pFileName);
                LocalCurrentMethod = "Create ImageX Processor";
                //create a new processor object
                _objImageProcessor = new Processor(_objImagXpress, _objImageX);

                //set binarizemode for processing
                BinarizeMode _bm = 0;
                // Same case-insensitive mapping as in the stream overload; unknown text keeps the
                // zero value.
                switch (pBinarizeMode.ToUpper())
                {
                    case "QUICKTEXT":
                        _bm = BinarizeMode.QuickText;
                        break;
                    case "PHOTOHALFTONE":
                        _bm = BinarizeMode.PhotoHalftone;
                        break;
                }

                BinarizeBlur _binarizeBlur = 0;
                switch (pBlur.ToUpper())
                {
                    case "NONE":
                        _binarizeBlur = BinarizeBlur.None;
                        break;
                    case "GAUSSIAN":
                        _binarizeBlur = BinarizeBlur.Gaussian;
                        break;
                    case "SMART":
                        _binarizeBlur = BinarizeBlur.Smart;
                        break;
                }


                bool _fMuliPage = false;

                // A multi-page TIFF is rewritten page by page inside the file itself; every other
                // image is saved over the file in one step.
                if ((_objImageX.ImageXData.Format == ImageXFormat.Tiff) && (_objImageX.PageCount > 1))
                    _fMuliPage = true;

                if (_fMuliPage)
                {
                    #region Multipage
                    LocalCurrentMethod = "CreateSaveOptionsForMultiTiff";
                    // The options keep the source format and compression with MultiPage set, so
                    // each temporary page file is stored like the source.
                    SaveOptions _so = new SaveOptions();
                    _so.Format = _objImageX.ImageXData.Format;
                    _so.Tiff.Compression = _objImageX.ImageXData.Compression;
                    _so.Tiff.MultiPage = true;
                    LocalCurrentMethod = "WorkOnMultitiff";
                    // For each page j, counted from 1, the binarized page is saved to a temporary
                    // file, page j is removed from the source file, and the temporary page is
                    // inserted at position j, which keeps the page order.
                    for (int j = 1; j <= _objImageX.PageCount; j++)
                    {
                        LocalCurrentMethod = "WorkOnMultitiffNumber:" + j.ToString();
                        _objImageX.Page = j;
                        _objImageProcessor.Image = _objImageX;

                        LocalCurrentMethod = "BinarizeOnTiff:" + j.ToString();

                        try
                        {
                            _objImageProcessor.Binarize(_bm, pLowThreshold, pHighTrashhold, pGridAngle, pGridPitch, pEccentricity, pLceFactor, _binarizeBlur);
                        }
                        catch (Accusoft.ImagXpressSdk.ImagXpressException _e)
                        {
                            // Same release-and-rethrow handling as in the stream overload, with
                            // the multi-page message.
                            string _Compression = "";
                            string _Format = "";


                            if (_objImageX != null)
                            {
                                _Format = _objImageX.ImageXData.Format.ToString();
                                _Compression = _objImageX.ImageXData.Compression.ToString();
                            }

                            //destroy image
                            _objImageX.Dispose();
                            //destroy imagXpress Object
                            _objImagXpress.Dispose();
                            //destroy processor object
                            _objImageProcessor.Dispose();

                            throw new ClsExplicitException(_e, ClsIpsGlobal.Rm.GetMessage("UnsupportedImageCompressionFoundForMultiTiff", _Format, _Compression), LocalCurrentMethod);

                        }
                        catch (Exception _e)
                        {
                            string _Compression = "";
                            string _Format = "";


                            if (_objImageX != null)
                            {
                                _Format = _objImageX.ImageXData.Format.ToString();
                                _Compression = _objImageX.ImageXData.Compression.ToString();
                            }

                            //destroy image
                            _objImageX.Dispose();
                            //destroy imagXpress Object
                            _objImagXpress.Dispose();
                            //destroy processor object
                            _objImageProcessor.Dispose();

                            throw new ClsExplicitException(_e, ClsIpsGlobal.Rm.GetMessage("UnsupportedImageCompressionFoundForMultiTiff", _Format, _Compression), LocalCurrentMethod);
                        }

                        // The temporary name appends the page number and a .tif extension to the
                        // full source path, so page 3 of "scan.tif" becomes "scan.tif3.tif" in the
                        // same folder.
                        string _Temp = pFileName + j.ToString() + ".tif";

                        LocalCurrentMethod = "SaveOnTiff:" + j.ToString();
                        _objImageX.Save(_Temp, _so);
                        LocalCurrentMethod = "DeleteOnTiff:" + j.ToString();
                        // DeletePage and InsertPage edit the file on disk at index j, so the
                        // binarized page ends up where the original page was.
                        ImageX.DeletePage(_objImagXpress, pFileName, j);
                        LocalCurrentMethod = "InsertOnTiff:" + j.ToString();
                        ImageX.InsertPage(_objImagXpress, _Temp, pFileName, j);
                        LocalCurrentMethod = "FileDelete:" + j.ToString();
                        // The temporary file is removed only after its page has been inserted; a
                        // failure before this step leaves it on disk.
                        File.Delete(_Temp);
                    }
                    #endregion
                }
                else
                {
                    #region Singlepage
                    LocalCurrentMethod = "WorkOnSingleTiff";
                    // Single-image branch: binarize once and save over the source file.
                    _objImageProcessor.Image = _objImageX;

                    //do a binarize
                    try
                    {
                        LocalCurrentMethod = "Binarize";
                        _objImageProcessor.Binarize(_bm, pLowThreshold, pHighTrashhold, pGridAngle, pGridPitch, pEccentricity, pLceFactor, _binarizeBlur);
                    }
                    catch (Accusoft.ImagXpressSdk.ImagXpressException _e)
                    {
                        // Failure handling mirrors the stream overload, with the single-image
                        // message.
                        string _Compression = "";
                        string _Format = "";


                        if (_objImageX != null)
                        {
                            _Format = _objImageX.ImageXData.Format.ToString();
                            _Compression = _objImageX.ImageXData.Compression.ToString();
                        }

                        //destroy image
                        _objImageX.Dispose();
                        //destroy imagXpress Object
                        _objImagXpress.Dispose();
                        //destroy processor object
                        _objImageProcessor.Dispose();

                        throw new ClsExplicitException(_e, ClsIpsGlobal.Rm.GetMessage("UnsupportedImageCompressionFound", _Format, _Compression), LocalCurrentMethod);
                    }
                    catch (Exception _e)
                    {
                        string _Compression = "";
                        string _Format = "";


                        if (_objImageX != null)
                        {
                            _Format = _objImageX.ImageXData.Format.ToString();
                            _Compression = _objImageX.ImageXData.Compression.ToString();
                        }

                        //destroy image
                        _objImageX.Dispose();
                        //destroy imagXpress Object
                        _objImagXpress.Dispose();
                        //destroy processor object
                        _objImageProcessor.Dispose();

                        throw new ClsExplicitException(_e, ClsIpsGlobal.Rm.GetMessage("UnsupportedImageCompressionFound", _Format, _Compression), LocalCurrentMethod);
                    }

                    LocalCurrentMethod = "CreateSaveOptions";
                    SaveOptions _so = new SaveOptions();
                    // Format and compression follow the loaded image, and Save writes to
                    // pFileName, replacing the source.
                    _so.Format = _objImageX.ImageXData.Format;
                    _so.Tiff.Compression = _objImageX.ImageXData.Compression;
                    _so.Tiff.MultiPage = false;
                    // save the image
                    _objImageX.Save(pFileName, _so);
                    #endregion
                }

                LocalCurrentMethod = "DisposeProcessor";
                //destroy processor object
                _objImageProcessor.Dispose();
                // Disposal order is processor, image, then ImagXpress, as in the stream overload.
                LocalCurrentMethod = "DisposeImageX";
                //destroy image
                _objImageX.Dispose();
                LocalCurrentMethod = "DisposeImageXPress";
                //destroy imagXpress Object
                _objImagXpress.Dispose();

            }
            catch (ClsExplicitException _E)
            {
                // Wrapping matches the stream overload: explicit exceptions keep their message,
                // and all others get MethodFailed with the step label.
                throw new ClsException(_E);
            }
            catch (ClsException _e)
            {
                throw (new ClsException(_e, ClsIpsGlobal.Rm.GetMessage("MethodFailed", "IPSLib.ClsBinarize.ExecuteBinarize"), LocalCurrentMethod));
            }
            catch (Exception _e)
            {
                throw (new ClsException(_e, ClsIpsGlobal.Rm.GetMessage("MethodFailed", "IPSLib.ClsBinarize.ExecuteBinarize"), LocalCurrentMethod));
            }
            finally
            {
                // Also on the error paths that the catches above do not release.
                if (_objImageProcessor != null) _objImageProcessor.Dispose();
                if (_objImageX != null) _objImageX.Dispose();
                if (_objImagXpress != null) _objImagXpress.Dispose();
            }
        }
    }
}
