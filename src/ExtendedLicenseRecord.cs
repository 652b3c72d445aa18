/*
 * Holds a 60-byte, fixed-layout license record for marshalling, with text kept in char buffers and
 * counters kept as 4-byte integers. SetState writes a host id and a license text, plus a use count
 * for SUL, and GetState later compares the host id without regard to case to choose a LicenseKind.
 * The license text and the use count share LicenseChars from index 0, so writing one changes what
 * the other reads. TrialCount alone drives IsInTrial and HasReachedLimit, which split at 50.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Explicit, CharSet=CharSet.Ansi, Size=60)]
public struct ExtendedLicenseRecord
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
	/// Marshalled as a 4-byte integer, so the 12 token chars at offset 48 end exactly at the
	/// declared 60-byte size.
	/// </summary>
	[FieldOffset(44)]
	[MarshalAs(UnmanagedType.I4)]
	public bool IsRegistered;
	[FieldOffset(48)]
	[MarshalAs(UnmanagedType.ByValArray, SizeConst=12)]
	public char[] TokenChars;

	public void Reset()
	{
		this.LicenseChars = null;
		this.HostIdChars = null;
		this.Status = 0;
		this.TrialCount = 0;
		this.Checksum = 0U;
		this.Revision = 0;
		this.Generation = 0;
		this.Attempts = 0;
		this.Expiry = 0;
		this.IsRegistered = false;
		this.TokenChars = null;
	}

	/// <summary>
	/// Case is ignored, and the use count only matters for "license": a count of 5 gives SUL, while
	/// 0 or 100 gives Unknown.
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

	public void SetState(LicenseKind kind)
	{
		if (kind == LicenseKind.MUL)
		{
			this.SetHostId("licence");
			this.SetLicense("hostid");
			return;
		}
		// SetUseCount runs after SetLicense because both write into LicenseChars at index 0, and a
		// count of 1 falls inside GetState's 1 to 99 range for SUL.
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

	/// <summary>
	/// A count of 1 to 49 is in trial, 50 or more is the limit, and 0 or a negative count is
	/// neither.
	/// </summary>
	public bool IsInTrial()
	{
		return 1 <= this.TrialCount && this.TrialCount < 50;
	}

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
		// Null or empty input returns after the first BufferCopier.a call, so no characters are
		// copied.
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
		BufferCopier.a(this.HostIdChars);
		if (string.IsNullOrEmpty(value))
		{
			return;
		}
		char[] array = value.ToCharArray();
		BufferCopier.a(this.HostIdChars, 0, array, 0, 16);
	}

	public string GetToken()
	{
		return BufferConverter.b(this.TokenChars);
	}

	public void SetToken(string value)
	{
		BufferCopier.a(this.TokenChars);
		if (string.IsNullOrEmpty(value))
		{
			return;
		}
		char[] array = value.ToCharArray();
		BufferCopier.a(this.TokenChars, 0, array, 0, 16);
	}

	/// <summary>
	/// Reads LicenseChars, the same buffer GetLicense reads, starting at index 0.
	/// </summary>
	public int GetUseCount()
	{
		return (int)BufferConverter.a(this.LicenseChars, 0);
	}

	public void SetUseCount(int count)
	{
		// The cast keeps the bits, so a count of -1 is passed on as 4294967295.
		uint value = (uint)count;
		BufferConverter.a(this.LicenseChars, 0, value);
	}
}
