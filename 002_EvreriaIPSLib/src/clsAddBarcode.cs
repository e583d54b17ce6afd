/*
 * Stamps a one-dimensional barcode onto an existing page image file and saves the result back over
 * that file. Execute turns the side strings into ClsPage enums and hands everything to AddBarcode.
 * AddBarcode loads the page with ImagXpress and renders the barcode with RBarcode to a temporary
 * GIF beside the page. It reloads that GIF, binarizes it for 1-bit pages, crops and resizes it,
 * merges it into the page at the computed spot and saves the page in its original format. At each
 * layer a failure is rethrown as an Evreria ClsException carrying a resource message and the last
 * step name held in currMethod.
 */
using System;

namespace Evreria.IPSLib
{
    /// <summary>
    /// Holds no fields, so one instance can serve any number of Execute calls; all work state lives
    /// in locals of AddBarcode.
    /// </summary>
    public class ClsAddBarcode
    {
        public ClsAddBarcode()
        {
        }

        /// <summary>
        /// Only "left"/"right" and "top"/"bottom" are recognised, compared case-insensitively; any
        /// other text falls back to left and bottom. A null pXSide or pYSide makes ToLower throw,
        /// and that error is rethrown as a ClsException.
        /// </summary>
        public void Execute(
            string pFileName, string pBarcodeValue, string pBarcodeType,
            bool pDrawCaption, int pXPos, int pYPos, int pWidth, int pHeight, string pXSide, string pYSide,
            string pMediumName, string pDocumentName)
        {
            // Step name reported in the wrapping exception; it stays "Start" because this method
            // does not update it.
            string currMethod = "Start";
            try
            {
                ClsPage.XSide vXSide = ClsPage.XSide.left;
                switch (pXSide.ToLower())
                {
                    case "left":
                        vXSide = ClsPage.XSide.left;
                        break;
                    case "right":
                        vXSide = ClsPage.XSide.right;
                        break;
                }
                ClsPage.YSide vYSide = ClsPage.YSide.bottom;
                switch (pYSide.ToLower())
                {
                    case "top":
                        vYSide = ClsPage.YSide.top;
                        break;
                    case "bottom":
                        vYSide = ClsPage.YSide.bottom;
                        break;
                }

                // The pixel arithmetic and all image I/O happen in AddBarcode; this call only
                // forwards the arguments with the sides already parsed.
                AddBarcode(pFileName, pBarcodeValue, pBarcodeType, pDrawCaption, vXSide, vYSide, pXPos, pYPos, pWidth, pHeight, pMediumName, pDocumentName);
            }
            catch (Evreria.Exceptions.ClsExplicitException pExceptEx)
            {
                throw new Evreria.Exceptions.ClsException(pExceptEx);
            }
            catch (Evreria.Exceptions.ClsException pXcptEx)
            {
                throw new Evreria.Exceptions.ClsException(pXcptEx, ClsIpsGlobal.Rm.GetMessage("MethodFailed", "Evreria.IPSLib.ClsAddBarcode.Execute"), currMethod);
            }
            catch (Exception pEx)
            {
                throw new Evreria.Exceptions.ClsException(pEx, ClsIpsGlobal.Rm.GetMessage("MethodFailed", "Evreria.IPSLib.ClsAddBarcode.Execute"), currMethod);
            }

        }

