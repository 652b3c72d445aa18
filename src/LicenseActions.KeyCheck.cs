public static partial class LicenseActions
{
	/// <summary>
	/// Checks the value alone, without a licence file to compare against.
	/// </summary>
	public static bool IsValid(string value)
	{
		// The null cast selects the LicenseFile overload of Validate.
		return Validate(false, value, (LicenseFile)null);
	}

	/// <summary>
	/// One license key line is valid when it decodes to a license of a known kind and, with a
	/// License.txt given, is for that file's lock. log says whether the reasons are written.
	/// </summary>
	public static bool Validate(bool log, string value, LicenseFile licenseFile)
	{
		ExtendedLicenseRecord licence = LicenseCipher.a(LicenseCipher.b(value, 319048765u), true);
		if (licence.GetState() == LicenseKind.Unknown)
		{
			if (log)
				WriteDetail(null, "License is not a valid license key.");
			return false;
		}
		if (licenseFile != null && licence.Expiry != licenseFile.LockNumber())
		{
			if (log)
				WriteDetail(null, "License is invalid for this system [2].");
			return false;
		}
		return true;
	}
}
