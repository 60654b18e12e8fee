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
		private e cBarWidth;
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
		/// Variante picks one of the text forms of this symbol; the collection indexes the one at
		/// 1.
		/// </summary>
		public string get_Text(int Variante)
		{
			return cText[Variante];
		}
	}
}
