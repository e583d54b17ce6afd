namespace QualitySoft.Recognition.Barcode.Library
{
	/// <summary>
	/// Compatibility mode to earlier version of BarCode Xtreme.
	/// </summary>
	public enum BC_Checksums
	{
		/// <summary>
		/// Checksums will not be dectected and the check bytes are not stripped.
		/// </summary>
		BC_NONE = 0,
		/// <summary>
		/// Checksums are calculated.
		/// </summary>
		BC_MOD10 = 1,
		/// <summary>
		/// Checksums are calculated.
		/// </summary>
		BC_MOD10_EXT = 2,
		/// <summary>
		/// Checksums are calculated.
		/// </summary>
		BC_EXISTENCE = 4,
		/// <summary>
		/// Checksums are calculated.
		/// </summary>
		BC_MOD43 = 8,
		/// <summary>
		/// Checksums are not detected and the check bytes are returned in the result string.
		/// </summary>
		BC_REPORT_CHECKSUM = 16,
		/// <summary>
		/// Checksums are calculated.
		/// </summary>
		BC_CODE11_C = 32,
		/// <summary>
		/// Checksums are calculated.
		/// </summary>
		BC_CODE11_C_K = 64,
	}

	/// <summary>
	/// Error codes.
	/// </summary>
	/// <remarks>
	/// A negative value indicates an internal error number.
	/// </remarks>
	public enum BC_Errors
	{
		/// <summary>
		/// Everything OK!
		/// </summary>
		BC_OK = 0,
		/// <summary>
		/// No Barcodes found. This could also be anARGB-Bitmap with alpha value 0.
		/// </summary>
		BC_NO_BARCODE = 1,
		/// <summary>
		/// Resoulution is too low (internally 75x75 is needed).
		/// </summary>
		BC_RESOLUTION_LOW = 2,
		/// <summary>
		/// No endbar was found on barcode line.
		/// </summary>
		BC_NO_ENDCODE = 3,
		/// <summary>
		/// User inputs are wrong.
		/// </summary>
		BC_WRONG_PARAMETERS = 4,
		/// <summary>
		/// More Barcodes could be detected.
		/// </summary>
		BC_MORE_BARCODES = 5,
		/// <summary>
		/// Running low on memory - could be a temporary error.
		/// </summary>
		BC_LOW_MEMORY = 6,
		/// <summary>
		/// No memory at all - MultiRead is not possible anymore (should be a problem anymore).
		/// </summary>
		BC_NO_MEMORY = 7,
		/// <summary>
		/// Matrix is too big.
		/// </summary>
		BC_INVALID_DIMENSION = 8,
		/// <summary>
		/// Matrix is too small.
		/// </summary>
		BC_INVALID_OFFSET = 9,
		/// <summary>
		/// Invalid matrix field size.
		/// </summary>
		BC_INVALID_FIELDSIZE = 10,
		// Invalid barcode length
		BC_INVALID_LENGTH = 11,
		// Specified page exists
		BC_EXISTS = 12,
		// Specified page doesn't exists
		BC_NOT_EXIST = 13,
		/// <summary>
		/// Wrong Info-Block-Version. This is a Limitation of Version XCD2.2
		/// </summary>
		BC_WRONG_VERSION = 14,
		/// <summary>
		/// The Error Correction failed or should fail.
		/// </summary>
		BC_ERRORCOR_FAIL = 15,
		// Wrong Bitmap format; use only 1,4,8,24,32 bit
		BC_INVALID_BMP = 16,
		/// <summary>
		/// An unspecified evaluation
		/// </summary>
		BC_GUESS = 17,
		/// <summary>
		/// Multiple unspecified evaluations
		/// </summary>
		BC_GUESS_MULTI = 18,
		/// <summary>
		/// No image or selected page not existing
		/// </summary>
		BC_NO_SUCH_PAGE = 19,
		/// <summary>
		/// Wrong Error Correction Codewords found in page.
		/// </summary>
		DM_ERROR_WRONG_ECC = 256,
		/// <summary>
		/// Error Correction Codewords were wrong.
		/// </summary>
		DM_ERROR_WRONG_CRC = 257,
		/// <summary>
		/// Decoding time exceeded.
		/// </summary>
		DM_ERROR_TIMEOUT,
		/// <summary>
		/// Decoding search limit exceeded.
		/// </summary>
		DM_ERROR_STEP_LIMIT = 260,
		/// <summary>
		/// The Error Correction failed or should fail.
		/// </summary>
		DM_ERROR_ECC_FAILED = 264,
		/// <summary>
		/// When an error occurrs, that is not set by the engine (should be not possible).
		/// </summary>
		BC_ERROR = 0x7FFFFFFF,
	}

	/// <summary>
	/// Compatibility mode to earlier version of BarCode Xtreme.
	/// </summary>
	public enum BC_Orientations
	{
		/// <summary>
		/// Barcode is readable with 0° orientation.
		/// </summary>
		BC_0 = 1,
		/// <summary>
		/// Barcode is readable with 90° orientation.
		/// </summary>
		BC_90 = 2,
		/// <summary>
		/// Barcode is readable with 180° orientation.
		/// </summary>
		BC_180 = 4,
		/// <summary>
		/// Barcode is readable with 270° orientation.
		/// </summary>
		BC_270 = 8,
		/// <summary>
		/// Barcode is readable with 0° and 180° orientation.
		/// </summary>
		BC_0_180 = 16,
		/// <summary>
		/// Barcode is readable with 90° and 270° orientation.
		/// </summary>
		BC_90_270 = 32,
		// Barcode is readable with all 0°, 90°, 180° and 270° orientation.
		BC_LAST_ORIENT = 48,
		/// <summary>
		/// Barcode is readable with skew of +/-5 degree.
		/// </summary>
		BC_SKEW_LIGHT = 65536,
		/// <summary>
		/// Barcode is readable with skew of +/-10 degree.
		/// </summary>
		BC_SKEW_MEDIUM = 131072,
		/// <summary>
		/// Barcode is readable with skew of +/-15 degree.
		/// </summary>
		BC_SKEW_HEAVY = 262144,
		// If skew is active and a barcode has cross pixels at skew detection, enable this to search more intensive
		BC_SKEW_DENSE_SEARCH = 524288,
	}

	/// <summary>
	/// Compatibility mode to earlier version of BarCode Xtreme.
	/// </summary>
	public enum BC_ReadOptions
	{
		/// <summary>
		/// Single mode - only one barcode per page
		/// </summary>
		BC_ONE = 0,
		/// <summary>
		/// Multi mode - if more barcodes detected
		/// </summary>
		BC_MULTI = 1,
		/// <summary>
		/// without nams; this is a shortcut for MULTI and SR500
		/// </summary>
		BC_ONE_BREAK = 2,
		/// <summary>
		/// Single mode - This is the recommended mode (Recommendation)
		/// </summary>
		BC_MULTI_ONE = 10,
		/// <summary>
		/// multiple mode - This is the recommended mode (Recommendation)
		/// </summary>
		BC_MULTI_MULTI = 12,
		/// <summary>
		/// multiple mode with barcodes, that don't fullfil the error recognition (checksum...)
		/// </summary>
		BC_MULTI_BESTGUESS = 14,
	}

	/// <summary>
	/// Specifies barcode reading types
	/// </summary>
	public enum BC_Types
	{
		/// <summary>
		/// No Barcode
		/// </summary>
		BC_NONE = 0x00000000,
		/// <summary>
		/// Barcode Type 2/5 Interleaved
		/// </summary>
		BC_INTERLEAVED25 = 0x00000001,
		/// <summary>
		/// Barcode Type 3/9
		/// </summary>
		BC_CODE39 = 0x00000002,
		/// <summary>
		/// Barcode Type Codabar - do not specify non-strict
		/// </summary>
		BC_CODABAR = 0x00000004,
		/// <summary>
		/// Barcode Type HIBC Code 39 Ext (sometimes called 3/9 full ASCII or Extended Code 3 of 9)
		/// </summary>
		BC_CODE39EXT = 0x00000008,
		/// <summary>
		/// Barcode Type Uccean128 aka CCA, Use BCXETools.ParseEAN128 to decouple to AI & data fields
		/// </summary>
		BC_EAN128 = 0x00000010,
		/// <summary>
		/// Barcode Type Code 93
		/// </summary>
		BC_CODE93 = 0x00000020,
		/// <summary>
		/// Barcode Type EAN13
		/// </summary>
		BC_EAN13 = 0x00000040,
		/// <summary>
		/// 2D Barcode Type PDF417
		/// </summary>
		BC_PDF417 = 0x00000100,
		/// <summary>
		/// 1D Barcode Type Code 128
		/// </summary>
		BC_CODE128 = 0x00000200,
		/// <summary>
		/// 1D Barcode Type Code 2 of 5 Industrial
		/// </summary>
		BC_INDUSTRIE25 = 0x00000400,
		/// <summary>
		/// 1D Barcode Type EAN8
		/// </summary>
		BC_EAN8 = 0x00000800,
		/// <summary>
		/// 2D Barcode Type Datamatrix
		/// </summary>
		BC_DATAMATRIX = 0x00001000,
		/// <summary>
		/// 1D Barcode Type UPC-A
		/// </summary>
		BC_UPC_A = 0x00002000,
		/// <summary>
		/// 1D Barcode Type UPC-E
		/// </summary>
		BC_UPC_E = 0x00004000,
		/// <summary>
		/// Barcode Type Codablock
		/// </summary>
		BC_CODABLOCK = 0x00008000,
		/// <summary>
		/// 1D Barcode Type Code 2 of 5 IATA - do not specify non-strict
		/// </summary>
		BC_25_IATA = 0x00010000,
		/// <summary>
		/// 1D Barcode Type Code 2 of 5 matrix - do not specify non-strict
		/// </summary>
		BC_25_3MATRIX = 0x00020000,
		/// <summary>
		/// 1D Barcode Type Code 2 of 5 DataLogic - do not specify non-strict
		/// </summary>
		BC_25_3DATALOGIC = 0x00040000,
		/// <summary>
		/// 1D Barcode Type Code 2 of 5 BCD matrix - do not specify non-strict
		/// </summary>
		BC_25_BCDMATRIX = 0x00080000,
		/// <summary>
		/// 1D Barcode Type Code 2 of 5 Inverted, Color is not important
		/// </summary>
		BC_25_INVERTIERT = 0x00100000,
		/// <summary>
		/// 1D Barcode Type Code 32
		/// </summary>
		BC_CODE32 = 0x00200000,
		/// <summary>
		/// 1D Barcode Type PharmaCode - do not specify nonstrict; No Checksum detection
		/// </summary>
		BC_PHARMA = 0x00400000,
		/// <summary>
		/// 1D Barcode Type Code 93 Extended Mode
		/// </summary>
		BC_CODE93EXT = 0x00800000,
		/// <summary>
		/// 1D Barcode Type PatchCode
		/// </summary>
		BC_PATCHCODE = 0x01000000,
        /// <summary>
        /// Barcode Type Code 11/USD-8
        /// </summary>
        BC_CODE11 = 0x2000000,
        /// <summary>
        /// Standard barcode reading bar code types.
        /// </summary>
        BC_DEFAULT_LINEAR = (BC_INTERLEAVED25 | BC_CODE39 | BC_CODABAR | BC_CODE93 | BC_EAN128 | BC_EAN13 | BC_EAN8 | BC_UPC_A | BC_UPC_E | BC_CODE128 | BC_INDUSTRIE25 | BC_CODE93EXT)
	}

	/// <summary>
	/// Specifies GS1 barcode reading types
	/// </summary>
	public enum BC_Types2
	{
		/// <summary>
		/// No Barcode
		/// </summary>
		BC_NONE = 0,
		/// <summary>
		/// EAN-13 as defined by GS1, 13 digits
		/// </summary>
		BC_GS1_EAN13 = 1,
		/// <summary>
		/// GS1 databar normal, linear, 14 digits
		/// </summary>
		BC_GS1_DATABAR = 2,
		/// <summary>
		/// GS1 databar normal, smaller/stacked, 14 digits
		/// </summary>
		BC_GS1_DATABAR_STACKED = 4,
		/// <summary>
		/// GS1 databar expanded, linear, 4-74 digits
		/// </summary>
		BC_GS1_DATABAR_EXP = 8,
		/// <summary>
		/// GS1 databar expanded, smaller/stacked, 4-74 digits
		/// </summary>
		BC_GS1_DATABAR_EXP_STACKED = 16,
		/// <summary>
		/// GS1 databar truncated, linear, 13 digits
		/// </summary>
		BC_GS1_DATABAR_LIMITED = 32,
	};
}
