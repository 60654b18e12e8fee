namespace selmelin.Imaging
{
	/// <summary>
	/// Base of the narrow/wide symbologies that selmelinNWScanner reads. A barcode reaches Decode
	/// as a string with one 'n' or 'w' per bar and space, start and stop symbols included.
	/// </summary>
	abstract class selmelinNWBarcodeDef
	{
		/// <summary>
		/// The fewest bars and spaces a whole barcode of this symbology has
		/// </summary>
		public virtual int MinBarCount
		{
			get
			{
				return 0;
			}
		}
		/// <summary>
		/// 1 when the last of the decoded Values is the check of the others, else 0
		/// </summary>
		public virtual int ValidateCheckSum(selmelinBarcodeInfo bci)
		{
			return 0;
		}
		/// <summary>
		/// Decodes a whole barcode; null when the string is none. The result holds every character
		/// in Text and every value in Values.
		/// </summary>
		public virtual selmelinBarcodeInfo Decode(string symbol)
		{
			return null;
		}
		public virtual int CheckSumOptional()
		{
			return 0;
		}
		/// <summary>
		/// The symbol whose bars and spaces open a barcode
		/// </summary>
		public abstract selmelinNWBarcodeSymbol GetStartSymbol();
	}

	/// <summary>
	/// One narrow/wide symbol: its pattern (for example "nnwwn"), its value and its character.
	/// </summary>
	class selmelinNWBarcodeSymbol
	{
		public string Encoding;
		public int Value;
		public char Character;

		public selmelinNWBarcodeSymbol(string Encoding, int Value, char Character)
		{
			this.Encoding = Encoding;
			this.Value = Value;
			this.Character = Character;
		}
	}
}
