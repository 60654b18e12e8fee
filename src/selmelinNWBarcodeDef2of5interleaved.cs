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
		/// Mod-10 check with weights 3 and 1, starting at 3 for the value just before the check
		/// digit and alternating toward the front.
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
				// E.g. values 1, 2, 3 then check: 3*3 + 2*1 + 1*3 = 14, so 10 - 4 = 6 is expected.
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
			// A sum already divisible by ten gives 10 here, which maps to check digit 0.
			if (Check == 10)
			{
				Check = 0;
			}
			CheckValue = (int)(((_selmelinBarcodeInfo)bci).Values[i - 1]);
			return Check == CheckValue ? 1 : 0;
		}
		public selmelinNWBarcodeDef2of5interleaved()
		{
			// Symbol keys are compared without regard to case.
			hash = new System.Collections.Hashtable(System.Collections.CaseInsensitiveHashCodeProvider.Default, System.Collections.CaseInsensitiveComparer.Default);
			CreateSymbolTable();
		}
		public override selmelinBarcodeInfo Decode(string symbol)
		{
			return Decode1(symbol, 0);
		}
		public override int CheckSumOptional()
		{
			// A missing check digit is allowed for this symbology.
			return 1;
		}
		/// <summary>
		/// Instance built once when the type is first used, so GlobalInstance is never null.
		/// </summary>
		static selmelinNWBarcodeDef2of5interleaved()
		{
			cDefaultInstance = new selmelinNWBarcodeDef2of5interleaved();
		}
	}
}
