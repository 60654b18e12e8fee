using System;
using System.Collections;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace selmelin.Imaging
{
    public partial class selmelinLicense
    {
        /// <summary>
        /// cProduction and cExpired stay 0, meaning trial and not expired, until ValidateLicense
        /// sets them.
        /// </summary>
        private static int cProduction;
        private static int cExpired;
        private static DateTime cInstallDate;
        private static string cLicense;
        private static int Initialized;

        /// <summary>
        /// Setting the licence validates it at once. Initialized is left at 0, so the first
        /// IsProduction read validates it again, but skips the registry because cLicense is no
        /// longer null.
        /// </summary>
        public static string License
        {
            set
            {
                cLicense = value;
                ValidateLicense();
            }
        }

        public static int IsProduction
        {
            get
            {
                // Lazy, one-time setup. The registry is read only when no licence was assigned
                // through License before the first read.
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
        /// Expiry only matters in trial mode. A production licence always reports 0 here, whatever
        /// cExpired holds.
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

        private selmelinLicense()
        {
        }

        /// <summary>
        /// Trial and not expired is the state before anything has been validated.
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

        private selmelinConvolutionMatrix()
        {
        }
    }

    /// <summary>
    /// A detection result that is still being built. RowCount counts the scan rows that read the
    /// same text. Quality is a score summed over neighbouring detections.
    /// </summary>
    internal class _selmelinBarcodeInfo : selmelinBarcodeInfo
    {
        public int RowCount;
        public int Quality;
        public string txtCheckSum;
        public int nCheckSum;
        public int cCheckSumValid;
        public ArrayList Values;
        private ArrayList arrLocation;

        /// <summary>
        /// Quality starts at 0 because CalcQuality adds to it rather than assigning it.
        /// </summary>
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

        public new selmelinBarcodeType BarcodeType
        {
            set
            {
                cBarcodeType = value;
            }
        }

        public void AddLocation(int left, int right, int row)
        {
            AddLocation(new _selmelinBarcodeLocation(left, right, row));
        }

        public void AddLocation(_selmelinBarcodeLocation loc)
        {
            arrLocation.Add(loc);
        }

        /// <summary>
        /// Index must be below LocationCount. The cast in the indexer throws on any other stored
        /// type.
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

        [IndexerName("Location")]
        public _selmelinBarcodeLocation this[int Index]
        {
            get
            {
                return (_selmelinBarcodeLocation)arrLocation[Index];
            }
        }
    }

    internal class _selmelinBarcodeInfoCollection : selmelinBarcodeInfoCollection
    {
        /// <summary>
        /// Merges detections that have the same text and the same barcode type. The first one seen
        /// is kept with RowCount forced to 1. Later ones add their RowCount and append their
        /// locations to it, and are not stored themselves.
        /// </summary>
        public void Add(selmelinBarcodeInfo bi)
        {
            int i;
            _selmelinBarcodeInfo existing;
            // The key is the text followed by the numeric type, for example "12345" with type 3
            // gives "123453".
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
        /// Each item goes through Add, so duplicates across the two collections are merged the same
        /// way.
        /// </summary>
        public void Add(_selmelinBarcodeInfoCollection col)
        {
            for (int i = 0; i < col.arr.Count; i++)
            {
                Add(col[i]);
            }
        }

        /// <summary>
        /// Counts detections lying inside this location grown by 2 pixels on every side. Each one
        /// with the same text adds 1 and each one with different text subtracts 1. If b is in this
        /// collection, its own location counts too.
        /// </summary>
        public int CalcQuality(selmelinBarcodeInfo b, int loc)
        {
            int quality = 0;
            int j;
            selmelinBarcodeInfo other;
            int i;
            Rectangle location;
            Rectangle area = b.GetLocation(loc);
            // For example (10,10,100,3) becomes (8,8,104,7).
            area.Inflate(2, 2);
            for (i = 0; i < Count; i++)
            {
                other = this[i];
                for (j = 0; j < other.LocationCount; j++)
                {
                    location = other.GetLocation(j);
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
        /// This adds to the existing Quality and never resets it, so a second call doubles the
        /// score.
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
