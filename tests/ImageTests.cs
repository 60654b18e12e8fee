/*
 * Exercises selmelinBitmap's loading, saving, frames, drawing, locking, colour changes,
 * conversions, geometry and disposal against System.Drawing. Most tests build an image, change it
 * and check a few pixels through GetPixel. GetPixel returns 0xFFRRGGBB, while SetPixel and Clear
 * take plain RGB. Codec finds the GDI+ encoder for a format by its Guid and throws when none is
 * installed.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using selmelin.Imaging;
using Xunit;

public class ImageTests
{
	const int Red = unchecked((int)0xFFFF0000);
	const int White = unchecked((int)0xFFFFFFFF);
	const int Black = unchecked((int)0xFF000000);

	static ImageCodecInfo Codec(ImageFormat format)
	{
		foreach (ImageCodecInfo ci in ImageCodecInfo.GetImageEncoders())
		{
			if (ci.FormatID == format.Guid)
			{
				return ci;
			}
		}
		throw new InvalidOperationException();
	}

	/// <summary>
	/// Builds an 8×6 white image with unequal resolutions and one marked pixel at (2,3). The pixel
	/// is red when the format is 32bpp and black otherwise.
	/// </summary>
	static selmelinBitmap Sample(PixelFormat format)
	{
		selmelinBitmap bmp = new selmelinBitmap(8, 6, format);
		bmp.SetResolution(150, 300);
		bmp.Clear(0xFFFFFF);
		bmp.SetPixel(2, 3, format == PixelFormat.Format32bppArgb ? 0xFF0000 : 0);
		return bmp;
	}

	[Fact]
	public void LoadsAndCreates()
	{
		string file = Path.Combine(Draw.NewFolder(), "a.png");
		Sample(PixelFormat.Format32bppArgb).Save(file, Codec(ImageFormat.Png), null);
		selmelinBitmap fromFile = new selmelinBitmap(file);
		Assert.Equal(Red, fromFile.GetPixel(2, 3));
		using (FileStream f = File.OpenRead(file))
		{
			Assert.Equal(Red, new selmelinBitmap(f).GetPixel(2, 3));
		}
		Bitmap source = new Bitmap(5, 4, PixelFormat.Format1bppIndexed);
		source.SetResolution(200, 100);
		// Wrapping a Bitmap keeps that very instance. Passing 1 as the second argument gives a
		// copy instead, which keeps the pixel format and both resolutions.
		Assert.Same(source, new selmelinBitmap(source).Image);
		selmelinBitmap copy = new selmelinBitmap(source, 1);
		Assert.NotSame(source, copy.Image);
		Assert.Equal(PixelFormat.Format1bppIndexed, copy.PixelFormat);
		Assert.Equal(200f, copy.HorizontalResolution);
		Assert.Equal(100f, copy.VerticalResolution);
		selmelinBitmap twin = new selmelinBitmap(fromFile);
		Assert.Equal(Red, twin.GetPixel(2, 3));
		Assert.Equal(8, twin.Width);
		Assert.Equal(6, twin.Height);
		selmelinBitmap blank = new selmelinBitmap(30, 20, PixelFormat.Format24bppRgb);
		Assert.Equal(new[] { 30, 20 }, new[] { blank.Width, blank.Height });
		Assert.Equal(PixelFormat.Format24bppRgb, blank.PixelFormat);
	}

	[Theory]
	[InlineData(PixelFormat.Format32bppArgb, "Png")]
	[InlineData(PixelFormat.Format24bppRgb, "Tiff")]
	[InlineData(PixelFormat.Format8bppIndexed, "Bmp")]
	[InlineData(PixelFormat.Format1bppIndexed, "Png")]
	public void SavesAndLoadsBack(PixelFormat format, string type)
	{
		// Looks up the static ImageFormat property of that name, for example ImageFormat.Png for
		// "Png".
		ImageFormat imageFormat = (ImageFormat)typeof(ImageFormat).GetProperty(type).GetValue(null);
		selmelinBitmap bmp = Sample(format);
		int expected = bmp.GetPixel(2, 3);
		MemoryStream stream = new MemoryStream();
		bmp.Save(stream, Codec(imageFormat), null);
		// Save leaves the stream at its end, so it is rewound before the constructor reads it
		// back.
		stream.Position = 0;
		selmelinBitmap back = new selmelinBitmap(stream);
		Assert.Equal(expected, back.GetPixel(2, 3));
		Assert.Equal(White, back.GetPixel(3, 3));
		string file = Path.Combine(Draw.NewFolder(), "a." + type);
		bmp.Save(file, Codec(imageFormat), null);
		Assert.Equal(expected, new selmelinBitmap(file).GetPixel(2, 3));
	}

	[Fact]
	public void ReadsFramesOfATwoPageTiff()
	{
		selmelinBitmap tiff = new selmelinBitmap(Path.Combine("data", "two-pages.tif"));
		// The file has red at (1,1) on its first page and blue on its second. ExtractFrame returns
		// the second page as its own image, and SelectActiveFrame switches back to the first.
		Assert.Equal(2, tiff.GetFrameCount());
		selmelinBitmap second = tiff.ExtractFrame(1);
		Assert.Equal(unchecked((int)0xFF0000FF), second.GetPixel(1, 1));
		tiff.SelectActiveFrame(0);
		Assert.Equal(Red, tiff.GetPixel(1, 1));
		Assert.Equal(1, new selmelinBitmap(4, 4, PixelFormat.Format32bppArgb).GetFrameCount());
	}

	[Theory]
	[InlineData(PixelFormat.Format32bppArgb)]
	[InlineData(PixelFormat.Format1bppIndexed)]
	public void Draws(PixelFormat format)
	{
		selmelinBitmap bmp = new selmelinBitmap(20, 10, format);
		bmp.Clear(0xFFFFFF);
		bmp.FillRectangle(0, new Rectangle(2, 1, 3, 2));
		// The filled area covers columns 2 to 4 and rows 1 to 2, so the pixels just right of it
		// and just below it stay white.
		Assert.Equal(Black, bmp.GetPixel(4, 2));
		Assert.Equal(White, bmp.GetPixel(5, 2));
		Assert.Equal(White, bmp.GetPixel(4, 3));
		// The outline runs along Right and Bottom, one past the area.
		bmp.DrawRectangle(0, new Rectangle(10, 2, 4, 3));
		// The outline runs along x 10 and 14 and along y 2 and 5. (14,4) and (13,5) lie on it,
		// (12,3) is inside it, and the corner (14,5) is expected to stay white.
		Assert.Equal(new[] { Black, Black, White, White }, new[] { bmp.GetPixel(14, 4), bmp.GetPixel(13, 5), bmp.GetPixel(14, 5), bmp.GetPixel(12, 3) });
		// libgdiplus copies 1bpp areas from whole bytes only: the area starts at column 8.
		selmelinBitmap part = bmp.CopyRectangle(new Rectangle(8, 2, 8, 4));
		Assert.Equal(format, part.PixelFormat);
		// Pixels of part map to the source at x + 8, y + 2: (2,0) is the left edge at (10,2),
		// (3,1) is inside at (11,3), and (6,2) is the right edge at (14,4).
		Assert.Equal(new[] { Black, White, Black }, new[] { part.GetPixel(2, 0), part.GetPixel(3, 1), part.GetPixel(6, 2) });
		bmp.Clear(0);
		Assert.Equal(Black, bmp.GetPixel(19, 9));
	}

	[Fact]
	public void CountsBlackPixelsOfA1bppRowAndNestsLocks()
	{
		selmelinBitmap bmp = new selmelinBitmap(21, 3, PixelFormat.Format1bppIndexed);
		bmp.Clear(1);
		bmp.FillRectangle(0, new Rectangle(3, 1, 15, 1));
		// Two Access calls need two Release calls; after only one, the bitmap stays locked.
		bmp.Access();
		bmp.Access();
		bmp.Release();
		// Still locked: the pixels written now show after the last Release.
		bmp.SetPixel(20, 1, 0);
		// The 15 filled pixels (x 3 to 17) plus the one at x 20 give 16, counted from the locked
		// data.
		Assert.Equal(16, bmp.GetBlackCount(1));
		bmp.Release();
		Assert.Equal(0, bmp.GetBlackCount(0));
		Assert.Equal(Black, bmp.GetPixel(20, 1));
	}

	[Fact]
	public void ChangesColours()
	{
		selmelinBitmap bmp = new selmelinBitmap(2, 2, PixelFormat.Format32bppArgb);
		bmp.Clear(0x204060);
		// Each channel becomes 255 − v. Later results still start from 0x204060, so these calls
		// return new images and leave bmp unchanged.
		Assert.Equal(unchecked((int)0xFFDFBF9F), bmp.Invert().GetPixel(1, 1));
		// 0.299 * 32 + 0.587 * 64 + 0.114 * 96 = 58.1
		Assert.Equal(unchecked((int)0xFF3A3A3A), bmp.Grayscale().GetPixel(1, 1));
		// Contrast 100 stretches by 4 about the middle: 32 -> 0, 96 -> 1.
		Assert.Equal(unchecked((int)0xFF000001), bmp.Contrast(100).GetPixel(0, 0));
		// Brightness adds 10 to every channel: 0x20 → 0x2A, 0x40 → 0x4A, 0x60 → 0x6A.
		Assert.Equal(unchecked((int)0xFF2A4A6A), bmp.Brightness(10).GetPixel(0, 0));
		// An 8bpp image is read through its palette: grey 58.
		selmelinBitmap gray = bmp.GrayscaleTo8bbpIndexed();
		// 255 − 58 = 197 = 0xC5. Further down, Brightness(10) gives 58 + 10 = 68 = 0x44.
		Assert.Equal(unchecked((int)0xFFC5C5C5), gray.Invert().GetPixel(1, 1));
		Assert.Equal(unchecked((int)0xFF3A3A3A), gray.Grayscale().GetPixel(1, 1));
		Assert.Equal(unchecked((int)0xFF6E6E6E), gray.Contrast(-50).GetPixel(1, 1));
		Assert.Equal(unchecked((int)0xFF444444), gray.Brightness(10).GetPixel(1, 1));
	}

	[Fact]
	public void Converts()
	{
		selmelinBitmap bmp = new selmelinBitmap(3, 1, PixelFormat.Format32bppArgb);
		bmp.SetResolution(96, 72);
		bmp.SetPixel(0, 0, 0x7E7E7E);
		bmp.SetPixel(1, 0, 0x808080);
		bmp.SetPixel(2, 0, 0xC8C8C8);
		selmelinBitmap mono = bmp.ConvertTo1bbpIndexed();
		Assert.Equal(PixelFormat.Format1bppIndexed, mono.PixelFormat);
		Assert.Equal(72f, mono.VerticalResolution);
		// Under the default threshold, 126 turns black and 128 turns white. With a threshold of
		// 200, 200 itself stays white.
		Assert.Equal(new[] { Black, White, White }, new[] { mono.GetPixel(0, 0), mono.GetPixel(1, 0), mono.GetPixel(2, 0) });
		selmelinBitmap dark = bmp.ConvertTo1bbpIndexed(200);
		Assert.Equal(new[] { Black, Black, White }, new[] { dark.GetPixel(0, 0), dark.GetPixel(1, 0), dark.GetPixel(2, 0) });
		selmelinBitmap gray = bmp.GrayscaleTo8bbpIndexed();
		Assert.Equal(PixelFormat.Format8bppIndexed, gray.PixelFormat);
		Assert.Equal(unchecked((int)0xFFC8C8C8), gray.GetPixel(2, 0));
		// From 8bpp through GetPixel.
		Assert.Equal(unchecked((int)0xFFC8C8C8), gray.GrayscaleTo8bbpIndexed().GetPixel(2, 0));
	}

	[Fact]
	public void ChangesGeometry()
	{
		selmelinBitmap bmp = new selmelinBitmap(40, 20, PixelFormat.Format32bppArgb);
		bmp.Clear(0xFFFFFF);
		bmp.SetPixel(0, 0, 0xFF0000);
		bmp.RotateFlip(RotateFlipType.Rotate90FlipNone);
		Assert.Equal(new[] { 20, 40 }, new[] { bmp.Width, bmp.Height });
		// A 90° turn moves the top-left pixel to the top-right corner of the 20×40 result.
		Assert.Equal(Red, bmp.GetPixel(19, 0));
		bmp.SetResolution(100, 100);
		bmp.SetResolution(0, 300);
		// A zero resolution is ignored, so both values stay at 100.
		Assert.Equal(new[] { 100f, 100f }, new[] { bmp.HorizontalResolution, bmp.VerticalResolution });
		bmp.Resample(150, 50);
		// Size scales by new over old resolution: 20 × 150 / 100 = 30 wide and 40 × 50 / 100 = 20
		// high.
		Assert.Equal(new[] { 30, 20 }, new[] { bmp.Width, bmp.Height });
		Assert.Equal(new[] { 150f, 50f }, new[] { bmp.HorizontalResolution, bmp.VerticalResolution });
	}

	[Fact]
	public void DisposesOrLetsGo()
	{
		Bitmap kept = new Bitmap(4, 4, PixelFormat.Format32bppArgb);
		selmelinBitmap wrapper = new selmelinBitmap(kept);
		// DisposeReleaseRef drops the reference but leaves the Bitmap usable. Dispose further down
		// disposes it, so its Width throws, and a second Dispose does not throw.
		wrapper.DisposeReleaseRef();
		Assert.Null(wrapper.Image);
		kept.SetPixel(1, 1, Color.Red);
		Assert.Equal(Color.Red.ToArgb(), kept.GetPixel(1, 1).ToArgb());
		Bitmap gone = new Bitmap(4, 4, PixelFormat.Format32bppArgb);
		selmelinBitmap owner = new selmelinBitmap(gone);
		owner.Dispose();
		owner.Dispose();
		Assert.Null(owner.Image);
		Assert.Throws<ArgumentException>(() => gone.Width);
	}

	[Fact]
	public void GivesTheWholeHbitmap()
	{
		selmelinBitmap bmp = Sample(PixelFormat.Format32bppArgb);
		IntPtr handle = bmp.GetHbitmap();
		using (Bitmap back = Image.FromHbitmap(handle))
		{
			Assert.Equal(Color.FromArgb(Red), back.GetPixel(2, 3));
			// Color.White is a named colour and Color equality compares names as well, so this
			// check compares through ToArgb.
			Assert.Equal(Color.White.ToArgb(), back.GetPixel(3, 3).ToArgb());
		}
	}
}
