/*
 * Writes Code 128 into a white selmelinBitmap with WriteBarcode and reads it back with Draw.Read.
 * The tests check the text, a valid check, where the bars lie and which inputs throw
 * ArgumentException. BlackIn counts the pure black pixels of one row, which the tests use to find
 * bars and text.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using selmelin.Imaging;
using Xunit;

public class WriteBarcodeTests
{
	/// <summary>
	/// Bottom is 110, leaving blank rows below the area on the 150-pixel page.
	/// </summary>
	static readonly Rectangle Area = new Rectangle(30, 20, 400, 90);

	static selmelinBitmap Page(PixelFormat format)
	{
		selmelinBitmap page = new selmelinBitmap(500, 150, format);
		page.Clear(0xFFFFFF);
		return page;
	}

	static int BlackIn(selmelinBitmap bmp, int row)
	{
		int count = 0;
		for (int x = 0; x < bmp.Width; x++)
		{
			// The mask drops alpha, so black in a 32-bit ARGB page counts too.
			count += (bmp.GetPixel(x, row) & 0xFFFFFF) == 0 ? 1 : 0;
		}
		return count;
	}

	[Theory]
	[InlineData(PixelFormat.Format1bppIndexed, "Hello-128")]
	[InlineData(PixelFormat.Format32bppArgb, "selmelin 2026")]
	public void WritesWhatReadBarcodesReads(PixelFormat format, string text)
	{
		selmelinBitmap page = Page(format);
		page.WriteBarcode(Area, text, false);
		selmelinBarcodeInfoCollection found = Draw.Read(page, selmelinBarcodeType.Code128);
		Assert.Equal(new[] { text }, Draw.Texts(found));
		Assert.Equal(1, found[0].CheckSumValid);
		for (int i = 0; i < found[0].LocationCount; i++)
		{
			Assert.True(Area.Contains(found[0].GetLocation(i)));
		}
		// Bars run down to the bottom of the area, and nothing is drawn outside it.
		Assert.True(BlackIn(page, Area.Bottom - 1) > 50);
		Assert.Equal(0, BlackIn(page, Area.Bottom));
	}

	[Fact]
	public void ShowsTheTextUnderTheBars()
	{
		selmelinBitmap page = Page(PixelFormat.Format1bppIndexed);
		page.WriteBarcode(Area, "Hello-128", true, 12f);
		Assert.Equal(new[] { "Hello-128" }, Draw.Texts(Draw.Read(page, selmelinBarcodeType.Code128)));
		// Under the bars only the glyphs are black: fewer black pixels than in a bar row.
		int text = 0;
		for (int row = Area.Bottom - 12; row < Area.Bottom; row++)
		{
			text = Math.Max(text, BlackIn(page, row));
		}
		// Row Area.Y crosses the bars, so the text rows must hold at least one black pixel but
		// fewer than that row.
		Assert.InRange(text, 1, BlackIn(page, Area.Y) - 1);
	}

	[Fact]
	public void RefusesWhatCode128BCannotWrite()
	{
		selmelinBitmap page = Page(PixelFormat.Format32bppArgb);
		Assert.Throws<ArgumentException>(() => page.WriteBarcode(Area, "caf\u00e9", true));
		// Start, three characters, check and stop: 11 x 6 + 2 + 20 = 88 modules.
		Assert.Throws<ArgumentException>(() => page.WriteBarcode(new Rectangle(0, 0, 87, 40), "abc", false));
		// Row 30 is still blank, so neither refused call drew anything.
		Assert.Equal(0, BlackIn(page, 30));
		// 88 is the smallest width that takes the 88 modules.
		page.WriteBarcode(new Rectangle(0, 0, 88, 40), "abc", false);
		Assert.Equal(new[] { "abc" }, Draw.Texts(Draw.Read(page, selmelinBarcodeType.Code128)));
	}
}
