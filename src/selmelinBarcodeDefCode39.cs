/*
 * One Code 39 table entry: the 15-module pattern key, its mod-43 value and its character, fixed at
 * construction and read-only.
 */
using System.Xml.Serialization;

namespace selmelin.Imaging
{
	internal class selmelinBarcodeDefCode39
	{
		int cCode;
		int cValue;
		sbyte cText;

		public selmelinBarcodeDefCode39(int Code, int Value, sbyte Text)
		{
			this.cCode = Code;
			this.cValue = Value;
			this.cText = Text;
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

		public sbyte Text
		{
			get
			{
				return cText;
			}
		}

	}
}
