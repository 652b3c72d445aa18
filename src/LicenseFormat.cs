/*
 * Converts license records and expiry data to and from key text. A record is packed into a char
 * buffer that holds one byte per char, and BufferConverter writes each 32-bit field into a
 * four-char slot, low byte first. LicenseCipher then passes the whole buffer to KeyedBlockCipher
 * and writes each char as two upper-case hexadecimal digits. Reading checks the hex text, turns it
 * back into bytes, passes them to KeyedBlockCipher.ProcessBuffer under the caller's key and
 * unpacks them slot by slot. Copies and reads are clamped to the buffer, so a short buffer leaves
 * the fields it lacks at zero.
 */
using System;
using System.Collections.Generic;
using System.Text;

public enum LicenseKind
{
    Unknown,
    SUL,
    MUL
}

public static class LicenseTypeFormatter
{
    public static string Format(LicenseKind kind)
    {
        // The default case covers Unknown and any value outside the three names.
        switch (kind)
        {
            case LicenseKind.SUL:
                return "SUL";
            case LicenseKind.MUL:
                return "MUL";
            default:
                return "Unknown";
        }
    }
}

/// <summary>
/// Start and end time codes of a license, and the port it was entered for. An end of 0 means none.
/// </summary>
public struct ExpiryInfo
{
    public uint a;
    public uint b;
    public uint c;
}

/// <summary>
/// One database entry: the license, its dates, and its quantity.
/// </summary>
public struct LicenseRecord2
{
    public ExtendedLicenseRecord a;
    public ExpiryInfo b;
    public int c;
}

/// <summary>
/// Only constructed by KeyedBlockCipher; nothing draws from it.
/// </summary>
public class PseudoRandomGenerator
{
}

/// <summary>
/// A char buffer holds one byte a char, so a 32-bit slot is four chars, low byte first.
/// </summary>
public static class BufferConverter
{
    private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public static uint a(char[] buffer, int slot)
    {
        uint value = 0u;
        // Reading stops at the end of the buffer, so a slot that is partly missing keeps only the
        // bytes present. For example, slot 1 of a 6-char buffer reads chars 4 and 5 as its two low
        // bytes, and a null buffer gives 0.
        for (int index = 0; buffer != null && index < 4 && slot * 4 + index < buffer.Length; index++)
        {
            // Masking with 0xFF keeps only the low byte of each char, so a char above 255 cannot
            // spill into the next byte.
            value |= (uint)(buffer[slot * 4 + index] & 0xFF) << (8 * index);
        }
        return value;
    }

    public static void a(char[] buffer, int slot, uint value)
    {
        for (int index = 0; buffer != null && index < 4 && slot * 4 + index < buffer.Length; index++)
        {
            // Writes past the end of the buffer are skipped without error, and the value's upper
            // bytes are lost there.
            buffer[slot * 4 + index] = (char)((value >> (8 * index)) & 0xFF);
        }
    }

    public static string b(char[] buffer)
    {
        if (buffer == null)
        {
            return "";
        }
        // The first '\0' ends the text, so an 8-char field holding a shorter id returns just the
        // id.
        int end = Array.IndexOf(buffer, '\0');
        return new string(buffer, 0, end < 0 ? buffer.Length : end);
    }

    /// <summary>
    /// A time code is the seconds since 1970 (UTC), the scale of TimeFormatter.CurrentUnixTime.
    /// </summary>
    public static DateTime a(uint code)
    {
        // A code of 86400 gives the moment one day after the epoch, shown in local time.
        return Epoch.AddSeconds(code).ToLocalTime();
    }

    public static uint a(DateTime date)
    {
        // Fractional seconds are truncated by the cast.
        return (uint)(date.ToUniversalTime() - Epoch).TotalSeconds;
    }
}

public static class BufferCopier
{
    public static void a(char[] buffer)
    {
        if (buffer != null)
        {
            Array.Clear(buffer, 0, buffer.Length);
        }
    }

    /// <summary>
    /// Copies as much of count as fits in both buffers.
    /// </summary>
    public static void a(char[] target, int targetIndex, char[] source, int sourceIndex, int count)
    {
        if (target == null || source == null)
        {
            return;
        }
        // The count is clamped to both remaining lengths. For example, copying 8 chars from a
        // 4-char source into an 8-char target at index 0 copies 4.
        count = Math.Min(count, Math.Min(target.Length - targetIndex, source.Length - sourceIndex));
        if (count > 0)
        {
            Array.Copy(source, sourceIndex, target, targetIndex, count);
        }
    }
}

/// <summary>
/// The key format: a record packed at its stored offsets (ExtendedLicenseRecord), chained with
/// KeyedBlockCipher under a key, and written as upper-case hexadecimal text.
/// </summary>
public static class LicenseCipher
{
    public const string Digits = "0123456789ABCDEF";

    public static char[] a(ExtendedLicenseRecord record, bool extended)
    {
        // The extended layout is 15 slots: chars 0-7 hold the license, 8-15 the host id, slots
        // 4-10 (chars 16-43) the numeric fields, slot 11 (chars 44-47) the registered flag and
        // chars 48-59 the token. The short layout stops after slot 10.
        char[] packed = new char[extended ? 60 : 44];
        BufferCopier.a(packed, 0, record.LicenseChars, 0, 8);
        BufferCopier.a(packed, 8, record.HostIdChars, 0, 8);
        BufferConverter.a(packed, 4, (uint)record.Status);
        BufferConverter.a(packed, 5, (uint)record.TrialCount);
        BufferConverter.a(packed, 6, record.Checksum);
        BufferConverter.a(packed, 7, (uint)record.Revision);
        BufferConverter.a(packed, 8, (uint)record.Generation);
        BufferConverter.a(packed, 9, (uint)record.Attempts);
        BufferConverter.a(packed, 10, (uint)record.Expiry);
        if (extended)
        {
            BufferConverter.a(packed, 11, record.IsRegistered ? 1u : 0u);
            BufferCopier.a(packed, 48, record.TokenChars, 0, 12);
        }
        return packed;
    }

