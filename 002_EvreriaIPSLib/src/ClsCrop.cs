/*
 * Crops a page image by four margins with the ImagXpress SDK, working either on a caller's stream
 * or on a file on disk. Each overload unlocks the SDK runtime and loads the image. It turns the
 * top-left point and the far-side margins into pixels through ClsPage.ConvertToPixel, clamps the
 * remaining size at zero, crops, and saves in the image's own format, keeping TIFF compression or
 * applying JPEG settings. A step name is updated before each stage so that wrapped exceptions
 * report where a failure happened. Failures during cropping are wrapped twice: first with a crop
 * message carrying the margins, then with a method-failure message.
 */
using System;
using System.IO;
using System.Drawing;
using Accusoft.ImagXpressSdk;
using Evreria.Logging;
using Evreria.ServiceLogging;
using Evreria.Exceptions;
using Evreria.Messages;

namespace Evreria.IPSLib
{
  /// <summary>
  /// Holds no state, so one instance can serve any number of calls; each call creates its own SDK
  /// objects.
  /// </summary>
  public class ClsCrop
  {
    #region constructor
    public ClsCrop()
    {

    }
    #endregion

    #region public methods
    /// <summary>
    /// crops a stream by margins
    /// </summary>
    /// <param name="pStream">(value) </param>
    /// <param name="pFileName">(value) </param>
    /// <param name="pTopPointX">(value) </param>
    /// <param name="pTopPointY">(value) </param>
    /// <param name="pButtomPointX">(value) </param>
    /// <param name="pButtomPointY">(value) </param>
    /// <param name="pEUnit">(value) </param>
    /// <param name="pEvreriaContext">(value) </param>
    public void Execute ( Stream pStream,
                          string pFileName,
                          int pTopPointX,
                          int pTopPointY,
                          int pButtomPointX,
                          int pButtomPointY,
                          ClsPage.EUnit pEUnit,
                          ClsLogManager2 pLogMgr, 
                          string pMediumName,
                          string pDocumentName,
                          ClsEvreriaContext pEvreriaContext
                          )
    {

      // strStep names the stage in progress, and every catch passes it into the new exception so a
      // log shows which stage failed.
      string strStep = "Start";
      try
      {
        // Only the stream is checked. This throw happens outside the inner try, so it skips the
        // crop message and reaches the first outer catch.
        if (pStream == null)
          throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference","pStream"),strStep,pEvreriaContext);

        strStep = "Licensing";

        // A new SDK instance is created and unlocked on every call. The image and processor below
        // are bound to it, which is why it is disposed after them.
        Accusoft.ImagXpressSdk.ImagXpress objImagXpress = new Accusoft.ImagXpressSdk.ImagXpress();
        objImagXpress.Licensing.UnlockRuntime(1908224323, 373676816, 1341834559, 9743);

       
        strStep = "Load";
        // Rewinds so the image is read from the start of the stream, whatever position the caller
        // left it at.
        pStream.Seek(0, SeekOrigin.Begin);
        Accusoft.ImagXpressSdk.ImageX objImageX = Accusoft.ImagXpressSdk.ImageX.FromStream(objImagXpress, pStream);

        strStep = "Create ImageX Processor";
        // The processor works on objImageX itself, so the crop below changes the image that is
        // saved afterwards.
        Accusoft.ImagXpressSdk.Processor objImageXProcessor = new Accusoft.ImagXpressSdk.Processor(objImagXpress, objImageX);
        try
        {
          ClsPage.ImgPoint aTopLeft, aButtomRight , aStart, aEnd;
          int iWidth, iHeight;
          aTopLeft.iX = pTopPointX;
          aTopLeft.iY = pTopPointY;
          aTopLeft.eUnit = pEUnit;
          aButtomRight.iX = pButtomPointX;
          aButtomRight.iY = pButtomPointY;
          aButtomRight.eUnit = pEUnit;

          strStep = "Convert to Pixel";
          // The first point is the crop origin: its pixel X and Y become the left and top of the
          // crop rectangle.
          aStart = ClsPage.ConvertToPixel(aTopLeft, objImageX);
          strStep = "Convert to Pixel Distance";
          // The second point is used as margins, not as a corner: its pixel X is cut from the
          // right edge and its Y from the bottom edge.
          aEnd = ClsPage.ConvertToPixel(aButtomRight, objImageX);

          // Example: a 2480 x 3508 image with start (100, 50) and end margins (200, 150) gives
          // width 2480 - 100 - 200 = 2180 and height 3508 - 50 - 150 = 3308, so the crop is
          // Rectangle(100, 50, 2180, 3308).
          iWidth = objImageX.ImageXData.Width - aStart.iX - aEnd.iX;
          // Margins wider than the image would give a negative size; it is clamped to zero
          // instead.
          if (iWidth < 0)
            iWidth = 0;
          iHeight = objImageX.ImageXData.Height - aStart.iY - aEnd.iY;
          if (iHeight < 0)
            iHeight = 0;

          strStep = "crop";
          // Unlike the file overload, this overload passes a clamped zero width or height on to
          // Crop without a separate check.
          objImageXProcessor.Crop(new Rectangle(aStart.iX, aStart.iY, iWidth, iHeight));

          strStep = "CreateSaveOptions";
          Accusoft.ImagXpressSdk.SaveOptions objOptions = new Accusoft.ImagXpressSdk.SaveOptions();
          // The output keeps the input format, so the stream gets back the same kind of image it
          // held.
          objOptions.Format = objImageX.ImageXData.Format;

          if (objOptions.Format == Accusoft.ImagXpressSdk.ImageXFormat.Tiff)
          {
            // TIFF output keeps the source compression and is written as a single page.
            objOptions.Tiff.Compression = objImageX.ImageXData.Compression;
            objOptions.Tiff.MultiPage = false;
          }
          if (objOptions.Format == Accusoft.ImagXpressSdk.ImageXFormat.Jpeg)
          {
            // JPEG output uses 1:1:1 sampling, so colour resolution is not reduced, and is written
            // progressive.
            objOptions.Jpeg.SubSampling = Accusoft.ImagXpressSdk.SubSampling.SubSampling111;
            objOptions.Jpeg.Progressive = true;
          }

          strStep = "Save image";          
          // The cropped image replaces the image in the stream it was read from.
          pStream.Seek(0, SeekOrigin.Begin);
          // Truncating after the rewind drops the old bytes, so a cropped image that is shorter
          // than the original leaves no trailing data in the stream.
          pStream.SetLength(0);
          objImageX.SaveStream(pStream,objOptions);
          // A second copy goes to a file named pFileName with "1" appended. C# treats a null
          // string as empty when concatenating, so a null pFileName writes a file named 1.
          objImageX.Save(pFileName+"1"  ,objOptions);

          strStep = "Dispose";
          objImageXProcessor.Dispose();
          objImageX.Dispose();
          objImagXpress.Dispose();
        }
        catch (ClsException E)
        {
          // Inner wrap for any failure from conversion to save, carrying the medium and document
          // names and all four margin values; this overload has no file name, so "" fills that
          // argument.
          throw new ClsException(E,
                                   ClsIpsGlobal.Rm.GetMessage("CropFailed", 
                                                               "", 
                                                               pMediumName, 
                                                               pDocumentName , 
                                                               pTopPointX,
                                                               pTopPointY, 
                                                               pButtomPointX,
                                                               pButtomPointY),                                                               
                                  strStep,pEvreriaContext);
        }
        catch (Exception E)
        {
          throw new ClsException(E,
                                    ClsIpsGlobal.Rm.GetMessage("CropFailed" , 
                                                               "", 
                                                               pMediumName, 
                                                               pDocumentName , 
                                                               pTopPointX,
                                                               pTopPointY, 
                                                               pButtomPointX,
                                                               pButtomPointY),
                                    strStep,pEvreriaContext);
        }
        finally
        {
          // This finally runs after an inner catch has built its exception. When a failure
          // propagates, the outer catch therefore records Dispose 2 as the step, while the inner
          // exception keeps the stage that really failed.
          strStep = "Dispose 2";
          if (objImageXProcessor != null)
            objImageXProcessor.Dispose();
          if (objImageX != null)
            objImageX.Dispose();
          if (objImagXpress != null)
            objImagXpress.Dispose();
        }
      }
      catch (ClsExplicitException E)
      {
        // Rewraps the null-stream exception without adding a message or step.
        throw new ClsException(E);
      }
      catch (ClsException E)
      {
        // Everything else, including the crop failures already wrapped above, gets a second layer
        // that names this method.
        throw new ClsException(E,
                                 ClsIpsGlobal.Rm.GetMessage("MethodFailed","IPSLib.ClsCrop.Execute"),
                                strStep,pEvreriaContext);
      }
      catch (Exception E)
      {
        throw new ClsException(E,
                                 ClsIpsGlobal.Rm.GetMessage("MethodFailed","IPSLib.ClsCrop.Execute"),
                                strStep,pEvreriaContext);
      }
    }                       


