/// <summary>
/// Computes the reflected CRC-32 with polynomial 0xEDB88320, an all-ones starting value and a final
/// inversion, using slicing-by-16 tables. The bytes "123456789" give 0xCBF43926, and empty input
/// gives 0. The static constructor fills sixteen 256-entry tables once. Append takes 16 bytes per
/// step through those tables and finishes any remainder one byte at a time with the first table.
/// </summary>
public static class Crc32
{
    private const uint Poly= 0xEDB88320;
    /// <summary>
    /// Sixteen tables of 256 entries laid end to end; table n starts at index n * 256.
    /// </summary>
    private static readonly uint[] _table = new uint[4096];

    static Crc32()
    {
        for (uint slice = 0; slice < 256; slice++)
        {
            uint crc = slice;

            // Each pass applies eight more bit shifts to the same crc, so table n holds byte slice
            // followed by n zero bytes, and table 0 is the classic byte table.
            for (int len = 0; len < 16; len++)
            {
                for (int i = 0; i < 8; i++)
                    crc = (crc & 1) == 1 ? Poly ^ (crc >> 1) : (crc >> 1);

                _table[len * 256 + slice] = crc;
            }
        }
    }

    private static uint Append(uint crc, byte[] input, int offset, int length)
    {
        uint crc32 = ~crc;
        uint[] table = _table;
        while (length >= 16)
        {
            // The first four bytes of a block are combined with the running crc and looked up in
            // tables 15 to 12, since they lie furthest from the block's end.
            var first = table[3840 + ((crc32 ^ input[offset]      ) & 0xFF)] ^
                          table[3584 + (((crc32 >>  8) ^ input[offset +  1]) & 0xFF)] ^
                          table[3328 + (((crc32 >> 16) ^ input[offset +  2]) & 0xFF)] ^
                          table[3072 + (((crc32 >> 24) ^ input[offset +  3]) & 0xFF)];
            var second = table[2816 + (input[offset +  4])] ^
                          table[2560 + (input[offset +  5])] ^
                          table[2304 + (input[offset +  6])] ^
                          table[2048 + (input[offset +  7])] ^
                          table[1792 + (input[offset +  8])] ^
                          table[1536 + (input[offset +  9])] ^
                          table[1280 + (input[offset + 10])] ^
                          table[1024 + (input[offset + 11])] ^
                          table[ 768 + (input[offset + 12])] ^
                          table[ 512 + (input[offset + 13])] ^
                          table[ 256 + (input[offset + 14])] ^
                          table[       (input[offset + 15])];
            crc32 = first ^ second;
            offset += 16;
            length -= 16;
        }

        // Runs exactly as many times as bytes remain: 20 bytes give one 16-byte block, then four
        // single-byte steps.
        while (--length >= 0)
            crc32 = table[(crc32 ^ input[offset++]) & 0xFF] ^ (crc32 >> 8);

        return ~crc32;
    }

    public static uint Compute (byte[] input, int offset, int length)
    {
        return Append (0, input, offset, length);
    }

    public static uint Compute (byte[] input)
    {
        return Append (0, input, 0, input.Length);
    }
}
