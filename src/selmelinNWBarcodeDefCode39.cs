/*
 * Decodes Code 39 from a string of 'n' and 'w' widths, one letter per bar and space, and checks
 * its mod-43 character. Decode needs the start/stop pattern at both ends, reads each nine-letter
 * symbol at a ten-letter step through hash, and returns the values and characters in between.
 * ValidateCheckSum then treats the last value as the check. The static constructor builds the
 * symbol table and one shared instance once.
 */
using System.Collections;
namespace selmelin.Imaging
{
	partial class selmelinNWBarcodeDefCode39 : selmelinNWBarcodeDef
	{
		private static selmelinNWBarcodeDefCode39 cDefaultInstance;
		public selmelinNWBarcodeSymbol StartSymbol;
		public selmelinNWBarcodeSymbol StopSymbol;
		public System.Collections.Hashtable hash;
		public static selmelinNWBarcodeDefCode39 GlobalInstance
		{
			get
			{
				return cDefaultInstance;
			}
		}
		/// <summary>
		/// Together with the length rule in Decode, this admits 29 letters or more: start, one
		/// character and stop.
		/// </summary>
		public override int MinBarCount
		{
			get
			{
				return 23;
			}
		}
		/// <summary>
		/// Sums every value except the last, and the sum mod 43 must equal the last value. For A
		/// (10) and 1 (1) the check is B (11), because 11 % 43 = 11.
		/// </summary>
		public override int ValidateCheckSum(selmelinBarcodeInfo bci)
		{
			int i;
			int value;
			int CheckSum;
			int CheckValue;
			
			CheckSum = 0;
			i = ((_selmelinBarcodeInfo)bci).Values.Count;
			for (value = 0; value <= i - 2; value++)
			{
				CheckSum = (int)(((_selmelinBarcodeInfo)bci).Values[value]) + CheckSum;
			}
			CheckValue = (int)(((_selmelinBarcodeInfo)bci).Values[i - 1]);
			return CheckSum % 43 == CheckValue ? 1 : 0;
		}
		public selmelinNWBarcodeDefCode39()
		{
			// Lookups ignore case, and Hashtable.Add throws on a pattern that is already present,
			// so no two symbols can share one pattern.
			hash = new System.Collections.Hashtable(System.Collections.CaseInsensitiveHashCodeProvider.Default, System.Collections.CaseInsensitiveComparer.Default);
			CreateSymbolTable();
		}
		public override int CheckSumOptional()
		{
			return 1;
		}
		private void Add(selmelinNWBarcodeSymbol sym)
		{
			hash.Add(sym.Encoding, sym);
		}
		/// <summary>
		/// The 43 characters with their values for the mod-43 check, then start/stop '*'. Each
		/// pattern lists the five bars and four spaces, 'w' for a wide one.
		/// </summary>
		private void CreateSymbolTable()
		{
			Add(new selmelinNWBarcodeSymbol("nnnwwnwnn", 0, '0'));
			Add(new selmelinNWBarcodeSymbol("wnnwnnnnw", 1, '1'));
			Add(new selmelinNWBarcodeSymbol("nnwwnnnnw", 2, '2'));
			Add(new selmelinNWBarcodeSymbol("wnwwnnnnn", 3, '3'));
			Add(new selmelinNWBarcodeSymbol("nnnwwnnnw", 4, '4'));
			Add(new selmelinNWBarcodeSymbol("wnnwwnnnn", 5, '5'));
			Add(new selmelinNWBarcodeSymbol("nnwwwnnnn", 6, '6'));
			Add(new selmelinNWBarcodeSymbol("nnnwnnwnw", 7, '7'));
			Add(new selmelinNWBarcodeSymbol("wnnwnnwnn", 8, '8'));
			Add(new selmelinNWBarcodeSymbol("nnwwnnwnn", 9, '9'));
			Add(new selmelinNWBarcodeSymbol("wnnnnwnnw", 10, 'A'));
			Add(new selmelinNWBarcodeSymbol("nnwnnwnnw", 11, 'B'));
			Add(new selmelinNWBarcodeSymbol("wnwnnwnnn", 12, 'C'));
			Add(new selmelinNWBarcodeSymbol("nnnnwwnnw", 13, 'D'));
			Add(new selmelinNWBarcodeSymbol("wnnnwwnnn", 14, 'E'));
			Add(new selmelinNWBarcodeSymbol("nnwnwwnnn", 15, 'F'));
			Add(new selmelinNWBarcodeSymbol("nnnnnwwnw", 16, 'G'));
			Add(new selmelinNWBarcodeSymbol("wnnnnwwnn", 17, 'H'));
			Add(new selmelinNWBarcodeSymbol("nnwnnwwnn", 18, 'I'));
			Add(new selmelinNWBarcodeSymbol("nnnnwwwnn", 19, 'J'));
			Add(new selmelinNWBarcodeSymbol("wnnnnnnww", 20, 'K'));
			Add(new selmelinNWBarcodeSymbol("nnwnnnnww", 21, 'L'));
			Add(new selmelinNWBarcodeSymbol("wnwnnnnwn", 22, 'M'));
			Add(new selmelinNWBarcodeSymbol("nnnnwnnww", 23, 'N'));
			Add(new selmelinNWBarcodeSymbol("wnnnwnnwn", 24, 'O'));
			Add(new selmelinNWBarcodeSymbol("nnwnwnnwn", 25, 'P'));
			Add(new selmelinNWBarcodeSymbol("nnnnnnwww", 26, 'Q'));
			Add(new selmelinNWBarcodeSymbol("wnnnnnwwn", 27, 'R'));
			Add(new selmelinNWBarcodeSymbol("nnwnnnwwn", 28, 'S'));
			Add(new selmelinNWBarcodeSymbol("nnnnwnwwn", 29, 'T'));
			Add(new selmelinNWBarcodeSymbol("wwnnnnnnw", 30, 'U'));
			Add(new selmelinNWBarcodeSymbol("nwwnnnnnw", 31, 'V'));
			Add(new selmelinNWBarcodeSymbol("wwwnnnnnn", 32, 'W'));
			Add(new selmelinNWBarcodeSymbol("nwnnwnnnw", 33, 'X'));
			Add(new selmelinNWBarcodeSymbol("wwnnwnnnn", 34, 'Y'));
			Add(new selmelinNWBarcodeSymbol("nwwnwnnnn", 35, 'Z'));
			Add(new selmelinNWBarcodeSymbol("nwnnnnwnw", 36, '-'));
			Add(new selmelinNWBarcodeSymbol("wwnnnnwnn", 37, '.'));
			Add(new selmelinNWBarcodeSymbol("nwwnnnwnn", 38, ' '));
			Add(new selmelinNWBarcodeSymbol("nwnwnwnnn", 39, '$'));
			Add(new selmelinNWBarcodeSymbol("nwnwnnnwn", 40, '/'));
			Add(new selmelinNWBarcodeSymbol("nwnnnwnwn", 41, '+'));
			Add(new selmelinNWBarcodeSymbol("nnnwnwnwn", 42, '%'));
			// Start and stop are the same object, and it is also in hash, so Decode can find it
			// and recognise it by reference.
			StartSymbol = new selmelinNWBarcodeSymbol("nwnnwnwnn", 43, '*');
			StopSymbol = StartSymbol;
			Add(StartSymbol);
		}
		public override selmelinNWBarcodeSymbol GetStartSymbol()
		{
			return StartSymbol;
		}
		/// <summary>
		/// Start, then each symbol followed by its one-space gap, then stop: ten bars and spaces
		/// per character, less the gap after stop. Null when any part is no Code 39 symbol.
		/// </summary>
		public override selmelinBarcodeInfo Decode(string symbol)
		{
			int i;
			int n;
			selmelinNWBarcodeSymbol sym;
			_selmelinBarcodeInfo Result;
			System.Text.StringBuilder sb;

			// A string of n symbols has 10n - 1 letters because no gap follows the stop; 29
			// letters give n = 3.
			if (symbol.Length < MinBarCount || (symbol.Length + 1) % 10 != 0)
			{
				return null;
			}
			n = (symbol.Length + 1) / 10;
			if (hash[symbol.Substring(0, 9)] != StartSymbol || hash[symbol.Substring(symbol.Length - 9)] != StopSymbol)
			{
				return null;
			}
			Result = new _selmelinBarcodeInfo();
			Result.BarcodeType = selmelinBarcodeType.Code39;
			Result.Values = new ArrayList();
			sb = new System.Text.StringBuilder();
			for (i = 1; i < n - 1; i++)
			{
				// Symbol i occupies letters i * 10 to i * 10 + 8; the gap letters between symbols
				// are not checked.
				sym = (selmelinNWBarcodeSymbol)hash[symbol.Substring(i * 10, 9)];
				// A '*' inside the data ends the attempt, just as an unknown pattern does.
				if (sym == null || sym == StartSymbol)
				{
					return null;
				}
				Result.Values.Add(sym.Value);
				sb.Append(sym.Character);
			}
			Result.Text = sb.ToString();
			return Result;
		}
		static selmelinNWBarcodeDefCode39()
		{
			// Runs before the class is first used, so GlobalInstance returns a ready instance.
			cDefaultInstance = new selmelinNWBarcodeDefCode39();
		}
		
	}
}
