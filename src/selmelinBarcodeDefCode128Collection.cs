/*
 * Holds the 107 Code 128 symbols and indexes each one three ways: by the bit pattern of its black
 * modules, by its symbol value 0 to 106, and by its set-B text. A reader passes the pattern of
 * each six-bar group to GetValue to get symbol values, checks them with ValidateCheckSum and turns
 * them into text with Decode. The fixed bar, bit and black-bar counts tell the reader how many
 * bars and modules make up one symbol. The constructor fills all tables once, and GlobalInstance
 * shares a single collection.
 */
namespace selmelin.Imaging
{
	class selmelinBarcodeDefCode128Collection : selmelinBarcodeDef
	{
		private static selmelinBarcodeDefCode128Collection cGlobalInstance;
		
		/// <summary>
		/// Symbol by module pattern. A pattern has 11 bits, so keys stay below 2048, and the array
		/// grows to fit them.
		/// </summary>
		private selmelinHashInt hashCodes;
		/// <summary>
		/// Symbol by value, a dense range from 0 to 106.
		/// </summary>
		private selmelinHashInt hashValues;
		private System.Collections.Hashtable hashValuesB;
		public selmelinBarcodeDefCode128Collection()
		{
			BarWidthPerBitTolerance = 0.1;
			hashCodes = new selmelinHashInt();
			hashValues = new selmelinHashInt();
			hashValuesB = new System.Collections.Hashtable();
			// Init must run after the three tables exist, because Add writes to all of them.
			Init();
		}
		/// <summary>
		/// Value holds the symbol values in order: start, data, check, stop. The start value has
		/// weight 1 and each data value is weighted by its index, and the sum mod 103 must equal
		/// the second-last value. For start B (104), one data value 33 and check 34: 104 + 1*33 =
		/// 137, and 137 % 103 = 34, so the method returns 1. Fewer than four values leave no data
		/// symbol, and the method returns 0.
		/// </summary>
		public override int ValidateCheckSum(int[] Value, int nBarValue)
		{
			int Check = 0;
			int i;
			
			if (nBarValue <= 3)
			{
				return 0;
			}
			for (i = 0; i <= nBarValue - 1; i++)
			{
				if (i == 0)
				{
					Check = Value[0];
				}
				else if (i < nBarValue - 2)
				{
					Check = i * Value[i] + Check;
				}
			}
			return Check % 103 == Value[nBarValue - 2] ? 1 : 0;
		}
		/// <summary>
		/// The text of the data symbols between start and check. The start symbol picks set A, B
		/// or C; 99, 100 and 101 switch to C, B and A, and 98 takes the next symbol from the other
		/// of A and B. Set C gives two digits per symbol; the function codes give no text.
		/// </summary>
		public override selmelinBarcodeInfo Decode(int[] Code, int nCode)
		{
			_selmelinBarcodeInfo Result = new _selmelinBarcodeInfo();
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			int Set = Code[0] - selmelinBarcodeDefCode128.StartAValue;
			int Current;
			int Shift = 0;
			int i;
			
			Result.BarcodeType = selmelinBarcodeType.Code128;
			// Skips the start at index 0 and stops before the check and stop symbols in the last
			// two slots. With start C and values 12 and 34 the text is "1234"; in set C a value
			// below 10 keeps its leading zero, so 5 gives "05".
			for (i = 1; i < nCode - 2; i++)
			{
				// A shift applies to this one symbol only: Set stays as it is, and Shift is
				// cleared for the next symbol.
				Current = (Shift != 0) ? 1 - Set : Set;
				Shift = 0;
				// In set C, values 102 and above add nothing.
				if (Current == 2)
				{
					if (Code[i] < 100)
					{
						sb.Append(Code[i].ToString("00"));
					}
					else if (Code[i] == 100)
					{
						Set = 1;
					}
					else if (Code[i] == 101)
					{
						Set = 0;
					}
				}
				else if (Code[i] < 96)
				{
					// Values below 96 carry a character in both A and B, and Current picks which
					// of the entry's two texts is appended.
					sb.Append(get_ItemByValue(Code[i]).get_Text(Current));
				}
				else if (Code[i] == 98)
				{
					Shift = 1;
				}
				else if (Code[i] == 99)
				{
					Set = 2;
				}
				else if (Code[i] == 100 && Current == 0)
				{
					Set = 1;
				}
				else if (Code[i] == 101 && Current == 1)
				{
					Set = 0;
				}
			}
			Result.Text = sb.ToString();
			return Result;
		}
		/// <summary>
		/// Code is a module pattern as built by selmelinBarcodeDefCode128, and an unknown pattern
		/// gives -1. At Pos 0 only the three start patterns are accepted, giving 103, 104 or 105,
		/// so a read cannot begin on a data symbol. At later positions any known pattern gives its
		/// value, and IsLast becomes 1 on the stop pattern and 0 otherwise. IsLast is not written
		/// at Pos 0 or when -1 is returned.
		/// </summary>
		public override unsafe int GetValue(int Pos, int Code, int* IsLast)
		{
			
			selmelinBarcodeDefCode128 bc;
			
			bc = get_Item(Code);
			if (bc == null)
			{
				return -1;
			}
			if (Pos == 0)
			{
				switch (Code)
				{
					case selmelinBarcodeDefCode128.StartB:
					case selmelinBarcodeDefCode128.StartA:
					case selmelinBarcodeDefCode128.StartC:
						return bc.Value;
					default:
						return -1;
				}
			}
			else
			{
				*IsLast = Code == selmelinBarcodeDefCode128.Stop ? 1 : 0;
				return bc.Value;
			}
		}
		/// <summary>
		/// Every symbol here has six bars, three of them black, across eleven modules at any
		/// position, so these answers ignore Pos.
		/// </summary>
		public override int HasFixedBarCount()
		{
			return 1;
		}
		public override int GetBarCountMax()
		{
			return 6;
		}
		public override int GetBarCount(int Pos)
		{
			return 6;
		}
		public override int GetBitCountMax()
		{
			return 11;
		}
		public override int GetBitCount(int Pos)
		{
			return 11;
		}
		public override int HasFixedBitCount()
		{
			return 1;
		}
		public override int GetBlackBarCount(int Pos)
		{
			return 3;
		}
		