    /// <summary>
    /// A short or empty buffer leaves the missing fields at zero.
    /// </summary>
    public static ExtendedLicenseRecord a(char[] packed, bool extended)
    {
        ExtendedLicenseRecord record = default(ExtendedLicenseRecord);
        record.LicenseChars = new char[8];
        record.HostIdChars = new char[8];
        record.TokenChars = new char[12];
        BufferCopier.a(record.LicenseChars, 0, packed, 0, 8);
        BufferCopier.a(record.HostIdChars, 0, packed, 8, 8);
        record.Status = (int)BufferConverter.a(packed, 4);
        record.TrialCount = (int)BufferConverter.a(packed, 5);
        record.Checksum = BufferConverter.a(packed, 6);
        record.Revision = (int)BufferConverter.a(packed, 7);
        record.Generation = (int)BufferConverter.a(packed, 8);
        record.Attempts = (int)BufferConverter.a(packed, 9);
        record.Expiry = (int)BufferConverter.a(packed, 10);
        if (extended)
        {
            record.IsRegistered = BufferConverter.a(packed, 11) != 0u;
            BufferCopier.a(record.TokenChars, 0, packed, 48, 12);
        }
        return record;
    }

    public static char[] a(char[] packed, uint key)
    {
        // The cipher works in place, so it runs on a clone to leave the caller's packed buffer
        // unchanged.
        char[] buffer = (char[])packed.Clone();
        // The slot count is the length divided by 4, so a 60-char buffer passes 15.
        KeyedBlockCipher.ProcessBufferWithFlags(buffer, buffer.Length / 4, key, 0);
        StringBuilder text = new StringBuilder();
        foreach (char value in buffer)
        {
            // The high nibble is written first, so a char of 0x3A becomes "3A" and each char
            // yields two digits.
            text.Append(Digits[(value >> 4) & 0xF]).Append(Digits[value & 0xF]);
        }
        return text.ToString().ToCharArray();
    }

    /// <summary>
    /// Text that is not whole slots of hexadecimal digits gives an empty buffer.
    /// </summary>
    public static char[] b(string text, uint key)
    {
        text = (text ?? "").Trim().ToUpperInvariant();
        // Only whole four-byte slots are accepted, so the length must be a multiple of 8 digits;
        // 120 digits give a 60-char buffer. Upper-casing first lets lower-case digits pass.
        if (text.Length % 8 != 0)
        {
            return new char[0];
        }
        char[] buffer = new char[text.Length / 2];
        for (int index = 0; index < buffer.Length; index++)
        {
            int high = Digits.IndexOf(text[2 * index]);
            int low = Digits.IndexOf(text[2 * index + 1]);
            if (high < 0 || low < 0)
            {
                return new char[0];
            }
            buffer[index] = (char)(high * 16 + low);
        }
        // ProcessBuffer runs under the same key the caller used to write the text.
        KeyedBlockCipher.ProcessBuffer(buffer, buffer.Length / 4, key);
        return buffer;
    }

    public static char[] a(ExpiryInfo expiry, uint key)
    {
        // Three slots hold start, end and port in that order, giving 24 hex digits of key text.
        char[] packed = new char[12];
        BufferConverter.a(packed, 0, expiry.a);
        BufferConverter.a(packed, 1, expiry.b);
        BufferConverter.a(packed, 2, expiry.c);
        return a(packed, key);
    }

    public static ExpiryInfo a(string text, uint key)
    {
        // Text that fails to decode gives an empty buffer, so all three fields read as 0.
        char[] packed = b(text, key);
        ExpiryInfo expiry = new ExpiryInfo();
        expiry.a = BufferConverter.a(packed, 0);
        expiry.b = BufferConverter.a(packed, 1);
        expiry.c = BufferConverter.a(packed, 2);
        return expiry;
    }
}

public static class LicenseLineUtil
{
    public static bool IsNullOrEmpty(string[] lines)
    {
        return lines == null || lines.Length == 0;
    }

    /// <summary>
    /// Drops null and blank entries.
    /// </summary>
    public static string[] WithoutBlankLines(string[] lines)
    {
        List<string> kept = new List<string>();
        // A null array is treated as having no lines.
        foreach (string line in lines ?? new string[0])
        {
            if (!string.IsNullOrEmpty(line) && line.Trim().Length > 0)
            {
                kept.Add(line);
            }
        }
        return kept.ToArray();
    }

    public static string[] SplitLines(string text)
    {
        // Dropping '\r' before splitting on '\n' makes CRLF and LF text split the same way. A
        // trailing newline leaves a final empty entry, which WithoutBlankLines later drops.
        return (text ?? "").Replace("\r", "").Split('\n');
    }

    public static string Concat(string[] lines)
    {
        return string.Concat(lines);
    }

    public static string Join(string separator, string[] lines)
    {
        return string.Join(separator, lines);
    }

    public static int Count(string[] lines)
    {
        return lines == null ? 0 : lines.Length;
    }

    public static bool Contains(string[] lines, string value)
    {
        return lines != null && Array.IndexOf(lines, value) >= 0;
    }
}
