/*
 * Encrypts and decrypts byte arrays with AES in ECB mode, using a 16-byte key built from a fixed
 * string that can be prefixed with a user name. Both public methods get their key from getKey, so
 * decryption only works with the same useUserDataForKey and userName values that were used to
 * encrypt.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace WelteRix.utilities
{
    class PaoEncriptor
    {
        public byte[] encryptBytes(byte[] file, bool useUserDataForKey, string userName)
        {
            using (Aes myAes = Aes.Create())
            {
                myAes.Key = getKey(useUserDataForKey, userName);
                return AesEncryptToBytes(file, myAes.Key, myAes.IV);
            }
        }

        public byte[] decryptBytes(byte[] file, bool useUserDataForKey, string userName)
        {
            // PKCS7 padding makes the ciphertext longer than the plaintext, so a buffer of
            // file.Length always has room for the result.
            byte[] fileDecripted = new byte[file.Length];
            using (Aes myAes = Aes.Create())
            {
                myAes.Key = getKey(useUserDataForKey, userName);

                myAes.Mode = CipherMode.ECB;
                myAes.Padding = PaddingMode.PKCS7;
                myAes.BlockSize = 128;
                using (MemoryStream ms = new MemoryStream(file))
                using (ICryptoTransform decryptor = myAes.CreateDecryptor())
                using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                {
                    // With throwOnEndOfStream false, the read stops at the end of the decrypted
                    // data, and the resize drops the unused tail. For example, 32 ciphertext bytes
                    // from a 20-byte input come back as 20 bytes.
                    int length = cs.ReadAtLeast(fileDecripted, fileDecripted.Length, false);
                    Array.Resize(ref fileDecripted, length);
                    return fileDecripted;
                }
            }
        }

        private byte[] AesEncryptToBytes(byte[] fileBytes, byte[] key, byte[] iv)
        {
            byte[] encryptedMessage;
            using (Aes myAes = Aes.Create())
            {
                myAes.Key = key;
                myAes.IV = iv;
                myAes.Mode = CipherMode.ECB;
                using (MemoryStream ms = new MemoryStream())
                {
                    using (ICryptoTransform encryptor = myAes.CreateEncryptor())
                    using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                    {
                        if (fileBytes != null)
                        {
                            cs.Write(fileBytes, 0, fileBytes.Length);
                        }
                    }
                    // ToArray runs after the CryptoStream is disposed because disposal writes the
                    // final padded block, and a closed MemoryStream still returns its contents.
                    encryptedMessage = ms.ToArray();
                }
            }

            return encryptedMessage;
        }

        private string bytesToString(byte[] bytes)
        {
            string cadena = "";
            foreach (byte v in bytes)
            {
                // Each byte becomes the char with the same code (0–255). stringToBytes reverses
                // this and keeps only the low byte of any higher char.
                cadena += ((char)v).ToString();
            }
            return cadena;
        }

        private byte[] stringToBytes(string striVal)
        {
            byte[] res = new byte[striVal.Length];
            for (int i = 0; i < striVal.Length; i++)
            {
                res[i] = (byte)striVal[i];
            }
            return res;
        }

        public byte[] getKey(bool useUserName, string userName)
        {
            string originalKey = "";
            if (useUserName)
            {
                originalKey = userName;
            }
            string userDataMd5 = "<KEY_MATERIAL_PLACEHOLDER>";
            originalKey += userDataMd5;
            // The name fills the start of the key string and the fixed string fills the rest, so
            // the length stays that of userDataMd5. A false flag or a null name leaves just the
            // fixed string.
            originalKey = originalKey.Substring(0, userDataMd5.Length);
            return getSumary(originalKey);
        }

        private byte[] getSumary(String originalKey)
        {
            Sha1Manager sha1Manager = new Sha1Manager();
            byte[] token = new byte[16];
            // Only the first 16 bytes of the digest are kept, which gives an AES-128 key.
            Array.Copy(sha1Manager.getSHA1MessageDigest(originalKey), 0, token, 0, token.Length);
            return token;
        }

    }
}