		/// <summary>
		/// Black modules set bits, with the leftmost module as bit 0. Value 0 (widths 2,1,2,2,2,2)
		/// sets bits 0, 1, 3, 4, 7 and 8, so its key is 1 + 2 + 8 + 16 + 128 + 256 = 411. Returns
		/// null for an unknown pattern.
		/// </summary>
		public selmelinBarcodeDefCode128 get_Item(int Code)
		{
			if (hashCodes.ContainsKey(Code) != 0)
			{
				return (selmelinBarcodeDefCode128) (hashCodes[Code]);
			}
			return null;
		}
		public selmelinBarcodeDefCode128 get_ItemByValue(int Value)
		{
			if (hashValues.ContainsKey(Value) != 0)
			{
				return (selmelinBarcodeDefCode128) (hashValues[Value]);
			}
			return null;
		}
		public static selmelinBarcodeDefCode128Collection GlobalInstance
		{
			get
			{
				// Created on the first read of the property and reused after that.
				if (cGlobalInstance == null)
				{
					cGlobalInstance = new selmelinBarcodeDefCode128Collection();
				}
				return cGlobalInstance;
			}
		}
		
		/// <summary>
		/// Keyed by set-B text. Values 95 to 106 share one text, and Add assigns rather than adds,
		/// so value 106, added last, holds that key.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("ItemByValueB")]
		public selmelinBarcodeDefCode128 this[string Value]
		{
			get
			{
				if (hashValuesB.ContainsKey(Value))
				{
					return (selmelinBarcodeDefCode128) (hashValuesB[Value]);
				}
				return null;
			}
		}
		
