/*
 * Checks how selmelinLicense reads its trial date and licence from a registry kept as files in the
 * temporary folder named by SELMELIN_REGISTRY. Reset clears the private statics Initialized and
 * cLicense through reflection, so each test sees a first access. Dispose points the variable at
 * yet another fresh folder.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Reflection;
using selmelin.Imaging;
using Xunit;

/// <summary>
/// Each test starts on its own registry folder, with the licence as a new process finds it.
/// </summary>
public class LicenseTests : IDisposable
{
	readonly string key;

	public LicenseTests()
	{
		string folder = Draw.NewFolder();
		Environment.SetEnvironmentVariable("SELMELIN_REGISTRY", folder);
		// Each registry value is a file named after it inside this key folder, which is how Write
		// creates them.
		key = Path.Combine(folder, "HKEY_CURRENT_USER", "Software", "selmelin", "Imaging");
		Reset();
	}

	public void Dispose()
	{
		Draw.FreshRegistry();
		Reset();
	}

	static FieldInfo Field(string name)
	{
		return typeof(selmelinLicense).GetField(name, BindingFlags.NonPublic | BindingFlags.Static);
	}

	static void Reset()
	{
		Field("Initialized").SetValue(null, 0);
		Field("cLicense").SetValue(null, null);
	}

	void Write(string name, string value)
	{
		Directory.CreateDirectory(key);
		File.WriteAllText(Path.Combine(key, name), value);
	}

	static string DaysAgo(int days)
	{
		return DateTime.Today.AddDays(-days).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
	}

	static selmelinBarcodeInfoCollection ReadAPage()
	{
		selmelinBitmap page = new selmelinBitmap(300, 80, PixelFormat.Format1bppIndexed);
		page.Clear(0xFFFFFF);
		page.WriteBarcode(new Rectangle(0, 10, 300, 60), "trial", false);
		return Draw.Read(page, selmelinBarcodeType.Code128);
	}

	[Fact]
	public void StartsATrialWithoutAKey()
	{
		Assert.Equal(0, selmelinLicense.IsProduction);
		Assert.Equal(0, selmelinLicense.IsExpired);
		Assert.Equal(1, ReadAPage().Count);
		// With no key, the first access writes today's date, as yyyy-MM-dd, into InstallDate.
		Assert.Equal(DaysAgo(0), File.ReadAllText(Path.Combine(key, "InstallDate")));
	}

	[Fact]
	public void KeepsTheInstallDateOfAKeyWithoutLicence()
	{
		Write("InstallDate", DaysAgo(10));
		Assert.Equal(0, selmelinLicense.IsProduction);
		Assert.Equal(0, selmelinLicense.IsExpired);
		Assert.Null(Field("cLicense").GetValue(null));
		// An existing InstallDate is kept and not replaced with today's date.
		Assert.Equal(DaysAgo(10), File.ReadAllText(Path.Combine(key, "InstallDate")));
	}

	[Fact]
	public void ExpiresAfterThirtyDays()
	{
		Write("InstallDate", DaysAgo(31));
		// Setting License after each Write is what makes IsExpired reflect the InstallDate just
		// written.
		selmelinLicense.License = "nobody";
		Assert.Equal(1, selmelinLicense.IsExpired);
		Exception e = Assert.Throws<InvalidOperationException>(() => ReadAPage());
		Assert.Contains("trial period has expired", e.Message);
		Write("InstallDate", DaysAgo(29));
		selmelinLicense.License = "nobody";
		Assert.Equal(0, selmelinLicense.IsExpired);
		// A date that cannot be parsed counts as expired.
		Write("InstallDate", "not a date");
		selmelinLicense.License = "nobody";
		Assert.Equal(1, selmelinLicense.IsExpired);
	}

	[Fact]
	public void RefusesKeysThatDoNotVerify()
	{
		string signature = Convert.ToBase64String(new byte[256]);
		// A licence has the form name, colon, Base64 signature. Each string here is malformed or
		// does not verify, and each leaves IsProduction at 0.
		foreach (string license in new[] { "", "no separator", "Name:not base64!", ":" + signature, "Name:" + signature })
		{
			selmelinLicense.License = license;
			Assert.Equal(0, selmelinLicense.IsProduction);
		}
	}

	[Fact]
	public void ValidatesTheLicenceOfTheRegistry()
	{
		Write("License", "Name:AAAA");
		Assert.Equal(0, selmelinLicense.IsProduction);
		// A License value in the registry is loaded into cLicense, yet it does not make the
		// library production.
		Assert.Equal("Name:AAAA", Field("cLicense").GetValue(null));
	}
}
