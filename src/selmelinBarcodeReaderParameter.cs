/*
 * Holds the settings for a barcode read: the scan area, read mode, barcode type, check-sum and
 * connection checks, and minimum bar width. The constructor starts with the whole bitmap, type 1,
 * check sums enforced, the connection check on and a minimum bar width of one pixel.
 */
using System.Drawing;
using selmelin.SystemHelper;
namespace selmelin.Imaging
{
	public partial class selmelinBarcodeReaderParameter
	{
		private double cBarWidthPerBitTolerance;
		private int cCheckConnected;
		private int cIgnoreCheckSum;
		private int cBarcodeType;
		private int cMinBarWidth;
		private double cScaleTolerance;
		private Rectangle cScanRect;
		private selmelinBarcodeReadMode cReadMode;
		public selmelinBarcodeReaderParameter()
		{
			ReadMode = selmelinBarcodeReadMode.WholeBitmap;
			BarcodeType = 1;
			cIgnoreCheckSum = 0;
			cScaleTolerance = 0;
			cCheckConnected = 1;
			cMinBarWidth = 1;
		}
		/// <summary>
		/// Has no setter here, so it keeps the 0 set by the constructor.
		/// </summary>
		public double ScaleTolerance
		{
			get
			{
				return cScaleTolerance;
			}
		}
		public int CheckConnected
		{
			get
			{
				return cCheckConnected;
			}
			set
			{
				cCheckConnected = value;
			}
		}
		public int IgnoreCheckSum
		{
			get
			{
				return cIgnoreCheckSum;
			}
			set
			{
				cIgnoreCheckSum = value;
			}
		}
		public int BarcodeType
		{
			get
			{
				return cBarcodeType;
			}
			set
			{
				cBarcodeType = value;
			}
		}
		public Rectangle ScanRect
		{
			get
			{
				return cScanRect;
			}
			set
			{
				cScanRect = value;
			}
		}
		public selmelinBarcodeReadMode ReadMode
		{
			get
			{
				return cReadMode;
			}
			set
			{
				cReadMode = value;
			}
		}
		public int MinBarWidth
		{
			get
			{
				return cMinBarWidth;
			}
			set
			{
				cMinBarWidth = value;
			}
		}
	}
}
