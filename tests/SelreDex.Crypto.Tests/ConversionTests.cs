/*
 * Checks the conversion helpers against fixed inputs: random key and character generation, Base64,
 * hex and charset conversions, reading integers in both byte orders, reading PEM blocks and
 * joining URL path segments. Each test builds its inputs directly or through TempFile, which is
 * defined alongside the crypto tests.
 */
using SelreDex.Crypto.Http;
using Xunit;

namespace SelreDex.Crypto.Tests
{
    public class ConversionTests
    {
        [Fact]
        public void KeyGeneratorGivesAskedLengthAndAlphabet()
        {
            // The generators take a length; zero is rejected with ArgumentException rather than
            // returning an empty string.
            Assert.Equal(16, KeyGenerator.GenerateSecretKey(16).Length);

            var digits = KeyGenerator.GenerateRandomNumber(40);
            Assert.Equal(40, digits.Length);
            Assert.All(digits, c => Assert.True(char.IsAsciiDigit(c)));

            var letters = KeyGenerator.GenerateRandomAlphabet(40);
            Assert.Equal(40, letters.Length);
            Assert.All(letters, c => Assert.True(char.IsAsciiLetter(c)));

            Assert.Throws<ArgumentException>(() => KeyGenerator.GenerateSecretKey(0));
            Assert.Throws<ArgumentException>(() => KeyGenerator.GenerateRandomNumber(0));
            Assert.Throws<ArgumentException>(() => KeyGenerator.GenerateRandomAlphabet(0));
        }

        [Fact]
        public void StringsConvertToBytesAndBack()
        {
            // These seven bytes include 0xFF and 0x00 so both ends of the byte range are covered,
            // and the length leaves Base64 padding of two characters.
            var bytes = new byte[] { 0x03, 0x05, 0xFF, 0x00, 0x19, 0x27, 0x32 };
            Assert.Equal("AwX/ABknMg==", bytes.ToBase64());
            Assert.Equal("AwX/ABknMg==", new ReadOnlySpan<byte>(bytes).ToBase64());
            Assert.Equal(bytes, "AwX/ABknMg==".FromBase64());
            Assert.Equal("0305FF00192732", bytes.ToHex());
            Assert.Equal("0305FF00192732", new ReadOnlySpan<byte>(bytes).ToHex());
            // ToHex produces upper case, while FromHex is given lower case here, so parsing
            // accepts either case.
            Assert.Equal(bytes, "0305ff00192732".FromHex());

            // gb2312 is not one of the named cases in FromCharsetString, so it reaches the default
            // branch that registers the code page provider before looking the encoding up; each
            // character becomes two bytes.
            var gb2312 = "中文".FromCharsetString("gb2312");
            Assert.Equal(new byte[] { 0xD6, 0xD0, 0xCE, 0xC4 }, gb2312);
            Assert.Equal("中文", gb2312.ToCharsetString("gb2312"));
            // Upper-case charset names are also accepted by the span overload.
            Assert.Equal("中文", new ReadOnlySpan<byte>(gb2312).ToCharsetString("GB2312"));
        }

        [Fact]
        public void ByteOrderReadsBothOrders()
        {
            // With these bytes little endian ToInt reads 01 02 03 04 as 0x04030201, and ToUint on
            // the span from index 4 reads 05 06 07 F8 as 0xF8070605.
            var data = new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0xF8 };
            Assert.Equal(0x04030201, ByteOrders.LittleEndian.ToInt(data));
            Assert.Equal(0x01020304, ByteOrders.BigEndian.ToInt(data));
            Assert.Equal(0x0201, ByteOrders.LittleEndian.ToShort(data));
            Assert.Equal(0x0102, ByteOrders.BigEndian.ToShort(data));
            // The high byte 0xF8 sets the sign bit, so the little-endian long is negative and the
            // expected value needs an unchecked cast.
            Assert.Equal(unchecked((long)0xF807060504030201), ByteOrders.LittleEndian.ToLong(data));
            Assert.Equal(0x01020304050607F8, ByteOrders.BigEndian.ToLong(data));
            Assert.Equal(0xF8070605u, ByteOrders.LittleEndian.ToUint(data.AsSpan(4)));

            // Each reader needs its full width (4, 2 or 8 bytes); one byte short throws
            // ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => ByteOrders.BigEndian.ToInt(new byte[3]));
            Assert.Throws<ArgumentOutOfRangeException>(() => ByteOrders.BigEndian.ToShort(new byte[1]));
            Assert.Throws<ArgumentOutOfRangeException>(() => ByteOrders.BigEndian.ToLong(new byte[7]));
        }

        [Fact]
        public void ReadPemFileReadsEachPart()
        {
            // Block B spans two Base64 lines, BAUG and Bwg=, which must be joined before decoding
            // to give 4, 5, 6, 7, 8.
            var path = TempFile.Write("two.pem", ("-----BEGIN A-----\nAQID\n-----END A-----\n" +
                                                  "-----BEGIN B-----\nBAUG\nBwg=\n-----END B-----\n").FromASCIIString());
            Assert.Equal(new byte[] { 1, 2, 3 }, path.ReadPemFile());
            // The argument picks the block by index; without it the first block is read.
            Assert.Equal(new byte[] { 4, 5, 6, 7, 8 }, path.ReadPemFile(1));
        }

        [Fact]
        public void ConcatPathSegmentsFollowsItsRules()
        {
            Assert.Equal("http://www.abc.com/index.aspx/default.aspx", "http://www.abc.com".ConcatPathSegments("index.aspx", "default.aspx"));
            // An empty base still yields a leading slash, and the trailing slash of the segment is
            // dropped.
            Assert.Equal("/v3/pay", "".ConcatPathSegments("v3/pay/"));
            // Null, empty and bare "/" segments are skipped, and slashes at the joins are
            // collapsed to one.
            Assert.Equal("a/b", "a/".ConcatPathSegments("/b", null!, "", "/"));
            Assert.Equal("a", "a".ConcatPathSegments("/"));
            Assert.Throws<ArgumentNullException>(() => ((string)null!).ConcatPathSegments("a"));
        }
    }
}
