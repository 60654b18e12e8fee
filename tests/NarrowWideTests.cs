/*
 * Draws Code 39 and Interleaved 2 of 5 bars as narrow/wide patterns, reads them back through Read
 * with a chosen MinBarWidth, and checks text, type and check results. The asserts expect
 * CheckSumValid -1 with no check and 1 with a valid one.
 */
using System;
using System.Drawing;
using selmelin.Imaging;
using Xunit;

public class NarrowWideTests
{
	static readonly string[] Digits = "nnwwn wnnnw nwnnw wwnnn nnwnw wnwnn nwwnn nnnww wnnwn nwnwn".Split(' ');

	/// <summary>
	/// Interleaved 2 of 5: start, each pair of digits with the first in the bars and the second in
	/// the spaces, stop; narrow 2 pixels, wide 5.
	/// </summary>
	static Bitmap I2of5Page(string digits, string start = "nnnn", string stop = "wnn")
	{
		string pattern = start;
		// Takes two digits per step and reads digits[i + 1], so digits needs an even length.
		for (int i = 0; i < digits.Length; i += 2)
		{
			for (int j = 0; j < 5; j++)
			{
				// Bar flags come from the first digit and space flags from the second,
				// alternating.
				pattern += Digits[digits[i] - '0'][j].ToString() + Digits[digits[i + 1] - '0'][j];
			}
		}
		Bitmap page = Draw.Page(400, 100);
		Draw.NarrowWide(page, pattern + stop, 30, 20, 2, 2.5, 60);
		return page;
	}

	static selmelinBarcodeInfoCollection Read(Bitmap page, selmelinBarcodeType type, int minBarWidth = 1)
	{
		return Draw.Read(new selmelinBitmap(page), type, p => p.MinBarWidth = minBarWidth);
	}

	[Theory]
	[InlineData(2.0)]
	[InlineData(2.5)]
	public void ReadsCode39WithoutCheckAtAnyRatio(double ratio)
	{
		selmelinBarcodeInfoCollection found = Read(Symbologies.Code39Page("HELLO", 2, ratio), selmelinBarcodeType.Code39);
		Assert.Equal(new[] { "HELLO" }, Draw.Texts(found));
		Assert.Equal(selmelinBarcodeType.Code39, found[0].BarcodeType);
		Assert.Equal(-1, found[0].CheckSumValid);
	}

	[Theory]
	[InlineData(2.0)]
	[InlineData(3.0)]
	public void ReadsCode39WithItsCheckOnce(double ratio)
	{
		// At 3:1 the width decoder reads it too.
		selmelinBarcodeInfoCollection found = Read(Symbologies.Code39Page("CODE-39P", 2, ratio), selmelinBarcodeType.Code39);
		// P checks CODE-39: the values sum to 111, and 111 mod 43 = 25, the P of Code39Chars.
		Assert.Equal(1, found.Count);
		Assert.Equal("CODE-39", found[0].Text);
		Assert.Equal("P", found[0].CheckSum);
		Assert.Equal(1, found[0].CheckSumValid);
	}

	[Fact]
	public void ReadsInterleaved2of5WithAndWithoutCheck()
	{
		// 5 completes 1 to 9: odd positions times 3 give 75, even ones give 20, and 95 + 5 = 100.
		selmelinBarcodeInfoCollection found = Read(I2of5Page("1234567895"), selmelinBarcodeType.i2of5);
		Assert.Equal(new[] { "123456789" }, Draw.Texts(found));
		Assert.Equal("5", found[0].CheckSum);
		Assert.Equal(1, found[0].CheckSumValid);
		Assert.Equal(selmelinBarcodeType.i2of5, found[0].BarcodeType);
		// Over 1 to 7 that check gives 0, not 8, so all eight digits come back with -1.
		found = Read(I2of5Page("12345678"), selmelinBarcodeType.i2of5);
		Assert.Equal(new[] { "12345678" }, Draw.Texts(found));
		Assert.Equal(-1, found[0].CheckSumValid);
	}

	[Fact]
	public void NeedsStartAndStop()
	{
		Assert.Equal(0, Read(I2of5Page("1234567895", "nnwn"), selmelinBarcodeType.i2of5).Count);
		Assert.Equal(0, Read(I2of5Page("1234567895", "nnnn", "nnn"), selmelinBarcodeType.i2of5).Count);
		// HELLO between start and a second H in place of stop.
		Bitmap page = Draw.Page(700, 100);
		int x = 30;
		foreach (char c in "*HELLOH")
		{
			// The returned x is where the next character starts, after its narrow gap.
			x = Draw.NarrowWide(page, Symbologies.Code39[Symbologies.Code39Value(c)] + "n", x, 20, 2, 2, 60);
		}
		Assert.Equal(0, Read(page, selmelinBarcodeType.Code39).Count);
	}

	[Fact]
	public void SkipsBarsNarrowerThanMinBarWidthExceptIn2of5()
	{
		Bitmap code39 = Symbologies.Code39Page("HELLO", 2, 2);
		Assert.Equal(1, Read(code39, selmelinBarcodeType.Code39, 2).Count);
		Assert.Equal(0, Read(code39, selmelinBarcodeType.Code39, 3).Count);
		// Narrow bars here are 2 pixels, so MinBarWidth 3 drops Code 39, yet the 2-pixel I2of5
		// page is still read.
		Assert.Equal(1, Read(I2of5Page("12345678"), selmelinBarcodeType.i2of5, 3).Count);
	}
}
