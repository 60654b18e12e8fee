using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using selmelin.Imaging;
using selmelin.SystemHelper;
using Xunit;

public class Code128ReadTests
{
	/// <summary>
	/// The standard Code 128 bar widths of values 0 to 106 (stop without its final bar).
	/// </summary>
	const string Table =
		"212222 222122 222221 121223 121322 131222 122213 122312 132212 221213 221312 231212 112232 122132 " +
		"122231 113222 123122 123221 223211 221132 221231 213212 223112 312131 311222 321122 321221 312212 " +
		"322112 322211 212123 212321 232121 111323 131123 131321 112313 132113 132311 211313 231113 231311 " +
		"112133 112331 132131 113123 113321 133121 313121 211331 231131 213113 213311 213131 311123 311321 " +
		"331121 312113 312311 332111 314111 221411 431111 111224 111422 121124 121421 141122 141221 112214 " +
		"112412 122114 122411 142112 142211 241211 221114 413111 241112 134111 111242 121142 121241 114212 " +
		"124112 124211 411212 421112 421211 212141 214121 412121 111143 111341 131141 114113 114311 411113 " +
		"411311 113141 114131 311141 411131 211412 211214 211232 233111";

	public static string Widths(int value)
	{
		return Table.Substring(value * 7, 6);
	}

	/// <summary>
	/// Start, data values, check (or the given one), stop and final bar, as module widths.
	/// </summary>
	public static string Symbols(IList<int> values, int check = -1)
	{
		int sum = values[0];
		string widths = "";
		for (int i = 0; i < values.Count; i++)
		{
			sum += i * values[i];
			widths += Widths(values[i]);
		}
		return widths + Widths(check >= 0 ? check : sum % 103) + Widths(106) + "2";
	}

	public static List<int> SetB(string text)
	{
		List<int> values = new List<int> { 104 };
		foreach (char c in text)
		{
			values.Add(c - 32);
		}
		return values;
	}

	/// <summary>
	/// A page with one barcode at x 40, rows 20 to 99, module 2; returns where its bars end.
	/// </summary>
	static Bitmap Page(string widths, out int right)
	{
		Bitmap page = Draw.Page(500, 200);
		right = Draw.Modules(page, widths, 40, 20, 2, 80);
		return page;
	}

	[Theory]
	[InlineData(PixelFormat.Format32bppArgb)]
	[InlineData(PixelFormat.Format24bppRgb)]
	[InlineData(PixelFormat.Format8bppIndexed)]
	[InlineData(PixelFormat.Format1bppIndexed)]
	public void ReadsSetBInEveryPixelFormat(PixelFormat format)
	{
		int right;
		selmelinBitmap bmp = Draw.As(Page(Symbols(SetB("Hello-128")), out right), format);
		selmelinBarcodeInfoCollection found = Draw.Read(bmp, selmelinBarcodeType.Code128);
		Assert.Equal(1, found.Count);
		Assert.Equal("Hello-128", found[0].Text);
		Assert.Equal(selmelinBarcodeType.Code128, found[0].BarcodeType);
		Assert.Equal(1, found[0].CheckSumValid);
		for (int i = 0; i < found[0].LocationCount; i++)
		{
			Rectangle r = found[0].GetLocation(i);
			Assert.InRange(r.X, 38, 42);
			Assert.InRange(r.Right, right - 2, right + 2);
			Assert.InRange(r.Y, 20, 99);
		}
	}
}