        /// <summary>
        /// Overwrites pFileName in place and leaves no temporary file behind on success. Positions
        /// count from the chosen page edges: for right or bottom, pXPos/pYPos are distances
        /// measured inward from that edge.
        /// </summary>
        private void AddBarcode(
            string pFileName, string pBarcodeValue, string pBarcodeType,
            bool pDrawCaption, ClsPage.XSide pXPosFrom, ClsPage.YSide pYPosFrom, int pXPos, int pYPos, int pWidth, int pHeight,
            string pMediumName, string pDocumentName)
        {
            // Updated before each risky step so the exception text names the step that failed,
            // such as "Crop" or "Merge".
            string currMethod = "start";
            try
            {
                // Validate parameter
                if (pFileName == null) throw new Evreria.Exceptions.ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pImagePath"), currMethod);
                if (pBarcodeValue == null) throw new Evreria.Exceptions.ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pBarcodeValue"), currMethod);
                if (pBarcodeType == null) throw new Evreria.Exceptions.ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pBarcodeType"), currMethod);
                if (pMediumName == null) throw new Evreria.Exceptions.ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pMediumName"), currMethod);
                if (pDocumentName == null) throw new Evreria.Exceptions.ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pDocumentName"), currMethod);

                // ImagXpress1 must exist before any ImageX or Processor, since every load and
                // processor below is created against it.
                currMethod = "Licensing";
                Accusoft.ImagXpressSdk.ImagXpress ImagXpress1 = new Accusoft.ImagXpressSdk.ImagXpress();
                ImagXpress1.Licensing.UnlockRuntime(
                    0, 0, 0, 0);

                // Declared outside the inner try so the finally block can see and dispose
                // whichever of them were created before a failure.
                Accusoft.ImagXpressSdk.ImageX ImageX1 = null;
                Accusoft.ImagXpressSdk.Processor Processor1 = null;
                Accusoft.ImagXpressSdk.ImageX vBarcodeImage = null;
                Accusoft.ImagXpressSdk.Processor vBarcodeProcessor = null;

                try
                {
                    ImageX1 = Accusoft.ImagXpressSdk.ImageX.FromFile(ImagXpress1, pFileName);
                    Processor1 = new Accusoft.ImagXpressSdk.Processor(ImagXpress1, ImageX1);

                    // check if image is binary or grayscale
                    int vBitsPerPixel = ImageX1.ImageXData.BitsPerPixel;

                    currMethod = "convert to pixel";
                    ClsPage.ImgPoint vStartPoint = ClsPage.ConvertToPixel(new ClsPage.ImgPoint(pXPos, pYPos, ClsPage.EUnit.pixel), ImageX1);
                    // Mirrors x for the right edge. Example on a 2480-wide page: x=400 with
                    // pWidth=300 gives 2480-400-1=2079; x=100 is below pWidth, so the left edge
                    // becomes 2480-300-1=2179. The test uses the raw pWidth, not the converted
                    // size.
                    if (pXPosFrom == ClsPage.XSide.right)
                    {
                        if (vStartPoint.iX >= pWidth)
                        {
                            vStartPoint.iX = ImageX1.ImageXData.Width - vStartPoint.iX - 1;
                        }
                        else
                        {
                            vStartPoint.iX = ImageX1.ImageXData.Width - pWidth - 1;
                        }
                    }
                    // Same mirroring for the bottom edge. Example on a 3508-high page: y=200 with
                    // pHeight=100 gives 3508-200-1=3307.
                    if (pYPosFrom == ClsPage.YSide.bottom)
                    {
                        if (vStartPoint.iY >= pHeight)
                        {
                            vStartPoint.iY = ImageX1.ImageXData.Height - vStartPoint.iY - 1;
                        }
                        else
                        {
                            vStartPoint.iY = ImageX1.ImageXData.Height - pHeight - 1;
                        }
                    }
                    currMethod = "convert to pixel2";
                    // Target barcode size in page pixels, used both for the Resize and for the
                    // merge area.
                    ClsPage.ImgPoint vSize = ClsPage.ConvertToPixel(new ClsPage.ImgPoint(pWidth, pHeight, ClsPage.EUnit.pixel), ImageX1);

                    currMethod = "inMemoryImage";
                    // The barcode is painted onto this graphics surface; both the bitmap and the
                    // Graphics are disposed right after painting.
                    System.Drawing.Bitmap vMemoryImage = new System.Drawing.Bitmap(300, 300, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
                    System.Drawing.Graphics vGraphics = System.Drawing.Graphics.FromImage(vMemoryImage);

                    // save barcode into file
                    currMethod = "new Rbarcode1D";
                    // RBarcode renders the value; an unsupported type name makes GetBarcodeType
                    // throw before anything is written to disk.
                    J4L.RBarcode.Rbarcode1D vCodeIn = new J4L.RBarcode.Rbarcode1D();
                    vCodeIn.code = pBarcodeValue;
                    currMethod = "GetBarcodeType";
                    vCodeIn.BarType = GetBarcodeType(pBarcodeType);
                    // Module width of 1 keeps the rendered bars at their smallest before the
                    // Resize step scales them to the requested size.
                    vCodeIn.Xsize = 1;
                    vCodeIn.BarDrawText = pDrawCaption;
                    currMethod = "get temp. Barcodefilename";
                    // The temporary GIF is built from the page path. Example: C:\scan\p1.tif gives
                    // C:\scan\p1_AddBarcode.gif.
                    string vBarcodefilename = System.IO.Path.GetDirectoryName(pFileName) + @"\" + System.IO.Path.GetFileNameWithoutExtension(pFileName) + @"_AddBarcode.gif";
                    // An existing file of that name is removed first so the reload below cannot
                    // pick up a stale barcode.
                    if (System.IO.File.Exists(vBarcodefilename))
                    {
                        System.IO.File.Delete(vBarcodefilename);
                    }
                    currMethod = "saveToFile";
                    vCodeIn.saveToFile(vBarcodefilename, "GIF");
                    currMethod = "paintBarcode";
                    vCodeIn.paintBarcode(vGraphics);
                    currMethod = "saveToFile";
                    vCodeIn.saveToFile(vBarcodefilename, "GIF");
                    vGraphics.Dispose();
                    vMemoryImage.Dispose();
                    // The barcode is reloaded from the GIF so ImagXpress can process it and merge
                    // it like any other image.
                    vBarcodeImage = Accusoft.ImagXpressSdk.ImageX.FromFile(ImagXpress1, vBarcodefilename);
                    vBarcodeProcessor = new Accusoft.ImagXpressSdk.Processor(ImagXpress1, vBarcodeImage);
                    currMethod = "set MemoryImage";

                    // Only pages with 1 bit per pixel get a binarized barcode, so the merged
                    // pixels match a black-and-white page.
                    if (vBitsPerPixel == 1)
                    {
                        currMethod = "Binarize";
                        vBarcodeProcessor.Binarize(
                            Accusoft.ImagXpressSdk.BinarizeMode.QuickText, 50, 152, 0, 1, 0, 1,
                            Accusoft.ImagXpressSdk.BinarizeBlur.Off);
                    }

                    currMethod = "Crop";
                    // Cuts the quiet-zone margins off the rendered barcode. The height keeps the
                    // caption (paintedHeight plus 5 pixels) when pDrawCaption is true, and
                    // otherwise only BarHeight.
                    vBarcodeProcessor.Crop(new System.Drawing.Rectangle(
                        vCodeIn.leftMargin, vCodeIn.topMargin,
                        vCodeIn.paintedWidth - vCodeIn.leftMargin, pDrawCaption ? vCodeIn.paintedHeight + 5 : vCodeIn.BarHeight));

                    currMethod = "Resize";
                    // Scales the cropped barcode to exactly vSize, so the area set on the page
                    // below matches it.
                    vBarcodeProcessor.Resize(
                        new System.Drawing.Size(new System.Drawing.Point(vSize.iX, vSize.iY)),
                        Accusoft.ImagXpressSdk.ResizeType.Standard);

                    currMethod = "Area";
                    // Min clamps the start to the page size. Example: x = 2079 on a 2480-wide page
                    // gives a left edge of 2079.
                    var vArea = new System.Drawing.RectangleF(
                        (float)(Math.Min(vStartPoint.iX, ImageX1.ImageXData.Width)), (float)(Math.Min(vStartPoint.iY, ImageX1.ImageXData.Height)),
                        (float)(vSize.iX), (float)(vSize.iY));
                    // Merge works only inside the area set here, which places the barcode at the
                    // computed start point.
                    Processor1.SetArea(vArea);

                    currMethod = "Merge";
                    // MergeSize.Crop keeps any part of the barcode that runs past the area or page
                    // edge from enlarging the page.
                    Processor1.Merge(
                        ref vBarcodeImage,
                        Accusoft.ImagXpressSdk.MergeSize.Crop,
                        Accusoft.ImagXpressSdk.MergeStyle.Normal,
                        false,
                        System.Drawing.Color.ForestGreen,
                        100,
                        100);

                    currMethod = "save imagefile";

                    currMethod = "CreateSaveOptions";
                    // The SaveOptions class is where you define how the new image will be saved
                    Accusoft.ImagXpressSdk.SaveOptions vSaveOptions = new Accusoft.ImagXpressSdk.SaveOptions();

                    // Setup the save options to save using the format in which this image was originally loaded
                    vSaveOptions.Format = ImageX1.ImageXData.Format;

                    // Setup the compression of the file to the source file compression with 
                    // the SaveOptions.Tiff properties, in case it's a Tiff
                    if ((vSaveOptions.Format == Accusoft.ImagXpressSdk.ImageXFormat.Tiff))
                    {
                        // TIFF pages keep their source compression and are written as a single
                        // page.
                        vSaveOptions.Tiff.Compression = ImageX1.ImageXData.Compression;
                        vSaveOptions.Tiff.MultiPage = false;
                    }
                    // Setup the subsampling and progressive encoding for the jpeg image
                    if ((vSaveOptions.Format == Accusoft.ImagXpressSdk.ImageXFormat.Jpeg))
                    {
                        vSaveOptions.Jpeg.SubSampling = Accusoft.ImagXpressSdk.SubSampling.Subsample_1x1_1x1_1x1;
                        vSaveOptions.Jpeg.Progressive = true;
                    }

                    // Save the image to the output file
                    currMethod = "Save image";
                    // Replaces the original page file with the barcoded version.
                    ImageX1.Save(pFileName, vSaveOptions);

                    // dispose 
                    currMethod = "Dispose";
                    Processor1.Dispose();
                    ImageX1.Dispose();
                    vBarcodeProcessor.Dispose();
                    vBarcodeImage.Dispose();
                    ImagXpress1.Dispose();

                    // Delete temp barcodefile
                    currMethod = "delete temp. barcodefile";
                    // The temporary GIF is removed only after a successful save; if an earlier
                    // step throws, it remains on disk.
                    System.IO.File.Delete(vBarcodefilename);
                }
                catch (Evreria.Exceptions.ClsException pXcptEx)
                {
                    // Adds the file, medium, document, value and type to the message, so a failure
                    // can be traced to the exact page and barcode.
                    throw new Evreria.Exceptions.ClsException(pXcptEx, ClsIpsGlobal.Rm.GetMessage("AddBarcodeFailed", pFileName, pMediumName, pDocumentName, pBarcodeValue, pBarcodeType), currMethod);
                }
                catch (Exception pEx)
                {
                    throw new Evreria.Exceptions.ClsException(pEx, ClsIpsGlobal.Rm.GetMessage("AddBarcodeFailed", pFileName, pMediumName, pDocumentName, pBarcodeValue, pBarcodeType), currMethod);
                }
                finally
                {
                    // The finally block releases the page and barcode objects even when a step throws.
                    currMethod = "Dispose 2";
                    // Each object is checked for null because a failure can happen before some of
                    // them are created.
                    if (vBarcodeProcessor != null) vBarcodeProcessor.Dispose();
                    if (vBarcodeImage != null) vBarcodeImage.Dispose();
                    if (Processor1 != null) Processor1.Dispose();
                    if (ImageX1 != null) ImageX1.Dispose();
                    if (ImagXpress1 != null) ImagXpress1.Dispose();
                }

            }
            catch (Evreria.Exceptions.ClsException pXcptEx)
            {
                // Outer layer that also catches the null-argument errors and adds the method name
                // to the ClsException chain.
                throw new Evreria.Exceptions.ClsException(pXcptEx, ClsIpsGlobal.Rm.GetMessage("MethodFailed", "Evreria.IPSLib.ClsAddBarcode.AddBarcode"), currMethod);
            }
            catch (Exception pEx)
            {
                throw new Evreria.Exceptions.ClsException(pEx, ClsIpsGlobal.Rm.GetMessage("MethodFailed", "Evreria.IPSLib.ClsAddBarcode.AddBarcode"), currMethod);
            }
        }

        /// <summary>
        /// Maps a case-insensitive type name to an RBarcode constant. Seventeen names are known,
        /// such as "Code128" mapping to CODE128.
        /// </summary>
        private int GetBarcodeType(string pBarcodeType)
        {
            string currMethod = "start";
            try
            {
                switch (pBarcodeType.ToLower())
                {
                    case "bar39":
                        return J4L.RBarcode.Rbarcode1D.BAR39;
                    case "bar39ext":
                        return J4L.RBarcode.Rbarcode1D.BAR39EXT;
                    case "codabar":
                        return J4L.RBarcode.Rbarcode1D.CODABAR;
                    case "code11":
                        return J4L.RBarcode.Rbarcode1D.CODE11;
                    case "code128":
                        return J4L.RBarcode.Rbarcode1D.CODE128;
                    case "code93":
                        return J4L.RBarcode.Rbarcode1D.CODE93;
                    case "code93ext":
                        return J4L.RBarcode.Rbarcode1D.CODE93EXT;
                    case "ean128":
                        return J4L.RBarcode.Rbarcode1D.EAN128;
                    case "ean13":
                        return J4L.RBarcode.Rbarcode1D.EAN13;
                    case "ean8":
                        return J4L.RBarcode.Rbarcode1D.EAN8;
                    case "ind25":
                        return J4L.RBarcode.Rbarcode1D.IND25;
                    case "interleaved25":
                        return J4L.RBarcode.Rbarcode1D.INTERLEAVED25;
                    case "mat25":
                        return J4L.RBarcode.Rbarcode1D.MAT25;
                    case "msi":
                        return J4L.RBarcode.Rbarcode1D.MSI;
                    case "postnet":
                        return J4L.RBarcode.Rbarcode1D.POSTNET;
                    case "upca":
                        return J4L.RBarcode.Rbarcode1D.UPCA;
                    case "upce":
                        return J4L.RBarcode.Rbarcode1D.UPCE;

                    // An unknown name raises UnknownBarcodeType, which the catches below rethrow
                    // as a ClsException with a MethodFailed message.
                    default:
                        throw new Evreria.Exceptions.ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("UnknownBarcodeType", pBarcodeType), currMethod);
                }
            }
            catch (Evreria.Exceptions.ClsException pXcptEx)
            {
                throw new Evreria.Exceptions.ClsException(pXcptEx, ClsIpsGlobal.Rm.GetMessage("MethodFailed", "IPSLib.ClsPage.GetBarcodeType"), currMethod);
            }
            catch (Exception pEx)
            {
                throw new Evreria.Exceptions.ClsException(pEx, ClsIpsGlobal.Rm.GetMessage("MethodFailed", "IPSLib.ClsPage.GetBarcodeType"), currMethod);
            }
        }
    }
}