    /// <summary>
    /// crops a file by margins
    /// </summary>
    /// <param name="pFileName">(value) </param>
    /// <param name="pTopPointX">(value) </param>
    /// <param name="pTopPointY">(value) </param>
    /// <param name="pButtomPointX">(value) </param>
    /// <param name="pButtomPointY">(value) </param>
    /// <param name="pEUnit">(value) </param>
    /// <param name="pEvreriaContext">(value) </param>
    /// <param name="pMediumName"></param>
    /// <param name="pDocumentName"></param> 
    /// <param name="pLogMgr">(value) </param>   
    public void Execute(  string pFileName,
                          int pTopPointX,
                          int pTopPointY,
                          int pButtomPointX,
                          int pButtomPointY,
                          ClsPage.EUnit pEUnit,
                          ClsLogManager2 pLogMgr, 
                          string pMediumName,
                          string pDocumentName,
                          ClsEvreriaContext pEvreriaContext
                          )
    {

      string strStep = "Start";
      try
      {
        // Only null is rejected here. A missing or unreadable path fails in FromFile, which runs
        // before the inner try, so it is wrapped only by the outer catch, with step Load.
        if (pFileName == null)
          throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pFileName"), strStep, pEvreriaContext);

        strStep = "Licensing";

        Accusoft.ImagXpressSdk.ImagXpress objImagXpress = new Accusoft.ImagXpressSdk.ImagXpress();
        objImagXpress.Licensing.UnlockRuntime(1908224323, 373676816, 1341834559, 9743);

       
        strStep = "Load";
        
        // The image is loaded from the same path that the cropped result is later written back to.
        Accusoft.ImagXpressSdk.ImageX objImageX = Accusoft.ImagXpressSdk.ImageX.FromFile(objImagXpress, pFileName);

        strStep = "Create ImageX Processor";
        Accusoft.ImagXpressSdk.Processor objImageXProcessor = new Accusoft.ImagXpressSdk.Processor(objImagXpress, objImageX);
        try
        {
          ClsPage.ImgPoint aTopLeft, aButtomRight, aStart, aEnd;
          int iWidth, iHeight;
          aTopLeft.iX = pTopPointX;
          aTopLeft.iY = pTopPointY;
          aTopLeft.eUnit = pEUnit;
          aButtomRight.iX = pButtomPointX;
          aButtomRight.iY = pButtomPointY;
          aButtomRight.eUnit = pEUnit;

          strStep = "Convert to Pixel";
          aStart = ClsPage.ConvertToPixel(aTopLeft, objImageX);
          strStep = "Convert to Pixel";
          aEnd = ClsPage.ConvertToPixel(aButtomRight, objImageX);

          // Same margin arithmetic as the stream overload: the right and bottom margins are
          // subtracted from the full size, and negative results are clamped to zero.
          iWidth = objImageX.ImageXData.Width - aStart.iX - aEnd.iX;
          if (iWidth < 0)
            iWidth = 0;
          iHeight = objImageX.ImageXData.Height - aStart.iY - aEnd.iY;
          if (iHeight < 0)
            iHeight = 0;

          // Only this overload refuses an empty result. For example, width 1000 with start 600 and
          // end 500 gives -100, which is clamped to 0; the crop is then skipped and an exception
          // is thrown, leaving the file on disk unchanged.
          bool bCrop = true;
          if (iWidth == 0) bCrop = false;
          if (iHeight == 0) bCrop = false;
          
          if (bCrop)
          {
            strStep = "crop";
            objImageXProcessor.Crop(new Rectangle(aStart.iX, aStart.iY, iWidth, iHeight));

            strStep = "CreateSaveOptions";
            Accusoft.ImagXpressSdk.SaveOptions objOptions = new Accusoft.ImagXpressSdk.SaveOptions();
            objOptions.Format = objImageX.ImageXData.Format;

            if (objOptions.Format == Accusoft.ImagXpressSdk.ImageXFormat.Tiff)
            {
              objOptions.Tiff.Compression = objImageX.ImageXData.Compression;
              objOptions.Tiff.MultiPage = false;
            }
            if (objOptions.Format == Accusoft.ImagXpressSdk.ImageXFormat.Jpeg)
            {
              objOptions.Jpeg.SubSampling = Accusoft.ImagXpressSdk.SubSampling.SubSampling111;
              objOptions.Jpeg.Progressive = true;
            }

            strStep = "Save image";          
            // The cropped image overwrites the file it was loaded from, using the format,
            // compression and JPEG settings chosen above.
            objImageX.Save(pFileName  ,objOptions);
          }
          else
            throw new ClsException(new ClsMessage(ClsIpsGlobal.Rm.GetMessage("InvalidParaneter"),strStep));

          strStep = "Dispose";
          objImageXProcessor.Dispose();
          objImageX.Dispose();
          objImagXpress.Dispose();
        }
        catch (ClsException E)
        {
          // This overload includes the file name in the crop message.
          throw new ClsException(E,
                                   ClsIpsGlobal.Rm.GetMessage("CropFailed", 
                                                               pFileName, 
                                                               pMediumName, 
                                                               pDocumentName , 
                                                               pTopPointX,
                                                               pTopPointY, 
                                                               pButtomPointX,
                                                               pButtomPointY),                                                               
                                  strStep,pEvreriaContext);
        }
        catch (Exception E)
        {
          throw new ClsException(E,
                                    ClsIpsGlobal.Rm.GetMessage("CropFailed" , 
                                                               pFileName, 
                                                               pMediumName, 
                                                               pDocumentName , 
                                                               pTopPointX,
                                                               pTopPointY, 
                                                               pButtomPointX,
                                                               pButtomPointY),
                                    strStep,pEvreriaContext);
        }
        finally
        {
          strStep = "Dispose 2";
          if (objImageXProcessor != null)
            objImageXProcessor.Dispose();
          if (objImageX != null)
            objImageX.Dispose();
          if (objImagXpress != null)
            objImagXpress.Dispose();
        }
       
      }
      catch (ClsExplicitException E)
      {
        // Rewraps the null-path exception without adding a message or step.
        throw new ClsException(E);
      }
      catch (ClsException E)
      {
        // Adds the method-failure layer on top of any crop failure, so a crop error reaches the
        // caller wrapped twice.
        throw new ClsException(E,
                                 ClsIpsGlobal.Rm.GetMessage("MethodFailed", "IPSLib.ClsCrop.Execute"),
                                strStep, pEvreriaContext);
      }
      catch (Exception E)
      {
        throw new ClsException(E,
                                 ClsIpsGlobal.Rm.GetMessage("MethodFailed", "IPSLib.ClsCrop.Execute"),
                                strStep, pEvreriaContext);
      }
    }                    
    #endregion

   
  }
}
