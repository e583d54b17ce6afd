/*
 * Wraps the ImagXpress SDK to read image facts (whether it is TIFF, its resolution, its page
 * count), resample an image file to a target DPI, write an embedded ICC profile to disk, and
 * delete media from a document tree. Each image method creates its own ImagXpress instance,
 * unlocks the runtime, loads from a path or stream and disposes afterward, so they share nothing.
 * Failures are wrapped in ClsException with a localized message and the name of the step that was
 * running, held in currentMethod. Media deletion is the one stateful part: DeleteMediaStart puts
 * the identifier list in a static field that DeleteMediaRec consumes as it walks subdocuments.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Drawing;
using Accusoft.ImagXpressSdk;
using Evreria.ServiceLogging;
using Evreria.Exceptions;
using Evreria.Resources;


namespace Evreria.IPSLib
{
    public class ClsImageTools
    {
        /// <summary>
        /// Identifiers still to be deleted during a DeleteMediaStart run. It refers to the caller's
        /// own list, so removals made here shrink that list too, and being static it is shared by
        /// all calls.
        /// </summary>
        private static List<string> _Identifiers;

        /// <summary>
        /// Returns if medium is a tif
        /// </summary>
        public static bool IsTif(string imagePath)
        {
            // currentMethod names the step in progress, so the wrapped exception in the catch
            // blocks can report where the failure happened.
            string currentMethod = "Start";

            try
            {
                bool returnValue = false;

                // A null path is treated as empty, so both raise the MissingFileName explicit
                // exception.
                if (imagePath == null)
                    imagePath = "";

                if (imagePath == "")
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("MissingFileName"), currentMethod);

                currentMethod = "Licensing";
                ImagXpress imagXpress = new ImagXpress();
                imagXpress.Licensing.UnlockRuntime(1908224323, 373676816, 1341834559, 9743);

                currentMethod = "Load";
                ImageX image = ImageX.FromFile(imagXpress, imagePath);

                // The result depends on the format detected when the file is loaded, not on the
                // file extension.
                if (image.ImageXData.Format == ImageXFormat.Tiff)
                    returnValue = true;

                currentMethod = "Dispose";

                image.Dispose();
                imagXpress.Dispose();

                return returnValue; 
            }
            catch(ClsExplicitException ex)
            {
                // Explicit errors keep their own type rather than being wrapped as a generic load
                // failure.
                throw new ClsExplicitException(ex);
            }
            catch (ClsException ex)
            {
                throw new ClsException(ex, ClsIpsGlobal.Rm.GetMessage("IsTifFailed", imagePath), currentMethod);
            }
            catch (Exception ex)
            {
                throw new ClsException(ex, ClsIpsGlobal.Rm.GetMessage("GetDpiFormImageFailed", imagePath), currentMethod);
            }
        }


        /// <summary>
        /// Resamples the image at destinationImagePath in place, so that its pixel size and stored
        /// resolution match dpiSource. For example, a 2550x3300 image at 300 dpi with dpiSource 200
        /// becomes 1700x2200 and is saved as 200 dpi.
        /// </summary>
        public static void ChangeDPI(string destinationImagePath, int dpiSource)
        {
            string currentMethod = "Start";
            ImagXpress imagXpress = null;
            ImageX image = null;
            Processor processor = null;

            try
            {
                currentMethod = "Set ImagXpress";
                imagXpress = new ImagXpress();
                currentMethod = "UnlockRuntime";
                imagXpress.Licensing.UnlockRuntime(1908224323, 373676816, 1341834559, 9743);
                currentMethod = "Load image from file";
                image = ImageX.FromFile(imagXpress, destinationImagePath);

                currentMethod = "set processor";
                processor = new Processor(imagXpress, image);

                processor.Image.ImageXData.Resolution.Units = GraphicsUnit.Millimeter;
                SizeF resolution = processor.Image.Resolution.Dimensions;

                // Resolution is read in dots per millimetre and divided by 0.0393 inches per
                // millimetre. For example, 11.81 dots/mm gives 300.5, truncated to 300. Only the
                // vertical value is used.
                int processorDpi = (int)(resolution.Height / 0.0393);

                // When the current DPI already matches, or the image has none, the file is left
                // untouched and never rewritten.
                if (processorDpi != 0 && processorDpi != dpiSource)
                {
                    //use an integer type for resize 
                    System.Drawing.Size newSize = new System.Drawing.Size();
                    // Casting to double before dividing avoids integer division. The result is
                    // truncated, so 1000 px going from 300 dpi to 200 dpi gives 666.
                    newSize.Height = (int)((double)processor.Image.ImageXData.Height / processorDpi * dpiSource);
                    newSize.Width = (int)((double)processor.Image.ImageXData.Width / processorDpi * dpiSource);
                    currentMethod = "resize";
                    processor.Resize(newSize, ResizeType.Quality);

                    //fix bad ImagXpress dpi screwed-ups
                    processor.Image.ImageXData.Resolution.Units = GraphicsUnit.Inch;
                    // Units are switched to inches just before this, so dpiSource is stored as
                    // dots per inch in the saved file.
                    processor.Image.ImageXData.Resolution.Dimensions = new SizeF(dpiSource, dpiSource);

                    currentMethod = "save image";
                    // Overwrites the original file at the same path.
                    processor.Image.Save(destinationImagePath);

                }

                currentMethod = "Dispose";

                processor.Dispose();
                image.Dispose();
                imagXpress.Dispose();

            }
            catch (ClsException ex)
            {
                throw new ClsException(ex, ClsIpsGlobal.Rm.GetMessage("ChangeDpiFailed", destinationImagePath, dpiSource), currentMethod);
            }
            catch (Exception ex)
            {
                throw new ClsException(ex, ClsIpsGlobal.Rm.GetMessage("ChangeDpiFailed", destinationImagePath, dpiSource), currentMethod);
            }
            finally
            {
                // Releases whatever was created before a failure. Errors during cleanup are
                // swallowed, so they cannot replace the exception thrown from the catch blocks.
                try
                {
                    if (processor != null)
                    {
                        processor.Dispose();
                        processor = null;
                    }
                    if (image != null)
                    {
                        image.Dispose();
                        image = null;
                    }
                    if (imagXpress != null)
                    {
                        imagXpress.Dispose();
                        imagXpress = null;

                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Returns the horizontal resolution in dots per inch, rounded to the nearest whole number;
        /// for example, 299.6 gives 300. A null or empty path raises MissingFileName.
        /// </summary>
        public static int GetDpiFromImage(string pImagePath)
        {
            string currentMethod = "Start";

            try
            {
                int dpi = -1;

                if (pImagePath == null)
                    pImagePath = "";

                if (pImagePath == "")
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("MissingFileName"), currentMethod);

                currentMethod = "Licensing";
                ImagXpress imagXpress = new ImagXpress();
                imagXpress.Licensing.UnlockRuntime(1908224323, 373676816, 1341834559, 9743);

                currentMethod = "Load";
                ImageX image = ImageX.FromFile(imagXpress, pImagePath);

                image.ImageXData.Resolution.Units = GraphicsUnit.Inch;
                SizeF resolution = image.ImageXData.Resolution.Dimensions;


                // Rounds, formats as text, then parses back to int, so 72.4 becomes "72" and then
                // 72.
                dpi = int.Parse(Math.Round(resolution.Width).ToString());

                image.Dispose();
                imagXpress.Dispose();

                return dpi;
            }
            catch (ClsExplicitException ex)
            {
                throw new ClsExplicitException(ex);
            }
            catch (ClsException ex)
            {
                throw new ClsException(ex, ClsIpsGlobal.Rm.GetMessage("GetDpiFormImageFailed", pImagePath), currentMethod);
            }
            catch (Exception ex)
            {
                throw new ClsException(ex, ClsIpsGlobal.Rm.GetMessage("GetDpiFormImageFailed", pImagePath), currentMethod);
            }
        }

        /// <summary>
        /// Same steps as the path overload but loads from a stream. There is no empty-argument
        /// check, and the error message gets an empty name because no path is known.
        /// </summary>
        public static int GetDpiFromImage(Stream stream)
        {
            string currentMethod = "Start";

            try
            {
                int dpi = -1;

                currentMethod = "Licensing";
                ImagXpress imagXpress = new ImagXpress();
                imagXpress.Licensing.UnlockRuntime(1908224323, 373676816, 1341834559, 9743);

                currentMethod = "Load";
                ImageX image = ImageX.FromStream(imagXpress, stream);

                image.ImageXData.Resolution.Units = GraphicsUnit.Inch;
                SizeF resolution = image.ImageXData.Resolution.Dimensions;


                dpi = int.Parse(Math.Round(resolution.Width).ToString());

                image.Dispose();
                imagXpress.Dispose();

                return dpi;
            }
            catch (ClsExplicitException ex)
            {
                throw new ClsExplicitException(ex);
            }
            catch (ClsException ex)
            {
                throw new ClsException(ex, ClsIpsGlobal.Rm.GetMessage("GetDpiFormImageFailed", ""), currentMethod);
            }
            catch (Exception ex)
            {
                throw new ClsException(ex, ClsIpsGlobal.Rm.GetMessage("GetDpiFormImageFailed", ""), currentMethod);
            }
        }

        /// <summary>
        /// Counts pages by loading page 1, 2, 3 and so on until a load throws. A three-page TIFF
        /// loads pages 1 to 3, fails on 4, and returns 3. The ImagXpress instance comes from the
        /// caller and is not disposed here.
        /// </summary>
        public static int GetNumberOfPages(ImagXpress pImagXpress, Stream pMediumStream)
        {
            try
            {
                bool found = true;
                int i = 0;


                while (found)
                {
                    try
                    {
                        ImageX imageTmp = ImageX.FromStream(pImagXpress, pMediumStream, i + 1);
                        imageTmp.Dispose();
                        // Rewinds after each successful load, so the next page read starts from
                        // the beginning of the stream. After the failing load the position is not
                        // reset.
                        pMediumStream.Position = 0;
                        i++;
                    }
                    catch
                    {
                        // Any exception ends the count, including one from a stream that is not an
                        // image. If page 1 fails, the result is 0.
                        found = false;
                    }
                }

                return i;

            }

            catch
            {
                // Any failure outside the page loop reports a single page.
                return 1;
            }
        }

        /// <summary>
        /// Copies the sRGB ICC profile, embedded in pAssembly as a manifest resource, to
        /// pIccFileName. File.Create overwrites any existing file. A missing resource leads to an
        /// exception that is wrapped like the others.
        /// </summary>
        public static void WriteICCFile(string pIccFileName, Assembly pAssembly)
        {
            string currentMethod = "Start";

            try
            {
                currentMethod = "GetProjectFromResourceMemory";

                string[] iccResourceList = pAssembly.GetManifestResourceNames();
                Stream iccResource = pAssembly.GetManifestResourceStream("Evreria.IPSLib.Resources.sRGB_IEC61966-2-1_withBPC.icc");

                int length = (int)iccResource.Length;

                // The whole resource is buffered in memory and then written out in a single Write
                // call.
                Byte[] iccByteArray = new Byte[length];

                iccResource.Read(iccByteArray, 0, length);


                using (FileStream fs = File.Create(pIccFileName))
                {
                    fs.Write(iccByteArray, 0, length);
                }

            }
            catch (Exception ex)
            {
                throw new ClsException(ex, ClsIpsGlobal.Rm.GetMessage("WriteICCFile", pIccFileName), currentMethod);
            }
        }

        /// <summary>
        /// Loads the batch once, then deletes every medium whose Identifier is in the list, across
        /// batchDocument and all its subdocuments. A null or empty list does nothing and leaves
        /// _Identifiers unchanged.
        /// </summary>
        public static void DeleteMediaStart(List<string> mediumIdentifiersToBeDeleted, Connector.Document batchDocument)
        {
            if (mediumIdentifiersToBeDeleted != null && mediumIdentifiersToBeDeleted.Count > 0)
            {
                _Identifiers = mediumIdentifiersToBeDeleted;
                batchDocument.Batch.LoadBatch();
                DeleteMediaRec(batchDocument);
            }
        }

        /// <summary>
        /// Works depth-first: the media of this document are handled before its subdocuments. Each
        /// identifier found is removed from _Identifiers, so a matching medium deeper in the tree
        /// is not deleted again.
        /// </summary>
        private static void DeleteMediaRec(Connector.Document document)
        {
            if (_Identifiers != null && _Identifiers.Count > 0)
            {
                Dictionary<string, Connector.Medium> mediumDict = new Dictionary<string, Connector.Medium>();

                foreach (Connector.Medium medium in document.Media)
                {
                    // Dictionary.Add throws ArgumentException if two media in the same document
                    // share an Identifier.
                    mediumDict.Add(medium.Identifier, medium);
                }

                if (mediumDict.Count > 0)
                {
                    List<string> foundKeyList = new List<string>();
                    string key;
                    Connector.Medium valueMedium;

                    foreach (String identifier in _Identifiers)
                    {
                        key = identifier;
                        if (mediumDict.ContainsKey(key))
                        {
                            valueMedium = mediumDict[key];
                            // Each matched medium is marked deleted and then saved.
                            valueMedium.Delete();
                            valueMedium.Save();
                            foundKeyList.Add(key);
                        }
                    }
                    // Removal waits until after the loop because removing items from _Identifiers
                    // while enumerating it would throw InvalidOperationException.
                    foreach(string ident in foundKeyList)
                    {
                        key = ident;
                        if (_Identifiers.Contains(key))
                            _Identifiers.Remove(key);
                    }
                }

                // Recursion continues even after the list is empty, but each call then returns at
                // its first check.
                foreach(Connector.Document subDoc in document.SubDocuments)
                {
                    DeleteMediaRec(subDoc);
                }

            }
        }

        

    }
}
