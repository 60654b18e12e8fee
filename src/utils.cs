/*
 * Licence state is held in static fields and initialised lazily on the first IsProduction read. A
 * key that verifies against the embedded RSA public key enables production mode; otherwise a trial
 * date kept in the current user's registry decides expiry. The registry helpers lend ANSI strings
 * through Module.nc and Module.nd and call the Advapi32 imports declared in Module. The file also
 * holds 3x3 convolution kernels, per-channel gamma lookup tables, and the internal barcode info
 * and collection types that Module.SelectValidBarcodes fills and merges.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

namespace selmelin.Imaging
{
    public partial class selmelinLicense
    {
        /// <summary>
        /// cProduction and cExpired act as 0/1 flags. Initialized records whether the lazy first
        /// validation has run.
        /// </summary>
        private static int cProduction;
        private static int cExpired;
        private static DateTime cInstallDate;
        private static string cLicense;
        private static int Initialized;

        /// <summary>
        /// Setting a key validates it at once but leaves Initialized at 0. The next IsProduction
        /// read then skips the registry, because cLicense is no longer null, and validates the same
        /// key again.
        /// </summary>
        public static string License
        {
            set
            {
                cLicense = value;
                ValidateLicense();
            }
        }

        /// <summary>
        /// The first read loads a key from the registry only if none was set, validates it, and
        /// caches the result. Later reads return the cached flag.
        /// </summary>
        public static int IsProduction
        {
            get
            {
                if (Initialized == 0)
                {
                    if (cLicense == null)
                    {
                        cLicense = ReadLicenseFromRegistry();
                    }
                    ValidateLicense();
                    Initialized = 1;
                }
                return cProduction;
            }
        }

        /// <summary>
        /// Reading this also triggers the lazy validation through IsProduction. A production
        /// licence never counts as expired.
        /// </summary>
        public static int IsExpired
        {
            get
            {
                int result;
                if (IsProduction == 0)
                {
                    result = cExpired;
                }
                else
                {
                    result = 0;
                }
                return result;
            }
        }

        /// <summary>
        /// The vendor's public key. A licence key is the licensee's name, ':', then the base64
        /// RSA SHA-256 signature of that name; only the vendor's private key can make one.
        /// </summary>
        private const string PublicKey = "<RSAKeyValue><Modulus>zO9aZhoFRV6p92a0EhuHQnPmFkLL9TgfgrJ7HMfO+17ylo2Jn5Ofmx+B/q3EMCmFe6GDnYxx+rXhF6MBUBY5L+YHSAnsxDVH2GXjcuNZWL/ZlsDbdKZfVL4+8hFmAks9blxSqnWfzQYldGZXOFT1hn1b+U9IATI2Ierw+mbs2LYkeHT9jrh1upXur9QKGVB085ayGlTV6bTYDrP/JyHRhh1jkHKtlyJDbUQEJx9cbFF5coheC2jr+ctD7vOvOFYjxoGqomNQzhOreWwiuIoM0cgpgNd5kfPEtOLtWXD9mYEyiAsX3jwj/BXv2uvMsgqGJhVghHgMDMxwDvaPwbU+zw==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        /// <summary>
        /// Opened under HKEY_CURRENT_USER by both registry helpers.
        /// </summary>
        private const string RegistryKey = "Software\\selmelin\\Imaging";

        private const int TrialDays = 30;

        /// <summary>
        /// Production only for a key that verifies against PublicKey. In trial mode the install
        /// date comes from the registry, written there as today when it is missing, and the trial
        /// has expired once more than TrialDays have passed since; an unreadable date counts as
        /// expired.
        /// </summary>
        private static void ValidateLicense()
        {
            // Starting from 0 means that a key which no longer verifies drops production mode on
            // revalidation.
            cProduction = 0;
            // LastIndexOf is used, so the name part may itself contain ':'. A separator at index
            // 0, meaning an empty name, is rejected by the test that follows.
            int sep = (cLicense == null) ? -1 : cLicense.LastIndexOf(':');
            if (sep > 0)
            {
                // Only a FormatException, raised for a signature that is not valid base64, is
                // caught here; it leaves the licence in trial mode.
                try
                {
                    using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                    {
                        rsa.FromXmlString(PublicKey);
                        if (rsa.VerifyData(Encoding.UTF8.GetBytes(cLicense.Substring(0, sep)), "SHA256", Convert.FromBase64String(cLicense.Substring(sep + 1))))
                        {
                            cProduction = 1;
                        }
                    }
                }
                catch (FormatException)
                {
                }
            }
            // The trial state is computed only when no valid key was found, so cExpired keeps its
            // earlier value in production.
            if (cProduction == 0)
            {
                string installDate = ReadRegistryValue("InstallDate");
                if (installDate == null)
                {
                    // The first run with no stored date records today, so a new install starts
                    // unexpired.
                    cInstallDate = DateTime.Today;
                    WriteRegistryValue("InstallDate", cInstallDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                    cExpired = 0;
                }
                else if (DateTime.TryParseExact(installDate, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out cInstallDate))
                {
                    // The date must match yyyy-MM-dd exactly. An install 30 days ago is not
                    // expired, while one 31 days ago gives 31 > 30 and is expired.
                    cExpired = ((DateTime.Today - cInstallDate).TotalDays > TrialDays) ? 1 : 0;
                }
                else
                {
                    cExpired = 1;
                }
            }
        }

        private static string ReadLicenseFromRegistry()
        {
            return ReadRegistryValue("License");
        }

        /// <summary>
        /// A REG_SZ value of HKEY_CURRENT_USER\Software\selmelin\Imaging; null when the key or
        /// the value is missing.
        /// </summary>
        private static unsafe string ReadRegistryValue(string Name)
        {
            // Returns null when the key cannot be opened, when the value is missing, or when the
            // value is not of type 1 (REG_SZ).
            HKEY__* key = null;
            SC keyName;
            SC valueName;
            uint type = 0;
            uint size = 0;
            string result = null;
            // Both ANSI strings are freed in the finally block, including on the early return.
            Module.nc(&keyName, RegistryKey);
            Module.nc(&valueName, Name);
            try
            {
                if (Module.RegOpenKeyA(HKEY_CURRENT_USER, keyName.p, &key) != 0)
                {
                    return null;
                }
                // The first query passes a null buffer so the API fills in only the type and the
                // byte size.
                if (Module.RegQueryValueExA(key, valueName.p, null, &type, null, &size) == 0 && type == 1)
                {
                    // One extra byte guarantees a terminating zero even if the stored string lacks
                    // one.
                    byte[] data = new byte[size + 1];
                    fixed (byte* p = data)
                    {
                        if (Module.RegQueryValueExA(key, valueName.p, null, &type, p, &size) == 0)
                        {
                            // Reads up to the first zero byte and decodes it with the system's
                            // default ANSI code page.
                            result = new string((sbyte*)p);
                        }
                    }
                }
                // The key is closed only on the paths where it was opened.
                Module.RegCloseKey(key);
            }
            finally
            {
                Module.nd(&valueName);
                Module.nd(&keyName);
            }
            return result;
        }

        /// <summary>
        /// Stores Value as a REG_SZ under the licence key, creating the key if needed. A failure to
        /// create the key is ignored silently.
        /// </summary>
        private static unsafe void WriteRegistryValue(string Name, string Value)
        {
            HKEY__* key = null;
            SC keyName;
            SC valueName;
            SC data;
            Module.nc(&keyName, RegistryKey);
            Module.nc(&valueName, Name);
            Module.nc(&data, Value);
            try
            {
                if (Module.RegCreateKeyA(HKEY_CURRENT_USER, keyName.p, &key) == 0)
                {
                    // The byte count passed includes the terminating zero, hence strlen + 1.
                    Module.RegSetValueExA(key, valueName.p, 0, 1, (byte*)data.p, Module.strlen(data.p) + 1);
                    Module.RegCloseKey(key);
                }
            }
            finally
            {
                // The three strings allocated by nc are freed in reverse order.
                Module.nd(&data);
                Module.nd(&valueName);
                Module.nd(&keyName);
            }
        }

        /// <summary>
        /// The predefined handle, sign-extended as Windows defines it.
        /// </summary>
        private static unsafe HKEY__* HKEY_CURRENT_USER
        {
            get
            {
                // Cast to int, 0x80000001 becomes negative. In a 64-bit process the resulting
                // pointer is therefore 0xFFFFFFFF80000001.
                return (HKEY__*)new IntPtr(unchecked((int)0x80000001)).ToPointer();
            }
        }

        /// <summary>
        /// Only the static members are used, so no instances are created.
        /// </summary>
        private selmelinLicense()
        {
        }

        /// <summary>
        /// All flags start at 0: not production, not expired, not yet validated.
        /// </summary>
        static selmelinLicense()
        {
            cProduction = 0;
            cExpired = 0;
            Initialized = 0;
        }
    }

    internal partial class selmelinConvolutionMatrix
    {
        /// <summary>
        /// cScale and cOffset are stored for each kernel alongside its 3x3 weights.
        /// </summary>
        private double cScale;
        private double cOffset;
        private double[,] cMatrix;

        public static selmelinConvolutionMatrix CreateSmooth()
        {
            return CreateSmooth(1);
        }

        public double Scale
        {
            get
            {
                return cScale;
            }
        }

        public double Offset
        {
            get
            {
                return cOffset;
            }
        }

        /// <summary>
        /// Instances come only from the factory methods, through Create.
        /// </summary>
        private selmelinConvolutionMatrix()
        {
        }

        /// <summary>
        /// Weight of the neighbour at column x and row y of the 3x3 kernel, 1,1 being the centre.
        /// </summary>
        public double this[int x, int y]
        {
            get
            {
                return cMatrix[y, x];
            }
        }

        /// <summary>
        /// The array reference is stored as given, not copied.
        /// </summary>
        private static selmelinConvolutionMatrix Create(double[,] Matrix, double Scale, double Offset)
        {
            selmelinConvolutionMatrix m = new selmelinConvolutionMatrix();
            m.cMatrix = Matrix;
            m.cScale = Scale;
            m.cOffset = Offset;
            return m;
        }

        /// <summary>
        /// All ones with the centre weighted Weight, so Smooth(1) is the plain 3x3 mean.
        /// </summary>
        public static selmelinConvolutionMatrix CreateSmooth(int Weight)
        {
            // Scale equals the sum of the weights. For example, Weight 4 gives 8 + 4 = 12, and
            // Weight -8 would give a Scale of 0.
            return Create(new double[,] { { 1, 1, 1 }, { 1, Weight, 1 }, { 1, 1, 1 } }, Weight + 8, 0);
        }

        /// <summary>
        /// The weights sum to 16, which is the Scale.
        /// </summary>
        public static selmelinConvolutionMatrix CreateGaussianBlur()
        {
            return Create(new double[,] { { 1, 2, 1 }, { 2, 4, 2 }, { 1, 2, 1 } }, 16, 0);
        }

        public static selmelinConvolutionMatrix CreateMeanRemoval()
        {
            // The weights sum to 9 - 8 = 1.
            return Create(new double[,] { { -1, -1, -1 }, { -1, 9, -1 }, { -1, -1, -1 } }, 1, 0);
        }

        public static selmelinConvolutionMatrix CreateSharpen()
        {
            // The weights sum to 11 - 8 = 3, which is the Scale.
            return Create(new double[,] { { 0, -2, 0 }, { -2, 11, -2 }, { 0, -2, 0 } }, 3, 0);
        }

        public static selmelinConvolutionMatrix CreateEmboss()
        {
            // The weights sum to 0, so this kernel and the edge kernel below get a Scale of 1 and
            // an Offset of 127.
            return Create(new double[,] { { -1, 0, -1 }, { 0, 4, 0 }, { -1, 0, -1 } }, 1, 127);
        }

        public static selmelinConvolutionMatrix CreateEdgeDetect()
        {
            return Create(new double[,] { { 1, 1, 1 }, { 0, 0, 0 }, { -1, -1, -1 } }, 1, 127);
        }
    }

    /// <summary>
    /// Gamma lookup tables of the three colour channels. The default indexer is blue.
    /// </summary>
    internal class selmelinGammaMatrix
    {
        /// <summary>
        /// Each table has 256 entries, indexed by the input channel value.
        /// </summary>
        private byte[] cRed;
        private byte[] cGreen;
        private byte[] cBlue;

        public selmelinGammaMatrix(double red, double green, double blue)
        {
            cRed = CreateTable(red);
            cGreen = CreateTable(green);
            cBlue = CreateTable(blue);
        }

        /// <summary>
        /// For example gamma 2 maps 64 to 128 and gamma 0.5 maps 64 to 16.
        /// </summary>
        private static byte[] CreateTable(double gamma)
        {
            byte[] table = new byte[256];
            for (int i = 0; i < 256; i++)
            {
                // Adding 0.5 before truncating rounds to the nearest value, and Min keeps the
                // result at or below 255. Gamma 1 gives the identity table.
                table[i] = (byte)Math.Min(255, (int)(255.0 * Math.Pow(i / 255.0, 1.0 / gamma) + 0.5));
            }
            return table;
        }

        public byte this[byte Index]
        {
            get
            {
                return cBlue[Index];
            }
        }

        /// <summary>
        /// The green and red tables are read through these methods, since the indexer serves blue
        /// only.
        /// </summary>
        public byte get_G(byte Index)
        {
            return cGreen[Index];
        }

        public byte get_R(byte Index)
        {
            return cRed[Index];
        }
    }

    /// <summary>
    /// The mutable form of a barcode result. Module fills it, and _selmelinBarcodeInfoCollection
    /// merges instances of it by text and type.
    /// </summary>
    internal class _selmelinBarcodeInfo : selmelinBarcodeInfo
    {
        /// <summary>
        /// SelectBarcode increments this once per copied location, and the collection's Add
        /// overwrites or sums it.
        /// </summary>
        public int RowCount;
        /// <summary>
        /// Starts at 0 and is accumulated by CalcQuality in the collection.
        /// </summary>
        public int Quality;
        public string txtCheckSum;
        public int nCheckSum;
        /// <summary>
        /// Any non-zero value counts as a valid checksum in SelectBarcode.
        /// </summary>
        public int cCheckSumValid;
        public ArrayList Values;
        private ArrayList arrLocation;

        public _selmelinBarcodeInfo()
        {
            arrLocation = new ArrayList();
            Quality = 0;
        }

        public override string CheckSum
        {
            get
            {
                return txtCheckSum;
            }
        }

        public override int CheckSumValid
        {
            get
            {
                return cCheckSumValid;
            }
        }

        /// <summary>
        /// This hides the base Text. The setter is reachable only through a _selmelinBarcodeInfo
        /// reference.
        /// </summary>
        public new string Text
        {
            set
            {
                cText = value;
            }
        }

        /// <summary>
        /// This hides the base property and has no getter, so readers such as SelectBarcode cast to
        /// selmelinBarcodeInfo to read the type.
        /// </summary>
        public new selmelinBarcodeType BarcodeType
        {
            set
            {
                cBarcodeType = value;
            }
        }

        /// <summary>
        /// Stores the span from left to right on one row as a new location.
        /// </summary>
        public void AddLocation(int left, int right, int row)
        {
            AddLocation(new _selmelinBarcodeLocation(left, right, row));
        }

        public void AddLocation(_selmelinBarcodeLocation loc)
        {
            arrLocation.Add(loc);
        }

        /// <summary>
        /// Index must be below LocationCount, or the list access throws.
        /// </summary>
        public override Rectangle GetLocation(int Index)
        {
            return this[Index].r;
        }

        public override int LocationCount
        {
            get
            {
                return arrLocation.Count;
            }
        }

        /// <summary>
        /// IndexerName makes the indexer appear as Location instead of Item to other .NET
        /// languages.
        /// </summary>
        [IndexerName("Location")]
        public _selmelinBarcodeLocation this[int Index]
        {
            get
            {
                return (_selmelinBarcodeLocation)arrLocation[Index];
            }
        }
    }

    /// <summary>
    /// Keeps one entry per text and type pair, folding later duplicates into the first.
    /// </summary>
    internal class _selmelinBarcodeInfoCollection : selmelinBarcodeInfoCollection
    {
        /// <summary>
        /// bi must be a _selmelinBarcodeInfo, or the casts throw. A new key is stored with its
        /// RowCount reset to 1. A duplicate adds its own RowCount and locations to the stored
        /// entry: a first entry with 4 is stored as 1, and a duplicate with 3 then raises it to 4.
        /// </summary>
        public void Add(selmelinBarcodeInfo bi)
        {
            int i;
            _selmelinBarcodeInfo existing;
            // The key is the text followed by the type's numeric value. For example, text "123"
            // with type value 5 gives "1235".
            string key = string.Concat(bi.Text, Convert.ToString((int)bi.BarcodeType));
            if (!hash.ContainsKey(key))
            {
                arr.Add(bi);
                hash.Add(key, bi);
                ((_selmelinBarcodeInfo)bi).RowCount = 1;
            }
            else
            {
                existing = (_selmelinBarcodeInfo)hash[key];
                existing.RowCount = existing.RowCount + ((_selmelinBarcodeInfo)bi).RowCount;
                for (i = 0; i < ((_selmelinBarcodeInfo)bi).LocationCount; i++)
                {
                    _selmelinBarcodeLocation loc = ((_selmelinBarcodeInfo)bi)[i];
                    existing.AddLocation(loc);
                }
            }
        }

        /// <summary>
        /// Each entry goes through the single-item Add, so duplicates across both collections are
        /// merged.
        /// </summary>
        public void Add(_selmelinBarcodeInfoCollection col)
        {
            for (int i = 0; i < col.arr.Count; i++)
            {
                Add(col[i]);
            }
        }

        /// <summary>
        /// Scores one location of b against every location in the collection that lies within 2
        /// pixels of it: +1 for each location with the same text and -1 for each with different
        /// text. If b is itself in the collection, its own location adds 1.
        /// </summary>
        public int CalcQuality(selmelinBarcodeInfo b, int loc)
        {
            int quality = 0;
            int j;
            selmelinBarcodeInfo other;
            int i;
            Rectangle location;
            Rectangle area = b.GetLocation(loc);
            area.Inflate(2, 2);
            for (i = 0; i < Count; i++)
            {
                other = this[i];
                for (j = 0; j < other.LocationCount; j++)
                {
                    location = other.GetLocation(j);
                    // The text comparison is ordinal and case-sensitive.
                    if (area.Contains(location))
                    {
                        if (other.Text == b.Text)
                        {
                            quality = quality + 1;
                        }
                        else
                        {
                            quality = quality - 1;
                        }
                    }
                }
            }
            return quality;
        }

        /// <summary>
        /// Adds each entry's per-location scores to its Quality. Quality is not reset here, so a
        /// second call adds the scores again.
        /// </summary>
        public void CalcQuality()
        {
            selmelinBarcodeInfo info;
            int j;
            for (int i = 0; i < Count; i++)
            {
                info = this[i];
                for (j = 0; j < info.LocationCount; j++)
                {
                    ((_selmelinBarcodeInfo)info).Quality = CalcQuality(info, j) + ((_selmelinBarcodeInfo)info).Quality;
                }
            }
        }

        public _selmelinBarcodeInfoCollection()
        {
        }
    }
}
