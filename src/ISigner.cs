namespace SelreDex.Crypto
{
    /// <summary>
    /// 表示分片签名器。
    /// </summary>
    /// <remarks>
    /// 签署和验证所输入数据。
    /// </remarks>
    public interface ISigner
    {
        /// <summary>
        /// 指定消息摘要算法和消息原始内容，进行签名。
        /// </summary>
        /// <param name="plainText">消息原始内容</param>
        /// <param name="algorithm">散列加密算法</param>
        /// <returns>签名</returns>
        byte[] Sign(byte[] plainText, HashAlgorithms algorithm = HashAlgorithms.Default);

        /// <summary>
        /// 使用指定的签名算法验签，指定消息摘要算法，消息密文（被签名的消息原始内容），签名字符串，验证签名。
        /// </summary>
        /// <param name="plainText">被签名的消息原始内容</param>
        /// <param name="signatureText">签名串</param>
        /// <param name="algorithm">散列加密算法</param>
        /// <returns>如果签名是正确的返回 true 。</returns>
        bool Verify(byte[] plainText, byte[] signatureText, HashAlgorithms algorithm = HashAlgorithms.Default);
    }
}
