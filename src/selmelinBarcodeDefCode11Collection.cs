using System;
using System.Text;
using System.Xml.Serialization;

namespace selmelin.Imaging
{
	internal partial class selmelinBarcodeDefCode11Collection : selmelinBarcodeDef
	{
		/// <summary>
		/// Value of the start/stop symbol, also used as the modulus of the check digits.
		/// </summary>
		public const int StartValue = 11;

		private selmelinHashInt hashItem;
		private selmelinHashInt hashItemByValue;

		private static selmelinBarcodeDefCode11Collection cDefaultInstance;

		static selmelinBarcodeDefCode11Collection()
		{
			cDefaultInstance = new selmelinBarcodeDefCode11Collection();
		}

		public selmelinBarcodeDefCode11Collection()
		{
			hashItem = new selmelinHashInt();
			hashItemByValue = new selmelinHashInt();
			OverrideBarWidth = 1;
			Init();
		}

		public static selmelinBarcodeDefCode11Collection GlobalInstance
		{
			get
			{
				return(cDefaultInstance);
			}
		}

		/// <summary>
		/// Index 0 and the last index hold start and stop, and fewer than four symbols never pass.
		/// Weights 1, 2, 3 run leftward from the symbol before the check: data 1 then 2 give 2*1 +
		/// 1*2 = 4, so the check must be 4. Up to 13 symbols there is one check, C, with weights
		/// cycling 1 to 10; above, C is followed by K, weighted 1 to 9 over the data and C. Both
		/// are taken mod 11: "123-4567-89" carries C = 2 and K = 3.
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

				int Faktor = 1;
				int MaxFaktor = (nBarValue <= 13) ? 10 : 9;
				I = nBarValue-3;
				if (1 <= I)
					do  // base 0
					{
						CheckSum1 = _Value[I] * Faktor + CheckSum1;
						Faktor = Faktor % MaxFaktor + 1;
						I = I-1;
					}
					while (I >= 1);
				
