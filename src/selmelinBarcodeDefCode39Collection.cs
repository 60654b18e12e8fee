/*
 * Defines Code 39 for the generic decoder: a 44-entry table from 15-module patterns to values and
 * characters, plus the selmelinBarcodeDef overrides the decoder and selmelinBCBuffer call. The
 * decoder asks GetValue to turn each read pattern into a value and GetBarCount and GetBitCount for
 * window sizes; it calls CalcBarWidth only when OverrideBarWidth is set, which this class leaves
 * at 0. Once a buffer holds the values, ValidateCheckSum tests the mod-43 check symbol and Decode
 * builds the text. The static constructor builds one shared instance.
 */
using System;
using System.Text;
using System.Xml.Serialization;

namespace selmelin.Imaging
{
	internal partial class selmelinBarcodeDefCode39Collection : selmelinBarcodeDef
	{
		/// <summary>
		/// Value of '*', the start/stop character, and also the check modulus, as data values run 0
		/// to 42.
		/// </summary>
		public const int StartValue = 43;

		/// <summary>
		/// The same entries keyed two ways: by module pattern for reading, by value for turning
		/// back into text.
		/// </summary>
		private selmelinHashInt hashItem;
		private selmelinHashInt hashItemByValue;

		private static selmelinBarcodeDefCode39Collection cDefaultInstance;

		static selmelinBarcodeDefCode39Collection()
		{
			cDefaultInstance = new selmelinBarcodeDefCode39Collection();
		}

		public selmelinBarcodeDefCode39Collection()
		{
			hashItem = new selmelinHashInt();
			hashItemByValue = new selmelinHashInt();
			// 0 makes the decoder keep its own total-width-over-bit-count module width and skip
			// CalcBarWidth.
			OverrideBarWidth = 0;
			Init();
		}

		public static selmelinBarcodeDefCode39Collection GlobalInstance
		{
			get
			{
				return(cDefaultInstance);
			}
		}

		/// <summary>
		/// Index 0 is start, the last is stop and the one before it the check; data values between
		/// are summed unweighted. Example: values 43, 10, 11, 21, 43 ('*', 'A', 'B', check, '*')
		/// sum to 21, matching the check 'L'.
		/// </summary>
		public override int ValidateCheckSum(int[] _Value, int nBarValue)
		{
			if (nBarValue < 4)
			{
				return(0);
			}
			else
			{
				int I;
				int CheckSum1;

				CheckSum1 = 0;

				I = 1;
				if (1 < nBarValue - 2)
					do  // base 0
					{
						CheckSum1 = _Value[I] + CheckSum1;
						I = I + 1;
					}
					while (I < nBarValue-2);
				return((CheckSum1 % StartValue == _Value[nBarValue - 2])?1:0);
			}
		}

		/// <summary>
		/// Text is Code[1] through Code[nCode-3]; the check character at nCode-2 goes to
		/// txtCheckSum instead, and the two '*' are dropped.
		/// </summary>
		public override selmelinBarcodeInfo Decode(int[] Code, int nCode)
		{
			int I;
			_selmelinBarcodeInfo Result = new _selmelinBarcodeInfo();
            StringBuilder sb;
			
			Result.BarcodeType = selmelinBarcodeType.Code39;

			sb = new StringBuilder();
			I = 1;
			if (I < nCode - 2)
				do  // base 0
				{
					sb.Append((char)get_ItemByValue(Code[I]).Text, 1);
					I = I + 1;
				}
				while (I < nCode - 2);
			Result.Text = sb.ToString();

			sb = new StringBuilder();
			sb.Append((char)get_ItemByValue(Code[nCode - 2]).Text, 1);
			Result.txtCheckSum = sb.ToString();
			
			return(Result);
		}

		public override unsafe int GetValue(int Pos, int Code, int *IsLast)
		{
			selmelinBarcodeDefCode39 p;
			*IsLast = 0;
			p = get_ItemByCode(Code);
			int Result = 0;
			if (p == null)
				Result = -1;
			else
			{
				// Position 0 holds the start '*'; a '*' at any later position is the stop and ends
				// the run.
				if (!(Pos <= 0) && p.Value == StartValue)
					*IsLast = 1;
				Result = p.Value;
			}
			return(Result);
		}

		public override int GetBarCountMax()
		{
			return(9);
		}

		/// <summary>
		/// Nine elements per character, five of them black as GetBlackBarCount says, together
		/// spanning 15 modules.
		/// </summary>
		public override int GetBarCount(int Pos)
		{
			return(9);
		}

