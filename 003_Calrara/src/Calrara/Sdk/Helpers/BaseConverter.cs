/*
 * Converts numbers and byte arrays to and from positional text in bases 32, 36, 58, 62 and 64,
 * each with its own alphabet whose first character is the zero digit. Every typed wrapper passes
 * its alphabet and base to the generic ToBaseString or FromBaseString, which route to the New
 * versions. The Try methods wrap those calls and turn any exception into false. Byte arrays are
 * read as one big-endian unsigned number, and leading zero bytes map to leading zero digits so
 * they survive a round trip.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Calrara.Sdk.Helpers
{
    public static class BaseConverter
    {
        /// <summary>
        /// Used positionally over the whole number, not with RFC 4648 byte grouping, so output need
        /// not match Convert.ToBase64String and has no padding.
        /// </summary>
        private static string _base64 = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
        /// <summary>
        /// Digits come first, then letters, with '_' and '-' as digits 62 and 63.
        /// </summary>
        private static string _base64Alt = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_-";
        private static string _base62 = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
        private static string _base58 = "123456789ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz";
        private static string _base36 = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        /// <summary>
        /// Leaves out 0, I, L and O.
        /// </summary>
        private static string _base32 = "123456789ABCDEFGHJKMNPQRSTUVWXYZ";

        public static string ToBase64String(ulong n) { return ToBaseString(n, 64, _base64); }
        public static string ToBase64String(byte[] n) { return ToBaseString(n, 64, _base64); }

        public static string ToBase64AltString(ulong n) { return ToBaseString(n, 64, _base64Alt); }
        public static string ToBase64AltString(byte[] n) { return ToBaseString(n, 64, _base64Alt); }

        public static string ToBase62String(ulong n) { return ToBaseString(n, 62, _base62); }
        public static string ToBase62String(byte[] n) { return ToBaseString(n, 62, _base62); }

        public static string ToBase58String(ulong n) { return ToBaseString(n, 58, _base58); }
        public static string ToBase58String(byte[] n) { return ToBaseString(n, 58, _base58); }

        public static string ToBase36String(ulong n) { return ToBaseString(n, 36, _base36); }
        public static string ToBase36String(byte[] n) { return ToBaseString(n, 36, _base36); }

        public static string ToBase32String(ulong n) { return ToBaseString(n, 32, _base32); }
        public static string ToBase32String(byte[] n) { return ToBaseString(n, 32, _base32); }

        /// <summary>
        /// Repeated division yields digits least significant first, hence the insert at the front;
        /// e.g. 100 in base 62 gives 100 % 62 = 38 ('c'), then 1 % 62 = 1 ('1'), so "1c".
        /// </summary>
        public static string ToBaseString(ulong n, ulong b, string c)
        {
            StringBuilder sb = new StringBuilder();

            // Zero would skip the loop and return an empty string, so it maps to the alphabet's
            // zero digit.
            if (n == 0)
                return c[0].ToString(CultureInfo.InvariantCulture);

            while (n > 0)
            {
                ulong rem = n % b;
                n = n / b;
                sb.Insert(0, c[(int)rem]);
            }

            return sb.ToString();
        }

        public static string ToBaseString(byte[] n, ulong b, string c)
        {
            return ToBaseStringNew(n, b, c);
        }

        /// <summary>
        /// Reads the bytes little-endian, unlike ToBaseStringNew, and writes no digits for
        /// high-order zero bytes.
        /// </summary>
        public static string ToBaseStringOld(byte[] n, ulong b, string c)
        {
            StringBuilder sb = new StringBuilder();
            byte[] bytes = new byte[n.Length + 1];

            n.CopyTo(bytes, 0);

            // The extra zero high byte keeps BigInteger, which reads two's complement, from
            // treating a set top bit as a negative sign.
            bytes[n.Length] = 0;

            System.Numerics.BigInteger big = new System.Numerics.BigInteger(bytes);
            System.Numerics.BigInteger rem;

            if (big == 0)
                return c[0].ToString(CultureInfo.InvariantCulture);

            while (big != 0)
            {
                rem = big % b;
                big = big / b;
                sb.Insert(0, c[(int)rem]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Builds the number big-endian, e.g. {0x01, 0x00} is 256, which in base 36 is 7*36 + 4, so
        /// "74".
        /// </summary>
        public static string ToBaseStringNew(byte[] n, ulong b, string c)
        {
            System.Numerics.BigInteger big = 0;

            for (int i = 0; i < n.Length; i++)
            {
                // Shifting left one byte per step keeps the first byte most significant.
                big = (big * 256) + n[i];
            }

            string ret = string.Empty;
            while (big > 0)
            {
                int mod = (int)(big % b);
                big /= b;

                ret = c[mod] + ret;
            }

            // leading 0s
            for (int i = 0; i < n.Length; i++)
            {
                // Zero bytes at the front add nothing to the number, so each is written as the
                // zero digit: {0x00, 0x01} in base 62 gives "01", {0, 0} gives "00", and an empty
                // array gives an empty string.
                if (n[i] != 0)
                    break;

                ret = c[0] + ret;
            }

            return ret;
        }

        public static byte[] FromBase64String(string n, int s = 0) { return FromBaseString(n, 64, _base64, s); }
        public static bool TryFromBase64String(string n, int s, out byte[] result) { return TryFromBaseString(n, 64, _base64, s, out result); }
        public static bool TryFromBase64String(string n, out ulong result) { return TryFromBaseString(n, 64, _base64, out result); }
        public static byte[] FromBase64AltString(string n, int s = 0) { return FromBaseString(n, 64, _base64Alt, s); }
        public static bool TryFromBase64AltString(string n, int s, out byte[] result) { return TryFromBaseString(n, 64, _base64Alt, s, out result); }
        public static bool TryFromBase64AltString(string n, out ulong result) { return TryFromBaseString(n, 64, _base64Alt, out result); }

        public static byte[] FromBase62String(string n, int s = 0) { return FromBaseString(n, 62, _base62, s); }
        public static bool TryFromBase62String(string n, int s, out byte[] result) { return TryFromBaseString(n, 62, _base62, s, out result); }
        public static bool TryFromBase62String(string n, out ulong result) { return TryFromBaseString(n, 62, _base62, out result); }

        public static byte[] FromBase58String(string n, int s = 0) { return FromBaseString(n, 58, _base58, s); }
        public static bool TryFromBase58String(string n, int s, out byte[] result) { return TryFromBaseString(n, 58, _base58, s, out result); }
        public static bool TryFromBase58String(string n, out ulong result) { return TryFromBaseString(n, 58, _base58, out result); }

        /// <summary>
        /// Base36 and Base32 input is upper-cased first because their alphabets hold only capitals,
        /// so "1c" decodes like "1C".
        /// </summary>
        public static byte[] FromBase36String(string n, int s = 0) { return FromBaseString(n.ToUpperInvariant(), 36, _base36, s); }
        public static bool TryFromBase36String(string n, int s, out byte[] result) { return TryFromBaseString(n.ToUpperInvariant(), 36, _base36, s, out result); }
        public static bool TryFromBase36String(string n, out ulong result) { return TryFromBaseString(n.ToUpperInvariant(), 36, _base36, out result); }

        public static byte[] FromBase32String(string n, int s = 0) { return FromBaseString(n.ToUpperInvariant(), 32, _base32, s); }
        public static bool TryFromBase32String(string n, int s, out byte[] result) { return TryFromBaseString(n.ToUpperInvariant(), 32, _base32, s, out result); }
        public static bool TryFromBase32String(string n, out ulong result) { return TryFromBaseString(n.ToUpperInvariant(), 32, _base32, out result); }

        public static byte[] FromBaseString(string n, ulong b, string c, int s = 0)
        {
            return FromBaseStringNew(n, b, c, s);
        }

        /// <summary>
        /// Rejects null or empty text and returns the value little-endian, the byte order
        /// ToBaseStringOld reads.
        /// </summary>
        public static byte[] FromBaseStringOld(string n, ulong b, string c, int s = 0)
        {
            System.Numerics.BigInteger bigint = 0;

            if (string.IsNullOrEmpty(n))
                throw new ArgumentException("Null or empty");

            for (int i = 0; i < n.Length; i++)
            {
                ulong dig = (ulong)c.IndexOf(n[i]);

                // check for overflow
                if (bigint * b < bigint)
                    throw new OverflowException();
                bigint *= b;

                // check for overflow
                if (bigint + dig < bigint)
                    throw new OverflowException();

                bigint += dig;
            }

            byte[] bytes = bigint.ToByteArray();

            // remove the last zero, if there
            if (bytes.Length > 1 && bytes[bytes.Length - 1] == 0)
            {
                // ToByteArray adds a zero sign byte when the top bit is set; dropping it leaves
                // the plain magnitude, but the last remaining byte is kept, so zero stays {0}.
                byte[] temp = new byte[bytes.Length - 1];
                Array.Copy(bytes, temp, bytes.Length - 1);
                bytes = temp;
            }

            // check for a minimum size (pad with 0s)
            if (s > 0 && s > bytes.Length)
            {
                // Padding goes at the end, the high-order side in little-endian order, so the
                // value is unchanged.
                byte[] newbytes = new byte[s];
                Array.Copy(bytes, newbytes, bytes.Length);
                bytes = newbytes;
            }

            return bytes;
        }

        /// <summary>
        /// Inverts ToBaseStringNew: "01" in base 62 gives one zero byte for the leading '0' and
        /// {0x01} for the value, so {0x00, 0x01}.
        /// </summary>
        public static byte[] FromBaseStringNew(string n, ulong b, string c, int s = 0)
        {
            System.Numerics.BigInteger bigint = 0;

            for (int i = 0; i < n.Length; i++)
            {
                char ch = n[i];
                int dig = c.IndexOf(ch);
                // Any character outside the alphabet fails with its position rather than being
                // read as a digit.
                if (dig < 0)
                    throw new FormatException(string.Format(CultureInfo.InvariantCulture, "Invalid BaseN character '{0}' at position {1}", ch, i));

                bigint = (bigint * b) + dig;
            }

            // Counts leading zero digits; an all-zero string such as "00" yields two zero bytes
            // and no value bytes.
            var leadingZeros = Enumerable.Repeat((byte)0, n.TakeWhile(d => d == c[0]).Count());
            // ToByteArray is little-endian two's complement; reversing gives big-endian, and
            // skipping zeros drops the sign byte and the lone zero of a zero value.
            var bytes = bigint.ToByteArray().Reverse().SkipWhile(x => x == 0);
            var final = leadingZeros.Concat(bytes);
            return final.ToArray();
        }

        /// <summary>
        /// Decodes to a ulong; on any failure, including overflow or a bad character, it returns
        /// false with result 0.
        /// </summary>
        public static bool TryFromBaseString(string n, ulong b, string c, out ulong result)
        {
            result = 0;

            try
            {
                result = FromBaseStringFast(n, b, c);
                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// On any failure it returns false with result null.
        /// </summary>
        public static bool TryFromBaseString(string n, ulong b, string c, int s, out byte[] result)
        {
            result = null;

            try
            {
                result = FromBaseString(n, b, c, s);
                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Like the byte decoder, an unknown character is a FormatException.
        /// </summary>
        private static ulong FromBaseStringFast(string n, ulong b, string c)
        {
            ulong num = 0;

            // Empty or null text fails, so TryFromBaseString returns false for it.
            if (string.IsNullOrEmpty(n))
                throw new ArgumentException("Null or empty");

            for (int i = 0; i < n.Length; i++)
            {
                int index = c.IndexOf(n[i]);
                if (index < 0)
                    throw new FormatException(string.Format(CultureInfo.InvariantCulture, "Invalid BaseN character '{0}' at position {1}", n[i], i));
                ulong dig = (ulong)index;

                // check for overflow
                if (num > ulong.MaxValue / b)
                    throw new OverflowException();
                num *= b;

                // check for overflow
                if (num + dig < num)
                    throw new OverflowException();

                num += dig;
            }

            return num;
        }
    }
}
