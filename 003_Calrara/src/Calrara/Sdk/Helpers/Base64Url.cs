/*
 * Converts between bytes and base64url text, which is standard Base64 with '+' and '/' swapped for
 * '-' and '_' and the '=' padding dropped; decoding restores the padding.
 */
using System;

namespace Calrara.Sdk.Helpers
{
    public sealed class Base64Url
    {
        public static string Encode(byte[] input)
        {
            return Convert.ToBase64String(input).Split('=')[0].Replace('+', '-').Replace('/', '_');
        }

        public static byte[] Decode(string input)
        {
            var output = input;
            output = output.Replace('-', '+');
            output = output.Replace('_', '/');
            // Padding is rebuilt from the length: one leftover byte encodes to 2 characters and
            // two leftover bytes to 3, so a remainder of 1 can't come from encoding and is
            // rejected.
            switch (output.Length % 4)
            {
                case 0: break;
                case 2: output += "=="; break;
                case 3: output += "="; break;
                default: throw new System.Exception("Illegal base64url string!");
            }
            return Convert.FromBase64String(output);
        }
    }
}