		/// <summary>
		/// Past the first character one extra bar is read, so this exceeds GetBarCount by one
		/// there.
		/// </summary>
		public override int GetBarCountToRead(int Pos)
		{
			int Result;
			if (Pos != 0)
				Result = GetBarCount(Pos) + 1;
			else
				Result = GetBarCount(Pos);
			return(Result);
		}

		public override int GetBitCountMax()
		{
			return 15;
		}

		public override int GetBitCount(int Pos)
		{
			return(15);
		}

		public override int GetBlackBarCount(int Pos)
		{
			return(5);
		}

		public selmelinBarcodeDefCode39 get_ItemByCode(int code)
		{			
			return (selmelinBarcodeDefCode39)hashItem[code];
		}


		public selmelinBarcodeDefCode39 get_ItemByValue(int value)
		{			
			return (selmelinBarcodeDefCode39)hashItemByValue[value];
		}



		/// <summary>
		/// Picks the module count whose width best fits the bars: position 0 tries 13 or 14
		/// modules, later positions 14 to 16. Example: 9 bars totalling 130 pixels at position 0
		/// give 10 pixels per module at 13 and about 9.29 at 14.
		/// </summary>
		public override unsafe void CalcBarWidth(int Pos, int[] bw, int BarCount, double *BarWidth, int *BitCount)
		{
			double b, c;
			int I, Bits, len, Max0, Max1;
			double Val = 1000.0;
			int BestBits = default(int);
			double BestWidth = default(double);

			if (Pos == 0)
			{
				Max1 = 13;
				Max0 = 14;
			}
			else
			{
				Max1 = 14;
				Max0 = 16;
			}
			Bits = 0;
			I = 0; 
			if (0 < BarCount)
				do  // base 0
				{
					Bits = bw[I] + Bits;
					I = I + 1;
				}
				while (I < BarCount);
			len = Max1; 
			double Bits1 = Bits;
			double Max0_b;
			if (Max1 <= Max0)
			{
				do
				{
					// default scan ascend
					{
						b = Bits1 / len;
					}
						

					
					c = 0;
					I = 1; 
					// Inner bars score their distance to the nearer of one and two module widths.
					if (1 < BarCount - 1)
					{	
						Max0_b = b * 2;
						do
						{
							c = Math.Min(Math.Abs(bw[I] - b), Math.Abs(bw[I] - Max0_b))+c;
							
							I = I + 1;
						} 
						while (I < BarCount - 1);
					}
					
					// The first bar is scored against two, three or four modules past position 0,
					// and against one module at position 0.
					if (Pos > 0)
					{
						c = Math.Min(Math.Min(Math.Abs(bw[0] - b * 2), Math.Abs(bw[0] - b * 3)), Math.Abs(bw[0] - b * 4)) + c;
					}
					else
					{	
						c = Math.Abs(bw[0] - b) + c;
					}
					
					I = BarCount-1;
					Max0_b = b*2;
					double Max0_b3 = b*3;
					// The last bar may fit one to four modules.
					c = Math.Min(Math.Min(Math.Min(Math.Abs(bw[I] - (Max0_b)), Math.Abs(bw[I] - (Max0_b3))), Math.Abs(bw[I] - (4*b))), Math.Abs(bw[I] - b)) + c;
					
					// if we have a new low
					// set Result.BarWidth and Result.BitCount
					if (c < Val)
					{
						// The strict comparison keeps the smaller module count on a tie; if no
						// cost falls below 1000, both outputs are 0.
						Val = c;
						BestWidth = b;
						BestBits = len;
					}
					
					len = len + 1;
				} 
				while (len <= Max0);
			}
			*BarWidth = BestWidth;
			*BitCount = BestBits;
		}

