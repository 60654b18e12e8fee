/*
 * Immutable record of a code, parity, digit and bit count; the values are set only in a
 * constructor and exposed through read-only properties.
 */
namespace selmelin.Imaging
{
	internal class selmelinBarcodeDefEAN13
	{
		public selmelinBarcodeDefEAN13(int Code, int Parity, int Digit, int BitCount)
		{
			this.cCode = Code;
			this.cParity = Parity;
			this.cDigit = Digit;
			this.cBitCount = BitCount;
		}

		/// <summary>
		/// The three-argument form fixes BitCount at 7.
		/// </summary>
		public selmelinBarcodeDefEAN13(int Code, int Parity, int Digit)
		{
			this.cCode = Code;
			this.cParity = Parity;
			this.cDigit = Digit;
			this.cBitCount = 7;
		}

		public int Code
		{
			get
			{
				return this.cCode;
			}
		}

		public int Parity
		{
			get
			{
				return this.cParity;
			}
		}

		public int Digit
		{
			get
			{
				return this.cDigit;
			}
		}

		public int BitCount
		{
			get
			{
				return this.cBitCount;
			}
		}

		private int cCode;

		private int cParity;

		private int cDigit;

		private int cBitCount;
	}
}
