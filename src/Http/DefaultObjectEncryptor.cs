/*
 * Encrypts or decrypts, in place, the string members of an object graph that carry
 * EncryptionAttribute. It does this by handing each string to a caller-supplied IEncryptor through
 * an AttributeParser, converting strings to bytes with the given charset and carrying ciphertext
 * as Base64.
 */
namespace SelreDex.Crypto.Http
{
    /// <summary>
    /// 默认的对象加解密器
    /// </summary>
    public class DefaultObjectEncryptor : IObjectEncryptor, IEncryptor
    {
        private readonly AttributeParser _parser;

        /// <summary>
        /// 默认的对象加解密器
        /// </summary>
        public DefaultObjectEncryptor()
        {
            _parser = new AttributeParser(typeof(EncryptionAttribute));
        }

        /// <summary>
        /// 加密数据对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="encryptor">加密器</param>
        /// <param name="data">对象</param>
        /// <param name="charset"></param>
        /// <returns></returns>
        public T EncryptObject<T>(IEncryptor encryptor, T data, string charset) where T : class
        {
            if (encryptor != null)
            {
                // Each marked string is encoded with the charset, encrypted and replaced by the
                // Base64 text of the result. A null encryptor leaves data untouched, and the same
                // reference is returned.
                _parser.Parse(data!,
                    plainText => encryptor.Encrypt(plainText.FromCharsetString(charset)).ToBase64() ?? plainText);
            }

            return data;
        }

        /// <summary>
        /// 解密数据对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="encryptor"></param>
        /// <param name="data"></param>
        /// <param name="charset"></param>
        /// <returns></returns>
        public T DecryptObject<T>(IEncryptor encryptor, T data, string charset) where T : class
        {
            if (encryptor != null)
            {
                // Base64 text is decoded, decrypted and turned back into a string with the same
                // charset, so both calls must use matching charset and key.
                _parser.Parse(data!,
                    cipherText => encryptor.Decrypt(cipherText.FromBase64()).ToCharsetString(charset) ?? cipherText);
            }

            return data;
        }

        #region IEncryptor

        /// <summary>
        /// Only present to satisfy IEncryptor; calling either method directly throws.
        /// </summary>
        public byte[] Encrypt(byte[] plainText) => throw new NotSupportedException();

        public byte[] Decrypt(byte[] cipherText) => throw new NotSupportedException();

        #endregion
    }
}