		/// <summary>
		/// Each call gives six widths in modules (black first), then the value, then the set A and
		/// set B character codes, in value order from 0 to 106. The patterns built for 103, 104,
		/// 105 and 106 equal the StartA, StartB, StartC and Stop constants; for example, 104
		/// (2,1,1,2,1,4) gives 1 + 2 + 8 + 64 = 75 = 0x4b.
		/// </summary>
		private void Init()
		{
			Add(new selmelinBarcodeDefCode128(2, 1, 2, 2, 2, 2, 0, 32, 32));
			Add(new selmelinBarcodeDefCode128(2, 2, 2, 1, 2, 2, 1, 33, 33));
			Add(new selmelinBarcodeDefCode128(2, 2, 2, 2, 2, 1, 2, 34, 34));
			Add(new selmelinBarcodeDefCode128(1, 2, 1, 2, 2, 3, 3, 35, 35));
			Add(new selmelinBarcodeDefCode128(1, 2, 1, 3, 2, 2, 4, 36, 36));
			Add(new selmelinBarcodeDefCode128(1, 3, 1, 2, 2, 2, 5, 37, 37));
			Add(new selmelinBarcodeDefCode128(1, 2, 2, 2, 1, 3, 6, 38, 38));
			Add(new selmelinBarcodeDefCode128(1, 2, 2, 3, 1, 2, 7, 39, 39));
			Add(new selmelinBarcodeDefCode128(1, 3, 2, 2, 1, 2, 8, 40, 40));
			Add(new selmelinBarcodeDefCode128(2, 2, 1, 2, 1, 3, 9, 41, 41));
			Add(new selmelinBarcodeDefCode128(2, 2, 1, 3, 1, 2, 10, 42, 42));
			Add(new selmelinBarcodeDefCode128(2, 3, 1, 2, 1, 2, 11, 43, 43));
			Add(new selmelinBarcodeDefCode128(1, 1, 2, 2, 3, 2, 12, 44, 44));
			Add(new selmelinBarcodeDefCode128(1, 2, 2, 1, 3, 2, 13, 45, 45));
			Add(new selmelinBarcodeDefCode128(1, 2, 2, 2, 3, 1, 14, 46, 46));
			Add(new selmelinBarcodeDefCode128(1, 1, 3, 2, 2, 2, 15, 47, 47));
			Add(new selmelinBarcodeDefCode128(1, 2, 3, 1, 2, 2, 16, 48, 48));
			Add(new selmelinBarcodeDefCode128(1, 2, 3, 2, 2, 1, 17, 49, 49));
			Add(new selmelinBarcodeDefCode128(2, 2, 3, 2, 1, 1, 18, 50, 50));
			Add(new selmelinBarcodeDefCode128(2, 2, 1, 1, 3, 2, 19, 51, 51));
			Add(new selmelinBarcodeDefCode128(2, 2, 1, 2, 3, 1, 20, 52, 52));
			Add(new selmelinBarcodeDefCode128(2, 1, 3, 2, 1, 2, 21, 53, 53));
			Add(new selmelinBarcodeDefCode128(2, 2, 3, 1, 1, 2, 22, 54, 54));
			Add(new selmelinBarcodeDefCode128(3, 1, 2, 1, 3, 1, 23, 55, 55));
			Add(new selmelinBarcodeDefCode128(3, 1, 1, 2, 2, 2, 24, 56, 56));
			Add(new selmelinBarcodeDefCode128(3, 2, 1, 1, 2, 2, 25, 57, 57));
			Add(new selmelinBarcodeDefCode128(3, 2, 1, 2, 2, 1, 26, 58, 58));
			Add(new selmelinBarcodeDefCode128(3, 1, 2, 2, 1, 2, 27, 59, 59));
			Add(new selmelinBarcodeDefCode128(3, 2, 2, 1, 1, 2, 28, 60, 60));
			Add(new selmelinBarcodeDefCode128(3, 2, 2, 2, 1, 1, 29, 61, 61));
			Add(new selmelinBarcodeDefCode128(2, 1, 2, 1, 2, 3, 30, 62, 62));
			Add(new selmelinBarcodeDefCode128(2, 1, 2, 3, 2, 1, 31, 63, 63));
			Add(new selmelinBarcodeDefCode128(2, 3, 2, 1, 2, 1, 32, 64, 64));
			Add(new selmelinBarcodeDefCode128(1, 1, 1, 3, 2, 3, 33, 65, 65));
			Add(new selmelinBarcodeDefCode128(1, 3, 1, 1, 2, 3, 34, 66, 66));
			Add(new selmelinBarcodeDefCode128(1, 3, 1, 3, 2, 1, 35, 67, 67));
			Add(new selmelinBarcodeDefCode128(1, 1, 2, 3, 1, 3, 36, 68, 68));
			Add(new selmelinBarcodeDefCode128(1, 3, 2, 1, 1, 3, 37, 69, 69));
			Add(new selmelinBarcodeDefCode128(1, 3, 2, 3, 1, 1, 38, 70, 70));
			Add(new selmelinBarcodeDefCode128(2, 1, 1, 3, 1, 3, 39, 71, 71));
			Add(new selmelinBarcodeDefCode128(2, 3, 1, 1, 1, 3, 40, 72, 72));
			Add(new selmelinBarcodeDefCode128(2, 3, 1, 3, 1, 1, 41, 73, 73));
			Add(new selmelinBarcodeDefCode128(1, 1, 2, 1, 3, 3, 42, 74, 74));
			Add(new selmelinBarcodeDefCode128(1, 1, 2, 3, 3, 1, 43, 75, 75));
			Add(new selmelinBarcodeDefCode128(1, 3, 2, 1, 3, 1, 44, 76, 76));
			Add(new selmelinBarcodeDefCode128(1, 1, 3, 1, 2, 3, 45, 77, 77));
			Add(new selmelinBarcodeDefCode128(1, 1, 3, 3, 2, 1, 46, 78, 78));
			Add(new selmelinBarcodeDefCode128(1, 3, 3, 1, 2, 1, 47, 79, 79));
			Add(new selmelinBarcodeDefCode128(3, 1, 3, 1, 2, 1, 48, 80, 80));
			Add(new selmelinBarcodeDefCode128(2, 1, 1, 3, 3, 1, 49, 81, 81));
			Add(new selmelinBarcodeDefCode128(2, 3, 1, 1, 3, 1, 50, 82, 82));
			Add(new selmelinBarcodeDefCode128(2, 1, 3, 1, 1, 3, 51, 83, 83));
			Add(new selmelinBarcodeDefCode128(2, 1, 3, 3, 1, 1, 52, 84, 84));
			Add(new selmelinBarcodeDefCode128(2, 1, 3, 1, 3, 1, 53, 85, 85));
			Add(new selmelinBarcodeDefCode128(3, 1, 1, 1, 2, 3, 54, 86, 86));
			Add(new selmelinBarcodeDefCode128(3, 1, 1, 3, 2, 1, 55, 87, 87));
			Add(new selmelinBarcodeDefCode128(3, 3, 1, 1, 2, 1, 56, 88, 88));
			Add(new selmelinBarcodeDefCode128(3, 1, 2, 1, 1, 3, 57, 89, 89));
			Add(new selmelinBarcodeDefCode128(3, 1, 2, 3, 1, 1, 58, 90, 90));
			Add(new selmelinBarcodeDefCode128(3, 3, 2, 1, 1, 1, 59, 91, 91));
			Add(new selmelinBarcodeDefCode128(3, 1, 4, 1, 1, 1, 60, 92, 92));
			Add(new selmelinBarcodeDefCode128(2, 2, 1, 4, 1, 1, 61, 93, 93));
			Add(new selmelinBarcodeDefCode128(4, 3, 1, 1, 1, 1, 62, 94, 94));
			Add(new selmelinBarcodeDefCode128(1, 1, 1, 2, 2, 4, 63, 95, 95));
			Add(new selmelinBarcodeDefCode128(1, 1, 1, 4, 2, 2, 64, 120, 96));
			Add(new selmelinBarcodeDefCode128(1, 2, 1, 1, 2, 4, 65, 120, 97));
			Add(new selmelinBarcodeDefCode128(1, 2, 1, 4, 2, 1, 66, 120, 98));
			Add(new selmelinBarcodeDefCode128(1, 4, 1, 1, 2, 2, 67, 120, 99));
			Add(new selmelinBarcodeDefCode128(1, 4, 1, 2, 2, 1, 68, 120, 100));
			Add(new selmelinBarcodeDefCode128(1, 1, 2, 2, 1, 4, 69, 120, 101));
			Add(new selmelinBarcodeDefCode128(1, 1, 2, 4, 1, 2, 70, 120, 102));
			Add(new selmelinBarcodeDefCode128(1, 2, 2, 1, 1, 4, 71, 120, 103));
			Add(new selmelinBarcodeDefCode128(1, 2, 2, 4, 1, 1, 72, 120, 104));
			Add(new selmelinBarcodeDefCode128(1, 4, 2, 1, 1, 2, 73, 120, 105));
			Add(new selmelinBarcodeDefCode128(1, 4, 2, 2, 1, 1, 74, 120, 106));
			Add(new selmelinBarcodeDefCode128(2, 4, 1, 2, 1, 1, 75, 120, 107));
			Add(new selmelinBarcodeDefCode128(2, 2, 1, 1, 1, 4, 76, 120, 108));
			Add(new selmelinBarcodeDefCode128(4, 1, 3, 1, 1, 1, 77, 120, 109));
			Add(new selmelinBarcodeDefCode128(2, 4, 1, 1, 1, 2, 78, 120, 110));
			Add(new selmelinBarcodeDefCode128(1, 3, 4, 1, 1, 1, 79, 120, 111));
			Add(new selmelinBarcodeDefCode128(1, 1, 1, 2, 4, 2, 80, 120, 112));
			Add(new selmelinBarcodeDefCode128(1, 2, 1, 1, 4, 2, 81, 120, 113));
			Add(new selmelinBarcodeDefCode128(1, 2, 1, 2, 4, 1, 82, 120, 114));
			Add(new selmelinBarcodeDefCode128(1, 1, 4, 2, 1, 2, 83, 120, 115));
			Add(new selmelinBarcodeDefCode128(1, 2, 4, 1, 1, 2, 84, 120, 116));
			Add(new selmelinBarcodeDefCode128(1, 2, 4, 2, 1, 1, 85, 120, 117));
			Add(new selmelinBarcodeDefCode128(4, 1, 1, 2, 1, 2, 86, 120, 118));
			Add(new selmelinBarcodeDefCode128(4, 2, 1, 1, 1, 2, 87, 120, 119));
			Add(new selmelinBarcodeDefCode128(4, 2, 1, 2, 1, 1, 88, 120, 120));
			Add(new selmelinBarcodeDefCode128(2, 1, 2, 1, 4, 1, 89, 120, 121));
			Add(new selmelinBarcodeDefCode128(2, 1, 4, 1, 2, 1, 90, 120, 122));
			Add(new selmelinBarcodeDefCode128(4, 1, 2, 1, 2, 1, 91, 120, 123));
			Add(new selmelinBarcodeDefCode128(1, 1, 1, 1, 4, 3, 92, 120, 124));
			Add(new selmelinBarcodeDefCode128(1, 1, 1, 3, 4, 1, 93, 120, 125));
			Add(new selmelinBarcodeDefCode128(1, 3, 1, 1, 4, 1, 94, 120, 126));
			Add(new selmelinBarcodeDefCode128(1, 1, 4, 1, 1, 3, 95, 120, 127));
			Add(new selmelinBarcodeDefCode128(1, 1, 4, 3, 1, 1, 96, 120, 127));
			Add(new selmelinBarcodeDefCode128(4, 1, 1, 1, 1, 3, 97, 120, 127));
			Add(new selmelinBarcodeDefCode128(4, 1, 1, 3, 1, 1, 98, 120, 127));
			Add(new selmelinBarcodeDefCode128(1, 1, 3, 1, 4, 1, 99, 120, 127));
			Add(new selmelinBarcodeDefCode128(1, 1, 4, 1, 3, 1, 100, 120, 127));
			Add(new selmelinBarcodeDefCode128(3, 1, 1, 1, 4, 1, 101, 120, 127));
			Add(new selmelinBarcodeDefCode128(4, 1, 1, 1, 3, 1, 102, 120, 127));
			Add(new selmelinBarcodeDefCode128(2, 1, 1, 4, 1, 2, 103, 120, 127));
			Add(new selmelinBarcodeDefCode128(2, 1, 1, 2, 1, 4, 104, 120, 127));
			Add(new selmelinBarcodeDefCode128(2, 1, 1, 2, 3, 2, 105, 120, 127));
			Add(new selmelinBarcodeDefCode128(2, 3, 3, 1, 1, 1, 106, 120, 127));
		}
		/// <summary>
		/// Writes the symbol under all three keys. A repeated key replaces the earlier symbol
		/// instead of failing, both in selmelinHashInt and in the Hashtable indexer.
		/// </summary>
		private void Add(selmelinBarcodeDefCode128 Item)
		{
			
			hashCodes.Add(Item.Code, Item);
			hashValues.Add(Item.Value, Item);
			hashValuesB[Item.get_Text(1)] = Item;
		}
	}
}
