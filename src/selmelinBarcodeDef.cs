/*
 * Base definition of a barcode symbology for a row reader. It keeps two width settings and virtual
 * queries for bar and bit counts, symbol values, check sums and decoding, and these give empty
 * answers (0, -1 or null) until a subclass overrides them. GetBarCountToRead falls back on
 * GetBarCount, so overriding the latter also changes the former.
 */
using selmelin.SystemHelper;
using System.Reflection;
namespace selmelin.Imaging
{
	class selmelinBarcodeDef
	{
		public int OverrideBarWidth;
		public double BarWidthPerBitTolerance;
		
		/// <summary>
		/// Reads a NUL-terminated string as a binary number, lowest bit first, where only '1' sets
		/// a bit. For example "110" gives 1 + 2 = 3 and "011" gives 2 + 4 = 6; an empty string
		/// gives 0.
		/// </summary>
		public unsafe int Bin2Int(sbyte* bin)
		{
			int result;
			int pos;
			int len;
			
			result = 0;
			len = (int)(Module.strlen(bin));
			pos = 1;
			for (int i = 0; i < len; i++)
			{
				if (bin[i] == ((sbyte)(0x31)))
				{
					result += pos;
				}
				pos <<= 1;
			}
			return result;
		}
		/// <summary>
		/// Bin2Int of a managed string, through an ANSI copy (Module.nc and nd).
		/// </summary>
		public unsafe int Bin2Int(string bin)
		{
			SC sc;
			Module.nc(&sc, bin);
			try
			{
				return Bin2Int(sc.p);
			}
			finally
			{
				Module.nd(&sc);
			}
		}
		public selmelinBarcodeDef()
		{
			OverrideBarWidth = 0;
			// Default tolerance; the Code 128 collection replaces it with 0.1.
			BarWidthPerBitTolerance = 0.072;
		}
		/// <summary>
		/// ¸ø¶¨Ò»Í¼ÏñÉ¨ÃèÐÐÊý¾Ýºó£¬ÀûÓÃ±»·Ö¸î³öÀ´µÄÌõÐíÇø¶Î¼ÆËãÌõÐíÇø¶ÎµÄ¿í¶È£¬´Ó¶ø·ÖÎö³ö×éÖ¯ÌõÐíÇø¶ÎµÄÏÂÊ±ÀýÓÐ¼¸¸öÏñËØ
		/// </summary>
		/// <remarks>pos: ÌõÐíÇø¸ýÖÐ£¬Õâ¸öÌõÐíÇøÊôÓÚµÚ¼¸¶Î¡£0-n. BitCount ±íÊ¾¸ÃÌõÐíÇø¸ýÊÇÓÉ¼¸¸öÏñËØ×é³ÉµÄ</remarks>
		public virtual unsafe void CalcBarWidth(int Pos, int[] bw, int BarCount, double* BarWidth, int* BitCount)
		{
			
		}
		public virtual int ValidateCheckSum(int[] Value, int nBarValue)
		{
			return 0;
		}
		public virtual selmelinBarcodeInfo Decode(int[] Code, int nCode)
		{
			return null;
		}
		/// <summary>
		/// ¸ù¾ÝÌõÐíÇøµÄÏÂÊ±¿í¶ÈºÍÌõÐíÇø¸ýÖÐÊÇ·ñÊÇºÚÉ«Óï¾äÇóÌõÐíÇø¸ýËù±íÊ¾µÄÊý×Ö
		/// </summary>
		public virtual unsafe int GetValue(int Pos, int Code, int* IsLast)
		{
			return -1;
		}
		public virtual int GetBarCountMax()
		{
			return 0;
		}
		public virtual int GetBarCount(int Pos)
		{
			return 0;
		}
		public virtual int GetBarCountToRead(int Pos)
		{
			return GetBarCount(Pos);
		}
		public virtual int HasFixedBarCount()
		{
			return 0;
		}
		public virtual int GetBitCountMax()
		{
			return 0;
		}
		public virtual int GetBitCount(int Pos)
		{
			return 0;
		}
		public virtual int HasFixedBitCount()
		{
			return 0;
		}
		public virtual int GetBlackBarCount(int Pos)
		{
			return 0;
		}
		public virtual int CheckSumOptional()
		{
			return 0;
		}
	}
}
