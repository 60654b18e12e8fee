using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using selmelin.SystemHelper;

namespace selmelin.Imaging;

/// Provides methods for accessing/manipulating the raw bits of a bitmap,
/// plus adds some nice methods as well
public partial class selmelinBitmap : IDisposable
{
	private int disposed;

	private int cAccessCount;

	private BitmapData cBmpData;

	private Color[] ColorTable;

	private IntPtr cBmpPixels;

	private unsafe byte* pBits;

	private int cBmpStride;

	private Bitmap cBmp;

	private static int cBmpCount;

	/// <summary>
	/// Specify a filename and load an image.
	/// </summary>
	/// <param name="FileName">The full path+filename of the image - load permissions are required for this to succeed</param>
	public selmelinBitmap(string FileName)
	{
		cBmp = new Bitmap(FileName);
		disposed = 0;
		cAccessCount = 0;
		// Counts live instances; Dispose decrements it once per object.
		Interlocked.Increment(ref cBmpCount);
	}

	/// <summary>
	/// Create a bitmap from a readable stream
	/// </summary>
	/// <param name="f">A readable stream</param>
	public selmelinBitmap(Stream f)
	{
		cBmp = new Bitmap(f);
		disposed = 0;
		cAccessCount = 0;
		Interlocked.Increment(ref cBmpCount);
	}

	/// <summary>
	/// Create a bitmap from a Bitmap object
	/// </summary>
	/// <param name="bmp">The source value</param>
	public selmelinBitmap(Bitmap bmp, int Copy)
	{
		Construct(bmp, Copy);
	}

	/// <summary>
	/// Create a bitmap from a report Bitmap object
	/// </summary>
	/// <param name="bmp">The source value</param>
	public selmelinBitmap(Bitmap bmp)
	{
		// Wraps the given bitmap without copying; disposing this object disposes that bitmap too.
		cBmp = bmp;
		disposed = 0;
		cAccessCount = 0;
		Interlocked.Increment(ref cBmpCount);
	}

	/// <summary>
	/// Create a bitmap from another bitmap
	/// </summary>
	/// <param name="bmp">The source value</param>
	public selmelinBitmap(selmelinBitmap bmp)
	{
		Construct(bmp.cBmp, 1);
	}

	/// <summary>
	/// Create a bitmap from a width, height and pixelformat
	/// </summary>
	/// <param name="Width">Width of image in pixels</param>
	/// <param name="Height">Height of image in pixels</param>
	/// <param name="fmt">Image pixel format</param>
	public selmelinBitmap(int Width, int Height, PixelFormat fmt)
	{
		cBmp = new Bitmap(Width, Height, fmt);
		disposed = 0;
		cAccessCount = 0;
		Interlocked.Increment(ref cBmpCount);
	}

	/// <summary>
	/// Wraps bmp (Copy 0) or takes a copy of it with the same pixel format, palette and resolution.
	/// </summary>
	private void Construct(Bitmap bmp, int Copy)
	{
		if (Copy != 0)
		{
			cBmp = bmp.Clone(new Rectangle(0, 0, bmp.Width, bmp.Height), bmp.PixelFormat);
			SetResolution(bmp.HorizontalResolution, bmp.VerticalResolution);
		}
		else
		{
			cBmp = bmp;
		}
		disposed = 0;
		cAccessCount = 0;
		Interlocked.Increment(ref cBmpCount);
	}

	/// <summary>
	/// Save a bitmap
	/// </summary>
	/// <param name="f">The stream to write the bitmap to</param>
	/// <param name="ci">The encoder to use to write the bitmap</param>
	/// <param name="eps">Parameters to pass to the encoder</param>
	public void Save(Stream f, ImageCodecInfo ci, EncoderParameters eps)
	{
		cBmp.Save(f, ci, eps);
	}

	/// <summary>
	/// Save
	/// </summary>
	/// <param name="FileName">File name</param>
	/// <param name="ci">CodecInfo</param>
	/// <param name="eps">EncoderParameters</param>
	public void Save(string FileName, ImageCodecInfo ci, EncoderParameters eps)
	{
		cBmp.Save(FileName, ci, eps);
	}

