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
		private selmelinBitMasks cBitMask;
		private unsafe sbyte* cScanRow;
		private selmelinNWWidths cNWidth;
		private selmelinNWWidths cWWidth;
		private selmelinBarcodeType cBarcodeType;
		private selmelinNWBarcodeDef cBCDef;
		/// <summary>
		/// Copies the old contents into a new array of size n; shrinking drops the tail.
		/// </summary>
		private int[] ReDimPreserve(int[] arr, int n)
		{
			int[] result;
			
			result = new int[n];
			result.Initialize();
			for (int i = 0; i < System.Math.Min(n, arr.Length); i++)
			{
				result[i] = arr[i];
			}
			return result;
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
		/// cBitMask holds the mask of each pixel of a byte, leftmost pixel first.
		/// </summary>
		private unsafe void CreateBitMask()
		{
			for (int i = 0; i < 8; i++)
			{
				cBitMask.Mask[i] = (byte)(0x80 >> i);
			}
		}
		/// <summary>
		/// 1 when the pixel at pos is black, that is its bit in the packed row is clear.
		/// </summary>
		private unsafe int IsBlack(int pos)
		{
			return ((byte)cScanRow[pos >> 3] & cBitMask.Mask[pos & 7]) == 0 ? 1 : 0;
		}
		/// <summary>
		/// Measures the narrow and wide widths of each colour on the start symbol at bar i;
		/// returns 0 when those bars do not fit the start pattern. A colour with no wide bar in
		/// the start takes twice its narrow width as wide.
		/// </summary>
		private unsafe int MeasureStart(int i, string Encoding)
		{
			int k;
			int c;
			double[] nSum = new double[2];
			double[] wSum = new double[2];
			int[] nCount = new int[2];
			int[] wCount = new int[2];
			for (k = 0; k < Encoding.Length; k++)
			{
				c = cBarBlack[i + k];
				if (Encoding[k] == 'w')
				{
					wSum[c] += cBarWidth[i + k];
					wCount[c]++;
				}
				else
				{
					nSum[c] += cBarWidth[i + k];
					nCount[c]++;
				}
			}
			for (c = 0; c < 2; c++)
			{
				cNWidth.Width[c] = nSum[c] / nCount[c];
				cWWidth.Width[c] = (wCount[c] > 0) ? wSum[c] / wCount[c] : cNWidth.Width[c] * 2;
			}
			for (k = 0; k < Encoding.Length; k++)
			{
				if (Classify(i + k) != Encoding[k])
				{
					return 0;
				}
			}
			return 1;
		}
		/// <summary>
		/// 'w' for a bar nearer the wide than the narrow width of its colour, else 'n'
		/// </summary>
		private unsafe char Classify(int bar)
		{
			int c = cBarBlack[bar];
			return (cBarWidth[bar] * 2 > cNWidth.Width[c] + cWWidth.Width[c]) ? 'w' : 'n';
		}
		/// <summary>
		/// Looks for the start symbol after a quiet zone, classifies the bars up to the next quiet
		/// zone as narrow or wide, and decodes them with cBCDef. A quiet zone is a space of more
		/// than twice the wide width.
		/// </summary>
		private unsafe void Scan()
		{
			int i;
			int j;
			string Start = cBCDef.GetStartSymbol().Encoding;
			System.Text.StringBuilder sb;
			_selmelinBarcodeInfo bi;
			string Text;

			for (i = 1; i + cBCDef.MinBarCount <= nBar; i++)
			{
				if (cBarBlack[i] == 0 || MeasureStart(i, Start) == 0)
				{
					continue;
				}
				if (cBarWidth[i - 1] <= 2 * cWWidth.Width[0] || Math.Min(cNWidth.Width[0], cNWidth.Width[1]) < cMinBarWidth)
				{
					continue;
				}
				sb = new System.Text.StringBuilder();
				for (j = i; j < nBar && cBarWidth[j] <= 2 * cWWidth.Width[cBarBlack[j]]; j++)
				{
					sb.Append(Classify(j));
				}
				bi = (_selmelinBarcodeInfo)cBCDef.Decode(sb.ToString());
				if (bi == null)
				{
					continue;
				}
				Text = ((selmelinBarcodeInfo)bi).Text;
				if (cBCDef.ValidateCheckSum(bi) != 0)
				{
					bi.cCheckSumValid = 1;
				}
				else if (cIgnoreCheckSum != 0)
				{
					bi.cCheckSumValid = 0;
				}
				else if (cBCDef.CheckSumOptional() != 0)
				{
					bi.cCheckSumValid = -1;
				}
				else
				{
					continue;
				}
				// With a check (valid or ignored) the last character is the check, not text.
				if (bi.cCheckSumValid != -1)
				{
					bi.Text = Text.Substring(0, Text.Length - 1);
					bi.txtCheckSum = Text.Substring(Text.Length - 1);
				}
				bi.AddLocation(cBarStart[i], cBarStart[j - 1] + cBarWidth[j - 1] - 1, cRow);
				cBarcodes.Add(bi);
				i = j - 1;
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
namespace selmelin.Imaging
{
	/// <summary>
	/// The eight bit masks of one byte of a packed 1bpp row, leftmost pixel (0x80) first.
	/// </summary>
	unsafe struct selmelinBitMasks
	{
		public fixed byte Mask[8];
	}
	/// <summary>
	/// A bar width the scanner measures, per colour: index 0 white, 1 black.
	/// </summary>
	unsafe struct selmelinNWWidths
	{
		public fixed double Width[2];
	}
}