				// Above 13 symbols two checks come before the stop. The last check, K, is the
				// weighted sum mod 11 over everything before it, the other check included. That
				// other check, C, is the weighted data sum mod 11.
				if (nBarValue <= 13)
				{
					return((CheckSum1 % StartValue == _Value[nBarValue-2])?1:0);
				}
				else
				{
					if (CheckSum1 % StartValue != _Value[nBarValue-2])
					{
						return(0);
					}
					else
					{
						CheckSum1 = 0;

						Faktor = 1;
						I = nBarValue-4;
						if (1 <= I)
						{
							do  // base 0
							{
								CheckSum1 = _Value[I] * Faktor + CheckSum1;
								Faktor = Faktor % 10 + 1;
								I = I-1;
							} while (I >= 1);
						}
				
						return((CheckSum1 % StartValue == _Value[nBarValue-3])?1:0);
					}
				}
			}
		}

		public override selmelinBarcodeInfo Decode(int[] Code, int nCode)
		{
			int I;
			_selmelinBarcodeInfo Result = new _selmelinBarcodeInfo();
			StringBuilder sb;
            int nTextCodes;
			
			// Same 13-symbol limit as ValidateCheckSum, so start, checks and stop stay out of the
			// text. nCode 5 yields indices 1 and 2.
			if (nCode <= 13)
			{
				nTextCodes = nCode-2;
			}
			else
			{
				nTextCodes = nCode-3;
			}
			Result.BarcodeType = selmelinBarcodeType.Code11;

			sb = new StringBuilder();
			I = 1;
			if (I < nTextCodes)
				do  // base 0
				{
					sb.Append((char)get_ItemByValue(Code[I]).Text, 1);
					I = I + 1;
				}
				while (I < nTextCodes);
			Result.Text = sb.ToString();
			return(Result);
		}

		public override unsafe int GetValue(int Pos, int Code, int *IsLast)
		{
			selmelinBarcodeDefCode11 p;
			*IsLast = 0;
			p = get_ItemByCode(Code);
			int Result = 0;
			if (p == null)
				Result = -1;
			else
			{
				if (!(Pos <= 0) && p.Value == StartValue)
					*IsLast = 1;
				Result = p.Value;

			}
			return(Result);
		}

		public override int GetBarCountMax()
		{
			return(5);
		}

		public override int GetBarCount(int Pos)
		{
			return(5);
		}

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
			return 7;
		}

		public override int GetBitCount(int Pos)
		{
			return(7);
		}

		public override int GetBlackBarCount(int Pos)
		{
			return(3);
		}

		public selmelinBarcodeDefCode11 get_ItemByCode(int code)
		{			
			return (selmelinBarcodeDefCode11)hashItem[code];
		}


		public selmelinBarcodeDefCode11 get_ItemByValue(int value)
		{			
			return (selmelinBarcodeDefCode11)hashItemByValue[value];
		}



		/// <summary>
		/// At Pos 0 the outputs are left untouched. Otherwise it tries 6 and 7 modules over the
		/// total and scores the inner bars against 1 or 2 modules; the lowest score wins, and 6
		/// wins a tie. Bars 2,2,4,2,4 give width 2 over 7 modules.
		/// </summary>
		public override unsafe void CalcBarWidth(int Pos, int[] bw, int BarCount, double *BarWidth, int *BitCount) 
		{
			double c, Width, Max0;       
			int I, J, Bits;
			double Val = 1000;
			int BestBits = default(int);
			double BestWidth = default(double);
			if (Pos != 0)
			{
				Bits = 0;
				I = 0; 
				if (0 < BarCount)
					do  // base 0
					{
						Bits = bw[I] + Bits;
						I = I + 1;
					}
					while (I < BarCount);
				J = 6; 
				double tmp = Bits;
				do
				{
					Width = tmp / J;
					c = 0;
					I = 1; 
					if (1 < BarCount - 1)
					{	
						Max0 = Width * 2;
						do
						{
							c = Math.Min(Math.Abs(bw[I] - Width), Math.Abs(bw[I] - Max0)) + c;
							
							I = I + 1;
						} 
						while (I < BarCount - 1);
					}
					
					if (c < Val)
					{
						Val = c;
						BestWidth = Width;
						BestBits = J;
					}
					
					J = J + 1;
				} 
				while (J <= 7);
				
				*BarWidth = BestWidth;
				*BitCount = BestBits;
			}
		}

		/// <summary>
		/// Digits 0-9, '-' as 10 and start/stop '*' as 11, each keyed by its modules, leftmost
		/// first, with wide bars and spaces two modules.
		/// </summary>
		private void Init()
		{
			Add(new selmelinBarcodeDefCode11(Bin2Int("101011"), 0, (sbyte)'0'));
			Add(new selmelinBarcodeDefCode11(Bin2Int("1101011"), 1, (sbyte)'1'));
			Add(new selmelinBarcodeDefCode11(Bin2Int("1001011"), 2, (sbyte)'2'));
			Add(new selmelinBarcodeDefCode11(Bin2Int("1100101"), 3, (sbyte)'3'));
			Add(new selmelinBarcodeDefCode11(Bin2Int("1011011"), 4, (sbyte)'4'));
			Add(new selmelinBarcodeDefCode11(Bin2Int("1101101"), 5, (sbyte)'5'));
			Add(new selmelinBarcodeDefCode11(Bin2Int("1001101"), 6, (sbyte)'6'));
			Add(new selmelinBarcodeDefCode11(Bin2Int("1010011"), 7, (sbyte)'7'));
			Add(new selmelinBarcodeDefCode11(Bin2Int("1101001"), 8, (sbyte)'8'));
			Add(new selmelinBarcodeDefCode11(Bin2Int("110101"), 9, (sbyte)'9'));
			Add(new selmelinBarcodeDefCode11(Bin2Int("101101"), 10, (sbyte)'-'));
			Add(new selmelinBarcodeDefCode11(Bin2Int("1011001"), 11, (sbyte)'*'));
		}

		private void Add(selmelinBarcodeDefCode11 d)
		{			
			hashItem.Add(d.Code, d);
			hashItemByValue.Add(d.Value, d);
		}

	}
}
