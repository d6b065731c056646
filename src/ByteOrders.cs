namespace SelreDex.Crypto
{
    /// <summary>
    /// 字节顺序
    /// </summary>
    /// <remarks>
    /// 网络传输协议中的字节顺序通常都定义成网络字节顺序：大端字节顺序
    /// </remarks>
    public enum ByteOrders
    {
        /// <summary>
        /// 小端
        /// </summary>
        LittleEndian,
        /// <summary>
        /// 大端
        /// </summary>
        BigEndian
    }
}
