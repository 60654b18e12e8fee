/*
 * Native Windows, C runtime and GDI entry points back a set of static helpers for barcode
 * post-processing and page printing. SelectValidBarcodes turns each detected barcode location into
 * a ScanLine and merges neighbours that have the same code and type. It then moves each line's top
 * up while the rows above it barely differ, groups lines that share a top row and a similar width,
 * and lets SelectBarcode pick one result per group. The print helpers read their handles from
 * fixed byte offsets in a selmelinPrintInternal block: StartPrintPage, PrintBitmap and
 * CopyPrintPage draw on or copy the DC at 0x1c, and ReleasePrint frees what the block holds. nc
 * and nd pair up to lend ANSI strings to the A-suffixed imports.
 */
using selmelin.Imaging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal class Module
{
    /// <summary>
    /// The imports down to BitBlt bind C runtime, User32, GDI, registry and spooler exports
    /// directly. SuppressUnmanagedCodeSecurity skips the runtime's stack walk for unmanaged-code
    /// permission on each call. The A-suffixed functions take zero-terminated ANSI sbyte* strings,
    /// such as those nc allocates.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern uint strlen(sbyte* p0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, PreserveSig = true, SetLastError = false)]
    public unsafe static extern void delete(void* p0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, PreserveSig = true, SetLastError = false)]
    public unsafe static extern void* @new(uint p0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("User32.dll", CallingConvention = CallingConvention.StdCall, PreserveSig = true, SetLastError = false)]
    public unsafe static extern int MessageBoxA(HWND__* p0, sbyte* p1, sbyte* p2, uint p3);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("GDI32.dll", CallingConvention = CallingConvention.StdCall, PreserveSig = true, SetLastError = false)]
    public unsafe static extern int DeleteDC(HDC__* p0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("GDI32.dll", CallingConvention = CallingConvention.StdCall, PreserveSig = true, SetLastError = false)]
    public unsafe static extern int DeleteObject(void* p0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("GDI32.dll", CallingConvention = CallingConvention.StdCall, PreserveSig = true, SetLastError = false)]
    public unsafe static extern int StretchBlt(HDC__* p0, int p1, int p2, int p3, int p4, HDC__* p5, int p6, int p7, int p8, int p9, uint p10);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("GDI32.dll", CallingConvention = CallingConvention.StdCall, PreserveSig = true, SetLastError = false)]
    public unsafe static extern void* SelectObject(HDC__* p0, void* p1);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("GDI32.dll", CallingConvention = CallingConvention.StdCall, PreserveSig = true, SetLastError = false)]
    public unsafe static extern HDC__* CreateCompatibleDC(HDC__* p0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, PreserveSig = true, SetLastError = false)]
    public unsafe static extern void free(void* p0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, PreserveSig = true, SetLastError = false)]
    public unsafe static extern void* malloc(uint p0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern void __CxxUnregisterExceptionObject(void* p0, int p1);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern int __CxxRegisterExceptionObject(void* p0, void* p1);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern int __CxxQueryExceptionSize();

    [SuppressUnmanagedCodeSecurity]
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern int __CxxDetectRethrow(void* p0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("Advapi32.dll", CallingConvention = CallingConvention.StdCall, PreserveSig = true, SetLastError = false)]
    public unsafe static extern int RegQueryValueExA(HKEY__* p0, sbyte* p1, uint* p2, uint* p3, byte* p4, uint* p5);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("Advapi32.dll", CallingConvention = CallingConvention.StdCall, PreserveSig = true, SetLastError = false)]
    public unsafe static extern int RegSetValueExA(HKEY__* p0, sbyte* p1, uint p2, uint p3, byte* p4, uint p5);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("Advapi32.dll", CallingConvention = CallingConvention.StdCall, PreserveSig = true, SetLastError = false)]
    public unsafe static extern int RegCloseKey(HKEY__* p0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("Advapi32.dll", CallingConvention = CallingConvention.StdCall, PreserveSig = true, SetLastError = false)]
    public unsafe static extern int RegCreateKeyA(HKEY__* p0, sbyte* p1, HKEY__** p2);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("Advapi32.dll", CallingConvention = CallingConvention.StdCall, PreserveSig = true, SetLastError = false)]
    public unsafe static extern int RegOpenKeyA(HKEY__* p0, sbyte* p1, HKEY__** p2);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("Winspool.drv", CallingConvention = CallingConvention.StdCall, PreserveSig = true, SetLastError = false)]
    public unsafe static extern int ClosePrinter(void* p0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("Winspool.drv", CallingConvention = CallingConvention.StdCall, PreserveSig = true, SetLastError = false)]
    public unsafe static extern int OpenPrinterA(sbyte* p0, void** p1, _PRINTER_DEFAULTSA* p2);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("Winspool.drv", CallingConvention = CallingConvention.StdCall, PreserveSig = true, SetLastError = false)]
    public unsafe static extern int DocumentPropertiesA(HWND__* p0, void* p1, sbyte* p2, _devicemodeA* p3, _devicemodeA* p4, uint p5);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("GDI32.dll", CallingConvention = CallingConvention.StdCall, PreserveSig = true, SetLastError = false)]
    public unsafe static extern HDC__* CreateDCA(sbyte* p0, sbyte* p1, sbyte* p2, _devicemodeA* p3);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("GDI32.dll", CallingConvention = CallingConvention.StdCall, PreserveSig = true, SetLastError = false)]
    public unsafe static extern int StartDocA(HDC__* p0, _DOCINFOA* p1);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("GDI32.dll", CallingConvention = CallingConvention.StdCall, PreserveSig = true, SetLastError = false)]
    public unsafe static extern int StartPage(HDC__* p0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("GDI32.dll", CallingConvention = CallingConvention.StdCall, PreserveSig = true, SetLastError = false)]
    public unsafe static extern int PatBlt(HDC__* p0, int p1, int p2, int p3, int p4, uint p5);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("GDI32.dll", CallingConvention = CallingConvention.StdCall, PreserveSig = true, SetLastError = false)]
    public unsafe static extern int GetDeviceCaps(HDC__* p0, int p1);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("GDI32.dll", CallingConvention = CallingConvention.StdCall, PreserveSig = true, SetLastError = false)]
    public unsafe static extern int EndPage(HDC__* p0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("GDI32.dll", CallingConvention = CallingConvention.StdCall, PreserveSig = true, SetLastError = false)]
    public unsafe static extern int EndDoc(HDC__* p0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("GDI32.dll", CallingConvention = CallingConvention.StdCall, PreserveSig = true, SetLastError = false)]
    public unsafe static extern uint SetTextColor(HDC__* p0, uint p1);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("GDI32.dll", CallingConvention = CallingConvention.StdCall, PreserveSig = true, SetLastError = false)]
    public unsafe static extern int SetBkMode(HDC__* p0, int p1);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("GDI32.dll", CallingConvention = CallingConvention.StdCall, PreserveSig = true, SetLastError = false)]
    public unsafe static extern HBITMAP__* CreateCompatibleBitmap(HDC__* p0, int p1, int p2);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("GDI32.dll", CallingConvention = CallingConvention.StdCall, PreserveSig = true, SetLastError = false)]
    public unsafe static extern int BitBlt(HDC__* p0, int p1, int p2, int p3, int p4, HDC__* p5, int p6, int p7, uint p8);

    /// <summary>
    /// Splits a packed 32-bit colour into channels. For example, 0x80FF4020 gives A 128, R 255, G
    /// 64 and B 32. The alpha shift is done on the unsigned value, so a set top bit yields 128
    /// rather than the -128 a signed shift would give.
    /// </summary>
    public static unsafe void GetARGB(PixelFormat pm, int Color, int* A, int* R, int* G, int* B)
    {
        // For any format other than these five, none of the four outputs is written, so callers
        // must give them initial values.
        if ((((pm == PixelFormat.Format1bppIndexed) || (pm == PixelFormat.Format24bppRgb)) || ((pm == PixelFormat.Format32bppRgb) || (pm == PixelFormat.Format8bppIndexed))) || (pm == PixelFormat.Format32bppArgb))
        {
            *A = (int)(((uint)Color) >> 0x18);
            *R = (Color >> 0x10) & 0xff;
            *G = (Color >> 8) & 0xff;
            *B = Color & 0xff;
        }
    }

    /// <summary>
    /// Counts the columns from startCol to endCol, both inclusive, where the pixel in row differs
    /// from the pixel directly below it in row + 1. Both rows must lie inside the bitmap.
    /// </summary>
    public static int GetBlackCount(selmelinBitmap bmp, int row, int startCol, int endCol)
    {
        int col;
        int count = 0;
        for (col = startCol; col <= endCol; col++)
        {
            if (bmp.GetPixel(col, row) != bmp.GetPixel(col, row + 1))
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Finds the lowest and highest zero bits of c, then mirrors both so that positions count from
    /// the most significant bit. For example, c = 0xF0 has zeros in bits 0 to 3: the loop finds min
    /// 0 and max 3, and the result is min 4 and max 7.
    /// </summary>
    public static unsafe void MinMaxBit(byte c, int* min, int* max)
    {
        int bit;
        int mask = 1;
        *min = 8;
        *max = 0;
        // With no zero bit (c = 0xFF), min stays 8 and max stays 0, so the mirrored result is min
        // 7 and max -1.
        for (bit = 0; bit < 8; bit++)
        {
            if ((c & mask) == 0)
            {
                if (*min > bit)
                {
                    *min = bit;
                }
                if (*max < bit)
                {
                    *max = bit;
                }
            }
            mask *= 2;
        }
        int oldMin = *min;
        *min = 7 - *max;
        *max = 7 - oldMin;
    }

    /// <summary>
    /// Collapses a group of scan lines into one barcode result, keyed by decoded text. A result
    /// with a valid checksum beats one without; between two results of equal checksum status, the
    /// one with more counted locations wins. Returns null when arr is empty.
    /// </summary>
    public static _selmelinBarcodeInfo SelectBarcode(ArrayList arr)
    {
        _selmelinBarcodeInfo info;
        ScanLine line;
        _selmelinBarcodeInfo best;
        _selmelinBarcodeInfo candidate;
        IEnumerator enumerator;
        int j;
        int i;
        // The keys ignore case, so codes differing only in letter case share one entry, and its
        // checksum fields come from the first such line.
        Hashtable hashtable = new Hashtable(CaseInsensitiveHashCodeProvider.Default, CaseInsensitiveComparer.Default);
        Rectangle rectangle = new Rectangle();
        for (i = 0; i < arr.Count; i++)
        {
            line = (ScanLine)arr[i];
            info = (_selmelinBarcodeInfo)hashtable[line.Code];
            if (info == null)
            {
                info = new _selmelinBarcodeInfo();
                info.txtCheckSum = line.bi.txtCheckSum;
                info.nCheckSum = line.bi.nCheckSum;
                info.cCheckSumValid = line.bi.cCheckSumValid;
                info.Text = line.Code;
                info.BarcodeType = ((selmelinBarcodeInfo)line.bi).BarcodeType;
                info.RowCount = 0;
                hashtable[line.Code] = info;
            }
            // Only the line's own locations that lie inside its rOrig rectangle are copied.
            // RowCount counts exactly those copied locations.
            for (j = 0; j < line.bi.LocationCount; j++)
            {
                rectangle = line.bi.GetLocation(j);
                if (line.rOrig.Contains(rectangle))
                {
                    info.AddLocation(rectangle.Left, rectangle.Right, rectangle.Y);
                    info.RowCount++;
                }
            }
        }
        // Hashtable enumeration order is unspecified. When two candidates tie on both checksum
        // status and RowCount, the one met first stays, so the choice between them is not fixed.
        enumerator = hashtable.Values.GetEnumerator();
        best = null;
        if (enumerator.MoveNext())
        {
            do
            {
                if (best == null)
                {
                    best = (_selmelinBarcodeInfo)enumerator.Current;
                }
                else
                {
                    candidate = (_selmelinBarcodeInfo)enumerator.Current;
                    // Once best has a valid checksum, only another valid candidate with strictly
                    // more rows can replace it. An invalid best is replaced by any valid
                    // candidate, or by an invalid one with more rows.
                    if (best.cCheckSumValid != 0)
                    {
                        if ((candidate.cCheckSumValid != 0) && (candidate.RowCount > best.RowCount))
                        {
                            best = candidate;
                        }
                    }
                    else if (candidate.cCheckSumValid != 0)
                    {
                        best = candidate;
                    }
                    else if (candidate.RowCount > best.RowCount)
                    {
                        best = candidate;
                    }
                }
            }
            while (enumerator.MoveNext());
        }
        return best;
    }

    /// <summary>
    /// Reduces raw detections to one entry per barcode. It flattens every location into a ScanLine,
    /// merges adjacent matching lines, extends each line upward over rows that look alike, then
    /// picks one barcode per group of lines sharing a top row and a similar width. The returned
    /// collection merges duplicates by text and type.
    /// </summary>
    public static _selmelinBarcodeInfoCollection SelectValidBarcodes(selmelinBarcodeInfoCollection bcs, selmelinBitmap bmp)
    {
        int n;
        ScanLine merged;
        ArrayList arrBarcodeInfo;
        ScanLine next;
        ArrayList arrBarcodes;
        ScanLine first;
        selmelinBarcodeInfo info;
        ScanLine nextLine;
        _selmelinBarcodeInfoCollection infos = new _selmelinBarcodeInfoCollection();
        arrBarcodeInfo = new ArrayList();
        double changes;
        Rectangle r = new Rectangle();
        Rectangle area = new Rectangle();
        // An empty input is returned as is, cast to the internal type, so it must already be a
        // _selmelinBarcodeInfoCollection.
        if (bcs.Count == 0)
        {
            return (_selmelinBarcodeInfoCollection)bcs;
        }
        for (n = 0; n < bcs.Count; n++)
        {
            info = bcs[n];
            // One ScanLine per location, each still pointing at its source info for checksum data.
            for (int i = 0; i < info.LocationCount; i++)
            {
                r = info.GetLocation(i);
                arrBarcodeInfo.Add(new ScanLine(r, info.Text, info, info.BarcodeType));
            }
        }
        // Merging compares only neighbours in the order ScanLine's comparison produces.
        arrBarcodeInfo.Sort();
        arrBarcodes = new ArrayList();
        merged = (ScanLine)arrBarcodeInfo[0];
        for (n = 1; n < arrBarcodeInfo.Count; n++)
        {
            next = (ScanLine)arrBarcodeInfo[n];
            area = merged.r;
            // Inflate grows each side by 2, so a rectangle at 10,20 of size 100 by 1 becomes one
            // at 8,18 of size 104 by 5. The next line must lie wholly inside that area.
            area.Inflate(2, 2);
            // Consecutive lines merge when the next one lies within 2 pixels of the current one
            // and has the same code and type. rOrig follows the union so SelectBarcode keeps every
            // merged location.
            if ((area.Contains(next.r) && (string.Compare(next.Code, merged.Code) == 0)) && (((selmelinBarcodeInfo)merged.bi).BarcodeType == next.BarcodeType))
            {
                merged.r = Rectangle.Union(merged.r, next.r);
                merged.rOrig = merged.r;
            }
            else
            {
                // A mismatch closes the current run, and the next line starts a new one.
                arrBarcodes.Add(merged);
                merged = next;
            }
        }
        // The final run is never closed inside the loop, so it is added here.
        arrBarcodes.Add(merged);
        try
        {
            // Access is paired with Release in the finally block, so Release runs even if a pixel
            // read throws.
            bmp.Access();
            for (n = 0; n < arrBarcodes.Count; n++)
            {
                first = (ScanLine)arrBarcodes[n];
                // A line on the top row has no row above it to compare with, and stays.
                changes = (first.r.Y < 1) ? 1.0 : Convert.ToDouble(GetBlackCount(bmp, first.r.Y - 1, first.r.Left, first.r.Right)) / Convert.ToDouble(first.r.Width);
                // The ratio is the share of columns where rows Y-1 and Y differ. For example, 15
                // differing columns over a width of 200 gives 0.075, below 0.1, so the top moves
                // up one row. It stops at the first row pair differing in at least 10 percent of
                // columns, or when Y reaches 1.
                while ((changes < 0.1) && (first.r.Y > 1))
                {
                    first.r.Y--;
                    changes = Convert.ToDouble(GetBlackCount(bmp, first.r.Y - 1, first.r.Left, first.r.Right)) / Convert.ToDouble(first.r.Width);
                }
            }
        }
        finally
        {
            bmp.Release();
        }
        // Re-sorting is needed because the tops have moved.
        arrBarcodes.Sort();
        arrBarcodeInfo = new ArrayList();
        first = (ScanLine)arrBarcodes[0];
        arrBarcodeInfo.Add(first);
        for (n = 1; n < arrBarcodes.Count; n++)
        {
            nextLine = (ScanLine)arrBarcodes[n];
            // Lines join the current group when they share its first line's top row and their
            // width is within 10 percent of that line's width. For example, with a first width of
            // 200, a width of 215 gives 0.075 and joins, while 225 gives 0.125 and starts a new
            // group.
            if ((nextLine.r.Y == first.r.Y) && (Math.Abs(1.0 - (Convert.ToDouble(nextLine.r.Width) / Convert.ToDouble(first.r.Width))) < 0.1))
            {
                arrBarcodeInfo.Add(nextLine);
            }
            else
            {
                // Each closed group yields one barcode. infos.Add merges any that repeat an
                // earlier text and type.
                infos.Add(SelectBarcode(arrBarcodeInfo));
                arrBarcodeInfo = new ArrayList();
                arrBarcodeInfo.Add(nextLine);
                first = nextLine;
            }
        }
        // The last group is still open when the loop ends.
        infos.Add(SelectBarcode(arrBarcodeInfo));
        return infos;
    }

    /// <summary>
    /// Copies s into unmanaged memory as zero-terminated ANSI and stores the pointer in the first
    /// pointer-sized slot of b. Every call must be matched by nd on the same b, or that memory is
    /// never freed.
    /// </summary>
    [SpecialName]
    public unsafe static SC* nc(SC* b, string s)
    {
        IntPtr ptr = Marshal.StringToHGlobalAnsi(s);
        *((void**)b) = ptr.ToPointer();
        return b;
    }

    /// <summary>
    /// Frees the unmanaged string that nc stored in b. b must have come from nc, because the
    /// pointer is handed straight to FreeHGlobal.
    /// </summary>
    public unsafe static void nd(SC* b)
    {
        IntPtr ptrToStringAnsi;
        ptrToStringAnsi = new IntPtr(*((void**)b));
        Marshal.FreeHGlobal(ptrToStringAnsi);
    }

    /// <summary>
    /// Releases everything a print block holds, skipping any slot that is zero. It deselects and
    /// deletes the object at 0x2c, deletes the DCs at 0x1c and 0x20, closes the printer handle at
    /// offset 0, and frees the buffer at offset 4.
    /// </summary>
    public static unsafe void ReleasePrint(selmelinPrintInternal* b)
    {
        uint hDC;
        uint hPrinterDC;
        uint hPrinter;
        uint pDevMode;
        // GDI objects must not be deleted while selected into a DC, so the object saved at 0x30 is
        // selected back into the DC at 0x1c before the one at 0x2c is deleted.
        if (*((int*)(((IntPtr)b) + 0x2c)) != 0)
        {
            SelectObject(*((HDC__**)(((IntPtr)b) + 0x1c)), *((void**)(((IntPtr)b) + 0x30)));
            DeleteObject(*((void**)(((IntPtr)b) + 0x2c)));
        }
        // The handles are read as 32-bit values, and each is released only when its slot is
        // non-zero.
        hDC = (uint)*((int*)(((IntPtr)b) + 0x1c));
        if (hDC != 0)
        {
            DeleteDC((HDC__*)hDC);
        }
        hPrinterDC = (uint)*((int*)(((IntPtr)b) + 0x20));
        if (hPrinterDC != 0)
        {
            DeleteDC((HDC__*)hPrinterDC);
        }
        hPrinter = (uint)*((int*)b);
        if (hPrinter != 0)
        {
            ClosePrinter((void*)hPrinter);
        }
        pDevMode = *((uint*)(((IntPtr)b) + 4));
        if (pDevMode != 0)
        {
            free((void*)pDevMode);
        }
    }

    /// <summary>
    /// Begins a page on the DC at 0x1c. When the block holds an object at 0x2c, the whole printable
    /// area is first filled with WHITENESS (ROP 0xff0062).
    /// </summary>
    public static unsafe void StartPrintPage(selmelinPrintInternal* b)
    {
        if (*((int*)(((IntPtr)b) + 0x2c)) != 0)
        {
            // Device caps 8 and 10 are HORZRES and VERTRES, the printable width and height in
            // device pixels.
            int width = GetDeviceCaps(*((HDC__**)(((IntPtr)b) + 0x1c)), 8);
            int height = GetDeviceCaps(*((HDC__**)(((IntPtr)b) + 0x1c)), 10);
            PatBlt(*((HDC__**)(((IntPtr)b) + 0x1c)), 0, 0, width, height, 0xff0062);
        }
        StartPage(*((HDC__**)(((IntPtr)b) + 0x1c)));
    }

    /// <summary>
    /// Prints the bitmap at its own physical size, centred on the page. Each axis is handled on its
    /// own: an axis that is at least as large as the page is stretched to fill that page dimension,
    /// while the other axis keeps its printed size.
    /// </summary>
    public static unsafe void PrintBitmap(selmelinPrintInternal* b, selmelinBitmap bmp)
    {
        HDC__* dcCompat;
        double imageWidthInch;
        double imageHeightInch;
        double dpiY;
        double dpiX;
        int height;
        int width;
        int top;
        int left;
        double pageHeightInch;
        double pageWidthInch;
        int pageHeight;
        int pageWidth;
        IntPtr hbitmap = bmp.GetHbitmap();
        dcCompat = CreateCompatibleDC(*((HDC__**)(((IntPtr)b) + 0x1c)));
        // The returned old bitmap is kept so it can be restored before the bitmap handle is
        // deleted.
        HBITMAP__* old = (HBITMAP__*)SelectObject(dcCompat, (void*)hbitmap);
        pageWidth = GetDeviceCaps(*((HDC__**)(((IntPtr)b) + 0x1c)), 8);
        pageHeight = GetDeviceCaps(*((HDC__**)(((IntPtr)b) + 0x1c)), 10);
        // Device caps 0x58 and 90 are LOGPIXELSX and LOGPIXELSY, the device's dots per inch.
        dpiX = GetDeviceCaps(*((HDC__**)(((IntPtr)b) + 0x1c)), 0x58);
        dpiY = GetDeviceCaps(*((HDC__**)(((IntPtr)b) + 0x1c)), 90);
        pageWidthInch = pageWidth / dpiX;
        pageHeightInch = pageHeight / dpiY;
        imageHeightInch = ((double)bmp.Height) / bmp.VerticalResolution;
        imageWidthInch = ((double)bmp.Width) / bmp.HorizontalResolution;
        // For example, a page 4800 pixels wide at 600 dpi is 8 inches, and an image 1200 pixels
        // wide at 300 dpi is 4 inches. That gives left = (8 - 4) * 600 * 0.5 = 1200 and width = 4
        // * 600 = 2400.
        if (imageWidthInch < pageWidthInch)
        {
            left = (int)(((pageWidthInch - imageWidthInch) * dpiX) * 0.5);
            width = (int)(imageWidthInch * dpiX);
        }
        else
        {
            left = 0;
            width = pageWidth;
        }
        if (imageHeightInch < pageHeightInch)
        {
            top = (int)(((pageHeightInch - imageHeightInch) * dpiY) * 0.5);
            height = (int)(imageHeightInch * dpiY);
        }
        else
        {
            top = 0;
            height = pageHeight;
        }
        // SRCCOPY (0xcc0020) stretches the whole source bitmap into the computed target rectangle.
        StretchBlt(*((HDC__**)(((IntPtr)b) + 0x1c)), left, top, width, height, dcCompat, 0, 0, bmp.Width, bmp.Height, 0xcc0020);
        // The old bitmap is restored first, so the bitmap handle is no longer selected when it is
        // deleted.
        SelectObject(dcCompat, old);
        DeleteObject((void*)hbitmap);
        DeleteDC(dcCompat);
    }

    /// <summary>
    /// Snapshots the page currently drawn on the DC at 0x1c into a new selmelinBitmap. Its
    /// resolution is set from the physical size reported by the DC at 0x20.
    /// </summary>
    public static unsafe selmelinBitmap CopyPrintPage(selmelinPrintInternal* b)
    {
        // A null argument gives a memory DC compatible with the screen. The bitmap itself is
        // created compatible with the page DC, so it matches the page's format.
        HDC__* dc = CreateCompatibleDC(null);
        int w = GetDeviceCaps(*((HDC__**)(((IntPtr)b) + 0x1c)), 8);
        int h = GetDeviceCaps(*((HDC__**)(((IntPtr)b) + 0x1c)), 10);
        HBITMAP__* bmp = CreateCompatibleBitmap(*((HDC__**)(((IntPtr)b) + 0x1c)), w, h);
        HBITMAP__* old = (HBITMAP__*)SelectObject(dc, bmp);
        BitBlt(dc, 0, 0, w, h, *((HDC__**)(((IntPtr)b) + 0x1c)), 0, 0, 0xcc0020);
        // The bitmap is deselected before FromHbitmap reads it.
        SelectObject(dc, old);
        IntPtr hbitmap = new IntPtr(bmp);
        Bitmap image = Image.FromHbitmap(hbitmap);
        // HORZSIZE (4) and VERTSIZE (6) are in millimetres, and 0.0393700787 is 1/25.4, which
        // converts them to inches. For example, 4960 pixels over 210 mm (8.27 inches) gives about
        // 600 dpi.
        double resX = w / (GetDeviceCaps(*((HDC__**)(((IntPtr)b) + 0x20)), 4) * 0.03937007874015748);
        double resY = h / (GetDeviceCaps(*((HDC__**)(((IntPtr)b) + 0x20)), 6) * 0.03937007874015748);
        image.SetResolution((float)resX, (float)resY);
        // FromHbitmap copies the pixels, so the GDI bitmap and DC can be released here.
        DeleteDC(dc);
        DeleteObject(bmp);
        return new selmelinBitmap(image);
    }
}
