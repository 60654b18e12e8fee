/*
 * Maps Code 93 symbols between their nine-module bar patterns and their values 0 to 47, checks the
 * two weighted check values, and turns a sequence of values into text. Init fills two hash tables,
 * one keyed by pattern and one by value, so lookups work in both directions. GetValue turns each
 * scanned pattern into a value. ValidateCheckSum and Decode both read an array of such values laid
 * out as start, data, two check values and stop. Values 43 to 46 are shift symbols that Decode
 * combines with the following symbol into one character.
 */
namespace selmelin.Imaging
{
	internal partial class selmelinBarcodeDefCode93Collection: selmelinBarcodeDef
	{
		/// <summary>
		/// Matches the start/stop entry added as value 47 in Init; GetValue uses it to spot the end
		/// symbol.
		/// </summary>
		public const int StartValue = 0x2F;

		/// <summary>
		/// Value 43, the ($) shift in Init; Decode subtracts it so the four shifts land on switch
		/// cases 0 to 3.
		/// </summary>
		public const int Shift1Value = 0x2B;

		/// <summary>
		/// The (%) shift, value 44; Decode maps the next symbol through Shift2Map.
		/// </summary>
		public const int Shift2Value = 0x2C;

		/// <summary>
		/// The (/) shift, value 45; Decode adds 23 to the next value.
		/// </summary>
		public const int Shift3Value = 0x2D;

		/// <summary>
		/// The (+) shift, value 46; Decode adds 87 to the next value.
		/// </summary>
		public const int Shift4Value = 0x2E;

		static selmelinBarcodeDefCode93Collection()
		{
			// The default instance is built before Shift2Map is filled, which works because the
			// constructor and Init never read Shift2Map.
			cDefaultInstance = new selmelinBarcodeDefCode93Collection();
			// Indexed by the value after a (%) shift minus 10, so its 23 entries cover values 10
			// to 32.
			Shift2Map = new sbyte[23];
			Shift2Map[0] = 0x1B;
			Shift2Map[1] = 0x1C;
			Shift2Map[2] = 0x1D;
			Shift2Map[3] = 0x1E;
			Shift2Map[4] = 0x1F;
			Shift2Map[5] = 59;
			Shift2Map[6] = 60;
			Shift2Map[7] = 61;
			Shift2Map[8] = 62;
			Shift2Map[9] = 63;
			Shift2Map[10] = 0x5B;
			Shift2Map[11] = 0x5C;
			Shift2Map[12] = 0x5D;
			Shift2Map[13] = 0x5E;
			Shift2Map[14] = 0x5F;
			Shift2Map[15] = 0x7B;
			Shift2Map[16] = 0x7C;
			Shift2Map[17] = 0x7D;
			Shift2Map[18] = 0x7E;
			Shift2Map[19] = 0x7F;
			Shift2Map[20] = 0;
			Shift2Map[21] = 0x40;
			Shift2Map[22] = 0x60;
		}

		public selmelinBarcodeDefCode93Collection()
		{
			// Both tables must exist before Init, since Add writes to each.
			this.hashItem = new selmelinHashInt();
			this.hashItemByValue = new selmelinHashInt();
			this.Init();
		}

		public static selmelinBarcodeDefCode93Collection GlobalInstance
		{
			get
			{
				return selmelinBarcodeDefCode93Collection.cDefaultInstance;
			}
		}

