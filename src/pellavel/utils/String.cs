/*
 * Converts between strings and byte arrays in two forms: one byte per char for chars up to 255,
 * and the raw two-byte UTF-16 code units copied with Buffer.BlockCopy. It also converts between
 * bytes and hex strings. The buffer overloads write into a caller-owned array at an offset and
 * return the byte count, so the caller must size that array.
 */
using System;
using System.Text;

namespace pellavel.utils {

public static class String {
    public static bool IsAsciiString(string s) {
        if (string.IsNullOrEmpty(s)) {
            // A null string fails this check, while an empty string passes.
            return s != null;
        }

        for (int i = 0; i < s.Length; i++) {
            // Any char above 255 cannot fit in one byte, so the whole string fails.
            if (s[i] > 255) {
                return false;
            }
        }
        return true;
    }

    // Must be ascii.
    public static byte[] AsciiStringToBytes(string s) {
        byte[] bytes = new byte[s.Length];
        for (int i = 0; i < s.Length; i++) {
            char c = s[i];
            if (c <= 255) {
                bytes[i] = (byte)c;
            } else {
                // Chars above 255 become '?', which keeps the output length equal to s.Length.
                bytes[i] = (byte)'?';
            }
        }
        return bytes;
    }

    // Must be ascii.
    public static int AsciiStringToBytes(string s, byte[] buffer, int offset = 0) {
        int len = s.Length;
        for (int i = 0; i < len; i++) {
            char c = s[i];
            if (c <= 255) {
                buffer[offset] = (byte)c;
            } else {
                buffer[offset] = (byte)'?';
            }
            ++offset;
        }
        // Returns the number of chars written, one byte each, so the buffer must hold offset +
        // s.Length bytes.
        return len;
    }

    // Must be ascii.
    public static string AsciiBytesToString(byte[] bytes) {
        StringBuilder sb = new StringBuilder(bytes.Length);
        for (int i = 0; i < bytes.Length; i++) {
            // Each byte becomes the char with the same code, from 0 to 255.
            sb.Append((char)bytes[i]);
        }
        return sb.ToString();
    }

    // Must be ascii.
    public static string AsciiBytesToString(byte[] bytes, int start, int len) {
        StringBuilder sb = new StringBuilder(len);
        for (int i = 0; i < len; i++) {
            sb.Append((char)bytes[start + i]);
        }
        return sb.ToString();
    }

    //  Copies string data internal representation to byte[].
    public static byte[] StringToBytes(string str) {
        if (str == null) {
            return null;
        }

        // Two bytes per char, in the machine's memory byte order; for example "AB" gives 4 bytes.
        byte[] bytes = new byte[str.Length * sizeof(char)];
        Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
        return bytes;
    }

    //  Copies string data internal representation to byte[].
    //  Returns byte array length.
    public static int StringToBytes(string str, byte[] buffer, int offset = 0) {
        int len = str.Length * sizeof(char);
        Buffer.BlockCopy(str.ToCharArray(), 0, buffer, offset, len);
        return len;
    }

    // Creates string from byte array representation.
    public static string BytesToString(byte[] bytes) {
        if (bytes == null) {
            return null;
        }

        // Two bytes make one char, so a 6-byte input yields 3 chars.
        char[] chars = new char[bytes.Length/sizeof(char)];
        Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
        return new string(chars);
    }

    // Creates string from byte array representation.
    // (Low-level API - no validations are performed.)
    public static string BytesToString(byte[] bytes, int start, int len) {
        if (bytes == null) {
            return null;
        }

        char[] chars = new char[len/sizeof(char)];
        Buffer.BlockCopy(bytes, start, chars, 0, len);
        return new string(chars);
    }

    public static string ByteArrayToHexString(byte[] bytes) {
        string str = BitConverter.ToString(bytes);
        // BitConverter gives a string such as "0A-FF"; removing the dashes leaves the uppercase
        // "0AFF".
        return str.Replace("-", string.Empty);
    }

    public static byte[] HexStringToByteArray(string hex) {
        int len = hex.Length;
        if ((len & 1) != 0) { // Should be if len is even.
            return null;
        }

        byte[] hexAsBytes = new byte[len/2];
        for (int i = 0; i < len; i += 2)
        {
            // Each pair of digits is parsed as base 16, so "0AFF" gives {0x0A, 0xFF}; a pair that
            // is not hex makes Convert.ToByte throw.
            hexAsBytes[i/2] = Convert.ToByte(hex.Substring(i,2), 16);
        }
        return hexAsBytes;
    }
} // class String

} // namespace pellavel
