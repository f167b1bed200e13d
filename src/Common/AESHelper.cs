/*
 * Encrypts and decrypts strings with AES. Encryption writes UTF-8 text through a CryptoStream into
 * memory and returns Base64, and decryption reverses those steps. Both methods build the key and
 * IV the same way, so ciphertext from AESEncrypt is read back by AESDecrypt when given the same
 * key string.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace VisibilityWPF.Common
{
    //AES加密解密帮助类
    internal class AESHelper
    {
        /// <summary>
        /// AES加密
        /// </summary>
        /// <param name="plainText">待加密文本</param>
        /// <param name="key">秘钥</param>
        /// <returns></returns>
        public static string AESEncrypt(string plainText, string key)
        {
            // Null and empty input both raise ArgumentNullException, named by the method-qualified
            // string, rather than returning an empty result.
            if (string.IsNullOrEmpty(plainText))
            {
                throw new ArgumentNullException("AESEncrypt.plainText");
            }

            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("AESEncrypt.key");
            }

            using (var aesAlg = new AesManaged())
            {
                // The key is the UTF-8 bytes of the string, so its byte length must be 16, 24 or
                // 32. A 16-character ASCII key gives AES-128, and any other length makes this
                // setter throw a CryptographicException.
                aesAlg.Key = Encoding.UTF8.GetBytes(key);
                // This IV must match the one built in AESDecrypt; changing one without the other
                // makes earlier ciphertext unreadable.
                aesAlg.IV = new byte[16];//初始化向量置为空

                var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);//定义一个AES加密transform
                using (var msEncrypt = new MemoryStream())
                {
                    // The writer and CryptoStream are disposed at the end of this block, which
                    // flushes the final padded block into msEncrypt; reading the array inside the
                    // block would miss that last block.
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    using (var swEncrypt = new StreamWriter(csEncrypt))
                    {
                        swEncrypt.Write(plainText);//写入
                    }

                    return Convert.ToBase64String(msEncrypt.ToArray());//再转换为Base64String类型输出
                }
            }
        }

        /// <summary>
        /// AES解密
        /// </summary>
        /// <param name="cipherText">待解密文本</param>
        /// <param name="key">秘钥</param>
        /// <returns></returns>
        public static string AESDecrypt(string cipherText, string key)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                throw new ArgumentNullException("AESDecrypt.cipherText");
            }

            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("AESDecrypt.key");
            }

            using (var aesAlg = new AesManaged())
            {

                aesAlg.Key = Encoding.UTF8.GetBytes(key);
                aesAlg.IV = new byte[16];//初始化向量置为空

                var decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);//定义一个AES解密transform
                // FromBase64String throws FormatException for text that isn't Base64, while a
                // wrong key or damaged data usually surfaces as a CryptographicException during
                // the read.
                using (var msDecrypt = new MemoryStream(Convert.FromBase64String(cipherText)))//用aes解密
                {
                    using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (var srDecrypt = new StreamReader(csDecrypt))
                        {
                            // ReadToEnd pulls every decrypted byte through the CryptoStream and
                            // decodes it as UTF-8, matching the StreamWriter's default encoding in
                            // AESEncrypt.
                            return srDecrypt.ReadToEnd();//得到解密文本
                        }
                    }
                }
            }
        }
    }
}
