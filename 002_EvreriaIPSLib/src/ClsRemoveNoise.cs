/*
 * Applies one of three ImagXpress noise filters to a TIFF image and writes the result back where
 * it came from: Despeckle, Median, or DocumentDespeckle with a speckle width and height. The image
 * can come from a Stream or from a file. Every public method runs the same steps in order: reject
 * null input, create an ImagXpress instance and unlock its runtime, load the image, create a
 * Processor from that instance, then filter one page or loop over every page. After saving, it
 * disposes the processor, the image and the instance. Stream overloads empty the caller's stream
 * and write the filtered image into it. File overloads either save straight over the path or
 * replace pages one by one through a temporary file beside it. A local trace string records the
 * step reached, and any exception leaves each method as a ClsException that carries that step.
 */
using System;
using System.IO;
using Evreria.Exceptions;
using Accusoft.ImagXpressSdk;
using Evreria.Resources;
using Evreria.ServiceLogging;

namespace Evreria.IPSLib
{
    /// <summary>
    /// Summary description for clsRemoveNoise.
    /// </summary>
    public class ClsRemoveNoise
    {
        /// <summary>
        /// These four values go unchanged to Licensing.UnlockRuntime in all six methods, right
        /// after the ImagXpress instance is created and before any image is loaded.
        /// </summary>
        private const int UnlockCode1 = 0; // placeholder
        private const int UnlockCode2 = 0; // placeholder
        private const int UnlockCode3 = 0; // placeholder
        private const int UnlockCode4 = 0; // placeholder