	/// <summary>
	/// Lock the image in system memory in order to manipulate it directly.
	/// The image is unlocked by calls to the Release method.
	/// </summary>
	public unsafe void Access()
	{
		// Locks nest: only the first Access locks the bits and only the matching final Release
		// unlocks them, so every Access needs exactly one Release.
		cAccessCount++;
		if (cAccessCount == 1)
		{
			Rectangle rectangle = default(Rectangle);
			rectangle.X = 0;
			rectangle.Y = 0;
			rectangle.Width = cBmp.Width;
			rectangle.Height = cBmp.Height;
			switch (cBmp.PixelFormat)
			{
			case PixelFormat.Format24bppRgb:
			case PixelFormat.Format32bppRgb:
			case PixelFormat.Format32bppPArgb:
			case PixelFormat.Format32bppArgb:
				// All RGB formats are locked as 32bpp ARGB, so the pixel loops can step 4 bytes
				// per pixel whatever the stored format was.
				cBmpData = cBmp.LockBits(rectangle, System.Drawing.Imaging.ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
				break;
			case PixelFormat.Format8bppIndexed:
				cBmpData = cBmp.LockBits(rectangle, System.Drawing.Imaging.ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);
				// The palette is cached only on the first lock of an 8bpp image; for other formats
				// ColorTable keeps whatever an earlier lock left there.
				ColorTable = cBmp.Palette.Entries;
				break;
			default:
				// Every format not named above is locked as 1bpp, which makes callers read one bit
				// per pixel; GDI+ converts on lock and back on unlock.
				cBmpData = cBmp.LockBits(rectangle, System.Drawing.Imaging.ImageLockMode.ReadWrite, PixelFormat.Format1bppIndexed);
				break;
			}
			cBmpPixels = cBmpData.Scan0;
			cBmpStride = cBmpData.Stride;
			pBits = (byte*)cBmpPixels.ToPointer();
		}
	}

	/// <summary>
	/// Unlock the locked image
	/// </summary>
	public void Release()
	{
		try
		{
			// An extra Release drives the count below zero, and the next Access then no longer
			// reaches 1, so that lock is never taken.
			cAccessCount--;
			if (cAccessCount == 0)
			{
				cBmp.UnlockBits(cBmpData);
				cBmpData = null;
			}
		}
		catch (Exception ex)
		{
			// Rethrowing with throw ex resets the exception's stack trace to this line.
			throw ex;
		}
	}

	/// <summary>
	/// Return a copy of the specified area as an Bitmap object
	/// </summary>
	/// <param name="r">Area</param>
	/// <returns>The selmelinBitmap</returns>
	public selmelinBitmap CopyRectangle(Rectangle r)
	{
		// The copy keeps this image's pixel format.
		return new selmelinBitmap(cBmp.Clone(r, PixelFormat));
	}

	/// <summary>
	/// Count the number of frames in this bitmap
	/// </summary>
	/// <returns>The number of frames in the current image</returns>
	public int GetFrameCount()
	{
		Guid[] frameDimensionsList = cBmp.FrameDimensionsList;
		if (frameDimensionsList == null)
		{
			return 1;
		}
		if (frameDimensionsList.Length == 0)
		{
			return 1;
		}
		int hasPages = 0;
		for (int i = 0; i < frameDimensionsList.Length; i++)
		{
			// Only the Page dimension counts; images with other frame dimensions report a single
			// frame.
			if (frameDimensionsList[i].Equals(FrameDimension.Page.Guid))
			{
				hasPages = 1;
			}
		}
		if (hasPages == 0)
		{
			return 1;
		}
		return cBmp.GetFrameCount(FrameDimension.Page);
	}

	private selmelinBitmap ExtractFrame(int Index, float xDpi, float yDpi)
	{
		// Changes the active frame of this bitmap itself, so later reads of this object see the
		// selected frame.
		cBmp.SelectActiveFrame(FrameDimension.Page, Index);
		return new selmelinBitmap(cBmp, 1);
	}

	/// <summary>
	/// Selects a frame from the multi-frame bitmap. To add the method
	/// Add a reference to System.Drawing and import the System.Drawing.Imaging namespace
	/// before using it.
	/// </summary>
	/// <param name="Index">The frame number to use. 0 is the first frame.</param>
	/// <returns>The selmelinBitmap</returns>
	public selmelinBitmap ExtractFrame(int Index)
	{
		return ExtractFrame(Index, cBmp.HorizontalResolution, cBmp.VerticalResolution);
	}

	/// <summary>
	/// Selects an active frame from the multi-frame bitmap. To add the method
	/// Add a reference to System.Drawing and import the System.Drawing.Imaging namespace
	/// before using it.
	/// </summary>
	/// <param name="Index">The frame number to use. 0 is the first frame.</param>
	public void SelectActiveFrame(int Index)
	{
		cBmp.SelectActiveFrame(FrameDimension.Page, Index);
	}

	/// <summary>
	/// SaveAdd without images - more combines the input stream with the individual frames - the final frame
	/// recieves the 'more follows' information. Frames must have the same parameters.
	/// To add the method
	/// Add a reference to System.Drawing and import the System.Drawing.Imaging namespace
	/// before using it.
	/// </summary>
	/// <param name="eps">Encoder parameters to use</param>
	public void SaveAdd(EncoderParameters eps)
	{
		cBmp.SaveAdd(eps);
	}

	/// <summary>
	/// SaveAdd - extends the Image.SaveAdd method to allow the addition of multiple
	/// frames into a TIFF image. The multiple frames must be in the input stream when
	/// the last frame is recieved - so this poses some configuration problems.
	/// The frame recieving the SaveAdd call must have been opened with the FrameDimension.Page method
	/// Subsequent frames must have the same configuration.
	/// To add the method
	/// Add a reference to System.Drawing and import the System.Drawing.Imaging namespace
	/// before using it.
	/// </summary>
	/// <param name="bmp">The Bitmap containing the rames to be added</param>
	/// <param name="eps">Encoder parameters to use</param>
	public void SaveAdd(selmelinBitmap bmp, EncoderParameters eps)
	{
		cBmp.SaveAdd(bmp.cBmp, eps);
	}

	/// <summary>
	/// Read the barcodes using a lazy read - only goes through the picture the once.
	/// Only works on flat images without any border artifacts (the sort produced by a fax machine scan).
	/// May miss some barcodes. The output barcodes are in pixels.
	/// </summary>
	/// <returns>The results of the scan</returns>
	public selmelinBarcodeInfoCollection ReadBarcodes()
	{
		return ReadBarcodes(new selmelinBarcodeReaderParameter());
	}

	/// <summary>
	/// Write a barcode onto an image
	/// </summary>
	/// <param name="Area">Area on the image to fill with the barcode</param>
	/// <param name="Code">Barcode value to encode</param>
	/// <param name="DisplayNumber">If false, the code will not be visible to the user</param>
	public void WriteBarcode(Rectangle Area, string Code, bool DisplayNumber)
	{
		WriteBarcode(Area, Code, DisplayNumber, 8f);
	}

	/// <summary>
	/// Read the barcodes of the types in param.BarcodeType, row by row, in the whole bitmap or in
	/// param.ScanRect. The output barcodes are in pixels.
	/// </summary>
	/// <returns>The results of the scan</returns>
	public unsafe selmelinBarcodeInfoCollection ReadBarcodes(selmelinBarcodeReaderParameter param)
	{
		if (selmelinLicense.IsExpired != 0)
		{
			throw new InvalidOperationException("The trial period has expired.");
		}
		Rectangle area = new Rectangle(0, 0, Width, Height);
		if (param.ReadMode == selmelinBarcodeReadMode.ScanRect)
		{
			area.Intersect(param.ScanRect);
		}
		_selmelinBarcodeInfoCollection found = new _selmelinBarcodeInfoCollection();
		selmelinReadBarcodesArgs args = new selmelinReadBarcodesArgs();
		args.BarcodeType = param.BarcodeType;
		args.StartCol = area.X;
		args.Width = area.Width;
		args.IgnoreCheckSum = param.IgnoreCheckSum;
		args.ScaleTolerance = param.ScaleTolerance;
		args.MinBarWidth = param.MinBarWidth;
		Access();
		try
		{
			for (args.Row = area.Top; args.Row < area.Bottom; args.Row++)
			{
				if (cBmpData.PixelFormat == PixelFormat.Format1bppIndexed)
				{
					args.RowData = (sbyte*)(cBmpStride * args.Row + pBits);
					args.PreserveRowData = 1;
				}
				else
				{
					args.RowData = (sbyte*)Module.@new((uint)(Width + 7) / 8);
					args.PreserveRowData = 0;
					for (int col = 0; col < Width; col++)
					{
						byte mask = (byte)(128 >> col % 8);
						args.RowData[col / 8] = (sbyte)((GetPixel1bpp(col, args.Row) == 0) ? (args.RowData[col / 8] & ~mask) : (args.RowData[col / 8] | mask));
					}
				}
				try
				{
					ReadBarcodesRow(args, found);
				}
				finally
				{
					if (args.PreserveRowData == 0)
					{
						args.FreeRowData();
					}
				}
			}
		}
		finally
		{
			Release();
		}
		if (param.CheckConnected != 0)
		{
			return Module.SelectValidBarcodes(found, this);
		}
		return found;
	}

	/// <summary>
	/// Reads one row: its bars go through the width decoder for each of Code 39, 128, 11 and 93
	/// in the mask, and the row's packed data through the narrow/wide scanner for Code 39 and
	/// Interleaved 2 of 5.
	/// </summary>
	private unsafe void ReadBarcodesRow(selmelinReadBarcodesArgs args, _selmelinBarcodeInfoCollection found)
	{
		int end = args.StartCol + args.Width;
		int[] bw = new int[args.Width + 1];
		int[] bb = new int[args.Width + 1];
		int[] bs = new int[args.Width + 1];
		int nBars = 0;
		for (int col = args.StartCol; col < end; col++)
		{
			int black = ((args.RowData[col / 8] & (128 >> col % 8)) == 0) ? 1 : 0;
			if (nBars == 0 || bb[nBars - 1] != black)
			{
				bs[nBars] = col;
				bw[nBars] = 0;
				bb[nBars] = black;
				nBars++;
			}
			bw[nBars - 1]++;
		}
		if ((args.BarcodeType & (int)selmelinBarcodeType.Code39) != 0)
		{
			ReadBarcodesRow(args, selmelinBarcodeDefCode39Collection.GlobalInstance, bw, bb, bs, nBars, found);
		}
		if ((args.BarcodeType & (int)selmelinBarcodeType.Code128) != 0)
		{
			ReadBarcodesRow(args, selmelinBarcodeDefCode128Collection.GlobalInstance, bw, bb, bs, nBars, found);
		}
		if ((args.BarcodeType & (int)selmelinBarcodeType.Code11) != 0)
		{
			ReadBarcodesRow(args, selmelinBarcodeDefCode11Collection.GlobalInstance, bw, bb, bs, nBars, found);
		}
		if ((args.BarcodeType & (int)selmelinBarcodeType.Code93) != 0)
		{
			ReadBarcodesRow(args, selmelinBarcodeDefCode93Collection.GlobalInstance, bw, bb, bs, nBars, found);
		}
		for (int type = (int)selmelinBarcodeType.Code39; type <= (int)selmelinBarcodeType.i2of5; type <<= 1)
		{
			if ((args.BarcodeType & type) != 0)
			{
				selmelinNWScanner scanner = new selmelinNWScanner((selmelinBarcodeType)type, args.RowData, args.Row, args.MinBarWidth);
				scanner.IgnoreCheckSum = args.IgnoreCheckSum;
				scanner.Scan(args.StartCol, end);
				found.Add(scanner.Barcodes);
			}
		}
	}

	/// <summary>
	/// Tries each black bar after a space as the start of a barcode of def: symbol by symbol,
	/// GetBarCountToRead bars go into the decoder until the stop symbol, then the buffer checks
	/// and decodes them. A black bar right after the stop (Code 128's final bar) is part of it.
	/// </summary>
	private unsafe void ReadBarcodesRow(selmelinReadBarcodesArgs args, selmelinBarcodeDef def, int[] bw, int[] bb, int[] bs, int nBars, _selmelinBarcodeInfoCollection found)
	{
		selmelinBCBuffer bcbuf = new selmelinBCBuffer(def);
		bcbuf.IgnoreCheckSum = args.IgnoreCheckSum;
		using (selmelinBarcodeDecoder decoder = new selmelinBarcodeDecoder(def))
		{
			for (int start = 1; start < nBars; start++)
			{
				if (bb[start] == 0)
				{
					continue;
				}
				int bar = start;
				int isLast = 0;
				int value = 0;
				bcbuf.Clear();
				while (isLast == 0 && value >= 0)
				{
					int n = def.GetBarCountToRead(bcbuf.Count);
					if (bar + n > nBars)
					{
						value = -1;
						break;
					}
					for (int i = bar; i < bar + n; i++)
					{
						decoder.AddBar(bw[i], bb[i]);
					}
					bar += n;
					value = decoder.CalcBarCode(bcbuf, &isLast);
				}
				if (value < 0)
				{
					continue;
				}
				_selmelinBarcodeInfo bi = bcbuf.Decode();
				if (bi == null)
				{
					continue;
				}
				if (bar < nBars && bb[bar] != 0)
				{
					bar++;
				}
				bi.AddLocation(bs[start], bs[bar - 1] + bw[bar - 1] - 1, args.Row);
				found.Add(bi);
				start = bar - 1;
			}
		}
	}

	/// <summary>
	/// Write a Code 128 (set B) barcode onto an image
	/// </summary>
	/// <param name="Area">Area on the image to fill with the barcode</param>
	/// <param name="Code">Barcode value to encode</param>
	/// <param name="DisplayNumber">If false, the code will not be visible to the user</param>
	/// <param name="FontSize">Size in points of the displayed code</param>
	public void WriteBarcode(Rectangle Area, string Code, bool DisplayNumber, float FontSize)
	{
		selmelinBarcodeDefCode128Collection table = selmelinBarcodeDefCode128Collection.GlobalInstance;
		selmelinBarcodeDefCode128[] symbols = new selmelinBarcodeDefCode128[Code.Length + 3];
		int check = selmelinBarcodeDefCode128.StartBValue;
		symbols[0] = table.get_ItemByValue(selmelinBarcodeDefCode128.StartBValue);
		for (int i = 0; i < Code.Length; i++)
		{
			symbols[i + 1] = table[Code[i].ToString()];
			if (symbols[i + 1] == null || symbols[i + 1].Value > 95)
			{
				throw new ArgumentException("Code 128 B has no symbol for '" + Code[i] + "'", "Code");
			}
			check += (i + 1) * symbols[i + 1].Value;
		}
		symbols[Code.Length + 1] = table.get_ItemByValue(check % 103);
		symbols[Code.Length + 2] = table.get_ItemByValue(selmelinBarcodeDefCode128.StopValue);
		// 11 modules a symbol, the final 2-module bar, and 10 modules of quiet zone on each side.
		int modules = symbols.Length * 11 + 2 + 20;
		int moduleWidth = Area.Width / modules;
		if (moduleWidth < 1)
		{
			throw new ArgumentException("The area is too narrow for " + modules + " modules", "Area");
		}
		// The text is drawn first into a temporary image of the area, so its height is known
		// before the bars are.
		selmelinBitmap text = null;
		int textHeight = 0;
		if (DisplayNumber)
		{
			text = new selmelinBitmap(Area.Width, Area.Height, PixelFormat.Format32bppArgb);
			text.SetResolution(HorizontalResolution, VerticalResolution);
			using (Graphics g = Graphics.FromImage(text.Image))
			using (Font font = new Font(FontFamily.GenericSansSerif, FontSize))
			{
				StringFormat format = new StringFormat();
				format.Alignment = StringAlignment.Center;
				textHeight = Math.Min(Area.Height, (int)Math.Ceiling(font.GetHeight(g)));
				g.Clear(Color.White);
				g.DrawString(Code, font, Brushes.Black, new RectangleF(0, 0, Area.Width, textHeight), format);
			}
			// Black and white only, so the text shows on 1bpp images too.
			selmelinBitmap smooth = text;
			text = smooth.ConvertTo1bbpIndexed();
			smooth.Dispose();
		}
		int barHeight = Area.Height - textHeight;
		FillRectangle(0xFFFFFF, Area);
		int x = Area.X + (Area.Width - (modules - 20) * moduleWidth) / 2;
		for (int i = 0; i < symbols.Length; i++)
		{
			for (int bar = 0; bar < 6; bar++)
			{
				int width = symbols[i].get_BarWidth(bar) * moduleWidth;
				if (bar % 2 == 0)
				{
					FillRectangle(0, new Rectangle(x, Area.Y, width, barHeight));
				}
				x += width;
			}
		}
		FillRectangle(0, new Rectangle(x, Area.Y, 2 * moduleWidth, barHeight));
		if (text != null)
		{
			CopyFrom(text, Area.X, Area.Y + barHeight, Area.Width, textHeight, 0, 0);
			text.Dispose();
		}
	}

	/// <summary>
	/// Get the Windows hbitmap object for this bitmap.
	/// Remember to call DeleteObject on the hbitmap when you are done!
	/// </summary>
	public IntPtr GetHbitmap()
	{
		return cBmp.GetHbitmap();
	}

	/// <summary>
	/// Gets the underlying image
	/// </summary>
	public Bitmap Image => cBmp;

	/// <summary>
	/// Gets the width of the image in pixels
	/// </summary>
	public int Width => cBmp.Width;

	/// <summary>
	/// Gets the height of the image in pixels
	/// </summary>
	public int Height => cBmp.Height;

	/// <summary>
	/// Gets the vertical resolution of the image in Dpi
	/// </summary>
	public float VerticalResolution => cBmp.VerticalResolution;

	/// <summary>
	/// Set the vertical and horizontal resolutions in Dpi
	/// Ignored if either are zero
	/// </summary>
	public void SetResolution(float xDpi, float yDpi)
	{
		// A zero in either resolution leaves both unchanged.
		if (xDpi != 0f && yDpi != 0f)
		{
			cBmp.SetResolution(xDpi, yDpi);
		}
	}

	/// <summary>
	/// Gets the horizontal resolution of the image in Dpi
	/// </summary>
	public float HorizontalResolution => cBmp.HorizontalResolution;

	/// <summary>
	/// Gets the PixelFormat property of the underlying image object
	/// </summary>
	public PixelFormat PixelFormat => cBmp.PixelFormat;

	/// <summary>
	/// Send the image to the printer
	/// </summary>
	public void Print(selmelinPrintParameter args)
	{
		selmelinPrint printer = new selmelinPrint();
		try
		{
			printer.OpenPrinterA(args.PrinterName);
			printer.SetDocumentProperties(args.Copies, args.PaperSource);
			printer.CreateHDCFromPrinter();
			printer.StartDocA();
			printer.StartPage();
			printer.Print(this);
			printer.EndPage();
			printer.EndDoc();
		}
		finally
		{
			// Dispose runs in finally, so a failed printer step releases the handles too.
			printer.Dispose();
		}
	}

	/// <summary>
	/// Count the number of black pixels in a 1bpp scanline
	/// </summary>
	/// <param name="row">Row to count pixels on</param>
	/// <returns>The number of black pixels</returns>
	public unsafe int GetBlackCount(int row)
	{
		int width = Width;
		Access();
		try
		{
			int count = 0;
			// Assumes the image is locked as 1bpp; each byte holds 8 pixels with the leftmost in
			// the high bit, and a clear bit counts as black.
			byte* ptr = cBmpStride * row + pBits;
			int col = 0;
			while (col < width)
			{
				byte mask = 128;
				int bit = 0;
				// Stops mid-byte at the row width so padding bits in the last byte are never
				// counted.
				while (bit < 8 && col < width)
				{
					if ((*ptr & mask) == 0)
					{
						count++;
					}
					mask = (byte)(mask >> 1);
					col++;
					bit++;
				}
				ptr++;
			}
			return count;
		}
		finally
		{
			Release();
		}
	}

	private void Dispose(bool disposing)
	{
		// Guarded by the flag so repeated Dispose calls decrement the live count only once.
		if (disposed == 0)
		{
			Interlocked.Decrement(ref cBmpCount);
			disposed = 1;
			if (cBmp != null)
			{
				cBmp.Dispose();
				cBmp = null;
			}
		}
	}

	/// <summary>
	/// Dispose the image in both managed and unmanaged
	/// memory (to conserve memory as quickly as possible)
	/// </summary>
	public virtual void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Allow the source report object to be released while this
	/// object is still hanging around - this helps keep the managed
	/// memory requirements down by alogwing the bitmap to fall out of
	/// the heap - there is no need to dispose, just remove the report reference.
	/// </summary>
	public void DisposeReleaseRef()
	{
		// Dropping the reference before Dispose(true) leaves the bitmap undisposed, for when
		// another owner still holds it.
		if (cBmp != null)
		{
			cBmp = null;
		}
		Dispose(true);
	}

	/// <summary>
	/// Rotates or flips the image as indicated by the Windows.Drawing.RotateFlipType parameter.
	/// Depending on the image's format, metadata property items might also be updated in accord
	/// with the Windows.Drawing.RotateFlipType parameter.
	/// </summary>
	/// <param name="ft">RotateFlipType indicating the rotation and/or flip</param>
	public void RotateFlip(RotateFlipType ft)
	{
		cBmp.RotateFlip(ft);
	}

	/// <summary>
	/// Clear the bitmap memory to the specified colour.
	/// </summary>
	/// <param name="Color">The colour value to clear the memory to (0 or 255)</param>
	public unsafe void Clear(int Color)
	{
		int height = Height;
		int width = Width;
		Access();
		try
		{
			if (PixelFormat == PixelFormat.Format1bppIndexed)
			{
				// Any non-zero colour fills with set bits; only 0 clears them.
				byte fill = (byte)((Color == 0) ? 0 : 255);
				byte* ptr = pBits;
				for (int y = 0; y < height; y++)
				{
					// Writes the full stride, padding included, so the whole locked buffer is set
					// to 0 or 255 without per-pixel work.
					for (int i = 0; i < cBmpStride; i++)
					{
						*ptr = fill;
						ptr++;
					}
				}
			}
			else
			{
				for (int x = 0; x < width; x++)
				{
					for (int y = 0; y < height; y++)
					{
						SetPixel(x, y, Color);
					}
				}
			}
		}
		finally
		{
			Release();
		}
	}

	/// <summary>
	/// Read one pixel as ARGB: 32bpp as stored, 8bpp through the palette, 1bpp white for a set bit
	/// and black for a clear one.
	/// </summary>
	public unsafe int GetPixel(int x, int y)
	{
		Access();
		try
		{
			switch (cBmpData.PixelFormat)
			{
			case PixelFormat.Format32bppArgb:
				return *(int*)(cBmpStride * y + pBits + x * 4);
			case PixelFormat.Format8bppIndexed:
				return ColorTable[*(cBmpStride * y + pBits + x)].ToArgb();
			default:
				return (FastGetPixel1bpp(x, y) != 0) ? unchecked((int)0xFFFFFFFF) : unchecked((int)0xFF000000);
			}
		}
		finally
		{
			Release();
		}
	}

	/// <summary>
	/// Write one pixel
	/// </summary>
	/// <param name="Color">0xRRGGBB, written opaque; 8bpp images take its grey level, 1bpp images
	/// are black only for 0</param>
	public unsafe void SetPixel(int x, int y, int Color)
	{
		Access();
		try
		{
			switch (cBmpData.PixelFormat)
			{
			case PixelFormat.Format32bppArgb:
				*(int*)(cBmpStride * y + pBits + x * 4) = Color | unchecked((int)0xFF000000);
				break;
			case PixelFormat.Format8bppIndexed:
				*(cBmpStride * y + pBits + x) = (byte)(((Color >> 8) & 0xFF) * 0.587 + ((Color >> 16) & 0xFF) * 0.299 + (Color & 0xFF) * 0.114);
				break;
			default:
				byte* ptr = cBmpStride * y + pBits + x / 8;
				byte mask = (byte)(128 >> x % 8);
				*ptr = (byte)((Color == 0) ? (*ptr & ~mask) : (*ptr | mask));
				break;
			}
		}
		finally
		{
			Release();
		}
	}

	private unsafe void FillRectangle1bpp(int Color, Rectangle r)
	{
		Access();
		try
		{
			for (int y = r.Top; y < r.Bottom; y++)
			{
				byte* row = cBmpStride * y + pBits;
				for (int x = r.Left; x < r.Right; x++)
				{
					byte mask = (byte)(128 >> x % 8);
					// As in Clear, only colour 0 is black (a clear bit).
					row[x / 8] = (byte)((Color == 0) ? (row[x / 8] & ~mask) : (row[x / 8] | mask));
				}
			}
		}
		finally
		{
			Release();
		}
	}

	/// <summary>
	/// Fill the image with a solid colour
	/// </summary>
	/// <param name="Color">The colour to fill with</param>
	/// <param name="r">The area to fil</param>
	public void FillRectangle(int Color, Rectangle r)
	{
		if (PixelFormat == PixelFormat.Format1bppIndexed)
		{
			FillRectangle1bpp(Color, r);
		}
		else
		{
			FillRectangleFailSafe(Color, r);
		}
	}

	/// <summary>
	/// Draw a rectangle outline on an image
	/// </summary>
	/// <param name="Color">The color to use (only uses the lower 24 bits)</param>
	/// <param name="r">The rectangle to draw</param>
	public void DrawRectangle(int Color, Rectangle r)
	{
		for (int i = 0; i < r.Width; i++)
		{
			SetPixel(r.X + i, r.Y, Color);
		}
		for (int i = 0; i < r.Width; i++)
		{
			// Draws along r.Bottom and r.Right, which are one past the filled area, so the outline
			// covers Width+1 by Height+1 pixels.
			SetPixel(r.X + i, r.Bottom, Color);
		}
		for (int i = 0; i < r.Height; i++)
		{
			SetPixel(r.X, r.Y + i, Color);
		}
		for (int i = 0; i < r.Height; i++)
		{
			SetPixel(r.Right, r.Y + i, Color);
		}
	}

	/// <summary>
	/// Resamples the image to a new resoution
	/// </summary>
	/// <param name="DPIX">New X resolution</param>
	/// <param name="DPIY">New Y resolution</param>
	public void Resample(double DPIX, double DPIY)
	{
		Size size = default(Size);
		float horizontalResolution = cBmp.HorizontalResolution;
		float verticalResolution = cBmp.VerticalResolution;
		// New size keeps the physical size: a 1000-pixel-wide image at 200 dpi resampled to 300
		// dpi becomes 1500 pixels; fractions are truncated.
		double newWidth = cBmp.Width * (DPIX / horizontalResolution);
		double newHeight = cBmp.Height * (DPIY / verticalResolution);
		size.Width = (int)newWidth;
		size.Height = (int)newHeight;
		Bitmap bitmap = new Bitmap(cBmp, size);
		bitmap.SetResolution((float)DPIX, (float)DPIY);
		// The old bitmap is disposed only after the scaled copy exists, since the copy is drawn
		// from it.
		cBmp.Dispose();
		cBmp = bitmap;
	}

	/// <summary>
	/// Attempt to remove any rotation applied to the image
	/// </summary>
	public bool Deskew()
	{
		double deskewAngle = GetDeskewAngle();
		if (deskewAngle != 0.0)
		{
			selmelinBitmap rotated = Rotate(deskewAngle);
			// The rotated object gives up its bitmap without disposing it, so ownership passes to
			// this instance.
			cBmp.Dispose();
			cBmp = rotated.cBmp;
			rotated.DisposeReleaseRef();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Finds the skew of the dominant dark lines with a Hough transform over the dark pixels that
	/// have a light pixel below them, for angles of -15 to 15 degrees in steps of 0.1. The angle
	/// is positive when the lines fall to the right; 0 when they are level.
	/// </summary>
	private double GetDeskewAngle()
	{
		const int Steps = 301;
		int width = Width;
		int height = Height;
		int dCount = height + 2 * width;
		int[,] hough = new int[Steps, dCount];
		double[] sin = new double[Steps];
		double[] cos = new double[Steps];
		for (int a = 0; a < Steps; a++)
		{
			double alpha = (a - Steps / 2) * 0.1 * Math.PI / 180.0;
			sin[a] = Math.Sin(alpha);
			cos[a] = Math.Cos(alpha);
		}
		Access();
		try
		{
			for (int y = 0; y < height - 1; y++)
			{
				for (int x = 0; x < width; x++)
				{
					if (GetPixel1bpp(x, y) == 0 && GetPixel1bpp(x, y + 1) != 0)
					{
						for (int a = 0; a < Steps; a++)
						{
							// Distance of the line through x, y at this angle, shifted to stay positive.
							int d = (int)Math.Round(y * cos[a] - x * sin[a]) + width;
							hough[a, d]++;
						}
					}
				}
			}
		}
		finally
		{
			Release();
		}
		// The strongest cells, up to 20, that reach three quarters of the best count.
		gmHougLine[] lines = new gmHougLine[20];
		int nLines = 0;
		for (int a = 0; a < Steps; a++)
		{
			for (int d = 0; d < dCount; d++)
			{
				if (hough[a, d] == 0 || (nLines == lines.Length && hough[a, d] <= lines[nLines - 1].Count))
				{
					continue;
				}
				gmHougLine line = new gmHougLine();
				line.Count = hough[a, d];
				line.Index = a;
				line.Alpha = (a - Steps / 2) * 0.1;
				line.d = d - width;
				int pos = (nLines < lines.Length) ? nLines++ : nLines - 1;
				while (pos > 0 && lines[pos - 1].Count < line.Count)
				{
					lines[pos] = lines[pos - 1];
					pos--;
				}
				lines[pos] = line;
			}
		}
		if (nLines == 0)
		{
			return 0.0;
		}
		double sum = 0.0;
		int n = 0;
		for (int i = 0; i < nLines && lines[i].Count * 4 >= lines[0].Count * 3; i++)
		{
			sum += lines[i].Alpha;
			n++;
		}
		return Math.Round(sum / n, 1);
	}

	/// <summary>
	/// Turns the image about its centre by Angle degrees against the skew that GetDeskewAngle
	/// measures, so lines falling to the right by Angle come out level. Same size, format and
	/// resolution; white where no source pixel lands.
	/// </summary>
	/// <returns>A new image</returns>
	private selmelinBitmap Rotate(double Angle)
	{
		int width = Width;
		int height = Height;
		selmelinBitmap result = new selmelinBitmap(width, height, PixelFormat);
		if ((PixelFormat & PixelFormat.Indexed) != 0)
		{
			result.cBmp.Palette = cBmp.Palette;
		}
		result.SetResolution(cBmp.HorizontalResolution, cBmp.VerticalResolution);
		double sin = Math.Sin(Angle * Math.PI / 180.0);
		double cos = Math.Cos(Angle * Math.PI / 180.0);
		double cx = width / 2.0;
		double cy = height / 2.0;
		try
		{
			Access();
			result.Access();
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					int sx = (int)Math.Round(cx + (x - cx) * cos - (y - cy) * sin);
					int sy = (int)Math.Round(cy + (x - cx) * sin + (y - cy) * cos);
					if (sx >= 0 && sy >= 0 && sx < width && sy < height)
					{
						result.SetPixel(x, y, GetPixel(sx, sy) & 0xFFFFFF);
					}
					else
					{
						result.SetPixel(x, y, 0xFFFFFF);
					}
				}
			}
			return result;
		}
		finally
		{
			Release();
			result.Release();
		}
	}

	/// <summary>
	/// Applies the Convolution matrix and returns the updated bitmap
	/// </summary>
	/// <returns>A Mean removed version of the image</returns>
	public selmelinBitmap MeanRemoval()
	{
		return ApplyConvolution(selmelinConvolutionMatrix.CreateMeanRemoval());
	}

	/// <summary>
	/// Applies the Convolution matrix and returns the updated bitmap
	/// </summary>
	/// <returns>An EdgeDetect version of the image</returns>
	public selmelinBitmap EdgeDetect()
	{
		return ApplyConvolution(selmelinConvolutionMatrix.CreateEdgeDetect());
	}

	/// <summary>
	/// Applies the Convolution matrix and returns the updated bitmap
	/// </summary>
	/// <returns>A SHarpened version of the image</returns>
	public selmelinBitmap Sharpen()
	{
		return ApplyConvolution(selmelinConvolutionMatrix.CreateSharpen());
	}

	/// <summary>
	/// Applies the Convolution matrix and returns the updated bitmap
	/// </summary>
	/// <returns>A Embossed version of the image</returns>
	public selmelinBitmap Emboss()
	{
		return ApplyConvolution(selmelinConvolutionMatrix.CreateEmboss());
	}

	/// <summary>
	/// Applies the Convolution matrix and returns the updated bitmap
	/// </summary>
	/// <returns>A Blurred version of the image</returns>
	public selmelinBitmap Blur()
	{
		return ApplyConvolution(selmelinConvolutionMatrix.CreateGaussianBlur());
	}

	/// <summary>
	/// Applies the Convolution matrix and returns the updated bitmap
	/// </summary>
	/// <returns>A Smoothed version of the image</returns>
	public selmelinBitmap Smooth(int Weight)
	{
		return ApplyConvolution(selmelinConvolutionMatrix.CreateSmooth(Weight));
	}

	/// <summary>
	/// Applies the Convolution matrix and returns the updated bitmap
	/// </summary>
	/// <returns>A Smoothed version of the image</returns>
	public selmelinBitmap Smooth()
	{
		return Smooth(1);
	}

	/// <summary>
	/// Each RGB channel becomes the kernel's weighted sum of the 3x3 neighbourhood, divided by
	/// Scale, plus Offset, clamped to 0..255. The one-pixel border is copied.
	/// </summary>
	/// <returns>A new 32bpp image</returns>
	private selmelinBitmap ApplyConvolution(selmelinConvolutionMatrix m)
	{
		int width = Width;
		int height = Height;
		selmelinBitmap result = new selmelinBitmap(width, height, PixelFormat.Format32bppArgb);
		result.SetResolution(cBmp.HorizontalResolution, cBmp.VerticalResolution);
		try
		{
			Access();
			result.Access();
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					if (x == 0 || y == 0 || x == width - 1 || y == height - 1)
					{
						result.SetPixel(x, y, GetPixel(x, y) & 0xFFFFFF);
						continue;
					}
					int color = 0;
					for (int shift = 0; shift <= 16; shift += 8)
					{
						double sum = 0.0;
						for (int j = 0; j < 3; j++)
						{
							for (int i = 0; i < 3; i++)
							{
								sum += m[i, j] * ((GetPixel(x + i - 1, y + j - 1) >> shift) & 0xFF);
							}
						}
						int channel = (int)(sum / m.Scale + m.Offset);
						color |= Math.Min(255, Math.Max(0, channel)) << shift;
					}
					result.SetPixel(x, y, color);
				}
			}
			return result;
		}
		finally
		{
			Release();
			result.Release();
		}
	}

	/// <summary>
	/// Inverts the RGB colors of the image - alpha is ignored
	/// </summary>
	/// <returns>A new image</returns>
	public unsafe selmelinBitmap Invert()
	{
		using (selmelinBitmap rgb = CopyTo32bppArgb())
		{
			if (rgb != null)
			{
				return rgb.Invert();
			}
		}
		int width = Width;
		int height = Height;
		selmelinBitmap result = new selmelinBitmap(Width, Height, PixelFormat.Format32bppArgb);
		try
		{
			Access();
			result.Access();
			byte* src = pBits;
			// Each pixel is 4 bytes because Access locks RGB images as 32bpp ARGB; padding skips
			// the stride bytes past the last pixel of each row.
			int rowBytes = width * 4;
			int srcPadding = cBmpStride - rowBytes;
			byte* dst = result.pBits;
			int dstPadding = result.cBmpStride - rowBytes;
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					// Alpha is forced to opaque; the source alpha is not copied.
					dst[3] = byte.MaxValue;
					dst[2] = (byte)(255 - src[2]);
					dst[1] = (byte)(255 - src[1]);
					*dst = (byte)(255 - *src);
					dst += 4;
					src += 4;
				}
				dst += dstPadding;
				src += srcPadding;
			}
			return result;
		}
		finally
		{
			Release();
			result.Release();
		}
	}

	/// <summary>
	/// Greyscales the RGB colors of the image - alpha is ignored
	/// </summary>
	/// <returns>A new image</returns>
	public unsafe selmelinBitmap Grayscale()
	{
		using (selmelinBitmap rgb = CopyTo32bppArgb())
		{
			if (rgb != null)
			{
				return rgb.Grayscale();
			}
		}
		int width = Width;
		int height = Height;
		selmelinBitmap result = new selmelinBitmap(Width, Height, PixelFormat.Format32bppArgb);
		try
		{
			Access();
			result.Access();
			byte* src = pBits;
			int rowBytes = width * 4;
			int srcPadding = cBmpStride - rowBytes;
			byte* dst = result.pBits;
			int dstPadding = result.cBmpStride - rowBytes;
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					int blue = *src;
					int green = src[1];
					int red = src[2];
					// Weights 0.299/0.587/0.114 sum to 1, so white (255,255,255) stays 255 and the
					// cast never overflows the byte.
					byte gray = (byte)(green * 0.587 + red * 0.299 + blue * 0.114);
					*dst = gray;
					dst[1] = gray;
					dst[2] = gray;
					dst[3] = byte.MaxValue;
					dst += 4;
					src += 4;
				}
				dst += dstPadding;
				src += srcPadding;
			}
			return result;
		}
		finally
		{
			Release();
			result.Release();
		}
	}

	/// <summary>
	/// Contrasts the RGB colors of the image - alpha is ignored.
	/// A positive value increases contrast, a negative value decreases it
	/// </summary>
	/// <returns>A new image</returns>
	public unsafe selmelinBitmap Contrast(int Value)
	{
		using (selmelinBitmap rgb = CopyTo32bppArgb())
		{
			if (rgb != null)
			{
				return rgb.Contrast(Value);
			}
		}
		selmelinBitmap result = new selmelinBitmap(Width, Height, PixelFormat.Format32bppArgb);
		int width = Width;
		int height = Height;
		try
		{
			Access();
			result.Access();
			if (Value > 100)
			{
				Value = 100;
			}
			else if (Value < -100)
			{
				Value = -100;
			}
			// Value is clamped to -100..100, giving factor (Value+100)/100 squared: -100 gives 0
			// (flat grey), 0 gives 1 (unchanged), 100 gives 4.
			double factor = (Value + 100.0) * 0.01;
			factor *= factor;
			byte* src = pBits;
			int rowBytes = width * 4;
			int srcPadding = cBmpStride - rowBytes;
			byte* dst = result.pBits;
			int dstPadding = result.cBmpStride - rowBytes;
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					for (int channel = 0; channel < 3; channel++)
					{
						double pixel = src[channel];
						// Scales the channel to 0..1 (1/255) and stretches it about the midpoint
						// 0.5; e.g. 191 at factor 4 gives about 0.25*4+0.5 = 1.5, clamped to 255.
						pixel *= 0.00392156862745098;
						pixel -= 0.5;
						pixel *= factor;
						pixel += 0.5;
						pixel *= 255.0;
						if (pixel < 0.0)
						{
							pixel = 0.0;
						}
						else if (pixel > 255.0)
						{
							pixel = 255.0;
						}
						dst[channel] = (byte)((int)pixel & 0xFF);
					}
					dst[3] = byte.MaxValue;
					dst += 4;
					src += 4;
				}
				dst += dstPadding;
				src += srcPadding;
			}
			return result;
		}
		finally
		{
			result.Release();
			Release();
		}
	}

	/// <summary>
	/// Brightens the RGB colors of the image - alpha is ignored.
	/// A positive value increases brightness, a negative value decreases it
	/// The input values are clipped to 0-255
	/// </summary>
	/// <returns>A new image</returns>
	public unsafe selmelinBitmap Brightness(int Value)
	{
		using (selmelinBitmap rgb = CopyTo32bppArgb())
		{
			if (rgb != null)
			{
				return rgb.Brightness(Value);
			}
		}
		selmelinBitmap result = new selmelinBitmap(Width, Height, PixelFormat.Format32bppArgb);
		int width = Width;
		int height = Height;
		try
		{
			Access();
			result.Access();
			byte* src = pBits;
			int srcPadding = cBmpStride - width * 4;
			byte* dst = result.pBits;
			int dstPadding = result.cBmpStride - width * 4;
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					for (int channel = 0; channel < 3; channel++)
					{
						// The offset is added before clamping, so with Value 50 a channel of 230
						// becomes 255 rather than wrapping.
						double pixel = src[channel] + Value;
						if (pixel < 0.0)
						{
							pixel = 0.0;
						}
						else if (pixel > 255.0)
						{
							pixel = 255.0;
						}
						dst[channel] = (byte)((int)pixel & 0xFF);
					}
					dst[3] = byte.MaxValue;
					dst += 4;
					src += 4;
				}
				dst += dstPadding;
				src += srcPadding;
			}
			return result;
		}
		finally
		{
			result.Release();
			Release();
		}
	}

	/// <summary>
	/// Applies gamma correction to an image - specify values for each of the primary colors
	/// </summary>
	/// <returns>A new image</returns>
	public unsafe selmelinBitmap Gamma(double red, double green, double blue)
	{
		using (selmelinBitmap rgb = CopyTo32bppArgb())
		{
			if (rgb != null)
			{
				return rgb.Gamma(red, green, blue);
			}
		}
		selmelinBitmap result = new selmelinBitmap(Width, Height, PixelFormat.Format32bppArgb);
		int width = Width;
		int height = Height;
		selmelinGammaMatrix gammaMatrix = new selmelinGammaMatrix(red, green, blue);
		try
		{
			Access();
			result.Access();
			byte* src = pBits;
			int srcPadding = cBmpStride - width * 4;
			byte* dst = result.pBits;
			int dstPadding = result.cBmpStride - width * 4;
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					*dst = gammaMatrix[*src];
					dst[1] = gammaMatrix.get_G(src[1]);
					dst[2] = gammaMatrix.get_R(src[2]);
					dst[3] = byte.MaxValue;
					dst += 4;
					src += 4;
				}
				dst += dstPadding;
				src += srcPadding;
			}
			return result;
		}
		finally
		{
			result.Release();
			Release();
		}
	}

	/// <summary>
	/// Converts a image to a 1bpp indexed image using the default level (127)
	/// </summary>
	/// <returns>A new image</returns>
	public selmelinBitmap ConvertTo1bbpIndexed()
	{
		return ConvertTo1bbpIndexed(127);
	}

	/// <summary>
	/// Converts a image to a 1bpp indexed image: black where the luminance is below Level
	/// </summary>
	/// <returns>A new image</returns>
	public selmelinBitmap ConvertTo1bbpIndexed(int Level)
	{
		int width = Width;
		int height = Height;
		selmelinBitmap result = new selmelinBitmap(width, height, PixelFormat.Format1bppIndexed);
		result.SetResolution(cBmp.HorizontalResolution, cBmp.VerticalResolution);
		try
		{
			Access();
			result.Access();
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					int pixel = GetPixel(x, y);
					double gray = ((pixel >> 8) & 0xFF) * 0.587 + ((pixel >> 16) & 0xFF) * 0.299 + (pixel & 0xFF) * 0.114;
					result.SetPixel(x, y, (gray < Level) ? 0 : 0xFFFFFF);
				}
			}
			return result;
		}
		finally
		{
			Release();
			result.Release();
		}
	}

	/// <summary>
	/// Converts a 24bpp RGB or 32bpp ARGB image to an 8bpp indexed grayscale image
	/// </summary>
	/// <returns>A new image</returns>
	public unsafe selmelinBitmap GrayscaleTo8bbpIndexed()
	{
		int width = Width;
		int height = Height;
		selmelinBitmap result = new selmelinBitmap(Width, Height, PixelFormat.Format8bppIndexed);
		ColorPalette palette = result.cBmp.Palette;
		result.SetResolution(cBmp.HorizontalResolution, cBmp.VerticalResolution);
		try
		{
			Access();
			// The palette copy is filled with an identity grey ramp and assigned back, because
			// Palette returns a copy and edits to it alone have no effect.
			for (int i = 0; i < 256; i++)
			{
				palette.Entries[i] = Color.FromArgb(i, i, i);
			}
			result.cBmp.Palette = palette;
			result.Access();
			byte* dst = result.pBits;
			// One byte per pixel in the 8bpp result, so only the stride padding past width bytes
			// is skipped per row.
			int dstPadding = result.cBmpStride - width;
			// Only a stored 32bpp ARGB source takes the direct pointer path; every other format
			// goes through GetPixel per pixel.
			if (PixelFormat == PixelFormat.Format32bppArgb)
			{
				byte* src = pBits;
				int srcPadding = cBmpStride - width * 4;
				for (int y = 0; y < height; y++)
				{
					for (int x = 0; x < width; x++)
					{
						int blue = *src;
						int green = src[1];
						int red = src[2];
						int gray = (int)(green * 0.587 + red * 0.299 + blue * 0.114);
						*dst = (byte)gray;
						dst++;
						src += 4;
					}
					dst += dstPadding;
					src += srcPadding;
				}
			}
			else
			{
				for (int y = 0; y < height; y++)
				{
					for (int x = 0; x < width; x++)
					{
						int pixel = GetPixel(x, y);
						int red = (pixel >> 16) & 0xFF;
						int green = (pixel >> 8) & 0xFF;
						int blue = pixel & 0xFF;
						int gray = (int)(green * 0.587 + red * 0.299 + blue * 0.114);
						*dst = (byte)gray;
						dst++;
					}
					dst += dstPadding;
				}
			}
			return result;
		}
		finally
		{
			Release();
			result.Release();
		}
	}

	private unsafe void GetMinMaxBlack(int row, int* x, int* y)
	{
		int width = Width;
		int searchingFirst = 1;
		*x = width;
		*y = 0;
		byte* rowStart = cBmpStride * row + pBits;
		int words = width / 32;
		for (int offset = 0; offset < words && searchingFirst != 0; offset++)
		{
			// Reads the row's 32-pixel word number offset with its first byte as the high byte, so
			// bit 31 is the word's leftmost column; a clear bit is black, as in the tail below.
			int bits = IPAddress.NetworkToHostOrder(*(int*)(rowStart + offset * 4));
			if (bits != -1)
			{
				int mask = int.MinValue;
				for (int bit = 0; bit < 32 && searchingFirst != 0; bit++)
				{
					if ((mask & bits) == 0)
					{
						searchingFirst = 0;
						*x = offset * 32 + bit;
					}
					mask = (int)((uint)mask >> 1);
				}
			}
		}
		// Tail columns past the last whole 32-pixel group are tested one bit at a time; a clear
		// bit counts as black, and y ends as the last such column.
		for (int col = words * 32; col < width; col++)
		{
			if ((*(cBmpStride * row + pBits + col / 8) & (128 >> col % 8)) == 0)
			{
				if (searchingFirst != 0)
				{
					if (col < *x)
					{
						*x = col;
					}
					searchingFirst = 0;
				}
				*y = col;
			}
		}
		// The backward word scan only runs when the tail loop found no black column, since y is
		// left at 0 in that case.
		int searchingLast = (*y == 0) ? 1 : 0;
		for (int offset = words - 1; offset >= 0 && searchingLast != 0; offset--)
		{
			int bits = IPAddress.NetworkToHostOrder(*(int*)(rowStart + offset * 4));
			if (bits != -1)
			{
				// Starts at bit 0, the word's rightmost column.
				int mask = 1;
				for (int bit = 31; bit >= 0 && searchingLast != 0; bit--)
				{
					if ((mask & bits) == 0)
					{
						searchingLast = 0;
						*y = offset * 32 + bit;
					}
					mask <<= 1;
				}
			}
		}
	}

	private int GetPixel1bpp(int Col, int row)
	{
		int blue = 0;
		int green = 0;
		int red = 0;
		int alpha = 0;
		int pixel = GetPixel(Col, row);
		// Every listed format shares the same ARGB unpacking; any other format leaves all channels
		// at 0, so alpha 0 makes the pixel white.
		switch (cBmpData.PixelFormat)
		{
		case PixelFormat.Format1bppIndexed:
		case PixelFormat.Format24bppRgb:
		case PixelFormat.Format32bppRgb:
		case PixelFormat.Format8bppIndexed:
		case PixelFormat.Format32bppArgb:
			alpha = (int)((uint)pixel >> 24);
			red = (pixel >> 16) & 0xFF;
			green = (pixel >> 8) & 0xFF;
			blue = pixel & 0xFF;
			break;
		}
		double luminance = green * 0.587 + red * 0.299 + blue * 0.114;
		// A pixel is black (0) only if it has non-zero alpha and luminance under 140; fully
		// transparent pixels always read as white (1).
		if (alpha != 0 && luminance < 140.0)
		{
			return 0;
		}
		return 1;
	}

	private void FillRectangleFailSafe(int Color, Rectangle r)
	{
		Access();
		try
		{
			for (int i = 0; i < r.Width; i++)
			{
				for (int j = 0; j < r.Height; j++)
				{
					SetPixel(r.X + i, r.Y + j, Color);
				}
			}
		}
		finally
		{
			Release();
		}
	}

	private void CopyFrom(selmelinBitmap bmp, int DestX, int DestY, int Width, int Height, int SrcX, int SrcY)
	{
		// Both bitmaps stay locked for the whole copy so the per-pixel calls reuse one lock.
		bmp.Access();
		Access();
		try
		{
			for (int i = 0; i < Width; i++)
			{
				for (int j = 0; j < Height; j++)
				{
					// Only the low 24 bits are copied, so the alpha byte is stripped from each
					// source pixel.
					int pixel = bmp.GetPixel(i + SrcX, j + SrcY) & 0xFFFFFF;
					SetPixel(i + DestX, j + DestY, pixel);
				}
			}
		}
		catch (Exception ex)
		{
			Debug.WriteLine(ex.ToString());
			throw ex;
		}
		finally
		{
			bmp.Release();
			Release();
		}
	}

	private void CopyFrom(Bitmap bmp, int DestX, int DestY, int Width, int Height, int SrcX, int SrcY)
	{
		selmelinBitmap source = null;
		try
		{
			source = new selmelinBitmap(bmp);
			CopyFrom(source, DestX, DestY, Width, Height, SrcX, SrcY);
		}
		finally
		{
			// Releases the wrapper without disposing the caller's bitmap.
			source.DisposeReleaseRef();
		}
	}

	private void CopyFrom(Bitmap bmp, int DestX, int DestY, int Width, int Height)
	{
		CopyFrom(bmp, DestX, DestY, Width, Height, 0, 0);
	}

	/// <summary>
	/// A 32bpp ARGB copy of an image that Access locks in a narrower format (8bpp or 1bpp), for
	/// the pixel loops that step 4 bytes per pixel; null when the image is locked as 32bpp.
	/// </summary>
	private selmelinBitmap CopyTo32bppArgb()
	{
		Access();
		try
		{
			if (cBmpData.PixelFormat == PixelFormat.Format32bppArgb)
			{
				return null;
			}
			selmelinBitmap copy = new selmelinBitmap(Width, Height, PixelFormat.Format32bppArgb);
			copy.CopyFrom(this, 0, 0, Width, Height, 0, 0);
			return copy;
		}
		finally
		{
			Release();
		}
	}

	private unsafe int FastGetPixel1bpp(int col, int row)
	{
		// Returns the masked bit itself, not 0 or 1: a set pixel at col 10 yields 32 (128 >> 2),
		// so callers must test for non-zero rather than compare with 1.
		return *(cBmpStride * row + pBits + col / 8) & (byte)(128 >> col % 8);
	}
}
