/*
 * Declares the value types and enums that the page methods share. These are a point whose
 * coordinates carry their unit, a region built from three such points, a rotation result with an
 * error flag and message, and enums for sides, rotation modes, rotation defaults and crop border
 * types.
 */
namespace Evreria.IPSLib
{
    public partial class ClsPage
    {

        /// <summary>
        /// Point in an image.
        /// </summary>
        public struct ImgPoint
        {
            public int iX;
            public int iY;
            public EUnit eUnit;

            /// <summary>
            /// The coordinates are stored as given, and ConvertToPixel in this class reads eUnit to
            /// decide whether they still need scaling.
            /// </summary>
            public ImgPoint(int ipX, int ipY, EUnit epUnit)
            {
                this.iX = ipX;
                this.iY = ipY;
                this.eUnit = epUnit;
            }
        }
        public enum EUnit
        {
            mm,
            pixel
        }
        public enum AutoRotateOp
        {
            deskew,
            deskewAutorotate
        }
        /// <summary>
        /// The rectangle in which text is expected, relative to the image border. in pixel, in mm.
        /// </summary>
        public struct AutoRotateROI
        {
            public ImgPoint oPointBorderLeftTop;
            public ImgPoint oPointBorderRightBottom;
            public ImgPoint oPointWidthHeight;
            /// <summary>
            /// All three points share one unit. The left and top borders form one point, the right
            /// and bottom borders another, and width with height the third, so each point's iX
            /// holds the horizontal value and iY the vertical one.
            /// </summary>
            public AutoRotateROI(int iBorderLeft, int iBorderRight, int iBorderTop, int iBorderBottom, int iWidth, int iHeight, EUnit eUnit)
            {
                this.oPointBorderLeftTop = new ImgPoint(iBorderLeft, iBorderTop, eUnit);
                this.oPointBorderRightBottom = new ImgPoint(iBorderRight, iBorderBottom, eUnit);
                this.oPointWidthHeight = new ImgPoint(iWidth, iHeight, eUnit);
            }
        }
        public enum AutoRotateBackImgOp
        { 
            equal, 
            mirrorInverted 
        }
        public enum ESide
        {
            top,
            bottom,
            left,
            right
        }
        public enum XSide
        {
            left,
            right
        }
        public enum YSide
        {
            top,
            bottom
        }
        public enum AutoRotateDefaultTopDown
        {
            top,
            down
        }
        public enum AutoRotateDefaultLeftRight
        {
            left,
            right
        }
        public enum CropBorderType
        {
            /// <summary>
            /// These members have explicit numbers, so code that casts them to int gets 2 and 3,
            /// not the default 0 and 1.
            /// </summary>
            black = 2,
            white = 3
        }
        public struct AutoRotateResult
        {
            public double dRotAngle;
            public bool bError;
            public string sErrorMsg;
        }
    }
}
