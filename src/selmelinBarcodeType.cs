namespace selmelin.Imaging
{
	/// <summary>
	/// The barcode symbologies, one bit each, so that selmelinBarcodeReaderParameter.BarcodeType
	/// can ask for several at once (its default 1 is Code 39).
	/// </summary>
	public enum selmelinBarcodeType
	{
		Code39 = 1,
		i2of5 = 2,
		Code128 = 4,
		Code11 = 8,
		Code93 = 16
	}
}
namespace selmelin.SystemHelper
{
	/// <summary>
	/// Which part of the bitmap ReadBarcodes scans.
	/// </summary>
	public enum selmelinBarcodeReadMode
	{
		/// <summary>Every row of the whole bitmap</summary>
		WholeBitmap = 0,
		/// <summary>Only the rows and columns of ScanRect</summary>
		ScanRect = 1
	}
}