        /// <summary>
        /// clsRemoveNoise default constructor.
        /// </summary>
        public ClsRemoveNoise()
        {
        }
        /// <summary>
        /// Execute Despeckle
        /// </summary>
        public void ExecuteDespeckle(System.IO.Stream pMediumStream, bool pMultitiff)
        {		
            // strTrace is overwritten before each step, and the catch blocks pass its last value
            // to ClsException. For example, a failure while saving page 2 reports "SaveOnTiff:2".
            String strTrace = "Start";

            // The class keeps no state between calls, so each call creates its own ImagXpress
            // instance, image and processor.
            ImagXpress iX;
            ImageX iXContents;
            Processor iXProcessor;
            SaveOptions saveOptions;

            // iCount holds the page total read from the stream, and iLoop is the 1-based page
            // index used to select pages.
            int iCount;
            int iLoop;

            try
            {
                // A null stream is rejected before any ImagXpress object exists. The
                // ClsExplicitException carries the trace "Start".
                if (pMediumStream == null)
                {
                    throw (new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pFileName"), strTrace));
                }

                //must unlock the runtime.
                strTrace = "Licensing";
                iX = new ImagXpress();
                iX.Licensing.UnlockRuntime(UnlockCode1, UnlockCode2, UnlockCode3, UnlockCode4);

                // Rewinds before loading so the image is read from its first byte, wherever the
                // caller left the stream position.
                pMediumStream.Seek(0, System.IO.SeekOrigin.Begin);
                //load the image
                strTrace = "Load";
                // The loaded image supplies Format and Compression for the save options, so the
                // output keeps the input's format and compression.
                iXContents = ImageX.FromStream(iX, pMediumStream);

                //create the imagxpress imageprocessor object
                strTrace = "Create ImageX Processor";
                // One Processor serves every page; it is pointed at the image again before each
                // filter call.
                iXProcessor = new Processor(iX);

                // The choice comes from the caller, not from the image. If GetNumberOfPages
                // returns 1, the loop below simply runs once.
                if (pMultitiff)
                {
                    strTrace = "CreateSaveOptionsForSingleTiff";
                    saveOptions = new SaveOptions();
                    // The options are built once before the loop and reused for every page.
                    // MultiPage is true here, while the single-page branch sets it false.
                    saveOptions.Format = iXContents.ImageXData.Format;
                    saveOptions.Tiff.Compression = iXContents.ImageXData.Compression;
                    saveOptions.Tiff.MultiPage = true;

                    //get the number of pages
                    pMediumStream.Seek(0, System.IO.SeekOrigin.Begin); // the load left the stream at its end
                    // The page count must be read before SetLength(0) below, because once the
                    // stream is emptied there is nothing left to count.
                    iCount = ClsImageTools.GetNumberOfPages(iX, pMediumStream);

                    strTrace = "WorkOnMultitiff";
                    pMediumStream.SetLength(0); // every page is appended to the emptied stream
                    // Pages are 1-based: with iCount 3 the loop visits pages 1, 2 and 3 and stops
                    // when iLoop reaches 4.
                    for (iLoop = 1; iLoop <= iCount; iLoop++)
                    {
                        strTrace = "WorkOnMultitiffNumber:" + iLoop.ToString();
                        // The page is chosen on the ImageX loaded before the stream was emptied,
                        // because the stream itself no longer holds the source pages at this
                        // point.
                        iXContents.Page = iLoop;

                        //assign the processor the despeckled image
                        iXProcessor.Image = iXContents;

                        //despeckle the image
                        strTrace = "DespeckleOnTiff:" + iLoop.ToString();
                        // The filtered result is read back from iXContents, the same object handed
                        // to the processor, so no separate output image is fetched before saving.
                        iXProcessor.Despeckle();

                        // The stream is rewound before each page save, so each SaveStream call
                        // starts writing at position 0.
                        pMediumStream.Seek(0, System.IO.SeekOrigin.Begin);
                        //save the despeckled image
                        strTrace = "SaveOnTiff:" + iLoop.ToString();
                        // Every page is written with the same saveOptions, so all pages share the
                        // first loaded image's format and compression.
                        iXContents.SaveStream(pMediumStream, saveOptions);
                    }
                }
                else
                {
                    // Single-page path: the image is filtered once as loaded, with no Page
                    // assignment.
                    strTrace = "WorkOnSingleTiff";
                    //assign the processor the despeckled image
                    iXProcessor.Image = iXContents;

                    //despeckle the image
                    iXProcessor.Despeckle();

                    strTrace = "CreateSaveOptions";
                    // In this branch the options are built after filtering; in the multi-page
                    // branch they are built before the loop. Both read Format and Compression from
                    // the loaded image.
                    saveOptions = new SaveOptions();
                    saveOptions.Format = iXContents.ImageXData.Format;
                    saveOptions.Tiff.Compression = iXContents.ImageXData.Compression;
                    saveOptions.Tiff.MultiPage = false;
                    pMediumStream.Seek(0, System.IO.SeekOrigin.Begin);
                    // Rewinding and then truncating makes the filtered image replace the old
                    // bytes. Without it, the new image could be written after the old one, or a
                    // shorter image could leave stale bytes at the end.
                    pMediumStream.SetLength(0);
                    //save the despeckled image
                    strTrace = "Save";
                    iXContents.SaveStream(pMediumStream, saveOptions);
                }


                // Disposal runs in reverse order of creation: first the processor, then the image
                // it worked on, then the ImagXpress instance both came from.
                strTrace = "DisposeProcessor";
                iXProcessor.Dispose();

                strTrace = "DisposeImageX";
                iXContents.Dispose();

                strTrace = "DisposeImageXPress";
                iX.Dispose();		

            }
            catch (ClsExplicitException lo_Ex)
            {
                // The ClsExplicitException is wrapped with no new message or trace. It already
                // carries the message and trace given where it was thrown, such as the null check.
                throw new ClsException(lo_Ex);
            }
            catch (ClsException lo_Ex)
            {
                // A ClsException raised inside the try block is wrapped again with this method's
                // MethodFailed message and the step reached.
                throw new ClsException(lo_Ex, ClsIpsGlobal.Rm.GetMessage("MethodFailed", "IPSLib.ClsRemoveNoise.ExecuteDespeckle"),strTrace);
            }
            catch (Exception lo_Ex)
            {
                // Any other exception, such as an ImagXpress or stream error, becomes a
                // ClsException with the same message and step. Callers therefore only meet
                // ClsException from this method.
                throw new ClsException(lo_Ex, ClsIpsGlobal.Rm.GetMessage("MethodFailed", "IPSLib.ClsRemoveNoise.ExecuteDespeckle"),strTrace);
            }	
        }

        /// <summary>
        /// Execute Median
        /// </summary>
        public void ExecuteMedian(System.IO.Stream pMediumStream, bool pMultitiff)
        {
            // Follows the same step and trace scheme as the stream ExecuteDespeckle. Only the
            // filter call, some trace labels and the method name in failure messages differ.
            String strTrace = "Start";


            ImagXpress iX;
            ImageX iXContents;
            Processor iXProcessor;
            SaveOptions saveOptions;

            int iCount;
            int iLoop;

            try
            {
                // A null stream fails here with trace "Start", before any ImagXpress object is
                // created.
                if (pMediumStream == null)
                {
                    throw (new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pFileName"), strTrace));
                }

                //must unlock the runtime.
                strTrace = "Licensing";
                iX = new ImagXpress();
                iX.Licensing.UnlockRuntime(UnlockCode1, UnlockCode2, UnlockCode3, UnlockCode4);

                // Rewinds so loading starts at the first byte of the caller's stream.
                pMediumStream.Seek(0, System.IO.SeekOrigin.Begin);
                //load the image
                strTrace = "Load";
                iXContents = ImageX.FromStream(iX, pMediumStream);

                //create the imagxpress imageprocessor object
                strTrace = "Create ImageX Processor";
                iXProcessor = new Processor(iX);

                if (pMultitiff)
                {
                    strTrace = "CreateSaveOptionsForSingleTiff";
                    saveOptions = new SaveOptions();
                    saveOptions.Format = iXContents.ImageXData.Format;
                    saveOptions.Tiff.Compression = iXContents.ImageXData.Compression;
                    saveOptions.Tiff.MultiPage = true;

                    //get the number of pages
                    pMediumStream.Seek(0, System.IO.SeekOrigin.Begin); // the load left the stream at its end
                    // The count is taken from the rewound stream while it still holds the original
                    // image, before the truncation below.
                    iCount = ClsImageTools.GetNumberOfPages(iX, pMediumStream);

                    strTrace = "WorkOnMultitiff";
                    pMediumStream.SetLength(0); // every page is appended to the emptied stream
                    for (iLoop = 1; iLoop <= iCount; iLoop++)
                    {
                        strTrace = "WorkOnMultitiffNumber:" + iLoop.ToString();
                        // Selects page iLoop on the image loaded earlier; the emptied stream is
                        // not read again.
                        iXContents.Page = iLoop;

                        //assign the processor the media image
                        iXProcessor.Image = iXContents;

                        //remove salt and pepper noise using the median filter
                        strTrace = "MediaOnTiff:" + iLoop.ToString();
                        // A median filter sets each pixel to the median of its neighbourhood. That
                        // removes isolated light or dark pixels while keeping edges sharper than
                        // averaging would.
                        iXProcessor.Median();

                        // Rewound before each page save, as in the despeckle loop.
                        pMediumStream.Seek(0, System.IO.SeekOrigin.Begin);
                        //save the filtered image
                        strTrace = "SaveOnTiff:" + iLoop.ToString();
                        iXContents.SaveStream(pMediumStream, saveOptions);
                    }
                }
                else
                {
                    strTrace = "WorkOnSingleTiff";
                    //Remove salt and pepper noise using the median filter
                    iXProcessor.Image = iXContents;
                    // The single page is filtered in place on iXContents, which is then saved with
                    // MultiPage false.
                    iXProcessor.Median();

                    strTrace = "CreateSaveOptions";
                    saveOptions = new SaveOptions();
                    saveOptions.Format = iXContents.ImageXData.Format;
                    saveOptions.Tiff.Compression = iXContents.ImageXData.Compression;
                    saveOptions.Tiff.MultiPage = false;
                    pMediumStream.Seek(0, System.IO.SeekOrigin.Begin);
                    // Truncation follows the rewind so no bytes of the original image remain after
                    // the filtered one.
                    pMediumStream.SetLength(0);
                    //save the filtered image
                    strTrace = "Save";
                    iXContents.SaveStream(pMediumStream, saveOptions);
                }


                strTrace = "DisposeProcessor";
                iXProcessor.Dispose();

                strTrace = "DisposeImageX";
                iXContents.Dispose();

                strTrace = "DisposeImageXPress";
                iX.Dispose();		

            }
            catch (ClsExplicitException lo_Ex)
            {
                throw new ClsException(lo_Ex);
            }
            catch (ClsException lo_Ex)
            {
                // The method name in the message identifies ExecuteMedian, so the reported failure
                // points to this overload's step trace.
                throw new ClsException(lo_Ex, ClsIpsGlobal.Rm.GetMessage("MethodFailed", "IPSLib.ClsRemoveNoise.ExecuteMedian"),strTrace);
            }
            catch (Exception lo_Ex)
            {
                throw new ClsException(lo_Ex, ClsIpsGlobal.Rm.GetMessage("MethodFailed", "IPSLib.ClsRemoveNoise.ExecuteMedian"),strTrace);
            }	
        }

        /// <summary>
        /// Execute DocumentDespeckle
        /// </summary>
        public void ExecuteDocumentDespeckle(System.IO.Stream pMediumStream, short pSpeckleWidth, short pSpeckleHeight, bool pMultitiff)
        {	
            // Same flow as the other stream overloads. The only difference is that the filter
            // takes a speckle width and height.
            String strTrace = "Start";

            ImagXpress iX;
            ImageX iXContents;
            Processor iXProcessor;
            SaveOptions saveOptions;

            int iCount;
            int iLoop;

            try
            {
                if (pMediumStream == null)
                {
                    // Only null is rejected. The speckle sizes are not checked anywhere in this
                    // method.
                    throw (new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pFileName"), strTrace));
                }

                //must unlock the runtime.
                strTrace = "Licensing";
                iX = new ImagXpress();
                iX.Licensing.UnlockRuntime(UnlockCode1, UnlockCode2, UnlockCode3, UnlockCode4);

                pMediumStream.Seek(0, System.IO.SeekOrigin.Begin);
                //load the image
                strTrace = "Load";
                iXContents = ImageX.FromStream(iX, pMediumStream);

                //create the imagxpress imageprocessor object
                strTrace = "Create ImageX Processor";
                iXProcessor = new Processor(iX);
                
                // pMultitiff alone picks the branch. The same width and height are used in both
                // branches.
                if (pMultitiff)
                {
                    strTrace = "CreateSaveOptionsForSingleTiff";
                    saveOptions = new SaveOptions();
                    saveOptions.Format = iXContents.ImageXData.Format;
                    saveOptions.Tiff.Compression = iXContents.ImageXData.Compression;
                    saveOptions.Tiff.MultiPage = true;

                    //get the number of pages
                    pMediumStream.Seek(0, System.IO.SeekOrigin.Begin); // the load left the stream at its end
                    // The page count must come before SetLength(0), which discards the source
                    // bytes it is counted from.
                    iCount = ClsImageTools.GetNumberOfPages(iX, pMediumStream);

                    strTrace = "WorkOnMultitiff";
                    pMediumStream.SetLength(0); // every page is appended to the emptied stream
                    for (iLoop = 1; iLoop <= iCount; iLoop++)
                    {
                        strTrace = "WorkOnMultitiffNumber:" + iLoop.ToString();
                        iXContents.Page = iLoop;

                        //assign the processor the despeckled image
                        iXProcessor.Image = iXContents;
                        //find noise objects that are smaller than the width and height 
                        strTrace = "DocumentDespeckleOnTiff:" + iLoop.ToString();
                        // pSpeckleWidth and pSpeckleHeight are passed unchanged on every page, so
                        // all pages share one size limit.
                        iXProcessor.DocumentDespeckle(pSpeckleWidth, pSpeckleHeight);

                        pMediumStream.Seek(0, System.IO.SeekOrigin.Begin);
                        //save the despeckled image
                        strTrace = "SaveOnTiff:" + iLoop.ToString();
                        // Each page is saved with the options built before the loop, which copy
                        // the loaded image's format and compression.
                        iXContents.SaveStream(pMediumStream, saveOptions);
                    }
                }
                else
                {
                    strTrace = "WorkOnSingleTiff";
                    //Assign the processor the despeckled image
                    iXProcessor.Image = iXContents;
                    //find noise objects that are smaller than the width and height 
                    iXProcessor.DocumentDespeckle(pSpeckleWidth, pSpeckleHeight);

                    strTrace = "CreateSaveOptions";
                    saveOptions = new SaveOptions();
                    saveOptions.Format = iXContents.ImageXData.Format;
                    saveOptions.Tiff.Compression = iXContents.ImageXData.Compression;
                    saveOptions.Tiff.MultiPage = false;
                    pMediumStream.Seek(0, System.IO.SeekOrigin.Begin);
                    // Emptying the stream here keeps a shorter filtered image from being followed
                    // by leftover original bytes.
                    pMediumStream.SetLength(0);
                    //save the despeckled image
                    strTrace = "Save";
                    iXContents.SaveStream(pMediumStream, saveOptions);
                }


                strTrace = "DisposeProcessor";
                iXProcessor.Dispose();

                strTrace = "DisposeImageX";
                iXContents.Dispose();

                strTrace = "DisposeImageXPress";
                iX.Dispose();		

            }
            catch (ClsExplicitException lo_Ex)
            {
                throw new ClsException(lo_Ex);
            }
            catch (ClsException lo_Ex)
            {
                // Wrapped with this method's name and the last trace, for example
                // "DocumentDespeckleOnTiff:3" if page 3 failed.
                throw new ClsException(lo_Ex, ClsIpsGlobal.Rm.GetMessage("MethodFailed", "IPSLib.ClsRemoveNoise.ExecuteDocumentDespeckle"),strTrace);
            }
            catch (Exception lo_Ex)
            {
                throw new ClsException(lo_Ex, ClsIpsGlobal.Rm.GetMessage("MethodFailed", "IPSLib.ClsRemoveNoise.ExecuteDocumentDespeckle"),strTrace);
            }	
        }

        /// <summary>
        /// Execute Despeckle
        /// </summary>
        public void ExecuteDespeckle(string pFileName, bool pMultitiff)
        {		
            // File-based overload. It edits the file at pFileName on disk instead of a stream.
            String strTrace = "Start";

            ImagXpress iX;
            ImageX iXContents;
            Processor iXProcessor;
            SaveOptions saveOptions;

            int iLoop;
            // sTmpFile holds the temporary file name for the current page, rebuilt on each pass.
            String sTmpFile;

            try
            {
                // Only null is rejected here. Any error FromFile raises for an unusable path is
                // reported with the trace "Load".
                if (pFileName == null)
                {
                    throw (new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pFileName"), strTrace));
                }

                //must unlock the runtime.
                strTrace = "Licensing";
                iX = new ImagXpress();
                iX.Licensing.UnlockRuntime(UnlockCode1, UnlockCode2, UnlockCode3, UnlockCode4);

                //load the image
                strTrace = "Load";
                // The file at pFileName stays the document that DeletePage and InsertPage edit
                // later, page by page.
                iXContents = ImageX.FromFile(iX, pFileName);

                //create the imagxpress imageprocessor object
                strTrace = "Create ImageX Processor";
                iXProcessor = new Processor(iX);

                if (pMultitiff)
                {
                    strTrace = "CreateSaveOptionsForSingleTiff";
                    saveOptions = new SaveOptions();
                    saveOptions.Format = iXContents.ImageXData.Format;
                    saveOptions.Tiff.Compression = iXContents.ImageXData.Compression;
                    // MultiPage is false here, unlike the stream overloads, because each page is
                    // saved to its own temporary file.
                    saveOptions.Tiff.MultiPage = false;

                    strTrace = "WorkOnMultitiff";
                    // The bound is read from iXContents.PageCount on each pass, from the image
                    // loaded at the start rather than the file being edited.
                    for (iLoop = 1; iLoop <= iXContents.PageCount; iLoop++)
                    {
                        strTrace = "WorkOnMultitiffNumber:" + iLoop.ToString();
                        // The page is selected on the loaded image, so the filter works on the
                        // original page content.
                        iXContents.Page = iLoop;

                        //assign the processor the despeckled image
                        iXProcessor.Image = iXContents;

                        //despeckle the image
                        strTrace = "DespeckleOnTiff:" + iLoop.ToString();
                        iXProcessor.Despeckle();

                        // The temporary name is the source path with the page number and ".tif"
                        // appended. For scan.tif, page 2 becomes scan.tif2.tif in the same folder.
                        sTmpFile = pFileName + iLoop.ToString() + ".tif";
                        //save the despeckled image
                        strTrace = "SaveOnTiff:" + iLoop.ToString();
                        // Only the current page is written to the temporary file, because
                        // MultiPage is false.
                        iXContents.Save(sTmpFile, saveOptions);

                        //delete the current page
                        strTrace = "DeleteOnTiff:" + iLoop.ToString();
                        // Deleting page iLoop and then inserting the temporary file at iLoop puts
                        // the filtered page back at the same position in the source file.
                        ImageX.DeletePage(iX, pFileName, iLoop);

                        //insert the despeckled image into the document
                        strTrace = "InsertOnTiff:" + iLoop.ToString();
                        // The insert reads the temporary file written above, so that save must
                        // come before this call.
                        ImageX.InsertPage(iX, sTmpFile, pFileName, iLoop);

                        //delete the temporary tiff
                        strTrace = "FileDelete:" + iLoop.ToString();
                        // The temporary file is removed once its page is in the source file. On a
                        // successful run, at most one temporary file exists at a time.
                        File.Delete(sTmpFile);
                    }
                }
                else
                {
                    strTrace = "WorkOnSingleTiff";
                    //assign the processor the despeckled image
                    iXProcessor.Image = iXContents;

                    //despeckle the image
                    iXProcessor.Despeckle();

                    // Single-file path: the filtered image is saved straight over pFileName, with
                    // no temporary file.
                    strTrace = "CreateSaveOptions";
                    saveOptions = new SaveOptions();
                    saveOptions.Format = iXContents.ImageXData.Format;
                    saveOptions.Tiff.Compression = iXContents.ImageXData.Compression;
                    saveOptions.Tiff.MultiPage = false;

                    //save the despeckled image
                    iXContents.Save(pFileName, saveOptions);
                }


                // Reached only after every page has been replaced, or after the single save.
                strTrace = "DisposeProcessor";
                iXProcessor.Dispose();

                strTrace = "DisposeImageX";
                iXContents.Dispose();

                strTrace = "DisposeImageXPress";
                iX.Dispose();		

            }
            catch (ClsExplicitException lo_Ex)
            {
                throw new ClsException(lo_Ex);
            }
            catch (ClsException lo_Ex)
            {
                // The ClsException is wrapped again with the method name and the last step, such
                // as "InsertOnTiff:2".
                throw new ClsException(lo_Ex, ClsIpsGlobal.Rm.GetMessage("MethodFailed", "IPSLib.ClsRemoveNoise.ExecuteDespeckle"), strTrace);
            }
            catch (Exception lo_Ex)
            {
                // Other errors, including file errors from Save, DeletePage, InsertPage or
                // File.Delete, are reported the same way.
                throw new ClsException(lo_Ex, ClsIpsGlobal.Rm.GetMessage("MethodFailed", "IPSLib.ClsRemoveNoise.ExecuteDespeckle"), strTrace);
            }	
        }

        /// <summary>
        /// Execute Median
        /// </summary>
        public void ExecuteMedian(string pFileName, bool pMultitiff)
        {
            // Same flow as the file ExecuteDespeckle, with Median as the filter.
            String strTrace = "Start";

            ImagXpress iX;
            ImageX iXContents;
            Processor iXProcessor;
            SaveOptions saveOptions;

            int iLoop;
            String sTmpFile;

            try
            {
                // A null path fails with trace "Start". Nothing has been created yet, so nothing
                // needs disposing.
                if (pFileName == null)
                {
                    throw (new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pFileName"), strTrace));
                }

                //must unlock the runtime.
                strTrace = "Licensing";
                iX = new ImagXpress();
                iX.Licensing.UnlockRuntime(UnlockCode1, UnlockCode2, UnlockCode3, UnlockCode4);

                //load the image
                strTrace = "Load";
                iXContents = ImageX.FromFile(iX, pFileName);

                //create the imagxpress imageprocessor object
                strTrace = "Create ImageX Processor";
                iXProcessor = new Processor(iX);

                if (pMultitiff)
                {
                    strTrace = "CreateSaveOptionsForSingleTiff";
                    saveOptions = new SaveOptions();
                    saveOptions.Format = iXContents.ImageXData.Format;
                    saveOptions.Tiff.Compression = iXContents.ImageXData.Compression;
                    // Each page goes to its own single-page temporary file, so MultiPage stays
                    // false.
                    saveOptions.Tiff.MultiPage = false;

                    strTrace = "WorkOnMultitiff";
                    // The loop runs from page 1 to the page count of the image loaded at the
                    // start.
                    for (iLoop = 1; iLoop <= iXContents.PageCount; iLoop++)
                    {
                        strTrace = "WorkOnMultitiffNumber:" + iLoop.ToString();
                        iXContents.Page = iLoop;

                        //assign the processor the media image
                        iXProcessor.Image = iXContents;

                        //remove salt and pepper noise using the median filter
                        strTrace = "MediaOnTiff:" + iLoop.ToString();
                        // The filtered page stays in iXContents and is saved from there.
                        iXProcessor.Median();

                        // Same naming rule as the despeckle loop. For example, page 3 of scan.tif
                        // becomes scan.tif3.tif.
                        sTmpFile = pFileName + iLoop.ToString() + ".tif";
                        //save the filtered image
                        strTrace = "SaveOnTiff:" + iLoop.ToString();
                        iXContents.Save(sTmpFile, saveOptions);

                        //delete the current page
                        strTrace = "DeleteOnTiff:" + iLoop.ToString();
                        // Delete and insert use the same index, so the filtered page takes the
                        // place of the original one.
                        ImageX.DeletePage(iX, pFileName, iLoop);

                        //insert the filtered image into the document
                        strTrace = "InsertOnTiff:" + iLoop.ToString();
                        ImageX.InsertPage(iX, sTmpFile, pFileName, iLoop);

                        //delete the temporary tiff
                        strTrace = "FileDelete:" + iLoop.ToString();
                        // The temporary file is deleted only after its page has been inserted into
                        // pFileName.
                        File.Delete(sTmpFile);
                    }
                }
                else
                {
                    // Single-page path: filter once, then save over pFileName.
                    strTrace = "WorkOnSingleTiff";
                    //Remove salt and pepper noise using the median filter
                    iXProcessor.Image = iXContents;
                    iXProcessor.Median();

                    strTrace = "CreateSaveOptions";
                    saveOptions = new SaveOptions();
                    saveOptions.Format = iXContents.ImageXData.Format;
                    saveOptions.Tiff.Compression = iXContents.ImageXData.Compression;
                    saveOptions.Tiff.MultiPage = false;

                    //save the filtered image
                    iXContents.Save(pFileName, saveOptions);
                }


                strTrace = "DisposeProcessor";
                iXProcessor.Dispose();

                strTrace = "DisposeImageX";
                iXContents.Dispose();

                strTrace = "DisposeImageXPress";
                iX.Dispose();		

            }
            catch (ClsExplicitException lo_Ex)
            {
                throw new ClsException(lo_Ex);
            }
            catch (ClsException lo_Ex)
            {
                // The failure message names ExecuteMedian and the step reached.
                throw new ClsException(lo_Ex, ClsIpsGlobal.Rm.GetMessage("MethodFailed", "IPSLib.ClsRemoveNoise.ExecuteMedian"), strTrace);
            }
            catch (Exception lo_Ex)
            {
                throw new ClsException(lo_Ex, ClsIpsGlobal.Rm.GetMessage("MethodFailed", "IPSLib.ClsRemoveNoise.ExecuteMedian"), strTrace);
            }	
        }

        /// <summary>
        /// Execute DocumentDespeckle
        /// </summary>
        public void ExecuteDocumentDespeckle(string pFileName, short pSpeckleWidth, short pSpeckleHeight, bool pMultitiff)
        {	
            // File overload of the size-limited despeckle. It replaces pages in the file at
            // pFileName the same way as the other file overloads.
            String strTrace = "Start";

            ImagXpress iX;
            ImageX iXContents;
            Processor iXProcessor;
            SaveOptions saveOptions;

            int iLoop;
            String sTmpFile;

            try
            {
                if (pFileName == null)
                {
                    // Only null is checked. The speckle sizes are passed on without any range
                    // check.
                    throw (new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pFileName"), strTrace));
                }

                //must unlock the runtime.
                strTrace = "Licensing";
                iX = new ImagXpress();
                iX.Licensing.UnlockRuntime(UnlockCode1, UnlockCode2, UnlockCode3, UnlockCode4);

                //load the image
                strTrace = "Load";
                iXContents = ImageX.FromFile(iX, pFileName);

                //create the imagxpress imageprocessor object
                strTrace = "Create ImageX Processor";
                iXProcessor = new Processor(iX);
                
                if (pMultitiff)
                {
                    strTrace = "CreateSaveOptionsForSingleTiff";
                    saveOptions = new SaveOptions();
                    saveOptions.Format = iXContents.ImageXData.Format;
                    saveOptions.Tiff.Compression = iXContents.ImageXData.Compression;
                    // MultiPage false matches the one-page temporary files written in the loop.
                    saveOptions.Tiff.MultiPage = false;

                    strTrace = "WorkOnMultitiff";
                    // Iterates pages 1 through PageCount of the image loaded from pFileName.
                    for (iLoop = 1; iLoop <= iXContents.PageCount; iLoop++)
                    {
                        strTrace = "WorkOnMultitiffNumber:" + iLoop.ToString();
                        iXContents.Page = iLoop;

                        //assign the processor the despeckled image
                        iXProcessor.Image = iXContents;
                        //find noise objects that are smaller than the width and height 
                        strTrace = "DocumentDespeckleOnTiff:" + iLoop.ToString();
                        // The same pSpeckleWidth and pSpeckleHeight apply to every page.
                        iXProcessor.DocumentDespeckle(pSpeckleWidth, pSpeckleHeight);

                        // The temporary file sits beside the source, named from its path plus the
                        // page number, for example scan.tif1.tif.
                        sTmpFile = pFileName + iLoop.ToString() + ".tif";
                        //save the despeckled image
                        strTrace = "SaveOnTiff:" + iLoop.ToString();
                        iXContents.Save(sTmpFile, saveOptions);

                        //delete the current page
                        strTrace = "DeleteOnTiff:" + iLoop.ToString();
                        // Delete first, then insert at the same index, so the filtered page
                        // returns to position iLoop.
                        ImageX.DeletePage(iX, pFileName, iLoop);

                        //insert the despeckled image into the document
                        strTrace = "InsertOnTiff:" + iLoop.ToString();
                        ImageX.InsertPage(iX, sTmpFile, pFileName, iLoop);

                        //delete the temporary tiff
                        strTrace = "FileDelete:" + iLoop.ToString();
                        // Each temporary file is removed on the same pass that created it.
                        File.Delete(sTmpFile);
                    }
                }
                else
                {
                    strTrace = "WorkOnSingleTiff";
                    //Assign the processor the despeckled image
                    iXProcessor.Image = iXContents;
                    //find noise objects that are smaller than the width and height 
                    iXProcessor.DocumentDespeckle(pSpeckleWidth, pSpeckleHeight);

                    // Options copy the loaded image's format and compression, and the filtered
                    // image is saved over pFileName.
                    strTrace = "CreateSaveOptions";
                    saveOptions = new SaveOptions();
                    saveOptions.Format = iXContents.ImageXData.Format;
                    saveOptions.Tiff.Compression = iXContents.ImageXData.Compression;
                    saveOptions.Tiff.MultiPage = false;

                    //save the despeckled image
                    iXContents.Save(pFileName, saveOptions);
                }


                strTrace = "DisposeProcessor";
                iXProcessor.Dispose();

                strTrace = "DisposeImageX";
                iXContents.Dispose();

                strTrace = "DisposeImageXPress";
                iX.Dispose();		

            }
            catch (ClsExplicitException lo_Ex)
            {
                throw new ClsException(lo_Ex);
            }
            catch (ClsException lo_Ex)
            {
                // The ClsException is wrapped again with this method's name and the current trace
                // step.
                throw new ClsException(lo_Ex, ClsIpsGlobal.Rm.GetMessage("MethodFailed", "IPSLib.ClsRemoveNoise.ExecuteDocumentDespeckle"), strTrace);
            }
            catch (Exception lo_Ex)
            {
                // Any other exception is reported as a ClsException with the same message and
                // step.
                throw new ClsException(lo_Ex, ClsIpsGlobal.Rm.GetMessage("MethodFailed", "IPSLib.ClsRemoveNoise.ExecuteDocumentDespeckle"), strTrace);
            }	
        }

    }//end class ClsRemoveNoise
}//end namespace Evreria.IPSLib
