// Stand-in for the maker's Utilities library: byte helpers used by the protocol classes.
using System;
using System.Linq;

namespace Utilities {
    public static class StringUtility {
        /// <summary>
        /// Bytes as two hex digits each, separated by spaces where withSpace is set
        /// </summary>
        public static string BytesToHexStr(byte[] bytes, bool withSpace) {
            return string.Join(withSpace ? " " : "", bytes.Select(b => b.ToString("X2")));
        }
    }

    public static class ByteExtensions {
        public static byte[] GetBytes(this ushort value, bool littleEndian) {
            var bytes = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian != littleEndian)
                Array.Reverse(bytes);
            return bytes;
        }
    }
}
