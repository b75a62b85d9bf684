/*
 * Computes 64-bit hashes of strings or byte arrays with a MurmurHash2-style routine. It reads the
 * input in 8-byte little-endian blocks and mixes each block into a running state. It then folds in
 * the 1 to 7 leftover bytes and ends with a shift-and-multiply finalization. The three short
 * overloads pass a process-wide seed, taken from the clock when the type is first initialized, to
 * the string or byte[] core methods, so their results match only within one process run. Both
 * cores run the same steps, and each char is cut to its low 8 bits, so a string of chars below 256
 * hashes like the byte array holding those values under one seed.
 */
namespace ESExportService
{
    using System;

    public class Algorithms
    {
        /// <summary>
        /// Read once, when the type is initialized. Only its low 32 bits reach the hash because the
        /// core methods mask the seed with 0xffffffff, so two runs whose tick counts differ only
        /// above bit 31 give the same hashes.
        /// </summary>
        private static ulong _hashseed = (ulong)DateTime.UtcNow.Ticks; //Seed for the hash, taken from the current time.

        /// <summary>
        /// An implementation of the 64bit variant of the Murmur2 hashing algorithm.
        /// </summary>
        /// <param name="data">The string to be hashed.</param>
        /// <returns>An ulong hash of the string.</returns>
        public static ulong Murmur2(string data)
        {
            // Hashes every char of the string; a null string throws on the Length read before the
            // core method runs.
            return Murmur2(data, (ulong)data.Length, _hashseed);
        }

        public static ulong Murmur2(string data, int nLength)
        {
            // Hashes only the first nLength chars; an nLength above data.Length makes the core
            // method's indexer throw IndexOutOfRangeException.
            return Murmur2(data, (ulong)nLength, _hashseed);
        }
        public static ulong Murmur2(byte[] data, int nLength)
        {
            // Hashes only the first nLength bytes; as with the string overload, nLength must not
            // exceed data.Length.
            return Murmur2(data, (ulong)nLength, _hashseed);
        }

