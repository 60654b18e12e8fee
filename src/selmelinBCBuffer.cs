using System.Xml.Serialization;

namespace selmelin.Imaging
{
	internal partial class selmelinBCBuffer
	{
		public const int MaxBarValue = 100;
		public const int MaxBarValueCount = 10;

		public int IgnoreCheckSum;

		private int[] BarValue;
		private int[] BarValue1;
		int nBarValue;

		int[] BarValueCount;
		int[] Pos; 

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
	}
}
