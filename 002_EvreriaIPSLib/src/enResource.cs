/*
 * Declares named int codes for the library's messages and failures, each standing for one
 * operation or condition, such as a failed conversion, a missing file or a license problem. The
 * members are listed by name, not by value, so the numbering can only be read from the values
 * themselves.
 */
using System;

namespace Evreria.IPSLib
{
    internal enum enResource : int
    {
        /// <summary>
        /// At 0, this is the value a default-initialized enResource field or variable holds.
        /// </summary>
        SystemException = 0,
        /// <summary>
        /// Values run from 0 to 63, apart from UnableToCrop, but 7, 12, 17 and 25 have no member,
        /// so casting one of them gives an unnamed value.
        /// </summary>
        AddBarcodeFailed = 39,
        AutoCropFailed = 31,
        ConvertJPGToPDFFailed = 33,
        ConvertMTIFFToTIFFailed = 35,
        ConvertPDFToPDF_AFailed = 38,
        ConvertTIFFToPDFFailed = 34,
        CropFailed = 32,
        DeskewFailed = 29,
        EnvironmentVariableNotExists = 20,
        ExecuteDetectEmptyPageFailed = 27,
        FileIsEmpty = 14,
        FileNotExists = 13,
        GetOrientationFailed = 41,
        ImagePreProcessingFailed = 40,
        InitializeAbbyyEngineFailed = 19,
        InvaildLuraTechLic = 21,
        IsEmptyFailed = 26,
        /// <summary>
        /// Shares 16 with UnknownSegmantation, so the two compare equal and ToString of 16 yields
        /// only one of the names.
        /// </summary>
        LuraTechLicensingFailed = 16,
        /// <summary>
        /// Shares 4 with UnknownDeskewType, so the two compare equal and cannot be told apart at
        /// run time.
        /// </summary>
        MeasureRotationFailed = 4,
        MediumHasNoMetaData = 22,
        MethodFailed = 1,
        MissingJPEGMedium = 28,
        MTiffNotExists = 6,
        NoDataMatrixLicense = 11,
        NoPDFLicense = 10,
        NoTifFiles = 36,
        NoWorkingPath = 2,
        OtherImageFormatExpected = 37,
        QSReadBarcodeFailed = 5,
        ScaleFailed = 30,
        UnknownBarcodeType = 3,
        UnknownCompression = 15,
        UnknownDeskewType = 4,
        UnknownSegmantation = 16,
        UnsupportedImageCompressionFound = 23,
        UnsupportedImageCompressionFoundForMultiTiff = 24,
        UseDemoMode = 9,
        WarningQSReadDataMatrixBarcodeFailed = 18,
        WorkingPathDoesNotExist = 8,
        /// <summary>
        /// 0x403 is 1027, the only hex value and far above the rest.
        /// </summary>
        UnableToCrop = 0X403,
        StartPreProcessingOnImage = 42,
        ConvertTIFFToPDF_AFailed = 43,
        ConvertPDFToMTIFFailed = 45,
        ConvertPDFToTIFFailed = 44,
        /// <summary>
        /// Same value as ConvertTIFFToPDF_AFailed (43), so either name gives the same code.
        /// </summary>
        ConvertTIFFToPDF_AFailed1 = 43,
        PDFNotExists = 46,
        DeskewOnBinaryFailed = 47,
        RotationFailed = 48,
        SavingProcessedImageFailed = 49,
        WrongImageFormat = 50,
        PunchHoleRemovalFailed = 51,
        StartImagingFailed = 52,
        CreatingOcrEngineFailed = 53,
        CreateImageProcessor = 57,
        DebugLicensing = 55,
        Disposing = 61,
        FoundUnkownResolution = 54,
        LoadImage = 56,
        Median = 58,
        SetArea = 59,
        SetAreaForZone = 60,
        ConvertTIFFToMTIFFFailed = 62,
        RecostarException = 63

    }
}
