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
		string widths = "";
		foreach (int v in values)
		{
			widths += Widths(v);
		}
		return widths + Widths(check >= 0 ? check : CheckOf(values)) + Widths(106) + "2";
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

	static selmelinBarcodeInfoCollection ReadPage(string widths, Action<selmelinBarcodeReaderParameter> set = null)
	{
		int right;
		return Draw.Read(new selmelinBitmap(Page(widths, out right)), selmelinBarcodeType.Code128, set);
	}

	[Fact]
	public void ReadsSetCAndSwitchesOfSet()
	{
		Assert.Equal(new[] { "0123456789" }, Draw.Texts(ReadPage(Symbols(new[] { 105, 1, 23, 45, 67, 89 }))));
		Assert.Equal(new[] { "AB1234" }, Draw.Texts(ReadPage(Symbols(new[] { 104, 33, 34, 99, 12, 34 }))));
		// Start A, then shift 98 takes one symbol from set B: 'a' is 65 there.
		Assert.Equal(new[] { "AaB" }, Draw.Texts(ReadPage(Symbols(new[] { 103, 33, 98, 65, 34 }))));
	}

	[Fact]
	public void ReadsEachBarcodeOfAPageAndNoneOfABlankOne()
	{
		Bitmap page = Draw.Page(500, 300);
		Draw.Modules(page, Symbols(SetB("ABOVE")), 40, 20, 2, 80);
		Draw.Modules(page, Symbols(SetB("BELOW")), 60, 160, 3, 80);
		Assert.Equal(new[] { "ABOVE", "BELOW" }, Draw.Texts(Draw.Read(new selmelinBitmap(page), selmelinBarcodeType.Code128)));
		Assert.Equal(0, Draw.Read(new selmelinBitmap(Draw.Page(300, 100)), selmelinBarcodeType.Code128).Count);
	}

	[Fact]
	public void AWrongCheckSymbolIsDroppedUnlessTheCheckIsIgnored()
	{
		// The check is weighted by position: the plain sum of the values is wrong.
		List<int> values = SetB("Hello-128");
		int plain = 0;
		values.ForEach(v => plain += v);
		string widths = Symbols(values, plain % 103);
		Assert.Equal(0, ReadPage(widths).Count);
		selmelinBarcodeInfoCollection found = ReadPage(widths, p => p.IgnoreCheckSum = 1);
		Assert.Equal(1, found.Count);
		Assert.Equal("Hello-128", found[0].Text);
		Assert.Equal(0, found[0].CheckSumValid);
	}

	[Fact]
	public void NeedsStartAndStopAndKnownSymbols()
	{
		string good = Symbols(SetB("Hello"));
		// No stop symbol and final bar.
		Assert.Equal(0, ReadPage(good.Substring(0, good.Length - 7), p => p.IgnoreCheckSum = 1).Count);
		// A data symbol where the start belongs.
		Assert.Equal(0, ReadPage(good.Substring(6), p => p.IgnoreCheckSum = 1).Count);
		// A bar pattern of no Code 128 symbol in place of the 'e'.
		Assert.Equal(0, ReadPage(good.Substring(0, 12) + "511111" + good.Substring(18), p => p.IgnoreCheckSum = 1).Count);
	}

	[Fact]
	public void HonoursTheParameter()
	{
		Bitmap page = Draw.Page(700, 120);
		Draw.Modules(page, Symbols(SetB("LEFT")), 20, 20, 2, 80);
		Draw.Modules(page, Symbols(SetB("RIGHT")), 360, 20, 2, 80);
		selmelinBitmap bmp = new selmelinBitmap(page);
		Assert.Equal(0, Draw.Read(bmp, selmelinBarcodeType.Code39 | selmelinBarcodeType.Code93).Count);
		Assert.Equal(new[] { "RIGHT" }, Draw.Texts(Draw.Read(bmp, selmelinBarcodeType.Code128, p =>
		{
			p.ReadMode = selmelinBarcodeReadMode.ScanRect;
			p.ScanRect = new Rectangle(340, 0, 360, 120);
		})));
	}

	[Fact]
	public void CheckConnectedKeepsTheBestReadingOfEachPlace()
	{
		// The lower rows carry a 9 in place of the 8 under the same check symbol: with the check
		// ignored they read as a second text at the same place.
		// A barcode above them makes theirs the second place.
		Bitmap page = Draw.Page(500, 220);
		List<int> good = SetB("Hello-128");
		List<int> bad = SetB("Hello-129");
		Draw.Modules(page, Symbols(SetB("ABOVE")), 40, 20, 2, 60);
		Draw.Modules(page, Symbols(good), 40, 100, 2, 60);
		Draw.Modules(page, Symbols(bad, CheckOf(good)), 40, 160, 2, 20);
		selmelinBitmap bmp = new selmelinBitmap(page);
		Assert.Equal(new[] { "ABOVE", "Hello-128", "Hello-129" }, Draw.Texts(Draw.Read(bmp, selmelinBarcodeType.Code128, p =>
		{
			p.IgnoreCheckSum = 1;
			p.CheckConnected = 0;
		})));
		Assert.Equal(new[] { "ABOVE", "Hello-128" }, Draw.Texts(Draw.Read(bmp, selmelinBarcodeType.Code128, p => p.IgnoreCheckSum = 1)));
	}

	static int CheckOf(IList<int> values)
	{
		int sum = values[0];
		for (int i = 1; i < values.Count; i++)
		{
			sum += i * values[i];
		}
		return sum % 103;
	}
}
