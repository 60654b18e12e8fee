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
		public override int MinBarCount
		{
			get
			{
				return 23;
			}
		}
		/// <summary>
		/// Sum of every value except the last, modulo 43, must equal the last value; e.g. 10 + 20 +
		/// 30 = 60 gives 17.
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
			// Symbol encodings are compared without regard to case.
			hash = new System.Collections.Hashtable(System.Collections.CaseInsensitiveHashCodeProvider.Default, System.Collections.CaseInsensitiveComparer.Default);
			CreateSymbolTable();
		}
		public override int CheckSumOptional()
		{
			return 1;
		}
		private void Add(selmelinNWBarcodeSymbol sym)
		{
			// Hashtable.Add throws on a duplicate encoding, so each encoding may appear once in
			// the table.
			hash.Add(sym.Encoding, sym);
		}
		static selmelinNWBarcodeDefCode39()
		{
			cDefaultInstance = new selmelinNWBarcodeDefCode39();
		}
		
	}
}