		/// <summary>
		/// Returns 1 when both check values match and 0 otherwise; arrays shorter than five values
		/// fail outright. The first check covers positions nBarValue-4 down to 1 with weights 1 to
		/// 20 repeating; the second also includes the first check value, with weights 1 to 15
		/// repeating. Example with values 47, 10, 11, C, K, 47 (nBarValue 6): C must be 11*1+10*2 =
		/// 31, and K must be (31*1+11*2+10*3) % 47 = 83 % 47 = 36.
		/// </summary>
		public override int ValidateCheckSum(int[] _Value, int nBarValue)
		{
			if (nBarValue < 5)
			{
				return 0;
			}
			int sum = 0;
			int weight = 1;
			// Weighting starts at the rightmost data value, so weight 1 goes to the value just
			// left of the first check value.
			int pos = nBarValue - 4;
			if (pos >= 1)
			{
				do
				{
					sum = _Value[pos] * weight + sum;
					weight++;
					if (weight > 20)
					{
						weight = 1;
					}
					pos--;
				}
				while (pos >= 1);
			}
			int checkPos = nBarValue - 3;
			if (sum % 47 != _Value[checkPos])
			{
				return 0;
			}
			// Reset for the second check, which starts one place further right so the first check
			// value gets weight 1.
			sum = 0;
			weight = 1;
			pos = checkPos;
			if (pos >= 1)
			{
				do
				{
					sum = _Value[pos] * weight + sum;
					weight++;
					if (weight > 15)
					{
						weight = 1;
					}
					pos--;
				}
				while (pos >= 1);
			}
			if (sum % 47 != _Value[nBarValue - 2])
			{
				return 0;
			}
			return 1;
		}

		/// <summary>
		/// Reads values from index 1 up to nCode-4, skipping the start value and the last three
		/// (two check values and stop); with nCode of 4 or less the text is empty.
		/// </summary>
		public override selmelinBarcodeInfo Decode(int[] Code, int nCode)
		{
			int i = 1;
			sbyte character;
			_selmelinBarcodeInfo barcodeInfo = new _selmelinBarcodeInfo();
			barcodeInfo.BarcodeType = selmelinBarcodeType.Code93;
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			if (1 < nCode - 3)
			{
				do
				{
					selmelinBarcodeDefCode93 itemByValue = this.get_ItemByValue(Code[i]);
					// A shift consumes the next value too, so i advances twice in those branches.
					// Example: (/) followed by value 10 gives character code 33, (+) followed by
					// value 10 gives 97, and ($) followed by value 10 gives 1.
					switch (itemByValue.Value - Shift1Value)
					{
					case 0:
						i++;
						character = (sbyte)(this.get_ItemByValue(Code[i]).Value - 9);
						break;
					case 1:
						i++;
						character = selmelinBarcodeDefCode93Collection.Shift2Map[this.get_ItemByValue(Code[i]).Value - 10];
						break;
					case 2:
						i++;
						character = (sbyte)(this.get_ItemByValue(Code[i]).Value + 23);
						break;
					case 3:
						i++;
						character = (sbyte)(this.get_ItemByValue(Code[i]).Value + 87);
						break;
					default:
						// Plain symbols use the character stored for them in Init.
						character = itemByValue.Text;
						break;
					}
					stringBuilder.Append((char)character, 1);
					i++;
				}
				while (i < nCode - 3);
			}

			barcodeInfo.Text = stringBuilder.ToString();
			return barcodeInfo;
		}

		/// <summary>
		/// Returns the value for a nine-module pattern, or -1 when no entry matches. IsLast is set
		/// only when the start/stop symbol appears past position 0, so the same pattern begins a
		/// read at position 0 and ends it later.
		/// </summary>
		public override unsafe int GetValue(int Pos, int Code, int* IsLast)
		{
			*IsLast = 0;
			selmelinBarcodeDefCode93 itemByCode = this.get_ItemByCode(Code);
			if (itemByCode == null)
			{
				return -1;
			}
			if (Pos > 0 && itemByCode.Value == StartValue)
			{
				*IsLast = 1;
			}
			return itemByCode.Value;
		}

		/// <summary>
		/// Every symbol has six bars, three of them black, across nine modules, so these counts
		/// ignore Pos.
		/// </summary>
		public override int GetBarCountMax()
		{
			return 6;
		}

		public override int GetBarCount(int Pos)
		{
			return 6;
		}

		public override int GetBarCountToRead(int Pos)
		{
			return 6;
		}

		public override int GetBitCountMax()
		{
			return 9;
		}

		public override int GetBitCount(int Pos)
		{
			return 9;
		}

		public override int GetBlackBarCount(int Pos)
		{
			return 3;
		}

