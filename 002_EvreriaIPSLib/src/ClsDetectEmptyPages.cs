/*
 * Decides whether a scanned page is empty, and prepares front and rear image pairs for that check,
 * using the ImagXpress SDK. The Execute overloads build a ClsPage and hand their arguments and out
 * parameters straight to its IsEmpty method, for a stream, for a file, or for a file with a
 * binarize flag. The PrepareImage overloads load a front image from the source file and a rear
 * image from the destination file. They dilate the front, mirror the rear, merge the front into
 * the rear and save the result over the destination file. Each method tracks a step name: explicit
 * exceptions are rewrapped with their own type, and all others become ClsException with a method
 * message.
 */
using System;
using System.IO;
using Accusoft.ImagXpressSdk;
using Evreria.Logging;
using Evreria.Exceptions;
using System.Drawing;
using System.Drawing.Imaging;
namespace Evreria.IPSLib
{
   
  /// <summary>
  /// Holds no state; each call builds its own ClsPage or SDK objects.
  /// </summary>
  public class ClsDetectEmptyPages
  {
    public ClsDetectEmptyPages()
    {
   
    }
    #region constructor

    #endregion

    #region public methods

    /// <summary>
    /// detects whether the page is empty
    /// </summary>
    /// <param name="pLogMgr">(value) </param>
    /// <param name="pMediumStream">(value) </param>
    /// <param name="pX0">(value) </param>
    /// <param name="pY0">(value) </param>
    /// <param name="pNbrOfZones">(value) </param>
    /// <param name="pNbrWidthMin">(value) </param>
    /// <param name="pBorderInPixel">(value) </param>
    /// <param name="pRemoveNoise">(value) </param>
    /// <param name="pBlackDispersitionAverage">(reference) </param>
    /// <param name="pBlackDispersitionRelative">(reference) </param>
    /// <param name="pDistance">(reference) </param>
    /// <returns>whether the page is empty</returns>
    public bool Execute(ClsLogManager2 pLogMgr,
                             System.IO.Stream pMediumStream, 
                             double pX0, double pY0, 
                             int pNbrOfZones,
                             int pNbrWidthMin,
                             int pBorderInPixel,
                             int pRemoveNoise,
                             out double pBlackDispersitionAverage,

                             out double pBlackDispersitionRelative,
                             out double    pDistance                    
                          )
    {
      // Names the stage in progress for the exception message if something fails.
      string strStep ="Start";
      try
      {
        strStep = "create Page";
        ClsPage CPage = new ClsPage("");
        strStep = "Execute IsEmpty";
        // The return value and all three out values come straight from IsEmpty. If it throws, the
        // out values never reach the caller, who gets a wrapped exception instead.
        bool bRV = CPage.IsEmpty    (pMediumStream,
                               pLogMgr,pX0, pY0, 
                               pNbrOfZones,
                               pNbrWidthMin,
                               pBorderInPixel,
                               pRemoveNoise,
                               out pBlackDispersitionAverage,
                             
                               out pBlackDispersitionRelative,

                               out pDistance

                               );
                  
        return bRV;
      }
      catch (ClsExplicitException E)
      {
        // Explicit exceptions are rewrapped with the same type, while every other failure becomes
        // a ClsException with the detection-failed message and the step.
        throw new ClsExplicitException(E);
      }
      catch (ClsException E)
      {        
        throw new ClsException(E,ClsIpsGlobal.Rm.GetMessage("ExecuteDetectEmptyPageFailed"), strStep);                                
      }
      catch (Exception E)
      {
        throw new ClsException( E ,ClsIpsGlobal.Rm.GetMessage("ExecuteDetectEmptyPageFailed"), strStep);                                                      
      }
    } 


