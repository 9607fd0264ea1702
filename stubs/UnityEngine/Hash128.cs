// Stand-in for UnityEngine.Hash128 (Unity engine), written from the game's calls.
using System;
using System.Text;

namespace UnityEngine
{
    [Serializable]
    public struct Hash128 : IEquatable<Hash128>
    {
        private ulong u64_0;
        private ulong u64_1;

        private Hash128(ulong u64_0, ulong u64_1)
        {
            this.u64_0 = u64_0;
            this.u64_1 = u64_1;
        }

        // The 32 hex digits are read in order as 16 bytes, so ToString gives the same text back.
        public static Hash128 Parse(string hashString)
        {
            byte[] bytes = new byte[16];
            if (hashString != null)
            {
                int count = Math.Min(hashString.Length / 2, 16);
                for (int i = 0; i < count; i++)
                {
                    int high = HexValue(hashString[i * 2]);
                    int low = HexValue(hashString[i * 2 + 1]);
                    if (high < 0 || low < 0)
                    {
                        break;
                    }
                    bytes[i] = (byte)((high << 4) | low);
                }
            }
            return new Hash128(BitConverter.ToUInt64(bytes, 0), BitConverter.ToUInt64(bytes, 8));
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder(32);
            foreach (byte b in BitConverter.GetBytes(u64_0))
            {
                builder.Append(b.ToString("x2"));
            }
            foreach (byte b in BitConverter.GetBytes(u64_1))
            {
                builder.Append(b.ToString("x2"));
            }
            return builder.ToString();
        }

        public static bool operator ==(Hash128 hash1, Hash128 hash2) => hash1.Equals(hash2);
        public static bool operator !=(Hash128 hash1, Hash128 hash2) => !hash1.Equals(hash2);

        public bool Equals(Hash128 other) => u64_0 == other.u64_0 && u64_1 == other.u64_1;
        public override bool Equals(object obj) => obj is Hash128 h && Equals(h);
        public override int GetHashCode() => HashCode.Combine(u64_0, u64_1);

        private static int HexValue(char c)
        {
            if (c >= '0' && c <= '9')
            {
                return c - '0';
            }
            if (c >= 'a' && c <= 'f')
            {
                return c - 'a' + 10;
            }
            if (c >= 'A' && c <= 'F')
            {
                return c - 'A' + 10;
            }
            return -1;
        }
    }
}