		/// <summary>
		/// Lookup by the nine-module pattern as produced by Bin2Int; GetValue treats a null result
		/// as an unknown pattern.
		/// </summary>
		public selmelinBarcodeDefCode93 get_ItemByCode(int code)
		{
			return (selmelinBarcodeDefCode93)this.hashItem[code];
		}

		/// <summary>
		/// Lookup by value 0 to 47, as used by Decode.
		/// </summary>
		public selmelinBarcodeDefCode93 get_ItemByValue(int value)
		{
			return (selmelinBarcodeDefCode93)this.hashItemByValue[value];
		}

		/// <summary>
		/// The 43 characters, the shifts ($), (%), (/) and (+) as 43 to 46 and start/stop as 47, each
		/// keyed by its nine modules, leftmost first.
		/// </summary>
		private void Init()
		{
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("100010100"), 0, (sbyte)'0'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("101001000"), 1, (sbyte)'1'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("101000100"), 2, (sbyte)'2'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("101000010"), 3, (sbyte)'3'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("100101000"), 4, (sbyte)'4'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("100100100"), 5, (sbyte)'5'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("100100010"), 6, (sbyte)'6'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("101010000"), 7, (sbyte)'7'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("100010010"), 8, (sbyte)'8'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("100001010"), 9, (sbyte)'9'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("110101000"), 10, (sbyte)'A'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("110100100"), 11, (sbyte)'B'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("110100010"), 12, (sbyte)'C'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("110010100"), 13, (sbyte)'D'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("110010010"), 14, (sbyte)'E'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("110001010"), 15, (sbyte)'F'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("101101000"), 16, (sbyte)'G'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("101100100"), 17, (sbyte)'H'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("101100010"), 18, (sbyte)'I'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("100110100"), 19, (sbyte)'J'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("100011010"), 20, (sbyte)'K'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("101011000"), 21, (sbyte)'L'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("101001100"), 22, (sbyte)'M'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("101000110"), 23, (sbyte)'N'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("100101100"), 24, (sbyte)'O'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("100010110"), 25, (sbyte)'P'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("110110100"), 26, (sbyte)'Q'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("110110010"), 27, (sbyte)'R'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("110101100"), 28, (sbyte)'S'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("110100110"), 29, (sbyte)'T'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("110010110"), 30, (sbyte)'U'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("110011010"), 31, (sbyte)'V'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("101101100"), 32, (sbyte)'W'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("101100110"), 33, (sbyte)'X'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("100110110"), 34, (sbyte)'Y'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("100111010"), 35, (sbyte)'Z'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("100101110"), 36, (sbyte)'-'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("111010100"), 37, (sbyte)'.'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("111010010"), 38, (sbyte)' '));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("111001010"), 39, (sbyte)'$'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("101101110"), 40, (sbyte)'/'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("101110110"), 41, (sbyte)'+'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("110101110"), 42, (sbyte)'%'));
			// The shift symbols carry the same texts as the plain characters 39 to 42, but Decode
			// handles values 43 to 46 in its switch and never reads their text.
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("100100110"), 43, (sbyte)'$'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("111011010"), 44, (sbyte)'%'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("111010110"), 45, (sbyte)'/'));
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("100110010"), 46, (sbyte)'+'));
			// The start/stop symbol, value 47, matching StartValue.
			this.Add(new selmelinBarcodeDefCode93(this.Bin2Int("101011110"), 47, (sbyte)'*'));
		}

		/// <summary>
		/// Registers the entry under both its pattern and its value so lookups work in either
		/// direction.
		/// </summary>
		private void Add(selmelinBarcodeDefCode93 d)
		{
			this.hashItem.Add(d.Code, d);
			this.hashItemByValue.Add(d.Value, d);
		}

		/// <summary>
		/// Shared instance returned by GlobalInstance.
		/// </summary>
		private static selmelinBarcodeDefCode93Collection cDefaultInstance;

		private static sbyte[] Shift2Map;

		private selmelinHashInt hashItem;

		private selmelinHashInt hashItemByValue;
	}
}
