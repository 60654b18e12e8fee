using System;
namespace selmelin.Imaging
{
	partial class selmelinNWScanner
	{
		private _selmelinBarcodeInfoCollection cBarcodes;
		private int cIgnoreCheckSum;
		private int nBar;
		private int[] cBarStart;
		private int[] cBarWidth;
		private int[] cBarBlack;
		private int cOffset;
		private int cRow;
		private int cLength;
		private int cMinBarWidth;
		private v cBitMask;
		private unsafe sbyte* cScanRow;
		private w cNWidth;
		private w cWWidth;
		private selmelinBarcodeType cBarcodeType;
		private selmelinNWBarcodeDef cBCDef;
		/// <summary>
		/// Copies the old contents into a new array of size n; shrinking drops the tail.
		/// </summary>
		private int[] ReDimPreserve(int[] arr, int n)
		{
			int[] getReDimPreserve;
			
			getReDimPreserve = new int[n];
			getReDimPreserve.Initialize();
			for (int i = 0; i < System.Math.Min(n, arr.Length); i++)
			{
				getReDimPreserve[i] = arr[i];
			}
			return getReDimPreserve;
		}
		
		
		/// <summary>
		/// Splits the row from cOffset into runs of equal colour: start, width and colour per run;
		/// nBar ends as the run count.
		/// </summary>
		private void CalcBars()
		{
			int pos;
			int Black;
			
			nBar = 0;
			cBarStart = new int[10];
			cBarStart.Initialize();
			cBarWidth = new int[10];
			cBarWidth.Initialize();
			cBarBlack = new int[10];
			cBarBlack.Initialize();
			
			// The first run takes the colour at cOffset, so the first pixel only widens it.
			cBarBlack[0] = IsBlack(cOffset);
			// Bar starts are pixel positions, but the first is 0 rather than cOffset.
			cBarStart[0] = 0;
			for (pos = cOffset; pos <= cLength - 1; pos++)
			{
				// Grows to twice nBar while two slots are still spare, since the next pixel may
				// open a new run.
				if (nBar >= cBarWidth.Length - 2)
				{
					cBarStart = ReDimPreserve(cBarStart, (nBar) * 2);
					cBarWidth = ReDimPreserve(cBarWidth, (nBar) * 2);
					cBarBlack = ReDimPreserve(cBarBlack, (nBar) * 2);
				}
				Black = IsBlack(pos);
				if (cBarBlack[nBar] == Black)
				{
					cBarWidth[nBar] += 1;
				}
				else
				{
					nBar += 1;
					cBarBlack[nBar] = Black;
					cBarWidth[nBar] = 1;
					cBarStart[nBar] = pos;
					
				}
			}
			// Turns the index of the last open run into a count.
			nBar += 1;
		}
		
		public unsafe selmelinNWScanner(selmelinBarcodeType BarcodeType, sbyte* ScanRow, int row, int MinBarWidth)
		{
			cBarcodeType = BarcodeType;
			switch (BarcodeType)
			{
				case selmelinBarcodeType.Code39 :
					cBCDef = selmelinNWBarcodeDefCode39.GlobalInstance;
					break;
				case selmelinBarcodeType.i2of5:
					cBCDef = selmelinNWBarcodeDef2of5interleaved.GlobalInstance;
					// Interleaved 2 of 5 ignores the caller's minimum bar width.
					MinBarWidth = 0;
					break;
			}
			cBarcodes = new _selmelinBarcodeInfoCollection();
			cScanRow = ScanRow;
			cRow = row;
			cMinBarWidth = MinBarWidth;
			IgnoreCheckSum = 0;
			
			CreateBitMask();
		}
		public int IgnoreCheckSum
		{
			set
			{
				cIgnoreCheckSum = value;
			}
		}
		public _selmelinBarcodeInfoCollection Barcodes
		{
			get
			{
				return cBarcodes;
			}
		}
		/// <summary>
		/// Bars are rebuilt for each call, so results depend only on this offset and length.
		/// </summary>
		public void Scan(int offset, int Length)
		{
			cLength = Length;
			cOffset = offset;
			CalcBars();
			Scan();
		}
	}
}
