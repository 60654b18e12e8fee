using System;
using System.Drawing;

namespace selmelin.Imaging
{
	/// <summary>
	/// One location of a barcode found on a row, as Module.SelectValidBarcodes merges and groups
	/// them. Sorts by row, then by column.
	/// </summary>
	class ScanLine : IComparable
	{
		public Rectangle r;
		public Rectangle rOrig;
		public string Code;
		public _selmelinBarcodeInfo bi;
		public selmelinBarcodeType BarcodeType;

		public ScanLine(Rectangle r, string Code, selmelinBarcodeInfo bi, selmelinBarcodeType type)
		{
			this.r = r;
			this.rOrig = r;
			this.Code = Code;
			this.bi = (_selmelinBarcodeInfo)bi;
			this.BarcodeType = type;
		}

		public int CompareTo(object obj)
		{
			ScanLine line = (ScanLine)obj;
			if (r.Y != line.r.Y)
			{
				return r.Y.CompareTo(line.r.Y);
			}
			return r.X.CompareTo(line.r.X);
		}
	}
}
