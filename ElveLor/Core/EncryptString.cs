/*
 * Turns strings into reversible text and back, and computes lowercase MD5 hex digests of files and
 * strings. Encrypt always writes AES output behind a fixed prefix. Decrypt uses that prefix to
 * choose the AES or DES path, so the prefix and the AES helpers must stay in step. Every cipher
 * helper catches its own exceptions and returns its input, so those paths hand back text and never
 * throw.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using Tracing;

namespace ElveLor.Core
{
    class EncryptString
    {
        /// <summary>
        /// Null and empty input come back unchanged and get no prefix. If EncryptAES fails it
        /// returns the plaintext, which then sits behind the prefix. Decrypt later hands that text
        /// back without the prefix.
        /// </summary>
        public static string Encrypt(string originalText)
        {
            if (string.IsNullOrEmpty(originalText))
            {
                return originalText;
            }

            return AesPrefix + EncryptAES(originalText, "CRYPTO_KEY_PLACEHOLDER");

        }
        /// <summary>
        /// Text that cannot be decrypted, such as a plain string without the prefix, fails inside
        /// the chosen helper. It comes back unchanged, apart from the prefix being dropped on the
        /// AES path.
        /// </summary>
        public static string Decrypt(string ciphertext)
        {
            if (string.IsNullOrEmpty(ciphertext))
            {
                return ciphertext;
            }

            // Values stored by earlier versions are single DES and carry no prefix.
            if (ciphertext.StartsWith(AesPrefix, StringComparison.Ordinal))
            {
                return DecryptAES(ciphertext.Substring(AesPrefix.Length), "CRYPTO_KEY_PLACEHOLDER");
            }

            return DecryptDES(ciphertext, "CRYPTO_KEY_PLACEHOLDER");
        }
        /// <summary>
        /// 获得文件的MD5
        /// </summary>
        public static string GetFileMD5(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return string.Empty;
            }
            try
            {
                // FileShare.ReadWrite lets the hash be taken while another process has the file
                // open for writing.
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    HashAlgorithm algorithm = System.Security.Cryptography.MD5.Create();
                    // BitConverter gives pairs such as "AB-CD", so dropping the dashes and
                    // lowering the case leaves 32 hex characters for the 16-byte digest.
                    return BitConverter.ToString(algorithm.ComputeHash(fs)).Replace("-", "").ToLower();
                }
            }
            catch (Exception ex)
            {
                Trace.Warning("Failed to get MD5 hash for file {0}, {1}", fileName, ex.Message);
                return string.Empty;
            }
        }
        /// <summary>
        /// Returns the same result as the one-argument overload, but the out flag marks a
        /// permission failure. The flag stays false for a missing file and for every other
        /// exception.
        /// </summary>
        public static string GetFileMD5(string fileName, out bool isUnAuhorized)
        {
            isUnAuhorized = false;
            if (!File.Exists(fileName))
            {
                return string.Empty;
            }
            try
            {
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    HashAlgorithm algorithm = System.Security.Cryptography.MD5.Create();
                    return BitConverter.ToString(algorithm.ComputeHash(fs)).Replace("-", "").ToLower();
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                isUnAuhorized = true;
                Trace.Warning("Failed to get MD5 hash for file {0}, {1}", fileName, ex.Message);
                return string.Empty;
            }
            catch (Exception ex)
            {
                Trace.Warning("Failed to get MD5 hash for file {0}, {1}", fileName, ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// 获得字符串的MD5码
        /// </summary>
        public static string GetStringMD5(string str)
        {
            // UnicodeEncoding is UTF-16 little-endian, so "ab" hashes as 4 bytes and the digest
            // differs from one taken over the UTF-8 bytes. A null str throws instead of returning
            // empty.
            UnicodeEncoding ue = new UnicodeEncoding();
            byte[] inputBytes = ue.GetBytes(str);
            System.Security.Cryptography.MD5 md5 = new MD5CryptoServiceProvider();
            byte[] hash = md5.ComputeHash(inputBytes);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // Each byte becomes two hex digits, so 10 gives "0a" and the result is always 32
                // characters.
                sb.AppendFormat("{0:x2}", hash[i]);
            }
            return sb.ToString().ToLower();
        }
        #region 私有方法
        /// <summary>
        /// Des 加密
        /// </summary>
        /// <param name="encryptString">加密串</param>
        /// <param name="encryptKey">加密密钥,取前8位</param>
        private static string EncryptDES(string encryptString, string encryptKey)
        {
            try
            {
                byte[] rgbKey = Encoding.UTF8.GetBytes(encryptKey.Substring(0, 8));
                byte[] rgbIV = DesIV;
                byte[] inputByteArray = Encoding.UTF8.GetBytes(encryptString);
                DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();
                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream, dCSP.CreateEncryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                cStream.FlushFinalBlock();
                return Convert.ToBase64String(mStream.ToArray());
            }
            catch
            {
                return encryptString;
            }
        }

        /// <summary>
        /// Des 解密
        /// </summary>
        /// <param name="decryptString">解密串</param>
        /// <param name="decryptKey">解密密钥,取前8位</param>
        private static string DecryptDES(string decryptString, string decryptKey)
        {
            try
            {
                // The key is the UTF-8 bytes of its first 8 characters. A key shorter than 8
                // characters, or one that encodes to other than 8 bytes, throws and ends in the
                // catch.
                byte[] rgbKey = Encoding.UTF8.GetBytes(decryptKey.Substring(0, 8));
                byte[] rgbIV = DesIV;
                byte[] inputByteArray = Convert.FromBase64String(decryptString);
                DESCryptoServiceProvider DCSP = new DESCryptoServiceProvider();
                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream, DCSP.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                cStream.FlushFinalBlock();
                return Encoding.UTF8.GetString(mStream.ToArray());
            }
            catch
            {
                return decryptString;
            }
        }

        /// <summary>
        /// Shared by both DES helpers, its 8 bytes match the DES block size. Changing it stops DES
        /// values made with it from decrypting.
        /// </summary>
        private static byte[] DesIV = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// Decrypt compares this prefix ordinally, so case must match exactly.
        /// </summary>
        private const string AesPrefix = "AES:";

        /// <summary>
        /// AES with the SHA-256 of the key and a new random IV, which leads the result
        /// </summary>
        private static string EncryptAES(string encryptString, string encryptKey)
        {
            try
            {
                using (Aes aes = Aes.Create())
                using (SHA256 sha = SHA256.Create())
                {
                    // SHA-256 always yields 32 bytes, so any key text becomes a 256-bit AES key.
                    aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(encryptKey));
                    // A fresh IV on each call makes the same text encrypt differently every time.
                    // The IV is stored at the front so DecryptAES can recover it.
                    aes.GenerateIV();
                    byte[] inputByteArray = Encoding.UTF8.GetBytes(encryptString);
                    byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(inputByteArray, 0, inputByteArray.Length);
                    // For example, 5 UTF-8 bytes pad to one 16-byte block. The output is then 16
                    // IV bytes plus 16 cipher bytes, 32 in all, which Base64 turns into 44
                    // characters, 48 with the prefix.
                    byte[] output = new byte[aes.IV.Length + cipher.Length];
                    aes.IV.CopyTo(output, 0);
                    cipher.CopyTo(output, aes.IV.Length);
                    return Convert.ToBase64String(output);
                }
            }
            catch
            {
                return encryptString;
            }
        }

        private static string DecryptAES(string decryptString, string decryptKey)
        {
            try
            {
                using (Aes aes = Aes.Create())
                using (SHA256 sha = SHA256.Create())
                {
                    byte[] inputByteArray = Convert.FromBase64String(decryptString);
                    aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(decryptKey));
                    // BlockSize is 128 bits, so the first 16 bytes become the IV and the rest is
                    // ciphertext. Input shorter than 16 bytes makes Array.Copy throw, and the
                    // input is returned.
                    byte[] iv = new byte[aes.BlockSize / 8];
                    Array.Copy(inputByteArray, iv, iv.Length);
                    aes.IV = iv;
                    return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(inputByteArray, iv.Length, inputByteArray.Length - iv.Length));
                }
            }
            catch
            {
                // A wrong key or altered bytes usually fail the padding check and end here.
                return decryptString;
            }
        }

        #endregion
    }
}
