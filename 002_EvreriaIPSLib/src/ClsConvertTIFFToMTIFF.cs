/*
 * Merges a list of TIFF files into one multipage TIFF. Every input is first checked to exist and
 * to load as TIFF before anything is written. The first file is then saved to the output path with
 * multipage CCITT Group 4 options, and each further file is inserted into that saved file in
 * order. One unlocked ImagXpress instance serves every load, save and insert, and it and the
 * current image are disposed at the end. Failures are rethrown as library exceptions that carry
 * the step name held in methodName.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.ComponentModel.Design;


using Accusoft.ImagXpressSdk;

using Evreria.Exceptions;



namespace Evreria.IPSLib
{
    /// <summary>
    /// Holds no state; each Execute call creates and disposes its own SDK objects.
    /// </summary>
    public class ClsConvertTIFFToMTIFF
    {

        public ClsConvertTIFFToMTIFF()
        {
        }



        /// <summary>
        /// pDocumentName appears only in failure messages. A null or empty list, a missing file or
        /// a non-TIFF file raises ClsExplicitException. Any other failure is wrapped with the
        /// ConvertTIFFToMTIFFFailed message and then again with MethodFailed.
        /// </summary>
        public void Execute(string[] pFileNames, string pMultiFileName, string pDocumentName)
        {
            // Updated before each step, so a wrapping exception names the step that was running
            // when it failed.
            string methodName = "Start";
            try
            {
                if (pFileNames == null)
                    throw new Evreria.Exceptions.ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pFileName"), methodName);

                if (pFileNames.Length == 0) throw new Evreria.Exceptions.ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NoTifFiles"), methodName);

                // Set up combined options
                methodName = "Licensing";

                ImagXpress imagX = new ImagXpress();
                // The runtime is unlocked before any ImageX is loaded through this instance.
                imagX.Licensing.UnlockRuntime(1908224323, 373676816, 1341834559, 9743);

                ImageX imageX = null;
                try
                {
                    // check all files
                    for (int fileCount = 0; fileCount < pFileNames.Length; fileCount++)
                    {
                        methodName = "check file";
                        // check if file exists
                        if (!File.Exists(pFileNames[fileCount]))
                            throw new Evreria.Exceptions.ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("FileNotExists", pFileNames[fileCount]), methodName);

                        methodName = "check image format";
                        // check image format
                        imageX = ImageX.FromFile(imagX, pFileNames[fileCount]);
                        // If this check throws, the image stays open and the finally block
                        // disposes it.
                        if (!(imageX.ImageXData.Format == ImageXFormat.Tiff))
                            throw new Evreria.Exceptions.ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("OtherImageFormatExpected",
                                ImageXFormat.Tiff.ToString(), imageX.ImageXData.Format.ToString()), methodName);
                        // Each checked image is released at once, so only one input is held open
                        // during the check loop.
                        imageX.Dispose();
                    }

                    // load first file as base image
                    imageX = ImageX.FromFile(imagX, pFileNames[0]);
                    methodName = "CreateSaveOptions";
                    // Define the save options
                    SaveOptions save = new SaveOptions();
                    // Only the first file is written with these options; later pages go in through
                    // InsertPage, which is given no save options here.
                    save.Format = ImageXFormat.Tiff;
                    save.Tiff.Compression = Compression.CCITT4;
                    save.Tiff.MultiPage = true;

                    // Save the file.
                    methodName = "Save image";
                    imageX.Save(pMultiFileName, save);

                    // insert all other files 
                    for (int fileCount = 1; fileCount < pFileNames.Length; fileCount++)
                    {
                        methodName = "Insert Tiff";
                        // Page numbers start at 2 for the second file. With three inputs, index 1
                        // is inserted as page 2 and index 2 as page 3, which keeps input order.
                        // The inputs are read from disk again here, not taken from the images
                        // checked above.
                        ImageX.InsertPage(imagX, pFileNames[fileCount], pMultiFileName, fileCount + 1);
                    }
                }
                catch (Evreria.Exceptions.ClsExplicitException)
                {
                    // Validation errors reach the outer handler as they are.
                    throw;
                }
                catch (Evreria.Exceptions.ClsException ex)
                {
                    throw new Evreria.Exceptions.ClsException(ex, ClsIpsGlobal.Rm.GetMessage("ConvertTIFFToMTIFFFailed",pDocumentName, pMultiFileName), methodName);
                }
                catch (Exception ex)
                {
                    throw new Evreria.Exceptions.ClsException(ex, ClsIpsGlobal.Rm.GetMessage("ConvertTIFFToMTIFFFailed",pDocumentName,pMultiFileName), methodName);
                }
                finally
                {
                    methodName = "Dispose 2";
                    // Runs on success and failure alike, and releases the last loaded image before
                    // the ImagXpress instance that loaded it.
                    if (imageX != null) imageX.Dispose();
                    if (imagX != null) imagX.Dispose();
                }
            }
            catch (Evreria.Exceptions.ClsExplicitException ex)
            {
                // Validation errors stay ClsExplicitException, wrapped once more, while every
                // other failure gets the MethodFailed message below.
                throw new Evreria.Exceptions.ClsExplicitException(ex);
            }
            catch (Evreria.Exceptions.ClsException ex)
            {
                throw new Evreria.Exceptions.ClsException(ex, ClsIpsGlobal.Rm.GetMessage("MethodFailed", "Evreria.IPSLib.ClsConvertTIFFToMTIFF.Execute"), methodName);
            }
            catch (Exception ex)
            {
                throw new Evreria.Exceptions.ClsException(ex, ClsIpsGlobal.Rm.GetMessage("MethodFailed", "Evreria.IPSLib.ClsConvertTIFFToMTIFF.Execute"), methodName);
            }
        }

   
    }
}
