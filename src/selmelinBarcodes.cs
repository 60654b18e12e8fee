using System;
using System.Collections;
using System.Drawing;

namespace selmelin.Imaging
{
	/// <summary>
	/// selmelinBarcodeInfo - base class for all barcode types
	/// Derive from this class for barcode-specific class
	/// Properties:
	///		Text - the translated, integer string
	///		BarcodeType - bcUPC_A, bcUPC_E, etc.
	///		CheckSum - text of checksum (derived classes)
	///		CheckSumValid - is the check sum valid?  0=no, 1=yes, -1=maybe (derived classes)
	///		LocationCount - number of locations detected
	///		GetLocation(Index) - Location rectangle by index from 0 to LocationCount-1
	/// </summary>
	public abstract class selmelinBarcodeInfo
	{
		protected string cText;
		protected selmelinBarcodeType cBarcodeType;
		public selmelinBarcodeInfo()
		{
		}
		/// <summary>
		/// The translated code, e.g. "123456789"
		/// Check CheckSumValid for validity of checksum
		/// </summary>
		public string Text
		{
			get { return cText; }
		}
		/// <summary>
		/// Barcode type detected
		/// </summary>
		public selmelinBarcodeType BarcodeType
		{
			get { return cBarcodeType; }
		}
		/// <summary>
		/// The check sum code, e.g. "5" (only for supported types)
		/// </summary>
		abstract public string CheckSum
		{
			get;
		}
		/// <summary>
		/// Check sum validation routine
		/// -1 unknown
		///	0 failed
		///	1 passed
		/// </summary>
		abstract public int CheckSumValid
		{
			get;
		}
		/// <summary>
		/// The number of locations detected
		/// </summary>
		virtual public int LocationCount
		{
			get { return 0; }
		}
		/// <summary>
		/// The location of a detected barcode by index
		/// </summary>
		virtual public Rectangle GetLocation(int Index)
		{
			// With no locations, any index yields an empty rectangle rather than throwing.
			return new Rectangle();
		}
	}
	internal class _selmelinBarcodeLocation
	{
		public Rectangle r;
		public _selmelinBarcodeLocation(int left, int right, int row)
		{
			r.X = left;
			r.Y = row;
			// Right is inclusive, so left 10 and right 14 give a width of 5. Each location covers
			// a single scan row, hence a height of 1.
			r.Width = right-left+1;
			r.Height = 1;
		}
	}
	/// <summary>
	/// selmelinBarcodeInfoCollection
	/// Collection of selmelinBarcodeInfo-derived decoders
	/// Integer index gives access to the barcodes in order added
	/// </summary>
	public class selmelinBarcodeInfoCollection : System.Collections.IEnumerable
	{
		protected ArrayList arr;
		protected Hashtable hash;
		public selmelinBarcodeInfoCollection()
		{
			arr				= new ArrayList();
			hash			= new Hashtable();
		}
		/// <summary>
		/// Access to Barcodes by index, in order added
		/// </summary>
		public selmelinBarcodeInfo this[int Index]
		{
			get
			{
				// An out-of-range index throws ArgumentOutOfRangeException; an element that is not
				// a selmelinBarcodeInfo comes back as null.
				return arr[Index] as selmelinBarcodeInfo;
			}
		}
		/// <summary>
		/// The number of barcodes in this object
		/// </summary>
		public int Count
		{
			get { return arr.Count; }
		}
		public virtual System.Collections.IEnumerator GetEnumerator()
		{
			// Yields barcodes in the order added; changing the list during enumeration makes the
			// enumerator throw.
			return arr.GetEnumerator();
		}
	}
}