        /// <summary>
        /// Only the low 8 bits of each char are used, so 'A' (0x41) and the char 0x141 feed the
        /// same input byte. The length counts chars, and any index at or past data.Length throws.
        /// </summary>
        public static ulong Murmur2(string data, ulong length, ulong seed)
        {
            // m is the multiplier and r the shift count for every mixing step below; arithmetic is
            // unchecked by default, so each multiplication wraps modulo 2^64.
            const ulong m = 0xc6a4a7935bd1e995;
            const ulong r = 47;

            // The length enters the starting state, so inputs that differ only in the count of
            // trailing zero chars still start from different states.
            ulong hash = ((seed&0xffffffff) ^ (length * m));

            // Number of whole 8-char blocks; for length 11 this is 11 >> 3 = 1, covering indices 0
            // to 7.
            int len = (int)(length >> 3);
            for (int i = 0; i < len; i++)
            {
                int k1 = i << 3;
                // Assembles the block little-endian: the char at k1 lands in bits 0-7 and the one
                // at k1+7 in bits 56-63.
                ulong k = (ulong)(
                    (data[k1] & 255uL) | 
                    ((data[k1 + 1] & 255uL) << 8) | 
                    ((data[k1 + 2] & 255uL) << 16) | 
                    ((data[k1 + 3] & 255uL) << 24) | 
                    ((data[k1 + 4] & 255uL) << 32) | 
                    ((data[k1 + 5] & 255uL) << 40) | 
                    ((data[k1 + 6] & 255uL) << 48) | 
                    ((data[k1 + 7] & 255uL) << 56)
                    );

                // Scrambles the block by itself before it touches the state, so a small change in
                // the input alters many bits of k.
                k *= m;
                k ^= k >> (int)r;
                k *= m;

                // Folds the mixed block into the running state; the multiply after the xor makes
                // the result depend on block order.
                hash ^= k;
                hash *= m;
            }
            // Handles the 1 to 7 chars after the last whole block. Every case reads from the base
            // index length & ~7, and the long constant is ~7 as a ulong. For length 11 the base is
            // 8, and case 3 xors chars 8, 9 and 10 into bits 0-7, 8-15 and 16-23.
            switch (length % 8uL)
            {
                case 7uL:
                    hash ^= (data[unchecked((int)((ulong)length & 18446744073709551608uL)) + 6] & 255uL) << 48;
                    hash ^= (data[unchecked((int)((ulong)length & 18446744073709551608uL)) + 5] & 255uL) << 40;
                    hash ^= (data[unchecked((int)((ulong)length & 18446744073709551608uL)) + 4] & 255uL) << 32;
                    hash ^= (data[unchecked((int)((ulong)length & 18446744073709551608uL)) + 3] & 255uL) << 24;
                    hash ^= (data[unchecked((int)((ulong)length & 18446744073709551608uL)) + 2] & 255uL) << 16;
                    hash ^= (data[unchecked((int)((ulong)length & 18446744073709551608uL)) + 1] & 255uL) << 8;
                    hash ^= data[unchecked((int)((ulong)length & 18446744073709551608uL))] & 255uL;
                    hash *= m;
                    break;
                case 6uL:
                    hash ^= (data[unchecked((int)((ulong)length & 18446744073709551608uL)) + 5] & 255uL) << 40;
                    hash ^= (data[unchecked((int)((ulong)length & 18446744073709551608uL)) + 4] & 255uL) << 32;
                    hash ^= (data[unchecked((int)((ulong)length & 18446744073709551608uL)) + 3] & 255uL) << 24;
                    hash ^= (data[unchecked((int)((ulong)length & 18446744073709551608uL)) + 2] & 255uL) << 16;
                    hash ^= (data[unchecked((int)((ulong)length & 18446744073709551608uL)) + 1] & 255uL) << 8;
                    hash ^= data[unchecked((int)((ulong)length & 18446744073709551608uL))] & 255uL;
                    hash *= m;
                    break;
                case 5uL:
                    hash ^= (data[unchecked((int)((ulong)length & 18446744073709551608uL)) + 4] & 255uL) << 32;
                    hash ^= (data[unchecked((int)((ulong)length & 18446744073709551608uL)) + 3] & 255uL) << 24;
                    hash ^= (data[unchecked((int)((ulong)length & 18446744073709551608uL)) + 2] & 255uL) << 16;
                    hash ^= (data[unchecked((int)((ulong)length & 18446744073709551608uL)) + 1] & 255uL) << 8;
                    hash ^= data[unchecked((int)((ulong)length & 18446744073709551608uL))] & 255uL;
                    hash *= m;
                    break;
                case 4uL:
                    hash ^= (data[unchecked((int)((ulong)length & 18446744073709551608uL)) + 3] & 255uL) << 24;
                    hash ^= (data[unchecked((int)((ulong)length & 18446744073709551608uL)) + 2] & 255uL) << 16;
                    hash ^= (data[unchecked((int)((ulong)length & 18446744073709551608uL)) + 1] & 255uL) << 8;
                    hash ^= data[unchecked((int)((ulong)length & 18446744073709551608uL))] & 255uL;
                    hash *= m;
                    break;
                case 3uL:
                    hash ^= (data[unchecked((int)((ulong)length & 18446744073709551608uL)) + 2] & 255uL) << 16;
                    hash ^= (data[unchecked((int)((ulong)length & 18446744073709551608uL)) + 1] & 255uL) << 8;
                    hash ^= data[unchecked((int)((ulong)length & 18446744073709551608uL))] & 255uL;
                    hash *= m;
                    break;
                case 2uL:
                    hash ^= (data[unchecked((int)((ulong)length & 18446744073709551608uL)) + 1] & 255uL) << 8;
                    hash ^= data[unchecked((int)((ulong)length & 18446744073709551608uL))] & 255uL;
                    hash *= m;
                    break;
                case 1uL:
                    hash ^= data[unchecked((int)((ulong)length & 18446744073709551608uL))] & 255uL;
                    hash *= m;
                    break;
                // The length is a multiple of 8, including 0, so no tail remains and the state
                // goes straight to finalization; an empty input then depends only on the seed.
                default:
                    break;
            }

            // Final avalanche: the shift, the multiply and the second shift let the high bits of
            // the state affect the low bits of the result.
            hash ^= hash >> (int)r;
            hash *= m;
            hash ^= hash >> (int)r;

            return hash;

        }