      //This method does not binarize the fronts or the rears
      public void PrepareImage(ClsLogManager2 pLogMgr, string pDestinationFileName, string pSourceFileName,int pDilateFator)
    {
      // Names the stage in progress, so a failure message tells which load, dilate, merge or save
      // step was reached.
      string strStep = "Start";
      try
      {
        strStep = "Licensing";

        // One SDK instance per call. Both views, the processors and the images belong to it, so it
        // is disposed last.
        Accusoft.ImagXpressSdk.ImagXpress objImagXpress = new Accusoft.ImagXpressSdk.ImagXpress();
        objImagXpress.Licensing.UnlockRuntime(1908224323, 373676816, 1341834559, 9743);

        Accusoft.ImagXpressSdk.ImageXView objImageXViewFront = new Accusoft.ImagXpressSdk.ImageXView(objImagXpress);
        strStep = "Load front page";
        // The front comes from pSourceFileName and the rear from pDestinationFileName; only the
        // rear file is rewritten at the end.
        objImageXViewFront.Image = Accusoft.ImagXpressSdk.ImageX.FromFile(objImagXpress, pSourceFileName);

        Accusoft.ImagXpressSdk.ImageXView objImageXViewRear = new Accusoft.ImagXpressSdk.ImageXView(objImagXpress);
        strStep = "Load rear page";
        objImageXViewRear.Image = Accusoft.ImagXpressSdk.ImageX.FromFile(objImagXpress, pDestinationFileName);
 

  
        // Save options are read from the rear before it is processed, so the output keeps the
        // rear's format and, for TIFF, its compression.
        Accusoft.ImagXpressSdk.SaveOptions OptionsForRear = new Accusoft.ImagXpressSdk.SaveOptions();
        OptionsForRear.Format = objImageXViewRear.Image.ImageXData.Format;

        // The switch compares the format's enum name as text. Formats other than Tiff and Jpeg
        // keep default options apart from the format itself.
        switch (objImageXViewRear.Image.ImageXData.Format.ToString())
        {
          case "Tiff":
            OptionsForRear.Tiff.Compression = objImageXViewRear.Image.ImageXData.Compression;
            break;

          case "Jpeg":
            OptionsForRear.Jpeg.SubSampling = Accusoft.ImagXpressSdk.SubSampling.SubSampling111;
            OptionsForRear.Jpeg.Progressive = true;
            break;
          default:
            break;
        }

        // The front processor changes the front image in place, so the dilated front is what gets
        // merged.
        Accusoft.ImagXpressSdk.Processor objProcessorFront = new Accusoft.ImagXpressSdk.Processor(objImagXpress, objImageXViewFront.Image);
        
        strStep = "Dilate Frontpage";

          // TIFF fronts use DocumentDilate with the caller's factor, narrowed to short through its
          // text; other formats use plain Dilate, and the factor is ignored.
          if (objProcessorFront.Image.ImageXData.Format == Accusoft.ImagXpressSdk.ImageXFormat.Tiff)
            objProcessorFront.DocumentDilate(short.Parse(pDilateFator.ToString()), Accusoft.ImagXpressSdk.EnhancementDirection.AutoDirection);
          else
            objProcessorFront.Dilate();
          
          
        // The rear processor works on the rear view's image, which is the image saved at the end.
        Accusoft.ImagXpressSdk.Processor objProcessorRear = new Accusoft.ImagXpressSdk.Processor(objImagXpress, objImageXViewRear.Image);

        // Mirror changes the rear in place before the merge, and the mirrored result is what gets
        // saved.
        objProcessorRear.Mirror();

        // The merge area is copied field by field from the rear view's rubberband; nothing in this
        // method sets the rubberband before it is read.
        PointF Start = new PointF(objImageXViewRear.Rubberband.Dimensions.X, objImageXViewRear.Rubberband.Dimensions.Y);
        SizeF SizeMerge = new SizeF(objImageXViewRear.Rubberband.Dimensions.Width, objImageXViewRear.Rubberband.Dimensions.Height);
        RectangleF rec = new RectangleF(Start, SizeMerge);

        objProcessorRear.SetArea(rec);

        // img starts as the front image and is passed by ref to Merge; it is disposed on its own
        // during cleanup.
        Accusoft.ImagXpressSdk.ImageX img = objImageXViewFront.Image;



          // The merge style follows the rear's format: TIFF uses Difference and then negates the
          // rear, while other formats use And with no negate.
          if (objProcessorRear.Image.ImageXData.Format == Accusoft.ImagXpressSdk.ImageXFormat.Tiff)
          {
            strStep = "Merge";
            objProcessorRear.Merge(ref img, Accusoft.ImagXpressSdk.MergeSize.TargetImage, Accusoft.ImagXpressSdk.MergeStyle.Difference, false, Color.White, 100, 100);
            strStep = "Negate Rearpage";
            objProcessorRear.Negate();
          }
          else
          {
            strStep = "Merge";
            objProcessorRear.Merge(ref img, Accusoft.ImagXpressSdk.MergeSize.TargetImage, Accusoft.ImagXpressSdk.MergeStyle.And  , false, Color.White, 100, 100);
          }
        
        

        strStep = "Save Rearpage";
        // Overwrites the rear file with the merged image, using the options read before
        // processing.
        objImageXViewRear.Image.Save(pDestinationFileName, OptionsForRear);

        // Images are disposed before the rear processor and the views, and the SDK instance last.
        strStep = "Dispose objects";
        objImageXViewRear.Image.Dispose();
        objImageXViewFront.Image.Dispose();
        img.Dispose();
        objProcessorRear.Dispose();
        objImageXViewFront.Dispose();
        objImageXViewRear.Dispose();

        objImagXpress.Dispose();
      }
      catch (ClsExplicitException E)
      {
        // Explicit exceptions keep their type; anything else is wrapped with the PrepareImage
        // failure message and the step reached.
        throw new ClsExplicitException(E);
      }
      catch (ClsException E)
      {
        throw new ClsException(E,
                                 ClsIpsGlobal.Rm.GetMessage("MethodFailed", "Evreria.IPSLib.ClsDetectEmptyPages.PrepareImage"),
                                strStep);

      }
      catch (Exception E)
      {
        throw new ClsException(E,
                                 ClsIpsGlobal.Rm.GetMessage("MethodFailed", "Evreria.IPSLib.ClsDetectEmptyPages.PrepareImage"),
                                strStep);
      }
    }

