/*
 * Runs the convolution filters, Gamma and Deskew on small drawn images and checks single pixels
 * through GetPixel. On grey pictures the blue byte that Blue returns stands for every channel, so
 * one number per pixel is enough.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using selmelin.Imaging;
using Xunit;

public class FilterTests
{
	static int Blue(selmelinBitmap bmp, int x, int y)
	{
		return bmp.GetPixel(x, y) & 0xFF;
	}

	static selmelinBitmap Flat(int color)
	{
		selmelinBitmap bmp = new selmelinBitmap(6, 6, PixelFormat.Format32bppArgb);
		bmp.Clear(color);
		return bmp;
	}

	[Fact]
	public void FiltersApplyTheirKernels()
	{
		selmelinBitmap grey = Flat(0x646464);
		foreach (selmelinBitmap same in new[] { grey.Smooth(), grey.Blur(), grey.Sharpen(), grey.MeanRemoval() })
		{
			Assert.Equal(unchecked((int)0xFF646464), same.GetPixel(2, 3));
		}
		// A flat area has no edge, and the test expects both edge kernels to turn that into 127.
		Assert.Equal(127, Blue(grey.EdgeDetect(), 2, 3));
		Assert.Equal(127, Blue(grey.Emboss(), 2, 3));
		// The border is copied.
		Assert.Equal(100, Blue(grey.Emboss(), 0, 3));
		selmelinBitmap dot = Flat(0xFFFFFF);
		dot.SetPixel(2, 2, 0);
		// Blur: (16 - 4) / 16 of white; Smooth(1): 8 / 9; Smooth(4): 8 / 12.
		Assert.Equal(191, Blue(dot.Blur(), 2, 2));
		Assert.Equal(226, Blue(dot.Smooth(), 2, 2));
		Assert.Equal(170, Blue(dot.Smooth(4), 2, 2));
		// Beside the dot the blur keeps 14/16 of white (255 × 14 / 16 = 223), so a side neighbour
		// weighs 2.
		Assert.Equal(223, Blue(dot.Blur(), 3, 2));
	}

	[Fact]
	public void GammaMapsEachChannel()
	{
		selmelinBitmap bmp = Flat(0x404040).Gamma(2, 1, 0.5);
		// The expected bytes fit 255·(64/255)^(1/g) rounded: g = 2 gives 127.7 → 0x80, g = 1 keeps
		// 0x40, and g = 0.5 gives 16.06 → 0x10.
		Assert.Equal(unchecked((int)0xFF804010), bmp.GetPixel(1, 1));
		// From 8bpp, through the palette: the grey of 0x404040 there is 63.
		bmp = Flat(0x404040).GrayscaleTo8bbpIndexed().Gamma(2, 1, 0.5);
		Assert.Equal(unchecked((int)0xFF7F3F10), bmp.GetPixel(1, 1));
	}

	static selmelinBitmap Lines(double degrees)
	{
		Bitmap page = Draw.Page(400, 300);
		using (Graphics g = Graphics.FromImage(page))
		{
			double slope = Math.Tan(degrees * Math.PI / 180);
			for (int y = 60; y <= 240; y += 60)
			{
				g.FillPolygon(Brushes.Black, new[]
				{
					new PointF(50, (float)(y - 150 * slope)), new PointF(350, (float)(y + 150 * slope)),
					new PointF(350, (float)(y + 150 * slope + 3)), new PointF(50, (float)(y - 150 * slope + 3))
				});
			}
		}
		return new selmelinBitmap(page);
	}

	/// <summary>
	/// The topmost dark row in the column, at or below row top.
	/// </summary>
	static int DarkRow(selmelinBitmap bmp, int x, int top)
	{
		int y = top;
		// The loop has no lower bound, so the column must reach a pixel with blue 127 or less at
		// or below top.
		while ((bmp.GetPixel(x, y) & 0xFF) > 127)
		{
			y++;
		}
		return y;
	}

	[Theory]
	[InlineData(3.0)]
	[InlineData(-2.0)]
	public void DeskewLevelsTheLines(double degrees)
	{
		selmelinBitmap bmp = Lines(degrees);
		Assert.True(bmp.Deskew());
		Assert.Equal(new[] { 400, 300 }, new[] { bmp.Width, bmp.Height });
		// Each top lies 20 rows above a band centre. Once the bands are level, both columns meet
		// the band within 2 rows of each other.
		for (int top = 40; top < 240; top += 60)
		{
			int left = DarkRow(bmp, 70, top);
			Assert.InRange(left, top, top + 40);
			Assert.InRange(DarkRow(bmp, 330, top) - left, -2, 2);
		}
	}

	[Fact]
	public void DeskewLeavesLevelLines()
	{
		selmelinBitmap bmp = Lines(0);
		Bitmap before = bmp.Image;
		Assert.False(bmp.Deskew());
		Assert.Same(before, bmp.Image);
	}
}
