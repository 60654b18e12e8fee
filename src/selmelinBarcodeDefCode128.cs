namespace selmelin.Imaging
{
	class selmelinBarcodeDefCode128
	{
		public const int StartA = 0x10b;
		public const int StartB = 0x4b;
		public const int StartC = 0x1cb;
		public const int Stop = 0x2e3;
		public const int StartAValue = 103;
		public const int StartBValue = 104;
		public const int StartCValue = 105;
		public const int StopValue = 106;
		private int cCode;
		private int cValue;
		private string[] cText;
		private selmelinCode128BarWidths cBarWidth;
		/// <summary>
		/// One symbol from its six bar widths in modules, black first, its value and its text in
		/// sets A and B (as character codes).
		/// </summary>
		public unsafe selmelinBarcodeDefCode128(int w1, int w2, int w3, int w4, int w5, int w6, int Value, int TextA, int TextB)
		{
			int bit = 1;
			cBarWidth.Width[0] = w1;
			cBarWidth.Width[1] = w2;
			cBarWidth.Width[2] = w3;
			cBarWidth.Width[3] = w4;
			cBarWidth.Width[4] = w5;
			cBarWidth.Width[5] = w6;
			cCode = 0;
			for (int i = 0; i < 6; i++)
			{
				// Even bars are black, so the leftmost module is the lowest bit of cCode.
				AddToCode((i % 2 == 0) ? 1 : 0, cBarWidth.Width[i], &bit);
			}
			cValue = Value;
			cText = new string[] { ((char)TextA).ToString(), ((char)TextB).ToString() };
		}
		/// <summary>
		/// Adds Value modules to the pattern, setting them only for a black bar; bit is shared
		/// across calls so successive bars continue at the next position.
		/// </summary>
		private unsafe void AddToCode(int Black, int Value, int* bit)
		{
			int i;
			
			if (Value != 0)
			{
				for (i = 1; i <= Value; i++)
				{
					if (Black != 0)
					{
						// Black modules set bits in cCode; white modules only advance the bit.
						cCode |= *bit;
					}
					*bit <<= 1;
				}
			}
		}
		public int Code
		{
			get
			{
				return cCode;
			}
		}
		public int Value
		{
			get
			{
				return cValue;
			}
		}
		/// <summary>
		/// Width in modules of bar Index (0 to 5)
		/// </summary>
		public unsafe int get_BarWidth(int Index)
		{
			return cBarWidth.Width[Index];
		}
		/// <summary>
		/// Variante picks one of the text forms of this symbol; the collection indexes the one at
		/// 1.
		/// </summary>
		public string get_Text(int Variante)
		{
			return cText[Variante];
		}
	}
}
namespace selmelin.Imaging
{
	/// <summary>
	/// The six bar widths of one Code 128 symbol, in modules, black first.
	/// </summary>
	unsafe struct selmelinCode128BarWidths
	{
		public fixed int Width[6];
	}
}