    //This method binarizes both fronts and rears if UseBinarize is set

    public void PrepareImage(ClsLogManager2 pLogMgr, string pDestinationFileName, string pSourceFileName, int pDilateFator ,bool UseBinarize)
    {
      // Names the stage in progress for the failure message.
      string strStep = "Start";
      try
      {
        strStep = "Licensing";

        // One SDK instance per call, owning every view, processor and image below, so it is
        // disposed last.
        Accusoft.ImagXpressSdk.ImagXpress objImagXpress = new Accusoft.ImagXpressSdk.ImagXpress();
        objImagXpress.Licensing.UnlockRuntime(1908224323, 373676816, 1341834559, 9743);

        Accusoft.ImagXpressSdk.ImageXView objImageXViewFront = new Accusoft.ImagXpressSdk.ImageXView(objImagXpress);
        strStep = "Load front page";
        objImageXViewFront.Image = Accusoft.ImagXpressSdk.ImageX.FromFile(objImagXpress, pSourceFileName);

        Accusoft.ImagXpressSdk.ImageXView objImageXViewRear = new Accusoft.ImagXpressSdk.ImageXView(objImagXpress);
        strStep = "Load rear page";
        // As in the other overload, the rear comes from the destination file, which is overwritten
        // at the end.
        objImageXViewRear.Image = Accusoft.ImagXpressSdk.ImageX.FromFile(objImagXpress, pDestinationFileName);



        // The rear's format and TIFF compression are captured before any processing changes the
        // image.
        Accusoft.ImagXpressSdk.SaveOptions OptionsForRear = new Accusoft.ImagXpressSdk.SaveOptions();
        OptionsForRear.Format = objImageXViewRear.Image.ImageXData.Format;

        switch (objImageXViewRear.Image.ImageXData.Format.ToString())
        {
          case "Tiff":
            OptionsForRear.Tiff.Compression = objImageXViewRear.Image.ImageXData.Compression;
            break;

          case "Jpeg":
            OptionsForRear.Jpeg.SubSampling = Accusoft.ImagXpressSdk.SubSampling.SubSampling111;
            OptionsForRear.Jpeg.Progressive = true;
            break;
          default:
            break;
        }

        Accusoft.ImagXpressSdk.Processor objProcessorFront = new Accusoft.ImagXpressSdk.Processor(objImagXpress, objImageXViewFront.Image);
        // The rear processor and img start as null and are assigned in whichever branch runs, so
        // both are set before the merge and cleanup.
        Accusoft.ImagXpressSdk.Processor objProcessorRear = null;

        Accusoft.ImagXpressSdk.ImageX img = null;
        // With UseBinarize, both pages are auto-binarized, the front is always dilated with
        // DocumentDilate whatever its format, and the merge is always Difference followed by
        // Negate. Without it, the steps match the other PrepareImage overload.
        if (UseBinarize)
        {

          strStep = "AutoBinarize front";
          // The front is binarized before dilation, so DocumentDilate works on a binarized image.
          objProcessorFront.AutoBinarize();


          strStep = "Dilate Frontpage";
          // short.Parse on the integer's text narrows it to short. A factor of 3 becomes 3, while
          // 40000 throws OverflowException, which the last catch wraps with step Dilate Frontpage.
          objProcessorFront.DocumentDilate(short.Parse(pDilateFator.ToString()), Accusoft.ImagXpressSdk.EnhancementDirection.AutoDirection);

          objProcessorRear = new Accusoft.ImagXpressSdk.Processor(objImagXpress, objImageXViewRear.Image);

          strStep = "AutoBinarize rear";
          // The rear is binarized before it is mirrored, so the merge combines two binarized
          // images.
          objProcessorRear.AutoBinarize();
          objProcessorRear.Mirror();

          // The area is taken from the rear view's rubberband, as in the other overload.
          PointF Start = new PointF(objImageXViewRear.Rubberband.Dimensions.X, objImageXViewRear.Rubberband.Dimensions.Y);
          SizeF SizeMerge = new SizeF(objImageXViewRear.Rubberband.Dimensions.Width, objImageXViewRear.Rubberband.Dimensions.Height);
          RectangleF rec = new RectangleF(Start, SizeMerge);

          objProcessorRear.SetArea(rec);

          img = objImageXViewFront.Image;


          strStep = "Merge";
          
          // Difference merge of the front into the rear, followed by Negate, regardless of the
          // rear's format.
          objProcessorRear.Merge(ref img, Accusoft.ImagXpressSdk.MergeSize.TargetImage, Accusoft.ImagXpressSdk.MergeStyle.Difference , false, Color.White, 100, 100);
          strStep = "Negate Rearpage";
          objProcessorRear.Negate();

        }
        else
        {
          strStep = "Dilate Frontpage";

          // Without binarizing, the dilation choice depends on format: TIFF uses DocumentDilate
          // with the factor, and other formats use plain Dilate.
          if (objProcessorFront.Image.ImageXData.Format == Accusoft.ImagXpressSdk.ImageXFormat.Tiff)
            objProcessorFront.DocumentDilate(short.Parse(pDilateFator.ToString()), Accusoft.ImagXpressSdk.EnhancementDirection.AutoDirection);
          else
            objProcessorFront.Dilate();


          objProcessorRear = new Accusoft.ImagXpressSdk.Processor(objImagXpress, objImageXViewRear.Image);

          objProcessorRear.Mirror();

          PointF Start = new PointF(objImageXViewRear.Rubberband.Dimensions.X, objImageXViewRear.Rubberband.Dimensions.Y);
          SizeF SizeMerge = new SizeF(objImageXViewRear.Rubberband.Dimensions.Width, objImageXViewRear.Rubberband.Dimensions.Height);
          RectangleF rec = new RectangleF(Start, SizeMerge);

          objProcessorRear.SetArea(rec);

          img = objImageXViewFront.Image;


          // Same format rule as the other overload: TIFF uses Difference then Negate, and other
          // formats use And.
          if (objProcessorRear.Image.ImageXData.Format == Accusoft.ImagXpressSdk.ImageXFormat.Tiff)
          {
            strStep = "Merge";
            objProcessorRear.Merge(ref img, Accusoft.ImagXpressSdk.MergeSize.TargetImage, Accusoft.ImagXpressSdk.MergeStyle.Difference, false, Color.White, 100, 100);
            strStep = "Negate Rearpage";
            objProcessorRear.Negate();
          }
          else
          {
            strStep = "Merge";
            objProcessorRear.Merge(ref img, Accusoft.ImagXpressSdk.MergeSize.TargetImage, Accusoft.ImagXpressSdk.MergeStyle.And    , false, Color.White, 100, 100);
          }
        }

        strStep = "Save Rearpage";
        // Saves the rear over the destination file with the options captured before processing.
        objImageXViewRear.Image.Save(pDestinationFileName, OptionsForRear);

        strStep = "Dispose objects";
        // Cleanup runs only when every step succeeded; on failure, control goes straight to the
        // catches below.
        objImageXViewRear.Image.Dispose();
        objImageXViewFront.Image.Dispose();
        img.Dispose();
        objProcessorRear.Dispose();
        objImageXViewFront.Dispose();
        objImageXViewRear.Dispose();

        objImagXpress.Dispose();
      }
      catch (ClsExplicitException E)
      {
        // Explicit exceptions keep their type; everything else is wrapped with the PrepareImage
        // failure message and step.
        throw new ClsExplicitException(E);
      }
      catch (ClsException E)
      {
        throw new ClsException(E,
                                 ClsIpsGlobal.Rm.GetMessage("MethodFailed", "Evreria.IPSLib.ClsDetectEmptyPages.PrepareImage"),
                                strStep);

      }
      catch (Exception E)
      {
        throw new ClsException(E,
                                 ClsIpsGlobal.Rm.GetMessage("MethodFailed", "Evreria.IPSLib.ClsDetectEmptyPages.PrepareImage"),
                                strStep);
      }
    } 
    /// <summary>
    /// detects whether the page is empty
    /// </summary>
    /// <param name="pLogMgr">(value) </param>
    /// <param name="pFileName">(value) </param>
    /// <param name="pX0">(value) </param>
    /// <param name="pY0">(value) </param>
    /// <param name="pNbrOfZones">(value) </param>
    /// <param name="pNbrWidthMin">(value) </param>
    /// <param name="pBorderInPixel">(value) </param>
    /// <param name="pRemoveNoise">(value) </param>
    /// <param name="pBlackDispersitionAverage">(reference) </param>
    /// <param name="pBlackDispersitionRelative">(reference) </param>
    /// <param name="pDistance">(reference) </param>
    /// <returns>whether the page is empty</returns>
    public bool Execute    (ClsLogManager2 pLogMgr,
                             string pFileName, 
                             double pX0, double pY0, 
                             int pNbrOfZones,
                             int pNbrWidthMin,
                             int pBorderInPixel,
                             int pRemoveNoise,
                             out double pBlackDispersitionAverage,

                             out double pBlackDispersitionRelative,
                             out double pDistance
                            )
    {
      string strStep ="Start";
      try
      {
        strStep = "create Page";
        ClsPage CPage = new ClsPage("");
        strStep = "Execute IsEmpty";
        // Same delegation as the stream overload, but IsEmpty receives the file name instead of a
        // stream.
        bool bRV = CPage.IsEmpty    (pFileName,
                               pLogMgr,pX0, pY0, 
                               pNbrOfZones,
                               pNbrWidthMin,
                               pBorderInPixel,
                               pRemoveNoise,
                               out pBlackDispersitionAverage,
                             
                               out pBlackDispersitionRelative,

                               out pDistance

                               );
                  
        return bRV;
      }
      catch (ClsExplicitException E)
      {
        // Same rewrapping rule as the stream overload.
        throw new ClsExplicitException(E);
      }
      catch (ClsException E)
      {        
        throw new ClsException(E,ClsIpsGlobal.Rm.GetMessage("ExecuteDetectEmptyPageFailed"), strStep);                                
      }
      catch (Exception E)
      {
        throw new ClsException( E ,ClsIpsGlobal.Rm.GetMessage("ExecuteDetectEmptyPageFailed"), strStep);                                                      
      }
    } 
    /// <summary>
    /// detects whether the page is empty
    /// </summary>
    /// <param name="pLogMgr">(value) </param>
    /// <param name="pFileName">(value) </param>
    /// <param name="pX0">(value) </param>
    /// <param name="pY0">(value) </param>
    /// <param name="pNbrOfZones">(value) </param>
    /// <param name="pNbrWidthMin">(value) </param>
    /// <param name="pBorderInPixel">(value) </param>
    /// <param name="pRemoveNoise">(value) </param>
    /// <param name="pBlackDispersitionAverage">(reference) </param>
    /// <param name="pBlackDispersitionRelative">(reference) </param>
    /// <param name="pDistance">(reference) </param>
    /// <returns>whether the page is empty</returns>
    public bool Execute(ClsLogManager2 pLogMgr,
                             string pFileName,
                             double pX0, double pY0,
                             int pNbrOfZones,
                             int pNbrWidthMin,
                             int pBorderInPixel,
                             int pRemoveNoise,
                             out double pBlackDispersitionAverage,

                             out double pBlackDispersitionRelative,
                             out double pDistance , bool UseBinarize
                            )
    {
      string strStep = "Start";
      try
      {
        strStep = "create Page";
        ClsPage CPage = new ClsPage("");
        strStep = "Execute IsEmpty";
        // Same delegation as the plain file overload, with UseBinarize passed through unchanged to
        // IsEmpty.
        bool bRV = CPage.IsEmpty(pFileName,
                               pLogMgr, pX0, pY0,
                               pNbrOfZones,
                               pNbrWidthMin,
                               pBorderInPixel,
                               pRemoveNoise,
                               out pBlackDispersitionAverage,

                               out pBlackDispersitionRelative,

                               out pDistance,
                               UseBinarize

                               );

        return bRV;
      }
      catch (ClsExplicitException E)
      {
        // Same rewrapping rule as the other Execute overloads.
        throw new ClsExplicitException(E);
      }
      catch (ClsException E)
      {
        throw new ClsException(E, ClsIpsGlobal.Rm.GetMessage("ExecuteDetectEmptyPageFailed"), strStep);
      }
      catch (Exception E)
      {
        throw new ClsException(E, ClsIpsGlobal.Rm.GetMessage("ExecuteDetectEmptyPageFailed"), strStep);
      }
    }  
    #endregion

  }
}
