/*
 * Holds the 44-byte form of the license record, with the same fields and offsets as
 * ExtendedLicenseRecord up to Expiry but without IsRegistered or the token buffer. GetState and
 * SetState work through the host id text and the use count, which sits in LicenseChars at index 0
 * alongside the license text. TrialCount divides records into trial (1 to 49) and limit (50 or
 * more).
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Explicit, CharSet=CharSet.Ansi, Size=44)]
public struct LicenseRecord
{
	[FieldOffset(0)]
	[MarshalAs(UnmanagedType.ByValArray, SizeConst=8)]
	public char[] LicenseChars;
	[FieldOffset(8)]
	[MarshalAs(UnmanagedType.ByValArray, SizeConst=8)]
	public char[] HostIdChars;
	[FieldOffset(16)]
	[MarshalAs(UnmanagedType.I4)]
	public int Status;
	[FieldOffset(20)]
	[MarshalAs(UnmanagedType.I4)]
	public int TrialCount;
	[FieldOffset(24)]
	[MarshalAs(UnmanagedType.U4)]
	public uint Checksum;
	[FieldOffset(28)]
	[MarshalAs(UnmanagedType.I4)]
	public int Revision;
	[FieldOffset(32)]
	[MarshalAs(UnmanagedType.I4)]
	public int Generation;
	[FieldOffset(36)]
	[MarshalAs(UnmanagedType.I4)]
	public int Attempts;
	[FieldOffset(40)]
	[MarshalAs(UnmanagedType.I4)]
	public int Expiry;

	/// <summary>
	/// Creates fresh 8-char buffers that match the marshalled SizeConst, so the text setters and
	/// getters have arrays to work on after a reset.
	/// </summary>
	public void Reset()
	{
		this.LicenseChars = new char[8];
		this.HostIdChars = new char[8];
		this.Status = 0;
		this.TrialCount = 0;
		this.Checksum = 0U;
		this.Revision = 0;
		this.Generation = 0;
		this.Attempts = 0;
		this.Expiry = 0;
	}

	/// <summary>
	/// For example, host id "LICENCE" gives MUL whatever the use count, "license" with a count of
	/// 99 gives SUL, and "license" with a count of 0 gives Unknown.
	/// </summary>
	public LicenseKind GetState()
	{
		if (string.Compare(this.GetHostId(), "huh", true) == 0)
		{
			return LicenseKind.MUL;
		}
		if (string.Compare(this.GetHostId(), "licence", true) == 0)
		{
			return LicenseKind.MUL;
		}
		if (string.Compare(this.GetHostId(), "license", true) == 0 && this.GetUseCount() > 0 && this.GetUseCount() < 100)
		{
			return LicenseKind.SUL;
		}
		return LicenseKind.Unknown;
	}

	/// <summary>
	/// Each branch writes "hostid" as the license text. Only SUL also sets a use count, and MUL
	/// leaves Attempts untouched while the other two branches set it to 0.
	/// </summary>
	public void SetState(LicenseKind kind)
	{
		if (kind == LicenseKind.MUL)
		{
			this.SetHostId("licence");
			this.SetLicense("hostid");
			return;
		}
		if (kind == LicenseKind.SUL)
		{
			this.SetHostId("license");
			this.Attempts = 0;
			this.SetLicense("hostid");
			this.SetUseCount(1);
			return;
		}
		this.SetHostId("unknown");
		this.Attempts = 0;
		this.SetLicense("hostid");
	}

	public bool IsInTrial()
	{
		return 1 <= this.TrialCount && this.TrialCount < 50;
	}

	/// <summary>
	/// A count of 50 is where IsInTrial turns false and this turns true.
	/// </summary>
	public bool HasReachedLimit()
	{
		return this.TrialCount >= 50;
	}

	public string GetLicense()
	{
		return BufferConverter.b(this.LicenseChars);
	}

	public void SetLicense(string value)
	{
		BufferCopier.a(this.LicenseChars);
		if (string.IsNullOrEmpty(value))
		{
			return;
		}
		char[] array = value.ToCharArray();
		BufferCopier.a(this.LicenseChars, 0, array, 0, 16);
	}

	public string GetHostId()
	{
		return BufferConverter.b(this.HostIdChars);
	}

	public void SetHostId(string value)
	{
		// Null or empty input stops after this call, so HostIdChars gets no new characters.
		BufferCopier.a(this.HostIdChars);
		if (string.IsNullOrEmpty(value))
		{
			return;
		}
		char[] array = value.ToCharArray();
		BufferCopier.a(this.HostIdChars, 0, array, 0, 16);
	}

	public int GetUseCount()
	{
		return (int)BufferConverter.a(this.LicenseChars, 0);
	}

	/// <summary>
	/// Writes the count's bits into LicenseChars at index 0, the spot SetLicense also writes, which
	/// is why SetState calls this after SetLicense.
	/// </summary>
	public void SetUseCount(int count)
	{
		uint value = (uint)count;
		BufferConverter.a(this.LicenseChars, 0, value);
	}
}
