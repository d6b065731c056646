namespace SelreDex.Crypto.Http
{
    /// <summary>
    /// 表示对象加解密器
    /// </summary>
    public interface IObjectEncryptor : IEncryptor
    {
        /// <summary>
        /// Encrypts the object using the given encryptor.
        /// </summary>
        T EncryptObject<T>(IEncryptor encryptor, T data, string charset) where T : class;

        /// <summary>
        /// Decrypts the object using the given encryptor.
        /// </summary>
        T DecryptObject<T>(IEncryptor encryptor, T data, string charset) where T : class;
    }
}
