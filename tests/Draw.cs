using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using selmelin.Imaging;

// The registry folder and the licence state are the process's own: one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
	[AttributeUsage(AttributeTargets.Method)]
	sealed class ModuleInitializerAttribute : Attribute { }
}

/// <summary>
/// Draws test images and barcodes from the standard bar patterns written here, not from the
/// library's own tables.
/// </summary>
static class Draw
{
	/// <summary>
	/// Every run starts on a fresh registry folder, so the trial starts today.
	/// </summary>
	[System.Runtime.CompilerServices.ModuleInitializer]
	internal static void FreshRegistry()
	{
		Environment.SetEnvironmentVariable("SELMELIN_REGISTRY", NewFolder());
	}

	public static string NewFolder()
	{
		string folder = Path.Combine(Path.GetTempPath(), "selmelin-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		return folder;
	}

	public static Bitmap Page(int width, int height)
	{
		Bitmap page = new Bitmap(width, height, PixelFormat.Format32bppArgb);
		using (Graphics g = Graphics.FromImage(page))
		{
			g.Clear(Color.White);
		}
		return page;
	}

	/// <summary>
	/// Black and white bars of the given pixel widths, black first; returns the x after the last.
	/// </summary>
	public static int Bars(Bitmap page, IEnumerable<double> widths, int x, int y, int height)
	{
		bool black = true;
		double pos = x;
		using (Graphics g = Graphics.FromImage(page))
		{
			foreach (double w in widths)
			{
				int left = (int)Math.Round(pos);
				pos += w;
				if (black)
				{
					g.FillRectangle(Brushes.Black, left, y, (int)Math.Round(pos) - left, height);
				}
				black = !black;
			}
		}
		return (int)Math.Round(pos);
	}

	/// <summary>
	/// Bars from widths in modules, such as "211214"
	/// </summary>
	public static int Modules(Bitmap page, string widths, int x, int y, double module, int height)
	{
		List<double> w = new List<double>();
		foreach (char c in widths)
		{
			w.Add((c - '0') * module);
		}
		return Bars(page, w, x, y, height);
	}

	/// <summary>
	/// Bars from a narrow/wide pattern such as "nwnnwnwnn"
	/// </summary>
	public static int NarrowWide(Bitmap page, string pattern, int x, int y, int narrow, double ratio, int height)
	{
		List<double> w = new List<double>();
		foreach (char c in pattern)
		{
			w.Add(c == 'w' ? narrow * ratio : narrow);
		}
		return Bars(page, w, x, y, height);
	}

	public static selmelinBitmap As(Bitmap page, PixelFormat format)
	{
		if (format == PixelFormat.Format32bppArgb)
		{
			return new selmelinBitmap(page);
		}
		if (format == PixelFormat.Format1bppIndexed)
		{
			return new selmelinBitmap(page).ConvertTo1bbpIndexed();
		}
		if (format == PixelFormat.Format8bppIndexed)
		{
			return new selmelinBitmap(page).GrayscaleTo8bbpIndexed();
		}
		return new selmelinBitmap(page.Clone(new Rectangle(0, 0, page.Width, page.Height), format));
	}

	public static selmelinBarcodeInfoCollection Read(selmelinBitmap bmp, selmelinBarcodeType type, Action<selmelinBarcodeReaderParameter> set = null)
	{
		selmelinBarcodeReaderParameter p = new selmelinBarcodeReaderParameter();
		p.BarcodeType = (int)type;
		set?.Invoke(p);
		return bmp.ReadBarcodes(p);
	}

	public static List<string> Texts(selmelinBarcodeInfoCollection found)
	{
		List<string> texts = new List<string>();
		foreach (selmelinBarcodeInfo bi in found)
		{
			texts.Add(bi.Text);
		}
		texts.Sort(StringComparer.Ordinal);
		return texts;
	}
}
