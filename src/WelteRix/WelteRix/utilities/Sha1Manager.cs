/*
 * Returns the 20-byte SHA-1 digest of a string's UTF-8 bytes, using a fresh hasher on each call.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace WelteRix.utilities
{
    class Sha1Manager
    {
        public byte[] getSHA1MessageDigest(string message)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                return sha1.ComputeHash(Encoding.UTF8.GetBytes(message));
            }
        }
    }
}
