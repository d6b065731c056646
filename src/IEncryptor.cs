namespace SelreDex.Crypto
{
    /// <summary>
    /// 表示分片加解密器。
    /// </summary>
    /// <remarks>
    /// 加密并解密分块的输入数据。
    /// </remarks>
    public interface IEncryptor
    {
        /// <summary>
        /// 将指定的字节数组加密并返回加密后的字节数组。
        /// </summary>
        /// <param name="plainText">要加密的字节数组</param>
        /// <returns>加密后的字节数组。</returns>
        byte[] Encrypt(byte[] plainText);

        /// <summary>
        /// 将指定的字节数组解密并返回解密后的字节数组。
        /// </summary>
        /// <param name="cipherText">要解密的字节数组。</param>
        /// <returns>解密后的字节数组。</returns>
        byte[] Decrypt(byte[] cipherText);
    }
}
