public static partial class InputValidator
{
	/// <summary>
	/// Checks the value alone, without a licence file to compare against.
	/// </summary>
	public static bool IsValid(string value)
	{
		// The null cast selects the LicenseFile overload of Validate.
		return Validate(false, value, (LicenseFile)null);
	}
}
