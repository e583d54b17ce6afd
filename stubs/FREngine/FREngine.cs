using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace FREngine
{
    /// <summary>
    /// COM interop view of the engine object; only the members declared here are bound, each by its
    /// DispId, so changing an id or removing a member breaks the call on that slot.
    /// </summary>
    [ComImport, Guid("80001000-0000-1056-976E-008048D53AE3")]
    public interface IEngine
    {
        [DispId(8), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][return: MarshalAs(UnmanagedType.Interface)]
        PageAnalysisParams CreatePageAnalysisParams();
        
        [DispId(10), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][return: MarshalAs(UnmanagedType.Interface)]
        RecognizerParams CreateRecognizerParams();
        
        [DispId(13), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][return: MarshalAs(UnmanagedType.Interface)]
        PageProcessingParams CreatePageProcessingParams();
        
        [DispId(16), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][return: MarshalAs(UnmanagedType.Interface)]
        PrepareImageMode CreatePrepareImageMode();
        
        [DispId(22), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][return: MarshalAs(UnmanagedType.Interface)]
        Layout CreateLayout();
        
        [DispId(24), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][return: MarshalAs(UnmanagedType.Interface)]
        StringsCollection CreateStringsCollection();
        
        [DispId(34), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][return: MarshalAs(UnmanagedType.Interface)]
        PDFExportParams CreatePDFExportParams();
        
        [DispId(36), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][return: MarshalAs(UnmanagedType.Interface)]
        Exporter CreateExporter();
        
        /// <summary>
        /// PageNumber defaults to -1 and the three interface arguments to null when omitted;
        /// pdfInfo is passed by reference, so the engine can write back into it.
        /// </summary>
        [DispId(40), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][return: MarshalAs(UnmanagedType.Interface)]
        StringsCollection PrepareImage([In, MarshalAs(UnmanagedType.BStr)] string FileName, [In, MarshalAs(UnmanagedType.BStr)] string DestinationFolder, [In, DefaultParameterValue(null), MarshalAs(UnmanagedType.Interface), Optional] PrepareImageMode PrepareMode, [In, DefaultParameterValue(-1), Optional] int PageNumber, [In, DefaultParameterValue(null), MarshalAs(UnmanagedType.Interface), Optional] IImagePasswordCallback passwordCallback, [In, Out, MarshalAs(UnmanagedType.Interface), DefaultParameterValue(null), Optional] ref documentInfo pdfInfo);
        
        /// <summary>
        /// Same optional defaults as PrepareImage, but opens the image as a document instead of
        /// writing files to a destination folder.
        /// </summary>
        [DispId(41), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][return: MarshalAs(UnmanagedType.Interface)]
        ImageDocument PrepareAndOpenImage([In, MarshalAs(UnmanagedType.BStr)] string FileName, [In, DefaultParameterValue(null), MarshalAs(UnmanagedType.Interface), Optional] PrepareImageMode PrepareMode, [In, DefaultParameterValue(null), MarshalAs(UnmanagedType.Interface), Optional] IImagePasswordCallback passwordCallback, [In, Out, MarshalAs(UnmanagedType.Interface), DefaultParameterValue(null), Optional] ref documentInfo pdfInfo);
        
        /// <summary>
        /// pdfInfo may be left out and is then passed as null; it is input only here, unlike in the
        /// two prepare calls.
        /// </summary>
        [DispId(54), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void AnalyzeAndRecognizePage([In, MarshalAs(UnmanagedType.Interface)] ImageDocument ImageDocument, [In, MarshalAs(UnmanagedType.Interface)] PageProcessingParams processingParams, [In, MarshalAs(UnmanagedType.Interface)] Layout Layout, [In, MarshalAs(UnmanagedType.Interface)] documentInfo pdfInfo = null);
        
        [DispId(90), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][return: MarshalAs(UnmanagedType.Interface)]
        XMLExportParams CreateXMLExportParams();
        
        [DispId(113), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void CleanDocumentAnalyzer();
        
        [DispId(128), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][return: MarshalAs(UnmanagedType.Interface)]
        PDFAExportParams CreatePDFAExportParams();
    }

    /// <summary>
    /// IUnknown-only interface, so calls bind by vtable order rather than by dispatch id;
    /// declaration order must match the native interface.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("80001048-0000-1056-976E-008048D53AE3")]
    public interface IRecognizedPages
    {
        int Count
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }

        /// <summary>
        /// Page getter exposed as a plain method because the property takes an index argument.
        /// </summary>
        [SpecialName, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][return: MarshalAs(UnmanagedType.Interface)]
        ImageDocument get_ImageDocument([In] int page);

        /// <summary>
        /// Releases one page by index; the shown members do not say whether Count changes after a
        /// release.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ReleasePage([In] int page);

        [SpecialName, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)][return: MarshalAs(UnmanagedType.Interface)]
        Layout get_Layout([In] int page);
    }


    public enum PDFExportModeEnum
    {
        PEM_TextOnly = 0,
        PEM_TextOnImage = 1,
        PEM_ImageOnText = 2,
        PEM_ImageOnly = 3
    }
}
