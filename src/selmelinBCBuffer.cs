using System.Xml.Serialization;

namespace selmelin.Imaging
{
	internal partial class selmelinBCBuffer
	{
		public const int MaxBarValue = 100;
		public const int MaxBarValueCount = 10;
		/// <summary>
		/// The most combinations of candidates Decode checks
		/// </summary>
		public const int MaxCombinations = 1024;

		public int IgnoreCheckSum;

		private int[] BarValue = new int[MaxBarValue];
		private int[] BarValue1 = new int[MaxBarValue * MaxBarValueCount];
		int nBarValue;

		int[] BarValueCount = new int[MaxBarValue];
		int[] Pos = new int[MaxBarValue]; 

		selmelinBarcodeDef BarcodeDef;

		public selmelinBCBuffer(selmelinBarcodeDef BarcodeDef)
		{
			// Runs before BarcodeDef is assigned, so nothing reached from Clear may rely on
			// BarcodeDef.
			Clear();
			this.BarcodeDef = BarcodeDef;
			this.IgnoreCheckSum = 0;
		}

		public int Count
		{
			get
			{
				return(nBarValue);
			}
		}

		public void Clear()
		{
			nBarValue = 0;
			
			MoveFirst();
		}

		/// <summary>
		/// Adds the next symbol with its candidate values (the first is the likeliest); returns 0
		/// when the buffer is full.
		/// </summary>
		public int Add(int[] Values, int nValues)
		{
			if (nBarValue >= MaxBarValue)
			{
				return 0;
			}
			BarValueCount[nBarValue] = System.Math.Min(nValues, MaxBarValueCount);
			for (int i = 0; i < BarValueCount[nBarValue]; i++)
			{
				BarValue1[nBarValue * MaxBarValueCount + i] = Values[i];
			}
			nBarValue++;
			MoveFirst();
			return 1;
		}

		/// <summary>
		/// Selects the first candidate at every position.
		/// </summary>
		public void MoveFirst()
		{
			for (int i = 0; i < nBarValue; i++)
			{
				Pos[i] = 0;
				BarValue[i] = BarValue1[i * MaxBarValueCount];
			}
		}

		/// <summary>
		/// Selects the next combination of candidates, the last position counting fastest;
		/// returns 0, back at the first combination, when all were seen.
		/// </summary>
		public int MoveNext()
		{
			for (int i = nBarValue - 1; i >= 0; i--)
			{
				Pos[i]++;
				if (Pos[i] < BarValueCount[i])
				{
					BarValue[i] = BarValue1[i * MaxBarValueCount + Pos[i]];
					return 1;
				}
				Pos[i] = 0;
				BarValue[i] = BarValue1[i * MaxBarValueCount];
			}
			return 0;
		}

		/// <summary>
		/// Decodes the first combination, of the first MaxCombinations, whose check sum passes
		/// (CheckSumValid 1). Without one the
		/// first combination is decoded with CheckSumValid 0 when IgnoreCheckSum is set, or -1 when
		/// the symbology's check is optional; else there is no barcode (null).
		/// </summary>
		public _selmelinBarcodeInfo Decode()
		{
			int Valid = 0;
			int Tried = 0;
			_selmelinBarcodeInfo Result;

			MoveFirst();
			do
			{
				Valid = BarcodeDef.ValidateCheckSum(BarValue, nBarValue);
				Tried++;
			}
			while (Valid == 0 && Tried < MaxCombinations && MoveNext() != 0);
			if (Valid == 0)
			{
				MoveFirst();
			}
			if (Valid == 0 && IgnoreCheckSum == 0)
			{
				if (BarcodeDef.CheckSumOptional() == 0)
				{
					return null;
				}
				Valid = -1;
			}
			Result = (_selmelinBarcodeInfo)BarcodeDef.Decode(BarValue, nBarValue);
			Result.cCheckSumValid = Valid;
			return Result;
		}
	}
}
