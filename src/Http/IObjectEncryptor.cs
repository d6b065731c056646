namespace SelreDex.Crypto.Http
{
    /// <summary>
    /// 表示对象加解密器
    /// </summary>
    public interface IObjectEncryptor : IEncryptor
    {
        //
        // 摘要:
        //     Encrypts the object using the given encryptor.
        T EncryptObject<T>(IEncryptor encryptor, T data, string charset) where T : class;

        //
        // 摘要:
        //     Decrypts the object using the given encryptor.
        T DecryptObject<T>(IEncryptor encryptor, T data, string charset) where T : class;
    }
}
