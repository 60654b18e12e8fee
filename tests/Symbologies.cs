using System;
using System.Collections.Generic;
using System.Drawing;

/// <summary>
/// The standard bar patterns of Code 39, Code 93 and Code 11, and barcodes drawn from them.
/// </summary>
static class Symbologies
{
	public const string Code39Chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%*";

	/// <summary>Five bars and four spaces of each character of Code39Chars.</summary>
	public static readonly string[] Code39 = (
		"nnnwwnwnn wnnwnnnnw nnwwnnnnw wnwwnnnnn nnnwwnnnw wnnwwnnnn nnwwwnnnn nnnwnnwnw wnnwnnwnn nnwwnnwnn " +
		"wnnnnwnnw nnwnnwnnw wnwnnwnnn nnnnwwnnw wnnnwwnnn nnwnwwnnn nnnnnwwnw wnnnnwwnn nnwnnwwnn nnnnwwwnn " +
		"wnnnnnnww nnwnnnnww wnwnnnnwn nnnnwnnww wnnnwnnwn nnwnwnnwn nnnnnnwww wnnnnnwwn nnwnnnwwn nnnnwnwwn " +
		"wwnnnnnnw nwwnnnnnw wwwnnnnnn nwnnwnnnw wwnnwnnnn nwwnwnnnn nwnnnnwnw wwnnnnwnn nwwnnnwnn nwnwnwnnn " +
		"nwnwnnnwn nwnnnwnwn nnnwnwnwn nwnnwnwnn").Split(' ');

	/// <summary>Nine modules of each Code 93 value 0 to 47 (43 to 46 are the shifts, 47 start/stop).</summary>
	public static readonly string[] Code93 = (
		"100010100 101001000 101000100 101000010 100101000 100100100 100100010 101010000 100010010 100001010 " +
		"110101000 110100100 110100010 110010100 110010010 110001010 101101000 101100100 101100010 100110100 " +
		"100011010 101011000 101001100 101000110 100101100 100010110 110110100 110110010 110101100 110100110 " +
		"110010110 110011010 101101100 101100110 100110110 100111010 100101110 111010100 111010010 111001010 " +
		"101101110 101110110 110101110 100100110 111011010 111010110 100110010 101011110").Split(' ');

	/// <summary>Code 11: digits, '-' (10), then start/stop (11).</summary>
	public static readonly string[] Code11 = "nnnnw wnnnw nwnnw wwnnn nnwnw wnwnn nwwnn nnnww wnnwn wnnnn nnwnn nnwwn".Split(' ');

	public static int Code39Value(char c)
	{
		return Code39Chars.IndexOf(c);
	}

	/// <summary>
	/// "*TEXT*" in Code 39, one narrow space between characters, at x 30 of a 700 x 100 page.
	/// </summary>
	public static Bitmap Code39Page(string text, int narrow, double ratio)
	{
		Bitmap page = Draw.Page(700, 100);
		int x = 30;
		foreach (char c in "*" + text + "*")
		{
			x = Draw.NarrowWide(page, Code39[Code39Value(c)] + "n", x, 20, narrow, ratio, 60);
		}
		return page;
	}

	/// <summary>
	/// Mod-43 check character of a Code 39 text.
	/// </summary>
	public static char Code39Check(string text)
	{
		int sum = 0;
		foreach (char c in text)
		{
			sum += Code39Value(c);
		}
		return Code39Chars[sum % 43];
	}

	/// <summary>
	/// Weighted check from the right, weights 1 to max cycling, of a list of values.
	/// </summary>
	public static int Check(List<int> values, int max, int modulus)
	{
		int sum = 0;
		for (int i = 0; i < values.Count; i++)
		{
			sum += values[values.Count - 1 - i] * (i % max + 1);
		}
		return sum % modulus;
	}

	/// <summary>
	/// Code 93 of the given values, its C and K checks (or the given C), start, stop and final bar.
	/// </summary>
	public static Bitmap Code93Page(List<int> values, int c = -1)
	{
		values = new List<int>(values);
		values.Add(c >= 0 ? c : Check(values, 20, 47));
		values.Add(Check(values, 15, 47));
		string modules = Code93[47];
		foreach (int v in values)
		{
			modules += Code93[v];
		}
		modules += Code93[47] + "1";
		Bitmap page = Draw.Page(500, 100);
		List<double> widths = new List<double>();
		for (int i = 0; i < modules.Length; i++)
		{
			int run = 1;
			while (i + 1 < modules.Length && modules[i + 1] == modules[i])
			{
				run++;
				i++;
			}
			widths.Add(run * 2);
		}
		Draw.Bars(page, widths, 30, 20, 60);
		return page;
	}

	/// <summary>
	/// Code 11 of the given values between start and stop, wide twice narrow (2 pixels).
	/// </summary>
	public static Bitmap Code11Page(List<int> values)
	{
		Bitmap page = Draw.Page(500, 100);
		int x = 30;
		x = Draw.NarrowWide(page, Code11[11] + "n", x, 20, 2, 2, 60);
		foreach (int v in values)
		{
			x = Draw.NarrowWide(page, Code11[v] + "n", x, 20, 2, 2, 60);
		}
		Draw.NarrowWide(page, Code11[11], x, 20, 2, 2, 60);
		return page;
	}
}
