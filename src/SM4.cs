/*
 * Symmetric SM4 block encryption on BouncyCastle, configured once with a key, an IV, a cipher mode
 * and a padding mode. The constructor normalizes key and IV to 16 bytes. Encrypt and Decrypt each
 * ask GetCipherByMode for a new buffered cipher and its parameters, initialize it for one
 * direction and process the whole input in one DoFinal call, so no cipher state survives between
 * calls. GenerateSecretKey produces a key and IV pair wrapped in a SecretKey.
 */
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;
using System.Security.Cryptography;

namespace SelreDex.Crypto
{
    /// <summary>
    /// SM4 分包算法密钥封装类
    /// </summary>
    public class SM4 : IEncryptor
    {
        /// <summary>
        /// Mode and padding are stored unchecked; unsupported values only fail when Encrypt or
        /// Decrypt builds the cipher.
        /// </summary>
        private readonly CipherMode _mode;
        private readonly PaddingMode _padding;
        private readonly byte[] _passphrase;
        private readonly byte[] _iv;

        /// <summary>
        /// SM4 分包秘钥封装类
        /// </summary>
        /// <param name="passphrase">对称秘钥，只支持 16 bytes</param>
        /// <param name="iv">CBC 模式初始密钥建议使用，只支持 16 bytes</param>
        /// <param name="mode">加密模式</param>
        /// <param name="padding">补词模式</param>
        /// <exception cref="ArgumentNullException"></exception>
        public SM4(byte[] passphrase, byte[]? iv = null, CipherMode mode = CipherMode.CBC, PaddingMode padding = PaddingMode.PKCS7)
        {
            // An empty key is rejected like a null one; any other length is accepted and
            // normalized.
            if (passphrase == null || passphrase.Length == 0)
            {
                throw new ArgumentNullException(nameof(passphrase));
            }

            this._mode = mode;
            this._padding = padding;
            this._passphrase = IsPassphraseLengthValid(passphrase) ? passphrase : FillPassphrase(passphrase);
            // A null iv becomes 16 zero bytes, and ECB never uses it. An iv of the wrong length is
            // padded or truncated to 16 bytes, the same way as the key.
            this._iv = IsIVLengthValid(iv) ? iv : FillIV(iv);
        }

        /// <summary>
        /// 秘钥是否符合长度限制
        /// </summary>
        /// <param name="passphrase"></param>
        /// <returns></returns>
        private static bool IsPassphraseLengthValid(byte[] passphrase) => passphrase?.Length == 16;

        /// <summary>
        /// 如果秘钥不为 16 字节则进行填充
        /// </summary>
        /// <param name="passphrase"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        protected virtual byte[] FillPassphrase(byte[] passphrase)
        {
            // Short keys are zero-padded and long ones keep only their first 16 bytes. A 10-byte
            // key becomes those 10 bytes plus six zeros, and a 20-byte key loses its last four
            // bytes. A subclass override must still return 16 bytes for SM4.
            if (passphrase == null)
            {
                throw new ArgumentNullException(nameof(passphrase));
            }
            byte[] tmp;
            if (passphrase.Length < 16)
            {
                tmp = new byte[16];
                Buffer.BlockCopy(passphrase, 0, tmp, 0, passphrase.Length);
            }
            else
            {
                tmp = new byte[16];
                Buffer.BlockCopy(passphrase, 0, tmp, 0, tmp.Length);
            }
            return tmp;
        }

        /// <summary>
        /// <para>初始密钥是否为 16 个字符串</para>
        /// </summary>
        /// <param name="iv"></param>
        /// <returns></returns>
        private static bool IsIVLengthValid(byte[] iv) => iv?.Length == 16;

        /// <summary>
        /// <para>如果 iv 不为 16 个字符则进行填充</para>
        /// </summary>
        /// <param name="iv"></param>
        /// <returns></returns>
        protected virtual byte[] FillIV(byte[] iv)
        {
            // Same length rule as FillPassphrase, but a null IV returns the zeroed buffer instead
            // of throwing.
            byte[] tmp = new byte[16];
            if (iv == null)
            {
                return tmp;
            }

            if (iv.Length < 16)
            {
                Buffer.BlockCopy(iv, 0, tmp, 0, iv.Length);
            }
            else
            {
                Buffer.BlockCopy(iv, 0, tmp, 0, tmp.Length);
            }
            return tmp;
        }

        /// <summary>
        /// 根据加密方法和位元符号的方式进行解密
        /// </summary>
        /// <param name="cipherText"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="NotSupportedException"></exception>
        public byte[] Decrypt(byte[] cipherText)
        {
            // Ciphertext must come from the same key, IV, mode and padding. Otherwise DoFinal
            // either throws on bad padding or returns wrong bytes.
            if (cipherText == null || cipherText.Length == 0)
            {
                throw new ArgumentNullException(nameof(cipherText));
            }

            var tuple = GetCipherByMode(_mode, _padding);
            tuple.Item1.Init(false, tuple.Item2);

            return tuple.Item1.DoFinal(cipherText);
        }

