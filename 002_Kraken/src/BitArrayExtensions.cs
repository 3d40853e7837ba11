using System;
using System.Collections;

public static class BitArrayExtensions {
    /// <summary>
    /// Reads the first 32 bits as an int with bit 0 as the lowest bit; with exactly 32 bits, bit 31
    /// is the sign.
    /// </summary>
    public static int ToInt(this BitArray bitArray) {
        if (bitArray.Length > 32) {
            // More bits than fit in one int cannot be copied into the one-element buffer.
            throw new ArgumentException("Argument length shall be at most 32 bits.");
        }

        int[] array = new int[1];
        bitArray.CopyTo(array, 0);
        return array[0];
    }

}
