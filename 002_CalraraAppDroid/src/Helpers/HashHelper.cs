using System;
using System.Security.Cryptography;
using System.Text;
using Calrara.App.Helpers;

namespace Calrara.App.Droid.Helpers
{
    /// <summary>
    /// SHA-256 of the UTF-8 text as lower-case hex; contacts keep this of their email.
    /// </summary>
    public class HashHelper : IHashHelper
    {
        public string GetHashString(string s)
        {
            using (var sha256 = SHA256.Create())
            {
                return Convert.ToHexString(sha256.ComputeHash(Encoding.UTF8.GetBytes(s))).ToLowerInvariant();
            }
        }

        public bool CompareHashWithString(string hash, string s)
        {
            return GetHashString(s) == hash;
        }
    }
}
