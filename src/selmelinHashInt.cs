/*
 * Maps non-negative int keys to objects through an array indexed directly by key, where a null
 * slot means no entry; ContainsKey therefore reports a stored null as absent.
 */
using selmelin.SystemHelper;
namespace selmelin.Imaging
{
	class selmelinHashInt
	{
		private object[] arrValue;
		private int nValue;
		
		public selmelinHashInt()
		{
			nValue = 0;
			arrValue = new object[10];
		}
		
		public void Add(int Key, object Value)
		{
			if (Key >= arrValue.Length)
			{
				object[] tmp;
				int i;
				
				// Grows to twice the key and copies the nValue slots in use: key 20 on the
				// starting array of 10 gives 40 slots.
				tmp = new object[Key * 2];
				for (i = 0; i < nValue; i++)
				{
					tmp[i] = arrValue[i];
				}
				arrValue = tmp;
			}
			arrValue[Key] = Value;
			if (Key >= nValue)
			{
				nValue = Key + 1;
			}
		}
		
		public object this[int Key]
		{
			get
			{
				if (Key < 0)
				{
					return null;
				}
				if (Key >= nValue)
				{
					return null;
				}
				return arrValue[Key];
			}
		}
		
		public int ContainsKey(int Key)
		{
			int result;
			
			if (this[Key] == null)
			{
				result = 0;
			}
			else
			{
				result = 1;
			}
			return result;
		}
	}
}
