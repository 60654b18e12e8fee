/*
 * Decodes interleaved 2 of 5 from a string of 'n' and 'w' widths, one letter per bar and space,
 * and checks its mod-10 digit. Decode1 first checks the start and stop patterns. It then splits
 * each ten letters into the five bar widths of one digit and the five space widths of the next,
 * and looks both up in hash. ValidateCheckSum treats the last collected value as the check digit.
 * The static constructor builds one shared instance.
 */
using System.Collections;
namespace selmelin.Imaging
{
	partial class selmelinNWBarcodeDef2of5interleaved : selmelinNWBarcodeDef
	{
		private static selmelinNWBarcodeDef2of5interleaved cDefaultInstance;
		public selmelinNWBarcodeSymbol StartSymbol;
		public selmelinNWBarcodeSymbol StopSymbol;
		public System.Collections.Hashtable hash;
		public static selmelinNWBarcodeDef2of5interleaved GlobalInstance
		{
			get
			{
				return cDefaultInstance;
			}
		}
		public override int MinBarCount
		{
			get
			{
				return 23;
			}
		}
		/// <summary>
		/// Weights the data digits 3, 1, 3, ... from the right, and the last value must bring the
		/// sum up to a multiple of 10. For 1 2 3 4 5 7: 5*3 + 4 + 3*3 + 2 + 1*3 = 33, and 10 - 3 =
		/// 7, which matches the last value. A sum ending in 0 wants check 0.
		/// </summary>
		public override int ValidateCheckSum(selmelinBarcodeInfo bci)
		{
			int i;
			int p;
			int Check;
			int value;
			int CheckValue;
			
			Check = 0;
			i = ((_selmelinBarcodeInfo)bci).Values.Count;
			p = 3;
			for (value = i - 2; value >= 0; value--)
			{
				Check = (int)(((_selmelinBarcodeInfo)bci).Values[value]) * p + Check;
				if (p == 3)
				{
					p = 1;
				}
				else
				{
					p = 3;
				}
			}
			Check = 10 - Check % 10;
			if (Check == 10)
			{
				Check = 0;
			}
			CheckValue = (int)(((_selmelinBarcodeInfo)bci).Values[i - 1]);
			return Check == CheckValue ? 1 : 0;
		}
		public selmelinNWBarcodeDef2of5interleaved()
		{
			// Lookups ignore case, so upper-case 'N' and 'W' match as well.
			hash = new System.Collections.Hashtable(System.Collections.CaseInsensitiveHashCodeProvider.Default, System.Collections.CaseInsensitiveComparer.Default);
			CreateSymbolTable();
		}
		public override selmelinBarcodeInfo Decode(string symbol)
		{
			return Decode1(symbol, 0);
		}
		public override int CheckSumOptional()
		{
			return 1;
		}
		/// <summary>
		/// The ten digits, each as five widths, two of them wide; start is four narrow, stop is
		/// wide bar, narrow space, narrow bar.
		/// </summary>
		private void CreateSymbolTable()
		{
			hash.Add("nnwwn", new selmelinNWBarcodeSymbol("nnwwn", 0, '0'));
			hash.Add("wnnnw", new selmelinNWBarcodeSymbol("wnnnw", 1, '1'));
			hash.Add("nwnnw", new selmelinNWBarcodeSymbol("nwnnw", 2, '2'));
			hash.Add("wwnnn", new selmelinNWBarcodeSymbol("wwnnn", 3, '3'));
			hash.Add("nnwnw", new selmelinNWBarcodeSymbol("nnwnw", 4, '4'));
			hash.Add("wnwnn", new selmelinNWBarcodeSymbol("wnwnn", 5, '5'));
			hash.Add("nwwnn", new selmelinNWBarcodeSymbol("nwwnn", 6, '6'));
			hash.Add("nnnww", new selmelinNWBarcodeSymbol("nnnww", 7, '7'));
			hash.Add("wnnwn", new selmelinNWBarcodeSymbol("wnnwn", 8, '8'));
			hash.Add("nwnwn", new selmelinNWBarcodeSymbol("nwnwn", 9, '9'));
			StartSymbol = new selmelinNWBarcodeSymbol("nnnn", -1, ' ');
			StopSymbol = new selmelinNWBarcodeSymbol("wnn", -1, ' ');
		}
		public override selmelinNWBarcodeSymbol GetStartSymbol()
		{
			return StartSymbol;
		}
		/// <summary>
		/// Decodes from start on: start, pairs of digits whose bars carry the first digit and whose
		/// spaces carry the second, then stop. Null when any part does not fit.
		/// </summary>
		public selmelinBarcodeInfo Decode1(string symbol, int start)
		{
			int i;
			int j;
			int len;
			string bars;
			string spaces;
			selmelinNWBarcodeSymbol first;
			selmelinNWBarcodeSymbol second;
			_selmelinBarcodeInfo Result;
			System.Text.StringBuilder sb;

			// len is the part between start and stop, and it must hold whole digit pairs of ten
			// letters. Together with the limit of 23, this needs 27 letters or more from start,
			// which is at least four digits.
			len = symbol.Length - start - StartSymbol.Encoding.Length - StopSymbol.Encoding.Length;
			if (symbol.Length - start < MinBarCount || len % 10 != 0)
			{
				return null;
			}
			// The stop is looked for at the end of the whole string, not relative to start.
			if (string.Compare(symbol.Substring(start, StartSymbol.Encoding.Length), StartSymbol.Encoding, true) != 0 ||
				string.Compare(symbol.Substring(symbol.Length - StopSymbol.Encoding.Length), StopSymbol.Encoding, true) != 0)
			{
				return null;
			}
			Result = new _selmelinBarcodeInfo();
			Result.BarcodeType = selmelinBarcodeType.i2of5;
			Result.Values = new ArrayList();
			sb = new System.Text.StringBuilder();
			for (i = start + StartSymbol.Encoding.Length; i < symbol.Length - StopSymbol.Encoding.Length; i += 10)
			{
				bars = "";
				spaces = "";
				// For "wnnwnnnnww" the bars read wnnnw, digit 1, and the spaces read nwnnw, digit
				// 2.
				for (j = 0; j < 10; j += 2)
				{
					bars += symbol[i + j];
					spaces += symbol[i + j + 1];
				}
				first = (selmelinNWBarcodeSymbol)hash[bars];
				second = (selmelinNWBarcodeSymbol)hash[spaces];
				if (first == null || second == null)
				{
					return null;
				}
				Result.Values.Add(first.Value);
				Result.Values.Add(second.Value);
				sb.Append(first.Character);
				sb.Append(second.Character);
			}
			Result.Text = sb.ToString();
			return Result;
		}
		static selmelinNWBarcodeDef2of5interleaved()
		{
			cDefaultInstance = new selmelinNWBarcodeDef2of5interleaved();
		}
	}
}
