using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace DuplicateFinder.Core
{
    /// <summary>
    /// Offline key check: a key is valid only when the SHA-256 of "email:key" is one of the
    /// issued keys' digests. The vendor's list of issued keys is not part of this source, so the
    /// list is empty and no key passes.
    /// </summary>
    public static class LicenseManager
    {
        private static readonly string[] IssuedKeyDigests = new string[0];

        public static bool ValidateKey(string email, string key)
        {
            using (SHA256 sha = SHA256.Create())
            {
                string digest = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(email + ":" + key))).Replace("-", "");
                return IssuedKeyDigests.Contains(digest);
            }
        }
    }
}
