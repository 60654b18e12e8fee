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
    /// Only the listed formats are split. For any other format the four outputs are left untouched.
    /// The unsigned shift keeps alpha in the range 0..255.
    /// </summary>
    public static unsafe void GetARGB(PixelFormat pm, int Color, int* A, int* R, int* G, int* B)
    {
        if ((((pm == PixelFormat.Format1bppIndexed) || (pm == PixelFormat.Format24bppRgb)) || ((pm == PixelFormat.Format32bppRgb) || (pm == PixelFormat.Format8bppIndexed))) || (pm == PixelFormat.Format32bppArgb))
        {
            *A = (int)(((uint)Color) >> 0x18);
            *R = (Color >> 0x10) & 0xff;
            *G = (Color >> 8) & 0xff;
            *B = Color & 0xff;
        }
    }

    /// <summary>
    /// Counts the columns in startCol..endCol, both ends included, where the pixel differs from the
    /// one directly below it. It reads row+1, so that row must exist.
    /// </summary>
    public static int GetBlackCount(selmelinBitmap bmp, int row, int startCol, int endCol)
    {
        int num;
        int num2 = 0;
        for (num = startCol; num <= endCol; num++)
        {
            if (bmp.GetPixel(num, row) != bmp.GetPixel(num, row + 1))
            {
                num2++;
            }
        }
        return num2;
    }

    /// <summary>
    /// Finds the lowest and highest 0 bits, then mirrors both so that bit 7 becomes position 0. For
    /// example 0xF0 has 0 bits 0..3, which gives min 4 and max 7. With no 0 bits (0xFF) the result
    /// is min 7, max -1.
    /// </summary>
    public static unsafe void MinMaxBit(byte c, int* min, int* max)
    {
        int num2;
        int num = 1;
        *min = 8;
        *max = 0;
        for (num2 = 0; num2 < 8; num2++)
        {
            if ((c & num) == 0)
            {
                if (*min > num2)
                {
                    *min = num2;
                }
                if (*max < num2)
                {
                    *max = num2;
                }
            }
            num *= 2;
        }
        int num3 = *min;
        *min = 7 - *max;
        *max = 7 - num3;
    }

    /// <summary>
    /// Groups scan lines by code, ignoring case, and counts only the locations that fall inside
    /// each line's rOrig. It returns null for an empty list.
    /// </summary>
    public static _selmelinBarcodeInfo SelectBarcode(ArrayList arr)
    {
        _selmelinBarcodeInfo info;
        ScanLine line;
        _selmelinBarcodeInfo info2;
        _selmelinBarcodeInfo info3;
        IEnumerator enumerator;
        int num;
        int num2;
        Hashtable hashtable = new Hashtable(CaseInsensitiveHashCodeProvider.Default, CaseInsensitiveComparer.Default);
        Rectangle rectangle = new Rectangle();
        for (num2 = 0; num2 < arr.Count; num2++)
        {
            line = (ScanLine)arr[num2];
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
            for (num = 0; num < line.bi.LocationCount; num++)
            {
                rectangle = line.bi.GetLocation(num);
                if (line.rOrig.Contains(rectangle))
                {
                    info.AddLocation(rectangle.Left, rectangle.Right, rectangle.Y);
                    info.RowCount++;
                }
            }
        }
        // Preference order: a valid checksum first, then more rows. On a tie the first value
        // enumerated wins, and Hashtable order is not defined.
        enumerator = hashtable.Values.GetEnumerator();
        info2 = null;
        if (enumerator.MoveNext())
        {
            do
            {
                if (info2 == null)
                {
                    info2 = (_selmelinBarcodeInfo)enumerator.Current;
                }
                else
                {
                    info3 = (_selmelinBarcodeInfo)enumerator.Current;
                    if (info2.cCheckSumValid != 0)
                    {
                        if ((info3.cCheckSumValid != 0) && (info3.RowCount > info2.RowCount))
                        {
                            info2 = info3;
                        }
                    }
                    else if (info3.cCheckSumValid != 0)
                    {
                        info2 = info3;
                    }
                    else if (info3.RowCount > info2.RowCount)
                    {
                        info2 = info3;
                    }
                }
            }
            while (enumerator.MoveNext());
        }
        return info2;
    }

    /// <summary>
    /// Steps: flatten every location into a scan line, sort, merge neighbours, walk each merged
    /// line upward, sort again, group by row and width, then pick one result per group.
    /// </summary>
    public static _selmelinBarcodeInfoCollection SelectValidBarcodes(selmelinBarcodeInfoCollection bcs, selmelinBitmap bmp)
    {
        int num;
        ScanLine line;
        ArrayList arrBarcodeInfo;
        ScanLine line2;
        ArrayList arrBarcodes;
        ScanLine line3;
        selmelinBarcodeInfo info;
        ScanLine line4;
        _selmelinBarcodeInfoCollection infos = new _selmelinBarcodeInfoCollection();
        arrBarcodeInfo = new ArrayList();
        double num2;
        Rectangle r = new Rectangle();
        Rectangle rectangle3 = new Rectangle();
        // An empty input is returned as is, cast to the internal type, so it must already be a
        // _selmelinBarcodeInfoCollection.
        if (bcs.Count == 0)
        {
            return (_selmelinBarcodeInfoCollection)bcs;
        }
        for (num = 0; num < bcs.Count; num++)
        {
            info = bcs[num];
            for (int i = 0; i < info.LocationCount; i++)
            {
                r = info.GetLocation(i);
                arrBarcodeInfo.Add(new ScanLine(r, info.Text, info, info.BarcodeType));
            }
        }
        arrBarcodeInfo.Sort();
        arrBarcodes = new ArrayList();
        line = (ScanLine)arrBarcodeInfo[0];
        for (num = 1; num < arrBarcodeInfo.Count; num++)
        {
            line2 = (ScanLine)arrBarcodeInfo[num];
            rectangle3 = line.r;
            rectangle3.Inflate(2, 2);
            // Consecutive lines merge when the next one lies within 2 pixels of the current one
            // and has the same code and type. rOrig follows the union so SelectBarcode keeps every
            // merged location.
            if ((rectangle3.Contains(line2.r) && (string.Compare(line2.Code, line.Code) == 0)) && (((selmelinBarcodeInfo)line.bi).BarcodeType == line2.BarcodeType))
            {
                line.r = Rectangle.Union(line.r, line2.r);
                line.rOrig = line.r;
            }
            else
            {
                arrBarcodes.Add(line);
                line = line2;
            }
        }
        // The last open line would otherwise be dropped.
        arrBarcodes.Add(line);
        try
        {
            // Release runs in finally so the bitmap is freed even if a pixel read throws.
            bmp.Access();
            for (num = 0; num < arrBarcodes.Count; num++)
            {
                line3 = (ScanLine)arrBarcodes[num];
                // A line on the top row has no row above it to compare with, and stays.
                num2 = (line3.r.Y < 1) ? 1.0 : Convert.ToDouble(GetBlackCount(bmp, line3.r.Y - 1, line3.r.Left, line3.r.Right)) / Convert.ToDouble(line3.r.Width);
                // Moves the top edge up while fewer than 10 % of the columns change against the
                // row below. For example, a width of 200 needs 20 changes to stop. Y never goes
                // below 1, so row Y-1 stays valid.
                while ((num2 < 0.1) && (line3.r.Y > 1))
                {
                    line3.r.Y--;
                    num2 = Convert.ToDouble(GetBlackCount(bmp, line3.r.Y - 1, line3.r.Left, line3.r.Right)) / Convert.ToDouble(line3.r.Width);
                }
            }
        }
        finally
        {
            bmp.Release();
        }
        arrBarcodes.Sort();
        arrBarcodeInfo = new ArrayList();
        line3 = (ScanLine)arrBarcodes[0];
        arrBarcodeInfo.Add(line3);
        for (num = 1; num < arrBarcodes.Count; num++)
        {
            line4 = (ScanLine)arrBarcodes[num];
            // Lines are grouped when their tops match and their widths differ by less than 10 %.
            // For example 185 against 200 gives 0.075 and joins the group, while 175 gives 0.125
            // and starts a new one.
            if ((line4.r.Y == line3.r.Y) && (Math.Abs(1.0 - (Convert.ToDouble(line4.r.Width) / Convert.ToDouble(line3.r.Width))) < 0.1))
            {
                arrBarcodeInfo.Add(line4);
            }
            else
            {
                infos.Add(SelectBarcode(arrBarcodeInfo));
                arrBarcodeInfo = new ArrayList();
                arrBarcodeInfo.Add(line4);
                line3 = line4;
            }
        }
        // The final group is flushed. Each group is non-empty, so SelectBarcode never returns null
        // here.
        infos.Add(SelectBarcode(arrBarcodeInfo));
        return infos;
    }

    /// <summary>
    /// Stores an unmanaged ANSI copy of s in the first pointer slot of b. It must be freed with nd.
    /// </summary>
    [SpecialName]
    public unsafe static SC* nc(SC* b, string s)
    {
        IntPtr ptr = Marshal.StringToHGlobalAnsi(s);
        *((void**)b) = ptr.ToPointer();
        return b;
    }

    public unsafe static void nd(SC* b)
    {
        IntPtr ptrToStringAnsi;
        ptrToStringAnsi = new IntPtr(*((void**)b));
        Marshal.FreeHGlobal(ptrToStringAnsi);
    }

    /// <summary>
    /// Releases in dependency order. The object at 0x30 is selected back before the object at 0x2c
    /// is deleted, then both DCs are deleted, then the printer is closed, and finally the block at
    /// offset 4 is released with free. Zero handles are skipped.
    /// </summary>
    public static unsafe void ReleasePrint(selmelinPrintInternal* b)
    {
        uint num;
        uint num2;
        uint num3;
        uint num4;
        if (*((int*)(((IntPtr)b) + 0x2c)) != 0)
        {
            SelectObject(*((HDC__**)(((IntPtr)b) + 0x1c)), *((void**)(((IntPtr)b) + 0x30)));
            DeleteObject(*((void**)(((IntPtr)b) + 0x2c)));
        }
        num = (uint)*((int*)(((IntPtr)b) + 0x1c));
        if (num != 0)
        {
            DeleteDC((HDC__*)num);
        }
        num2 = (uint)*((int*)(((IntPtr)b) + 0x20));
        if (num2 != 0)
        {
            DeleteDC((HDC__*)num2);
        }
        num3 = (uint)*((int*)b);
        if (num3 != 0)
        {
            ClosePrinter((void*)num3);
        }
        num4 = *((uint*)(((IntPtr)b) + 4));
        if (num4 != 0)
        {
            free((void*)num4);
        }
    }

    /// <summary>
    /// When the slot at 0x2c is set, the whole printable area of the DC at 0x1c is filled with the
    /// WHITENESS raster operation before the page is started.
    /// </summary>
    public static unsafe void StartPrintPage(selmelinPrintInternal* b)
    {
        if (*((int*)(((IntPtr)b) + 0x2c)) != 0)
        {
            int width = GetDeviceCaps(*((HDC__**)(((IntPtr)b) + 0x1c)), 8);
            int height = GetDeviceCaps(*((HDC__**)(((IntPtr)b) + 0x1c)), 10);
            PatBlt(*((HDC__**)(((IntPtr)b) + 0x1c)), 0, 0, width, height, 0xff0062);
        }
        StartPage(*((HDC__**)(((IntPtr)b) + 0x1c)));
    }

    /// <summary>
    /// Fits the image on the page at its own physical size. On each axis, if it is smaller than the
    /// printable area it is centred; otherwise it is stretched to the full extent. Device caps 8,
    /// 10, 0x58 and 90 are HORZRES, VERTRES, LOGPIXELSX and LOGPIXELSY.
    /// </summary>
    public static unsafe void PrintBitmap(selmelinPrintInternal* b, selmelinBitmap bmp)
    {
        HDC__* dcCompat;
        double num;
        double num2;
        double num3;
        double num4;
        int num5;
        int num6;
        int num7;
        int num8;
        double num9;
        double num10;
        int num11;
        int num12;
        IntPtr hbitmap = bmp.GetHbitmap();
        dcCompat = CreateCompatibleDC(*((HDC__**)(((IntPtr)b) + 0x1c)));
        HBITMAP__* old = (HBITMAP__*)SelectObject(dcCompat, (void*)hbitmap);
        num12 = GetDeviceCaps(*((HDC__**)(((IntPtr)b) + 0x1c)), 8);
        num11 = GetDeviceCaps(*((HDC__**)(((IntPtr)b) + 0x1c)), 10);
        num4 = GetDeviceCaps(*((HDC__**)(((IntPtr)b) + 0x1c)), 0x58);
        num3 = GetDeviceCaps(*((HDC__**)(((IntPtr)b) + 0x1c)), 90);
        num10 = num12 / num4;
        num9 = num11 / num3;
        num2 = ((double)bmp.Height) / bmp.VerticalResolution;
        num = ((double)bmp.Width) / bmp.HorizontalResolution;
        // For example, a 4800 px page at 600 dpi is 8 in wide. A 1200 px image at 200 dpi is 6 in
        // wide, so it is offset by (8-6)*600*0.5 = 600 px and drawn 3600 px wide.
        if (num < num10)
        {
            num8 = (int)(((num10 - num) * num4) * 0.5);
            num6 = (int)(num * num4);
        }
        else
        {
            num8 = 0;
            num6 = num12;
        }
        if (num2 < num9)
        {
            num7 = (int)(((num9 - num2) * num3) * 0.5);
            num5 = (int)(num2 * num3);
        }
        else
        {
            num7 = 0;
            num5 = num11;
        }
        // 0xcc0020 is SRCCOPY.
        StretchBlt(*((HDC__**)(((IntPtr)b) + 0x1c)), num8, num7, num6, num5, dcCompat, 0, 0, bmp.Width, bmp.Height, 0xcc0020);
        // The original bitmap is selected back before the GDI copy of bmp and the DC are deleted.
        SelectObject(dcCompat, old);
        DeleteObject((void*)hbitmap);
        DeleteDC(dcCompat);
    }

    /// <summary>
    /// Copies the printable area of the DC at 0x1c into a new bitmap. Its resolution comes from the
    /// pixel size divided by the physical size in millimetres (HORZSIZE and VERTSIZE, caps 4 and 6)
    /// of the DC at 0x20.
    /// </summary>
    public static unsafe selmelinBitmap CopyPrintPage(selmelinPrintInternal* b)
    {
        HDC__* dc = CreateCompatibleDC(null);
        int w = GetDeviceCaps(*((HDC__**)(((IntPtr)b) + 0x1c)), 8);
        int h = GetDeviceCaps(*((HDC__**)(((IntPtr)b) + 0x1c)), 10);
        HBITMAP__* bmp = CreateCompatibleBitmap(*((HDC__**)(((IntPtr)b) + 0x1c)), w, h);
        HBITMAP__* old = (HBITMAP__*)SelectObject(dc, bmp);
        BitBlt(dc, 0, 0, w, h, *((HDC__**)(((IntPtr)b) + 0x1c)), 0, 0, 0xcc0020);
        SelectObject(dc, old);
        IntPtr hbitmap = new IntPtr(bmp);
        Bitmap image2 = Image.FromHbitmap(hbitmap);
        // 0.03937... converts millimetres to inches. For example, 4800 px over 203 mm (7.99 in)
        // gives about 600 dpi.
        double resX = w / (GetDeviceCaps(*((HDC__**)(((IntPtr)b) + 0x20)), 4) * 0.03937007874015748);
        double resY = h / (GetDeviceCaps(*((HDC__**)(((IntPtr)b) + 0x20)), 6) * 0.03937007874015748);
        image2.SetResolution((float)resX, (float)resY);
        // Image.FromHbitmap makes its own copy, so the GDI bitmap can be deleted afterwards.
        DeleteDC(dc);
        DeleteObject(bmp);
        return new selmelinBitmap(image2);
    }
}
