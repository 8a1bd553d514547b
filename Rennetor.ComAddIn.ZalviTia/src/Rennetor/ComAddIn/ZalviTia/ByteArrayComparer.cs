/*
 * Compares byte arrays by content, so they can serve as keys in hashed collections.
 */
using System.Collections.Generic;

namespace Rennetor.ComAddIn.ZalviTia
{
    class ByteArrayComparer : IEqualityComparer<byte[]>
    {
        public bool Equals(byte[] byteArray1, byte[] byteArray2)
        {
            if (byteArray2.Length != byteArray1.Length)
            {
                return false;
            }
            for (int i = 0; i < byteArray2.Length; i++)
            {
                if (byteArray2[i] != byteArray1[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Hashes by summing the byte values, so {1,2} and {2,1} both give 3; Equals still tells
        /// such arrays apart.
        /// </summary>
        public int GetHashCode(byte[] key)
        {
            if (key == null)
                throw new System.ArgumentNullException("key");

            int sum = 0;
            foreach (byte cur in key)
                sum += cur;
            return sum;
        }

    }
}
