/*
 * Forwards byte-level Encrypt and Decrypt to a wrapped IEncryptor, while EncryptObject and
 * DecryptObject return their data unchanged.
 */
namespace SelreDex.Crypto.Http
{
    /// <summary>
    /// 不对对象加密
    /// </summary>
    public sealed class NonObjectEncryptor : IObjectEncryptor
    {
        public NonObjectEncryptor(IEncryptor encryptor)
        {
            // A null encryptor is rejected here, and the readonly field is set only in this
            // constructor, so Encrypt and Decrypt never see a null.
            _encryptor = encryptor ?? throw new ArgumentNullException(nameof(encryptor));
        }

        /// <summary>
        /// 表示数据分片加密器。
        /// </summary>
        private readonly IEncryptor _encryptor;
        /// <summary>
        /// 将指定的字节数组解密并返回解密后的字节数组。
        /// </summary>
        /// <param name="cipherText">要解密的字节数组。</param>
        /// <returns>解密后的字节数组。</returns>
        public byte[] Decrypt(byte[] cipherText)
        {
            return _encryptor.Decrypt(cipherText);
        }
        /// <summary>
        /// 将指定的字节数组加密并返回加密后的字节数组。
        /// </summary>
        /// <param name="plainText">要加密的字节数组</param>
        /// <returns>加密后的字节数组。</returns>
        public byte[] Encrypt(byte[] plainText)
        {
            return _encryptor.Encrypt(plainText);
        }

        /// <summary>
        /// Both the encryptor and charset arguments are ignored, and the same reference is returned
        /// rather than a copy.
        /// </summary>
        public T EncryptObject<T>(IEncryptor encryptor, T data, string charset) where T : class
        {
            return data;
        }
        public T DecryptObject<T>(IEncryptor encryptor, T data, string charset) where T : class
        {
            return data;
        }
    }
}
