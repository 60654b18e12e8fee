/*
 * Turns a stream of scanned bar widths and colours into symbol values for one symbology
 * definition. AddBar pushes each bar into two unmanaged ring buffers sized by the definition's
 * GetBarCountMax. CalcBarCode treats the newest GetBarCount bars as the symbol at the next
 * position of a selmelinBCBuffer, measures how much of each module is black via CalcUeberdeckung,
 * and lets the definition map that bit pattern and its near-ambiguous variants to values. The
 * first symbol's module width sets the scale later symbols must match. Dispose frees the unmanaged
 * blocks.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace selmelin.Imaging
{
	internal partial class selmelinBarcodeDecoder : IDisposable
	{
		/// <summary>
		/// Module width of the position-0 symbol; a later symbol is rejected when its width ratio
		/// to this differs from 1 by more than BarWidthPerBitTolerance.
		/// </summary>
		unsafe double cScale;
		/// <summary>
		/// Ring of the last BarCountMax bar widths, written at cOffset by AddBar; cIsBlack is kept
		/// in step with it.
		/// </summary>
		unsafe int *cBarWidth;
		unsafe int *cIsBlack;
		unsafe int *Unsure;
		int nUnsure;

		unsafe double *cPBitSet;

		int disposed;

		public double BarWidthPerBitTolerance;

		int nPossibleCodes;

		/// <summary>
		/// cCount grows without bound while cOffset wraps, so cCount tells whether a full symbol
		/// window has been seen yet.
		/// </summary>
		int cCount;
		int cOffset;

		int BarCountMax;
		int FixedBarCount;
		int FixedBitCount;

		selmelinBarcodeDef BarcodeDef;

		public unsafe selmelinBarcodeDecoder(selmelinBarcodeDef BarcodeDef)
		{
			this.BarcodeDef = BarcodeDef;
			BarCountMax = BarcodeDef.GetBarCountMax();
			if (BarcodeDef.HasFixedBarCount() != 0)
				FixedBarCount = BarcodeDef.GetBarCount(0);
			else
				FixedBarCount = -1;
			if (BarcodeDef.HasFixedBitCount() != 0)
				FixedBitCount = BarcodeDef.GetBitCount(0);
			else
				FixedBitCount = -1;
			
			disposed = 0;
			cCount = 0;
			cScale = 1;
			cOffset = 0;

			cBarWidth = (int*)Marshal.AllocHGlobal(BarcodeDef.GetBarCountMax() * 4).ToPointer();
			cIsBlack = (int*)Marshal.AllocHGlobal(BarcodeDef.GetBarCountMax() * 4).ToPointer();
			Unsure = (int*)Marshal.AllocHGlobal(BarcodeDef.GetBitCountMax() * 4).ToPointer();
			cPBitSet = (double*)Marshal.AllocHGlobal(BarcodeDef.GetBitCountMax() * 8).ToPointer();
			BarWidthPerBitTolerance = BarcodeDef.BarWidthPerBitTolerance;
		}

		public int GetBarCount(int Pos)
		{
			if (FixedBarCount >= 0)
				return FixedBarCount;
			else
				return BarcodeDef.GetBarCount(Pos);
		}

		public int GetBitCount(int Pos)
		{
			if (FixedBitCount >= 0)
				return FixedBitCount;
			else
				return BarcodeDef.GetBitCount(Pos);
		}

		public unsafe void AddBar(int BarWidth, int IsBlack)
		{
			*(cBarWidth + cOffset) = BarWidth;
			*(cIsBlack + cOffset) = IsBlack;
			// Example with BarCountMax 5: after seven bars cOffset is 2, and slots 2, 3, 4, 0, 1
			// hold bars three to seven, oldest first.
			cOffset = (cOffset + 1) % BarCountMax;
			cCount = cCount + 1;
		}
		
		public unsafe int CalcBarCode(selmelinBCBuffer bcbuf, int *IsLast)
		{			
			return I_CalcBarCode(bcbuf, IsLast);
		}

		/// <summary>
		/// Reads the symbol at position bcbuf.Count from the last GetBarCount bars: their modules
		/// (the def's CalcBarWidth where it overrides the bar width) are black where a bar covers
		/// at least half of them, the leftmost module being the lowest bit, and the def's GetValue
		/// turns that pattern into the value, which goes into bcbuf. Up to two modules covered
		/// between a quarter and three quarters are unsure; each pattern with them flipped that
		/// is a symbol too is kept in bcbuf as a candidate. -1 when no symbol fits or the module
		/// width strays more than BarWidthPerBitTolerance from that of the first symbol.
		/// </summary>
		private unsafe int I_CalcBarCode(selmelinBCBuffer bcbuf, int *IsLast)
		{
			int Pos = bcbuf.Count;
			int BarCount = GetBarCount(Pos);
			int BitCount = GetBitCount(Pos);
			int[] bw = new int[BarCount];
			int[] Values = new int[4];
			int Total = 0;
			int Code = 0;
			int Last = 0;
			int I, J, Value;
			double BarWidth;

			*IsLast = 0;
			// The oldest bar in the window must be black, else no symbol is read.
			if (cCount < BarCount || this[Pos, 0] == 0)
				return(-1);
			for (I = 0; I < BarCount; I++)
			{
				bw[I] = get_BarWidth(Pos, I);
				Total = bw[I] + Total;
			}
			// Example: bars totalling 42 pixels over 7 modules give 6 pixels per module.
			BarWidth = (double)Total / BitCount;
			if (BarcodeDef.OverrideBarWidth != 0)
				BarcodeDef.CalcBarWidth(Pos, bw, BarCount, &BarWidth, &BitCount);
			if (Pos == 0)
				cScale = BarWidth;
			else if (Math.Abs(BarWidth / cScale - 1.0) > BarWidthPerBitTolerance)
				return(-1);

			CalcUeberdeckung(Pos, BarCount, BarWidth, BitCount, cPBitSet);
			nUnsure = 0;
			for (I = 0; I < BitCount; I++)
			{
				if (*(cPBitSet + I) >= 0.5)
					Code |= 1 << I;
				// Example: coverage 0.6 sets the bit and marks it unsure, 0.9 sets it firmly, 0.2
				// leaves it clear; a third unsure module is kept as read.
				if (Math.Abs(*(cPBitSet + I) - 0.5) < 0.25 && nUnsure < 2)
				{
					*(Unsure + nUnsure) = I;
					nUnsure = nUnsure + 1;
				}
			}

			nPossibleCodes = 0;
			for (I = 0; I < (1 << nUnsure); I++)
			{
				int c = Code;
				for (J = 0; J < nUnsure; J++)
					if (((I >> J) & 1) != 0)
						c ^= 1 << *(Unsure + J);
				Value = BarcodeDef.GetValue(Pos, c, &Last);
				if (Value >= 0)
				{
					if (nPossibleCodes == 0)
						*IsLast = Last;
					Values[nPossibleCodes] = Value;
					nPossibleCodes = nPossibleCodes + 1;
				}
				Last = 0;
			}
			if (nPossibleCodes == 0 || bcbuf.Add(Values, nPossibleCodes) == 0)
				return(-1);
			return(Values[0]);
		}

		public unsafe int get_BarWidth(int Pos, int Index)
		{
			// Index 0 is the oldest of the last GetBarCount(Pos) bars; adding BarCountMax keeps
			// the dividend non-negative before the modulo.
			return *(cBarWidth + ((Index - GetBarCount(Pos) + BarCountMax + cOffset) % BarCountMax));
		}

		unsafe private void Dispose(bool disposing)
		{
			if (disposed == 0)
			{
				if (disposing)
				{
					GC.SuppressFinalize(this);
				}
				Marshal.FreeHGlobal(new IntPtr(cBarWidth));
				Marshal.FreeHGlobal(new IntPtr(Unsure));
				Marshal.FreeHGlobal(new IntPtr(cPBitSet));
				Marshal.FreeHGlobal(new IntPtr(cIsBlack));
				disposed = 1;
			}
		}

		public virtual void Dispose()
		{
			Dispose(true);
		}

		[IndexerName("IsBlack")]
		unsafe private int this[int Pos, int Index]
		{
			get
			{
				return(*(cIsBlack + (Index - GetBarCount(Pos) + BarCountMax + cOffset) % BarCountMax));
			}
		}

		private int IsFirstBlack()
		{
			return(cCount % 2 == 0?1:0);
		}

		private int Count
		{
			get
			{
				return cCount;
			}
		}

		/// <summary>
		/// Returns the summed coverage, the count of black modules taken fractionally. Example with
		/// module width 2: a black bar from 3 to 6 adds 1 to module 1 and 2 to module 2, giving 0.5
		/// and 1.0 after scaling, so module 1 is set but unsure.
		/// </summary>
		unsafe private double CalcUeberdeckung(int Pos, int BarCount, double BarWidth, int BitCount, double *cPBitSet)
		{
			double Result, l, r, b;
			int Index;
			int Found;
			int I;
			I = 0;

			if (0 < BitCount)
				do  // base 0
				{
					// set bitset to zero
					*(cPBitSet + I) = 0;
					I = I + 1;
				}
				while (I < BitCount);
			
			l = 0;
			for (I = 0; I < BarCount; I++)  // base 0
			{
				r = l;
				l = get_BarWidth(Pos, I) + l;
				// find black bars
				if (this[Pos, I] != 0)
				{
					Found = 1;
					// r and l are the bar's left and right edges; the walk starts at the module
					// holding r and moves right while the bar still overlaps one, stopping at
					// BitCount.
					Index = (int)(r / BarWidth);
					if (Index < BitCount)
					{
						while (Found==1)
						{
							b = Index*BarWidth;
							Result = b + BarWidth;
							Found = 0;
							if (r < Result && l > b)
							{
								if (r <= b && l >= Result)
									Result = Result - b;
								else if (b <= r && Result >= l)
									// < BarWidth
									Result = l - r;
								else
									if (b < r)
									// < BarWidth
									Result = Result - r;
								else
									// < BarWidth
									Result = l - b;

								*(cPBitSet + Index) = *(cPBitSet + Index) + Result;
								
								Found = 1;
							}

							Index = Index + 1;
							if (Index >= BitCount)
								break;
						}
					}
				}
			} 
			
			l = 0;
			if (0 < BitCount)
			{
				double r1 = 1.0/BarWidth;
				for (I = 0; I < BitCount; I++)  // base 0
				{
					Result = *(cPBitSet + I) * r1;
					*(cPBitSet + I) = Result;
					l = Result + l;
				}
			}
			return(l);
		}

		/// <summary>
		/// Here l is the left and r the right end of a span; returns the black width inside it,
		/// with the same four cases: bar covers the span, bar lies inside it, bar starts inside it,
		/// or bar ends inside it.
		/// </summary>
		unsafe private double CalcUeberdeckung(int Pos, double l, double r, int BarCount)
		{
			double Result = 0;
			double oldR = 0;
			double oldL;
			int I = 0;
			if (0 < BarCount)
				do  // base 0
				{
					oldL = oldR;
					oldR = get_BarWidth(Pos, I) + oldR;
					
					if (!(oldL >= r))
						if (!(oldR <= l))
							if (this[Pos, I] != 0)
						{
							if (!(oldL > l) && !(oldR < r))
								// < BarWidth
								Result = r - l + Result;
							else if (!(oldL <= l) && !(oldR >= r))
								Result = oldR - oldL + Result;
							else
								if (l < oldL)
								// < BarWidth
								Result = r - oldL + Result;
							else
								// < BarWidth
								Result = oldR - l + Result;
						}
					
					I = I + 1;				
				}
				while (I < BarCount);

			return(Result);
		}
	}
}
