/*
 * Reads Code 39 at 3:1, Code 93 and Code 11 pages drawn by Symbologies, and checks the text with
 * its checks stripped. Read forwards IgnoreCheckSum, which the last test sets to 1. Codes whose
 * check fails then come back with CheckSumValid 0 instead of being dropped.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using selmelin.Imaging;
using Xunit;

public class WidthDecoderTests
{
	static selmelinBarcodeInfoCollection Read(Bitmap page, selmelinBarcodeType type, int ignoreCheckSum = 0)
	{
		return Draw.Read(new selmelinBitmap(page), type, p => p.IgnoreCheckSum = ignoreCheckSum);
	}

	static List<int> Code93Values(string text)
	{
		List<int> values = new List<int>();
		foreach (char c in text)
		{
			// Code 93 values 0 to 42 keep the Code39Chars order, so the index is the value; a
			// character not there gives -1.
			values.Add(Symbologies.Code39Chars.IndexOf(c));
		}
		return values;
	}

	static List<int> Code11Values(string text)
	{
		List<int> values = new List<int>();
		foreach (char c in text)
		{
			// '-' is value 10; every other character is taken as a digit.
			values.Add(c == '-' ? 10 : c - '0');
		}
		return values;
	}

	[Fact]
	public void ReadsCode39WithItsCheck()
	{
		// Code39Check appends P, and ratio 3 draws wide bars three times narrow.
		Bitmap page = Symbologies.Code39Page("CODE-39" + Symbologies.Code39Check("CODE-39"), 2, 3);
		selmelinBarcodeInfoCollection found = Read(page, selmelinBarcodeType.Code39);
		Assert.Equal(1, found.Count);
		Assert.Equal("CODE-39", found[0].Text);
		Assert.Equal("P", found[0].CheckSum);
		Assert.Equal(1, found[0].CheckSumValid);
		Assert.Equal(selmelinBarcodeType.Code39, found[0].BarcodeType);
	}

	[Fact]
	public void ReadsCode93AndItsShifts()
	{
		selmelinBarcodeInfoCollection found = Read(Symbologies.Code93Page(Code93Values("CODE 93")), selmelinBarcodeType.Code93);
		Assert.Equal(new[] { "CODE 93" }, Draw.Texts(found));
		Assert.Equal(selmelinBarcodeType.Code93, found[0].BarcodeType);
		// (+)A and (+)B are a and b; ($)A is control-A, (%)F is ';' and (/)A is '!'.
		List<int> shifted = new List<int> { 46, 10, 46, 11, 43, 10, 44, 15, 45, 10 };
		Assert.Equal(new[] { "ab\u0001;!" }, Draw.Texts(Read(Symbologies.Code93Page(shifted), selmelinBarcodeType.Code93)));
	}

	[Theory]
	[InlineData("123-45", "5")]
	[InlineData("123-4567-89", "23")]
	public void ReadsCode11WithOneOrTwoChecks(string text, string checks)
	{
		// For 123-45 the C check is 5: weights 1 to 10 from the right sum to 71, and 71 mod 11 =
		// 5. The longer text takes C 2 and K 3.
		selmelinBarcodeInfoCollection found = Read(Symbologies.Code11Page(Code11Values(text + checks)), selmelinBarcodeType.Code11);
		Assert.Equal(new[] { text }, Draw.Texts(found));
		Assert.Equal(selmelinBarcodeType.Code11, found[0].BarcodeType);
	}

	[Fact]
	public void AWrongCheckIsDroppedUnlessIgnored()
	{
		// The last two pages force a Code 93 C of 15 and end Code 39 with Q where the check is P.
		List<Tuple<Bitmap, selmelinBarcodeType, string>> pages = new List<Tuple<Bitmap, selmelinBarcodeType, string>>
		{
			// Code 11: a wrong C, then a right C under a wrong K.
			Tuple.Create(Symbologies.Code11Page(Code11Values("123-45" + "6")), selmelinBarcodeType.Code11, "123-45"),
			Tuple.Create(Symbologies.Code11Page(Code11Values("123-4567-89" + "24")), selmelinBarcodeType.Code11, "123-4567-89"),
			Tuple.Create(Symbologies.Code11Page(Code11Values("123-4567-89" + "22")), selmelinBarcodeType.Code11, "123-4567-89"),
			Tuple.Create(Symbologies.Code93Page(Code93Values("CODE 93"), 15), selmelinBarcodeType.Code93, "CODE 93"),
			Tuple.Create(Symbologies.Code39Page("CODE-39Q", 2, 3), selmelinBarcodeType.Code39, "CODE-39"),
		};
		foreach (var page in pages)
		{
			// The narrow/wide scanner reads Code 39 too, and takes a failed check for no check.
			Assert.DoesNotContain(page.Item3, Draw.Texts(Read(page.Item1, page.Item2)));
			// With IgnoreCheckSum 1 the same page reads once, as text without its check, and
			// CheckSumValid 0 marks the failed check.
			selmelinBarcodeInfoCollection found = Read(page.Item1, page.Item2, 1);
			Assert.Equal(new[] { page.Item3 }, Draw.Texts(found));
			Assert.Equal(0, found[0].CheckSumValid);
		}
	}
}
