/*
 * Carries the settings and row buffer for reading one row. FreeRowData releases RowData through
 * Module.delete and then nulls it, so a second call does nothing.
 */
namespace selmelin.Imaging
{
	class selmelinReadBarcodesArgs
	{
		public int bCount;
		public int PreserveRowData;
		public int Row;
		public int CombineRows;
		public int White;
		public int BarcodeType;
		public int StartCol;
		public int Width;
		public int IgnoreCheckSum;
		public double ScaleTolerance;
		public int MinBarWidth;
		public unsafe sbyte* RowData;
		
		public unsafe selmelinReadBarcodesArgs()
		{
			RowData = null;
			PreserveRowData = 0;
			bCount = 0;
		}
		public unsafe void FreeRowData()
		{
			if (RowData != null)
			{
				Module.delete(RowData);
				RowData = null;
			}
		}
	}
}
