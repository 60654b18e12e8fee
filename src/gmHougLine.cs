/*
 * Declares a class holding two public integer fields and two public double fields, with no
 * behaviour.
 */
using System;

namespace selmelin.Imaging
{
	class gmHougLine
	{
		public int Count;
		public int Index;
		public double Alpha;
		public double d;

	}

}
