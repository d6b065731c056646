namespace SelreDex.Crypto
{
    /// <summary>
    /// 公开了可用于安全性的各种密码哈希算法实现 提供哈希加密算法实现。
    /// </summary>
    public enum HashAlgorithms
    {
        /// <summary>
        /// 默认
        /// </summary>
        Default,
        /// <summary>
        /// 哈希算法 MD5
        /// </summary>
        MD5,
        /// <summary>
        /// 安全哈希算法 SHA1
        /// </summary>
        SHA1,
        /// <summary>
        /// 安全哈希算法 SHA256
        /// </summary>
        SHA256,
        /// <summary>
        /// 安全哈希算法 SHA384
        /// </summary>
        SHA384,
        /// <summary>
        /// 安全哈希算法 SHA512
        /// </summary>
        SHA512,
        /// <summary>
        /// 哈希算法 SM3
        /// </summary>
        SM3
    }
}