        /// <summary>
        /// 根据加密方法和位元符号的方式进行加密
        /// </summary>
        /// <param name="plainText"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="NotSupportedException"></exception>
        public byte[] Encrypt(byte[] plainText)
        {
            // With PKCS7 the output is the input rounded up to the next multiple of 16, always
            // adding at least one byte: 16 bytes in gives 32 out, and 20 bytes in gives 32.
            if (plainText == null || plainText.Length == 0)
            {
                throw new ArgumentNullException(nameof(plainText));
            }

            var tuple = GetCipherByMode(_mode, _padding);
            tuple.Item1.Init(true, tuple.Item2);

            return tuple.Item1.DoFinal(plainText);
        }

        /// <summary>
        /// 根据加密方法和填充方式获取密码器及其参数
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="padding"></param>
        /// <returns></returns>
        /// <exception cref="NotSupportedException"></exception>
        private Tuple<IBufferedCipher, ICipherParameters> GetCipherByMode(CipherMode mode, PaddingMode padding)
        {
            IBlockCipherPadding? blockCipherPadding;
            // Padding is resolved first, so an unsupported padding throws even when the mode is
            // also unsupported.
            switch (padding)
            {
                case PaddingMode.None:
                    // Without padding, the cipher accepts only input whose length is a multiple of
                    // the 16-byte block; other lengths make DoFinal throw.
                    blockCipherPadding = null;
                    break;
                case PaddingMode.PKCS7:
                    blockCipherPadding = new Pkcs7Padding();
                    break;
                case PaddingMode.Zeros:
                    // Zero padding is removed on decryption by stripping trailing zero bytes,
                    // which also strips any zeros the plaintext itself ended with.
                    blockCipherPadding = new ZeroBytePadding();
                    break;
                case PaddingMode.ANSIX923:
                case PaddingMode.ISO10126:
                default:
                    throw new NotSupportedException("the padding mode is not supported!!!");
            }

            IBufferedCipher bufferedCipher;
            ICipherParameters parameters;
            switch (mode)
            {
                case CipherMode.CBC:
                    bufferedCipher = blockCipherPadding == null ?
                        new BufferedBlockCipher(new CbcBlockCipher(new SM4Engine())) :
                        new PaddedBufferedBlockCipher(new CbcBlockCipher(new SM4Engine()), blockCipherPadding);
                    // CBC chains each block to the previous one, starting from _iv, so decryption
                    // needs the same IV that encryption used.
                    parameters = new ParametersWithIV(new KeyParameter(_passphrase, 0, _passphrase.Length), _iv);
                    break;
                case CipherMode.ECB:
                    bufferedCipher = blockCipherPadding == null ?
                        new BufferedBlockCipher(new SM4Engine()) :
                        new PaddedBufferedBlockCipher(new SM4Engine(), blockCipherPadding);
                    // ECB takes the key alone; _iv is not used.
                    parameters = new KeyParameter(_passphrase, 0, _passphrase.Length);
                    break;
                case CipherMode.OFB:
                case CipherMode.CFB:
                case CipherMode.CTS:
                default:
                    throw new NotSupportedException("The cipher mode is not supported!!!");
            }
            return new Tuple<IBufferedCipher, ICipherParameters>(bufferedCipher, parameters);
        }

        #region static method

        /// <summary>
        /// 随机生成 SM4 加密的秘钥以及初始向量
        /// </summary>
        public static SecretKey GenerateSecretKey()
        {
            // Key and IV come from two separate 16-byte calls to KeyGenerator, matching the
            // lengths the constructor expects.
            return new SecretKey(KeyGenerator.GenerateSecretKey(16), KeyGenerator.GenerateSecretKey(16));
        }

        #endregion

        /// <summary>
        /// SM4 秘钥对
        /// </summary>
        public class SecretKey
        {
            /// <summary>
            /// 构造
            /// </summary>
            /// <param name="key">秘钥数据</param>
            /// <param name="iv">初始向量</param>
            /// <exception cref="ArgumentNullException"></exception>
            public SecretKey(byte[] key, byte[] iv)
            {
                // Null is rejected, but lengths are not checked here; the SM4 constructor
                // normalizes them when the key is used.
                Key = key ?? throw new ArgumentNullException(nameof(key));
                IV = iv ?? throw new ArgumentNullException(nameof(iv));
            }

            /// <summary>
            /// 秘钥对
            /// </summary>
            public byte[] Key { get; private set; }

            /// <summary>
            /// 初始向量
            /// </summary>
            public byte[] IV { get; private set; }
        }
    }
}
