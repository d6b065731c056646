using System;

namespace SelreDex.Crypto 
{
    /// <summary>
    /// Byte order extension class
    /// </summary>
    public static class ByteOrderExtension
    {
        /// <summary>
        /// Convert input data to int
        /// </summary>
        /// <param name="order"></param>
        /// <param name="data"></param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        /// <returns></returns>
        public static int ToInt(this ByteOrders order, ReadOnlySpan<byte> data)
        {
            // Only a default span (for example, from a null array) equals null. An empty
            // array-backed span fails the length check instead, with ArgumentOutOfRangeException.
            if(data == null)
               throw new ArgumentNullException(nameof(data));
            // Only the first 4 bytes are read, and longer spans are accepted.
            if(data.Length < 4)
               throw new ArgumentOutOfRangeException(nameof(data), "the length of data should be 4!!!");
            
            int result = 0;
            // Any value other than LittleEndian is treated as big-endian. Bytes 01 02 03 04 give
            // 0x04030201 little-endian and 0x01020304 big-endian. A top byte of 0x80 or more makes
            // the result negative.
            if(order == ByteOrders.LittleEndian)
                result = (data[0] & 0xFF) | ((data[1] & 0xFF) << 8) | ((data[2] & 0xFF) << 0x10) | ((data[3] & 0xFF) << 0x18);
            else
                result = ((data[0] & 0xFF) << 0x18) | ((data[1] & 0xFF) << 0x10) | ((data[2] & 0xFF) << 8) | (data[3] & 0xFF);
            return result;
        }

        /// <summary>
        /// Convert input data to uint
        /// </summary>
        /// <param name="order"></param>
        /// <param name="data"></param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        /// <returns></returns>
        public static uint ToUint(this ByteOrders order, ReadOnlySpan<byte> data)
        {
            // The bits are reinterpreted without a range check, so -1 becomes 4294967295.
            return (uint)order.ToInt(data);
        }

        /// <summary>
        /// Convert input data to short
        /// </summary>
        /// <param name="order"></param>
        /// <param name="data"></param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        /// <returns></returns>
        public static short ToShort(this ByteOrders order, ReadOnlySpan<byte> data)
        {
            if(data == null)
               throw new ArgumentNullException(nameof(data));
            if(data.Length < 2)
               throw new ArgumentOutOfRangeException(nameof(data), "the length of data should be 2!!!");
            
            short result = 0;
            // The cast to short truncates to 16 bits, so bytes FF FF give -1.
            if(order == ByteOrders.LittleEndian)
                result = (short)((data[0] & 0xFF) | ((data[1] & 0xFF) << 8));
            else
                result = (short)(((data[0] & 0xFF) << 8) | (data[1] & 0xFF));
            return result;
        }

        /// <summary>
        /// Convert input data to ushort
        /// </summary>
        /// <param name="order"></param>
        /// <param name="data"></param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        /// <returns></returns>
        public static ushort ToUshort(this ByteOrders order, ReadOnlySpan<byte> data)
        {
            // -1 becomes 65535.
            return (ushort)order.ToShort(data);
        }

        /// <summary>
        /// Convert input data to long
        /// </summary>
        /// <param name="order"></param>
        /// <param name="data"></param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        /// <returns></returns>
        public static long ToLong(this ByteOrders order, ReadOnlySpan<byte> data)
        {
            if(data == null)
               throw new ArgumentNullException(nameof(data));
            if(data.Length < 8)
               throw new ArgumentOutOfRangeException(nameof(data), "the length of data should be 8!!!");
            
            long result = 0;
            // Each byte is widened to long before shifting. An int shift uses only the low 5 bits
            // of the count, so << 32 on an int would not move the byte at all.
            if(order == ByteOrders.LittleEndian)
                result = (long)data[0] & 0xFF | ((long)(data[1] & 0xFF) << 8) | ((long)(data[2] & 0xFF) << 16) | ((long)(data[3] & 0xFF) << 24) | 
                        ((long)(data[4] & 0xFF) << 32) | ((long)(data[5] & 0xFF) << 40) | ((long)(data[6] & 0xFF) << 48) | ((long)(data[7] & 0xFF) << 56);
            else
                result = ((long)data[4] & 0xFF) << 24 | ((long)(data[5] & 0xFF) << 16) | ((long)(data[6] & 0xFF) << 8) | ((long)data[7] & 0xFF) | 
                        ((long)(data[0] & 0xFF) << 56) | ((long)(data[1] & 0xFF) << 48) | ((long)(data[2] & 0xFF) << 40) | ((long)(data[3] & 0xFF) << 32);
            return result;
        }

        /// <summary>
        /// Convert input data to ulong
        /// </summary>
        /// <param name="order"></param>
        /// <param name="data"></param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        /// <returns></returns>
        public static ulong ToUlong(this ByteOrders order, ReadOnlySpan<byte> data)
        {
            // The bits are reinterpreted, so -1 becomes 18446744073709551615.
            return (ulong)order.ToLong(data);
        }
    }
}
