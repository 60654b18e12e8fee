using System;
using System.Drawing;
using System.Drawing.Imaging;
using selmelin.Imaging;

/// <summary>
/// write FILE TEXT: a white 1bpp page with TEXT as a Code 128 barcode and its text, saved as PNG.
/// read FILE: prints each barcode of every symbology found in the image.
/// </summary>
static class Program
{
	static int Main(string[] args)
	{
		if (args.Length == 3 && args[0] == "write")
		{
			using (selmelinBitmap page = new selmelinBitmap(600, 200, PixelFormat.Format1bppIndexed))
			{
				page.SetResolution(96, 96);
				page.Clear(0xFFFFFF);
				page.WriteBarcode(new Rectangle(20, 20, 560, 160), args[2], true, 12f);
				page.Image.Save(args[1], ImageFormat.Png);
			}
			return 0;
		}
		if (args.Length == 2 && args[0] == "read")
		{
			using (selmelinBitmap image = new selmelinBitmap(args[1]))
			{
				selmelinBarcodeReaderParameter param = new selmelinBarcodeReaderParameter();
				foreach (selmelinBarcodeType type in Enum.GetValues(typeof(selmelinBarcodeType)))
				{
					param.BarcodeType |= (int)type;
				}
				selmelinBarcodeInfoCollection found = image.ReadBarcodes(param);
				if (found.Count == 0)
				{
					Console.WriteLine("No barcode found.");
				}
				foreach (selmelinBarcodeInfo bi in found)
				{
					Rectangle r = bi.GetLocation(0);
					string check = bi.CheckSumValid == 1 ? "valid" : bi.CheckSumValid == 0 ? "failed" : "none";
					Console.WriteLine("{0} \"{1}\" check {2} at x {3}, y {4}, width {5}, {6} rows", bi.BarcodeType, bi.Text, check, r.X, r.Y, r.Width, bi.LocationCount);
				}
			}
			return 0;
		}
		Console.Error.WriteLine("usage: Barcodes write FILE TEXT | Barcodes read FILE");
		return 2;
	}
}