		/// <summary>
		/// The 43 characters with their mod-43 values and start/stop '*' as 43, each keyed by its
		/// 15 modules, leftmost first, with wide bars and spaces three modules.
		/// </summary>
		private void Init()
		{
			Add(new selmelinBarcodeDefCode39(Bin2Int("101000111011101"), 0, (sbyte)'0'));
			Add(new selmelinBarcodeDefCode39(Bin2Int("111010001010111"), 1, (sbyte)'1'));
			Add(new selmelinBarcodeDefCode39(Bin2Int("101110001010111"), 2, (sbyte)'2'));
			Add(new selmelinBarcodeDefCode39(Bin2Int("111011100010101"), 3, (sbyte)'3'));
			Add(new selmelinBarcodeDefCode39(Bin2Int("101000111010111"), 4, (sbyte)'4'));
			Add(new selmelinBarcodeDefCode39(Bin2Int("111010001110101"), 5, (sbyte)'5'));
			Add(new selmelinBarcodeDefCode39(Bin2Int("101110001110101"), 6, (sbyte)'6'));
			Add(new selmelinBarcodeDefCode39(Bin2Int("101000101110111"), 7, (sbyte)'7'));
			Add(new selmelinBarcodeDefCode39(Bin2Int("111010001011101"), 8, (sbyte)'8'));
			Add(new selmelinBarcodeDefCode39(Bin2Int("101110001011101"), 9, (sbyte)'9'));
			Add(new selmelinBarcodeDefCode39(Bin2Int("111010100010111"), 10, (sbyte)'A'));
			Add(new selmelinBarcodeDefCode39(Bin2Int("101110100010111"), 11, (sbyte)'B'));
			Add(new selmelinBarcodeDefCode39(Bin2Int("111011101000101"), 12, (sbyte)'C'));
			Add(new selmelinBarcodeDefCode39(Bin2Int("101011100010111"), 13, (sbyte)'D'));
			Add(new selmelinBarcodeDefCode39(Bin2Int("111010111000101"), 14, (sbyte)'E'));
			Add(new selmelinBarcodeDefCode39(Bin2Int("101110111000101"), 15, (sbyte)'F'));
			Add(new selmelinBarcodeDefCode39(Bin2Int("101010001110111"), 16, (sbyte)'G'));
			Add(new selmelinBarcodeDefCode39(Bin2Int("111010100011101"), 17, (sbyte)'H'));
			Add(new selmelinBarcodeDefCode39(Bin2Int("101110100011101"), 18, (sbyte)'I'));
			Add(new selmelinBarcodeDefCode39(Bin2Int("101011100011101"), 19, (sbyte)'J'));
			Add(new selmelinBarcodeDefCode39(Bin2Int("111010101000111"), 20, (sbyte)'K'));
			Add(new selmelinBarcodeDefCode39(Bin2Int("101110101000111"), 21, (sbyte)'L'));
			Add(new selmelinBarcodeDefCode39(Bin2Int("111011101010001"), 22, (sbyte)'M'));
			Add(new selmelinBarcodeDefCode39(Bin2Int("101011101000111"), 23, (sbyte)'N'));
			Add(new selmelinBarcodeDefCode39(Bin2Int("111010111010001"), 24, (sbyte)'O'));
			Add(new selmelinBarcodeDefCode39(Bin2Int("101110111010001"), 25, (sbyte)'P'));
			Add(new selmelinBarcodeDefCode39(Bin2Int("101010111000111"), 26, (sbyte)'Q'));
			Add(new selmelinBarcodeDefCode39(Bin2Int("111010101110001"), 27, (sbyte)'R'));
			Add(new selmelinBarcodeDefCode39(Bin2Int("101110101110001"), 28, (sbyte)'S'));
			Add(new selmelinBarcodeDefCode39(Bin2Int("101011101110001"), 29, (sbyte)'T'));
			Add(new selmelinBarcodeDefCode39(Bin2Int("111000101010111"), 30, (sbyte)'U'));
			Add(new selmelinBarcodeDefCode39(Bin2Int("100011101010111"), 31, (sbyte)'V'));
			Add(new selmelinBarcodeDefCode39(Bin2Int("111000111010101"), 32, (sbyte)'W'));
			Add(new selmelinBarcodeDefCode39(Bin2Int("100010111010111"), 33, (sbyte)'X'));
			Add(new selmelinBarcodeDefCode39(Bin2Int("111000101110101"), 34, (sbyte)'Y'));
			Add(new selmelinBarcodeDefCode39(Bin2Int("100011101110101"), 35, (sbyte)'Z'));
			Add(new selmelinBarcodeDefCode39(Bin2Int("100010101110111"), 36, (sbyte)'-'));
			Add(new selmelinBarcodeDefCode39(Bin2Int("111000101011101"), 37, (sbyte)'.'));
			Add(new selmelinBarcodeDefCode39(Bin2Int("100011101011101"), 38, (sbyte)' '));
			Add(new selmelinBarcodeDefCode39(Bin2Int("100010001000101"), 39, (sbyte)'$'));
			Add(new selmelinBarcodeDefCode39(Bin2Int("100010001010001"), 40, (sbyte)'/'));
			Add(new selmelinBarcodeDefCode39(Bin2Int("100010100010001"), 41, (sbyte)'+'));
			Add(new selmelinBarcodeDefCode39(Bin2Int("101000100010001"), 42, (sbyte)'%'));
			Add(new selmelinBarcodeDefCode39(Bin2Int("100010111011101"), 43, (sbyte)'*'));
		}

		/// <summary>
		/// Each entry becomes reachable from a read pattern (GetValue) and from a buffered value
		/// (Decode).
		/// </summary>
		private void Add(selmelinBarcodeDefCode39 d)
		{			
			hashItem.Add(d.Code, d);
			hashItemByValue.Add(d.Value, d);
		}
	}
}