        /// <summary>
        /// Runs the same steps as the string core but over bytes, with uint block indices. The
        /// &amp; 255 masks change nothing here, so the result equals the string core's for chars
        /// below 256 with the same length and seed.
        /// </summary>
        public static ulong Murmur2(byte[] data, ulong length, ulong seed)
        {
            const ulong m = 0xc6a4a7935bd1e995;
            const ulong r = 47;

            ulong hash = ((seed&0xffffffff) ^ (length * m));

            // Block count as in the string core; the length must stay within data.Length or the
            // array access throws IndexOutOfRangeException.
            uint len = (uint)(length >> 3);

            for (uint i = 0; i < len; i++)
            {
                uint k1 = i << 3;

                // Same little-endian packing as the string core: byte k1 goes to bits 0-7 and byte
                // k1+7 to bits 56-63.
                ulong k =
                    (data[k1] & 255uL) | 
                    ((data[k1 + 1] & 255uL) << 8) |
                    ((data[k1 + 2] & 255uL) << 16) |
                    ((data[k1 + 3] & 255uL) << 24) |
                    ((data[k1 + 4] & 255uL) << 32) |
                    ((data[k1 + 5] & 255uL) << 40) |
                    ((data[k1 + 6] & 255uL) << 48) |
                    ((data[k1 + 7] & 255uL) << 56);

                k *= m;
                k ^= k >> (int)r;
                k *= m;

                hash ^= k;
                hash *= m;
            }
            // Tail handling mirrors the string core: for length 13 the base index is 13 & ~7 = 8,
            // and case 5 xors bytes 8 through 12 into the state.
            switch (length % 8uL)
            {
                case 7uL:
                    hash ^= (data[unchecked((int)((ulong)length & 18446744073709551608uL)) + 6] & 255uL) << 48;
                    hash ^= (data[unchecked((int)((ulong)length & 18446744073709551608uL)) + 5] & 255uL) << 40;
                    hash ^= (data[unchecked((int)((ulong)length & 18446744073709551608uL)) + 4] & 255uL) << 32;
                    hash ^= (data[unchecked((int)((ulong)length & 18446744073709551608uL)) + 3] & 255uL) << 24;
                    hash ^= (data[unchecked((int)((ulong)length & 18446744073709551608uL)) + 2] & 255uL) << 16;
                    hash ^= (data[unchecked((int)((ulong)length & 18446744073709551608uL)) + 1] & 255uL) << 8;
                    hash ^= data[unchecked((int)((ulong)length & 18446744073709551608uL))] & 255uL;
                    hash *= m;
                    break;
                case 6uL:
                    hash ^= (data[unchecked((int)((ulong)length & 18446744073709551608uL)) + 5] & 255uL) << 40;
                    hash ^= (data[unchecked((int)((ulong)length & 18446744073709551608uL)) + 4] & 255uL) << 32;
                    hash ^= (data[unchecked((int)((ulong)length & 18446744073709551608uL)) + 3] & 255uL) << 24;
                    hash ^= (data[unchecked((int)((ulong)length & 18446744073709551608uL)) + 2] & 255uL) << 16;
                    hash ^= (data[unchecked((int)((ulong)length & 18446744073709551608uL)) + 1] & 255uL) << 8;
                    hash ^= data[unchecked((int)((ulong)length & 18446744073709551608uL))] & 255uL;
                    hash *= m;
                    break;
                case 5uL:
                    hash ^= (data[unchecked((int)((ulong)length & 18446744073709551608uL)) + 4] & 255uL) << 32;
                    hash ^= (data[unchecked((int)((ulong)length & 18446744073709551608uL)) + 3] & 255uL) << 24;
                    hash ^= (data[unchecked((int)((ulong)length & 18446744073709551608uL)) + 2] & 255uL) << 16;
                    hash ^= (data[unchecked((int)((ulong)length & 18446744073709551608uL)) + 1] & 255uL) << 8;
                    hash ^= data[unchecked((int)((ulong)length & 18446744073709551608uL))] & 255uL;
                    hash *= m;
                    break;
                case 4uL:
                    hash ^= (data[unchecked((int)((ulong)length & 18446744073709551608uL)) + 3] & 255uL) << 24;
                    hash ^= (data[unchecked((int)((ulong)length & 18446744073709551608uL)) + 2] & 255uL) << 16;
                    hash ^= (data[unchecked((int)((ulong)length & 18446744073709551608uL)) + 1] & 255uL) << 8;
                    hash ^= data[unchecked((int)((ulong)length & 18446744073709551608uL))] & 255uL;
                    hash *= m;
                    break;
                case 3uL:
                    hash ^= (data[unchecked((int)((ulong)length & 18446744073709551608uL)) + 2] & 255uL) << 16;
                    hash ^= (data[unchecked((int)((ulong)length & 18446744073709551608uL)) + 1] & 255uL) << 8;
                    hash ^= data[unchecked((int)((ulong)length & 18446744073709551608uL))] & 255uL;
                    hash *= m;
                    break;
                case 2uL:
                    hash ^= (data[unchecked((int)((ulong)length & 18446744073709551608uL)) + 1] & 255uL) << 8;
                    hash ^= data[unchecked((int)((ulong)length & 18446744073709551608uL))] & 255uL;
                    hash *= m;
                    break;
                case 1uL:
                    hash ^= data[unchecked((int)((ulong)length & 18446744073709551608uL))] & 255uL;
                    hash *= m;
                    break;
                default:
                    break;
            }

            // Same finalization as the string core, so both cores give identical output for equal
            // input bytes, length and seed.
            hash ^= hash >> (int)r;
            hash *= m;
            hash ^= hash >> (int)r;

            return hash;

        }
    }
}
