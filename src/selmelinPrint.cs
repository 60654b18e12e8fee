using System;
using System.Runtime.InteropServices;

namespace selmelin.Imaging
{
	/// <summary>
	/// Where and how selmelinBitmap.Print sends the image.
	/// </summary>
	public class selmelinPrintParameter
	{
		/// <summary>
		/// Name of the printer as Windows knows it
		/// </summary>
		public string PrinterName;
		/// <summary>
		/// Number of copies
		/// </summary>
		public int Copies = 1;
		/// <summary>
		/// Paper tray, a DMBIN_* value; 0 keeps the printer's default
		/// </summary>
		public int PaperSource;
	}

	/// <summary>
	/// One print job on a Windows printer, through Module's Win32 imports. The handles live in a
	/// selmelinPrintInternal whose 32-bit slots Module reads, so it needs a 32-bit process.
	/// </summary>
	unsafe class selmelinPrint : IDisposable
	{
		private const int DM_OUT_BUFFER = 2;
		private const int DM_IN_BUFFER = 8;
		private const int DM_COPIES = 0x100;
		private const int DM_DEFAULTSOURCE = 0x200;

		private selmelinPrintInternal* b;
		private string cPrinterName;

		public selmelinPrint()
		{
			b = (selmelinPrintInternal*)Marshal.AllocHGlobal(sizeof(selmelinPrintInternal)).ToPointer();
			*b = new selmelinPrintInternal();
		}

		public void OpenPrinterA(string PrinterName)
		{
			SC name;
			void* hPrinter = null;
			int ok;
			cPrinterName = PrinterName;
			Module.nc(&name, PrinterName);
			try
			{
				ok = Module.OpenPrinterA(name.p, &hPrinter, null);
			}
			finally
			{
				Module.nd(&name);
			}
			if (ok == 0)
			{
				throw new InvalidOperationException("Cannot open printer " + PrinterName);
			}
			b->hPrinter = (int)hPrinter;
		}

		/// <summary>
		/// Reads the printer's DEVMODE into the block at offset 4 and writes copies and paper
		/// source back into it.
		/// </summary>
		public void SetDocumentProperties(int Copies, int PaperSource)
		{
			SC name;
			_devicemodeA* dm;
			Module.nc(&name, cPrinterName);
			try
			{
				int size = Module.DocumentPropertiesA(null, (void*)b->hPrinter, name.p, null, null, 0);
				if (size <= 0)
				{
					throw new InvalidOperationException("Cannot read the settings of printer " + cPrinterName);
				}
				dm = (_devicemodeA*)Module.malloc((uint)size);
				b->pDevMode = (int)dm;
				Module.DocumentPropertiesA(null, (void*)b->hPrinter, name.p, dm, null, DM_OUT_BUFFER);
				dm->dmCopies = (short)Copies;
				dm->dmFields |= DM_COPIES;
				if (PaperSource != 0)
				{
					dm->dmDefaultSource = (short)PaperSource;
					dm->dmFields |= DM_DEFAULTSOURCE;
				}
				Module.DocumentPropertiesA(null, (void*)b->hPrinter, name.p, dm, dm, DM_IN_BUFFER | DM_OUT_BUFFER);
			}
			finally
			{
				Module.nd(&name);
			}
		}

		public void CreateHDCFromPrinter()
		{
			SC driver;
			SC name;
			Module.nc(&driver, "WINSPOOL");
			Module.nc(&name, cPrinterName);
			try
			{
				b->hDC = (int)Module.CreateDCA(driver.p, name.p, null, (_devicemodeA*)b->pDevMode);
			}
			finally
			{
				Module.nd(&name);
				Module.nd(&driver);
			}
		}

		public void StartDocA()
		{
			SC docName;
			_DOCINFOA di = new _DOCINFOA();
			Module.nc(&docName, "selmelin.Imaging");
			try
			{
				di.cbSize = sizeof(_DOCINFOA);
				di.lpszDocName = docName.p;
				Module.StartDocA((HDC__*)b->hDC, &di);
			}
			finally
			{
				Module.nd(&docName);
			}
		}

		public void StartPage()
		{
			Module.StartPrintPage(b);
		}

		public void Print(selmelinBitmap bmp)
		{
			Module.PrintBitmap(b, bmp);
		}

		public void EndPage()
		{
			Module.EndPage((HDC__*)b->hDC);
		}

		public void EndDoc()
		{
			Module.EndDoc((HDC__*)b->hDC);
		}

		public void Dispose()
		{
			if (b != null)
			{
				Module.ReleasePrint(b);
				Marshal.FreeHGlobal(new IntPtr(b));
				b = null;
			}
		}
	}

	/// <summary>
	/// The native state of one print job, in the 32-bit layout that Module.ReleasePrint,
	/// StartPrintPage, PrintBitmap and CopyPrintPage read.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 0x34)]
	struct selmelinPrintInternal
	{
		[FieldOffset(0)] public int hPrinter;
		/// <summary>The DEVMODE block, allocated with Module.malloc</summary>
		[FieldOffset(4)] public int pDevMode;
		/// <summary>The DC that is drawn on</summary>
		[FieldOffset(0x1c)] public int hDC;
		/// <summary>A second DC of the printer, for its physical size</summary>
		[FieldOffset(0x20)] public int hPrinterDC;
		/// <summary>A memory bitmap and the object it replaced; zero when printing directly</summary>
		[FieldOffset(0x2c)] public int hBitmap;
		[FieldOffset(0x30)] public int hOldBitmap;
	}

	/// <summary>
	/// Holds an ANSI copy of a managed string in its first slot (Module.nc and nd).
	/// </summary>
	unsafe struct SC
	{
		public sbyte* p;
	}

	// Opaque Win32 handles.
	struct HWND__ { public int unused; }
	struct HDC__ { public int unused; }
	struct HKEY__ { public int unused; }
	struct HBITMAP__ { public int unused; }

	unsafe struct _PRINTER_DEFAULTSA
	{
		public sbyte* pDatatype;
		public _devicemodeA* pDevMode;
		public uint DesiredAccess;
	}

	/// <summary>
	/// The ANSI DEVMODE; only the fields this library sets are named.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 156)]
	struct _devicemodeA
	{
		[FieldOffset(40)] public int dmFields;
		[FieldOffset(54)] public short dmCopies;
		[FieldOffset(56)] public short dmDefaultSource;
	}

	unsafe struct _DOCINFOA
	{
		public int cbSize;
		public sbyte* lpszDocName;
		public sbyte* lpszOutput;
		public sbyte* lpszDatatype;
		public uint fwType;
	}
}
