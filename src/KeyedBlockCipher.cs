/*
 * Reverses or applies a chained XOR cipher over the first length entries of a char buffer, with an
 * optional second XOR pass whose key is rescrambled at every index. ProcessBufferWithFlags picks
 * the pass order from flag bits, and ProcessBuffer always picks decryption alone. The static
 * constructor fills Constants through the C runtime's sqrt.
 */
using System;
using System.Runtime.InteropServices;

public class KeyedBlockCipher
{
    public static double[] Constants;

    private static PseudoRandomGenerator Generator;

    [NonSerialized]
    internal string Label;

    [DllImport("msvcrt.dll", EntryPoint = "sqrt", CallingConvention = CallingConvention.Cdecl)]
    private static extern double Sqrt(double value);

    /// <summary>
    /// Runs once before first use. If msvcrt.dll cannot be loaded, the type fails to initialise.
    /// </summary>
    static KeyedBlockCipher()
    {
        Constants = new double[]
        {
            Sqrt(2.0), Sqrt(3.0), Sqrt(5.0), Sqrt(7.0), 3.1415926535897931,
            Sqrt(11.0), Sqrt(13.0), Sqrt(17.0), Sqrt(19.0), Sqrt(23.0)
        };
        Generator = new PseudoRandomGenerator();
    }

    /// <summary>
    /// Moves fixed bit fields of the key to new positions. For example, key 1 gives 0x400 and key
    /// 0x100000 gives 1.
    /// </summary>
    private static uint ScrambleKey(uint key)
    {
        return ((key & 0xff000000u) >> 22)
            | ((key & 0x800000u) << 8)
            | (key & 0x600000u)
            | ((key & 0x100000u) >> 20)
            | ((key & 0xf0000u) >> 2)
            | ((key & 0xf000u) << 11)
            | ((key & 0xf00u) << 19)
            | ((key & 0xf0u) << 13)
            | ((key & 0xfu) << 10);
    }

    private static void ApplyScrambledKey(char[] buffer, int length, uint key)
    {
        // Only this pass checks for null. Zero length returns before any scrambling.
        if (buffer == null || length == 0)
        {
            return;
        }
        for (int index = 0; index < length; index++)
        {
            // The key is scrambled before the first index too, so even index 0 is not XORed with
            // the raw key.
            key = ScrambleKey(key);
            uint value = BufferConverter.a(buffer, index);
            value ^= key;
            BufferConverter.a(buffer, index, value);
        }
    }

    private static void DecryptChained(char[] buffer, int length, uint key)
    {
        for (int index = 0; index < length; index++)
        {
            uint original = BufferConverter.a(buffer, index);
            uint value = original ^ key;
            BufferConverter.a(buffer, index, value);
            // Chains on the value before the XOR, which undoes EncryptChained, since that chains
            // on the value after it.
            key = original;
        }
    }

    private static void EncryptChained(char[] buffer, int length, uint key)
    {
        for (int index = 0; index < length; index++)
        {
            uint value = BufferConverter.a(buffer, index);
            value ^= key;
            BufferConverter.a(buffer, index, value);
            key = value;
        }
    }

    public static void ProcessBufferWithFlags(char[] buffer, int length, uint key, int flags)
    {
        // Bit 0 chooses decryption over encryption. Bit 1 then adds the scrambled pass, using the
        // original key.
        if ((flags & 1) == 1)
        {
            DecryptChained(buffer, length, key);
        }
        else
        {
            EncryptChained(buffer, length, key);
        }
        if ((flags & 2) != 0)
        {
            ApplyScrambledKey(buffer, length, key);
        }
    }

    public static void ProcessBuffer(char[] buffer, int length, uint key)
    {
        ProcessBufferWithFlags(buffer, length, key, 1);
    }
}
