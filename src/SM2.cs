/*
 * Wraps BouncyCastle SM2 on the sm2p256v1 curve for public-key encryption, decryption, signing and
 * verification, using raw key bytes held in a KeyPair. Encryption runs the engine in its native
 * C1C2C3 layout, and TransformCipherFormat reorders bytes to or from C1C3C2 when that format was
 * chosen. Signing builds an SM2Signer per call from the chosen digest and an optional user ID.
 * Static helpers generate keys and convert signatures between 64-byte r||s and DER form. Nested
 * readers pull key bytes from a certificate or a PEM file.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;

namespace SelreDex.Crypto
{
    public class SM2 : IEncryptor, ISigner
    {
        /// <summary>
        /// The private key is read as an unsigned big-endian scalar and the public key as an
        /// encoded curve point. Encrypt and Verify use only the public key; Decrypt and Sign use
        /// only the private key.
        /// </summary>
        private readonly KeyPair _keyPair;
        private readonly X9ECParameters _ec;
        private readonly CipherFormat _format;
        /// <summary>
        /// User ID for signatures; it stays null when the format-only constructor is used.
        /// </summary>
        private readonly byte[] _id;

        #region public methods

        /// <summary>
        /// Encryption constructor: _id is not set, so signing through this instance uses no
        /// explicit ID.
        /// </summary>
        public SM2(KeyPair keyPair, CipherFormat format)
        {
            _keyPair = keyPair ?? throw new ArgumentNullException(nameof(keyPair));
            _ec = GMNamedCurves.GetByName("sm2p256v1");
            _format = format;
        }

        /// <summary>
        /// 使用 SM2 私钥解密数据
        /// </summary>
        /// <param name="cipherText">合法的密文数据，格式须与构造时指定的一致</param>
        /// <returns>解密后的数据</returns>
        public byte[] Decrypt(byte[] cipherText)
        {
            // An empty array is rejected with ArgumentNullException, the same as null.
            if (cipherText == null || cipherText.Length == 0)
            {
                throw new ArgumentNullException(nameof(cipherText));
            }

            // The engine expects C1C2C3, so C1C3C2 input is reordered first. The configured format
            // must match the one used to encrypt, or the C3 check inside the engine fails.
            if (_format == CipherFormat.C1C3C2)
            {
                cipherText = TransformCipherFormat(CipherFormat.C1C2C3, cipherText);
            }

            // Key objects are rebuilt from the stored bytes on every call; nothing is cached
            // between calls.
            var ecParams = new ECPrivateKeyParameters(
                new BigInteger(1, _keyPair.PrivateKey),
                new ECDomainParameters(_ec));

            var sm2Engine = new SM2Engine();
            sm2Engine.Init(false, ecParams);

            return sm2Engine.ProcessBlock(cipherText, 0, cipherText.Length);
        }

        /// <summary>
        /// 使用 SM2 公钥加密数据
        /// </summary>
        /// <param name="plainText">未加密的明文数据</param>
        /// <returns>加密后的数据，默认为 C1C2C3 格式</returns>
        public byte[] Encrypt(byte[] plainText)
        {
            if (plainText == null || plainText.Length == 0)
            {
                throw new ArgumentNullException(nameof(plainText));
            }

            var ecParams = new ECPublicKeyParameters(
                _ec.Curve.DecodePoint(_keyPair.PublicKey),
                new ECDomainParameters(_ec));

            var sm2Engine = new SM2Engine();
            // A fresh SecureRandom supplies the ephemeral key, so encrypting the same plaintext
            // twice gives different ciphertext.
            sm2Engine.Init(true, new ParametersWithRandom(ecParams, new SecureRandom()));

            // The output is C1 (a 65-byte point on this curve), then C2 of the plaintext's length,
            // then the 32-byte SM3 hash C3. For example, a 10-byte plaintext gives 107 bytes.
            var cipherBytes = sm2Engine.ProcessBlock(plainText, 0, plainText.Length);
            if (_format == CipherFormat.C1C3C2)
            {
                cipherBytes = TransformCipherFormat(_format, cipherBytes);
            }
            return cipherBytes;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Reorders ciphertext between layouts without changing its length; C1 stays in front and
        /// C3 is taken as 32 bytes. c1Len is two coordinates plus a prefix byte: (256+7)/8*2+1 =
        /// 65. For a 107-byte C1C2C3 input with target C1C3C2, bytes 0–64 are copied unchanged,
        /// bytes 75–106 (C3) move to 65–96, and bytes 65–74 (C2) move to 97–106.
        /// </summary>
        private byte[] TransformCipherFormat(CipherFormat targetFormat, byte[] cipherBytes)
        {
            var c1Len = ((_ec.Curve.FieldSize + 7) / 8 * 2) + 1;
            var targetBytes = new byte[cipherBytes.Length];

            switch (targetFormat)
            {
                // targetFormat names the layout wanted, so this case reads its input as C1C3C2: C3
                // sits right after C1 and C2 fills the rest.
                case CipherFormat.C1C2C3:
                    {
                        // 转化为 C1C2C3
                        Buffer.BlockCopy(cipherBytes, 0, targetBytes, 0, c1Len);
                        // C2
                        Buffer.BlockCopy(cipherBytes, c1Len + 32, targetBytes, c1Len, cipherBytes.Length - c1Len - 32);
                        // C3
                        Buffer.BlockCopy(cipherBytes, c1Len, targetBytes, cipherBytes.Length - 32, 32);
                    }
                    break;
                case CipherFormat.C1C3C2:
                    {
                        // 转化为 C1C3C2
                        Buffer.BlockCopy(cipherBytes, 0, targetBytes, 0, c1Len);
                        // C3
                        Buffer.BlockCopy(cipherBytes, cipherBytes.Length - 32, targetBytes, c1Len, 32);
                        // C2
                        Buffer.BlockCopy(cipherBytes, c1Len, targetBytes, c1Len + 32, cipherBytes.Length - c1Len - 32);
                    }
                    break;
                default:
                    throw new NotSupportedException("sm2 cipher format");
            }
            return targetBytes;
        }

        /// <summary>
        /// D.ToByteArray is signed two's complement, so the private key can be 33 bytes with a
        /// leading zero, or shorter than 32. The BigInteger(1, ...) reading used elsewhere treats
        /// either as the same value. The public key is the encoded point Q.
        /// </summary>
        public static KeyPair GenerateKeyPair()
        {
            var parameters = new ECKeyGenerationParameters(new ECDomainParameters(GMNamedCurves.GetByName("sm2p256v1")), new SecureRandom());

            var keyGenerator = new ECKeyPairGenerator();
            keyGenerator.Init(parameters);
            var asymmetricCipherKeyPair = keyGenerator.GenerateKeyPair();

            var privateKeyParameters = (ECPrivateKeyParameters)asymmetricCipherKeyPair.Private;
            var publicKeyParameters = (ECPublicKeyParameters)asymmetricCipherKeyPair.Public;

            return new KeyPair(privateKeyParameters.D.ToByteArray(), publicKeyParameters.Q.GetEncoded());
        }

        #endregion

        #region Sign sm2

        /// <summary>
        /// Signing constructor: _format takes the enum default C1C2C3, so Encrypt and Decrypt on
        /// this instance use that layout.
        /// </summary>
        public SM2(KeyPair keyPair, byte[]? id = null)
        {
            _keyPair = keyPair ?? throw new ArgumentNullException(nameof(keyPair));
            _ec = GMNamedCurves.GetByName("sm2p256v1");
            _id = id!;
        }

        /// <summary>
        /// Chains to the format constructor and then sets the ID, so the instance serves both
        /// encryption and signing.
        /// </summary>
        public SM2(KeyPair keyPair, CipherFormat format, byte[]? id = null)
            : this(keyPair, format)
        {
            _id = id!;
        }

        /// <summary>
        /// Hashes inside SM2Signer with the chosen digest and returns the signature that
        /// BouncyCastle encodes as a DER sequence of r and s. ToRs converts that to 64 raw bytes
        /// when needed.
        /// </summary>
        public byte[] Sign(byte[] plainText, HashAlgorithms algorithm = HashAlgorithms.Default)
        {
            var signer = new SM2Signer(ConvertToIDigest(algorithm));

            signer.Init(true, GetCipherParameters(true));
            signer.BlockUpdate(plainText, 0, plainText.Length);

            return signer.GenerateSignature();
        }

        /// <summary>
        /// Verification succeeds only when the digest and ID match those used for signing; a
        /// different algorithm argument or ID gives false.
        /// </summary>
        public bool Verify(byte[] plainText, byte[] signatureText, HashAlgorithms algorithm = HashAlgorithms.Default)
        {
            var signer = new SM2Signer(ConvertToIDigest(algorithm));

            signer.Init(false, GetCipherParameters(false));
            signer.BlockUpdate(plainText, 0, plainText.Length);
            return signer.VerifySignature(signatureText);
        }

        private ICipherParameters GetCipherParameters(bool isPrivateKey)
        {
            ICipherParameters ecCipherParameters;
            if (isPrivateKey)
            {
                ecCipherParameters = new ECPrivateKeyParameters(
                    new BigInteger(1, _keyPair.PrivateKey),
                    new ECDomainParameters(_ec));
            }
            else
            {
                ecCipherParameters = new ECPublicKeyParameters(
                    _ec.Curve.DecodePoint(_keyPair.PublicKey),
                    new ECDomainParameters(_ec));
            }

            // An empty ID is treated like null: no ParametersWithID wrapper is added, so the
            // signer falls back to its own default ID.
            if (_id != null && _id.Length > 0)
            {
                return new ParametersWithID(ecCipherParameters, _id);
            }
            return ecCipherParameters;
        }

        /// <summary>
        /// Default and SM3 both map to SM3. Each call returns a new digest object, so no hash state
        /// is shared between signatures.
        /// </summary>
        private static IDigest ConvertToIDigest(HashAlgorithms algorithm)
        {
            IDigest digest;
            switch (algorithm)
            {
                case HashAlgorithms.Default:
                case HashAlgorithms.SM3:
                    digest = new SM3Digest();
                    break;
                case HashAlgorithms.SHA256:
                    digest = new Sha256Digest();
                    break;
                case HashAlgorithms.SHA384:
                    digest = new Sha384Digest();
                    break;
                case HashAlgorithms.SHA512:
                    digest = new Sha512Digest();
                    break;
                case HashAlgorithms.SHA1:
                    digest = new Sha1Digest();
                    break;
                case HashAlgorithms.MD5:
                    digest = new MD5Digest();
                    break;
                default:
                    throw new NotSupportedException("Hash algorithm is required!!!");
            }
            return digest;
        }

        /// <summary>
        /// Packs a raw 64-byte signature, with r in bytes 0–31 and s in bytes 32–63, into a DER
        /// SEQUENCE of two INTEGERs. Both values are read as unsigned, and Slice throws if fewer
        /// than 64 bytes are given.
        /// </summary>
        public static byte[] ToAsn1(ReadOnlySpan<byte> rs)
        {
            var r = new BigInteger(1, rs.Slice(0, 32).ToArray());
            var s = new BigInteger(1, rs.Slice(32, 32).ToArray());

            return new DerSequence(new Asn1Encodable[]
            {
                new DerInteger(r),
                new DerInteger(s)
            }).GetDerEncoded();
        }

        /// <summary>
        /// Each INTEGER is right-aligned into its 32-byte half, so a 31-byte r lands at offset 1
        /// and byte 0 stays zero. A null sequence yields an empty array.
        /// </summary>
        public static byte[] ToRs(ReadOnlySpan<byte> asn1)
        {
            var seq = Asn1Sequence.GetInstance(asn1.ToArray());
            if (seq != null)
            {
                byte[] rsBytes = new byte[64];
                var offset = 0;
                var parser = seq.Parser;

                if (parser.ReadObject() is DerInteger r)
                {
                    var rBytes = r.PositiveValue.ToByteArrayUnsigned();
                    Buffer.BlockCopy(rBytes, 0, rsBytes, offset + 32 - rBytes.Length, rBytes.Length);
                    offset += 32;
                }
                if (parser.ReadObject() is DerInteger s)
                {
                    var sBytes = s.PositiveValue.ToByteArrayUnsigned();
                    Buffer.BlockCopy(sBytes, 0, rsBytes, offset + 32 - sBytes.Length, sBytes.Length);
                }
                return rsBytes;
            }
            return new byte[0];
        }

        #endregion


        /// <summary>
        /// 加密格式
        /// </summary>
        public enum CipherFormat
        {
            /// <summary>
            /// 旧密文数据格式
            /// </summary>
            C1C2C3 = 0,
            /// <summary>
            /// SM2 密文数据格式
            /// </summary>
            C1C3C2 = 1
        }

        /// <summary>
        /// SM2 密钥对
        /// </summary>
        public class KeyPair
        {
            /// <summary>
            /// SM2 密钥对
            /// </summary>
            /// <param name="privateKey">私钥</param>
            /// <param name="publicKey">公钥</param>
            public KeyPair(byte[] privateKey, byte[] publicKey)
            {
                // The arrays are stored by reference, not copied, so later changes to them change
                // the keys.
                PrivateKey = privateKey;
                PublicKey = publicKey;
            }

            /// <summary>
            /// SM2 私钥
            /// </summary>
            public byte[] PrivateKey { get; private set; }

            /// <summary>
            /// SM2 公钥
            /// </summary>
            public byte[] PublicKey { get; private set; }

            /// <summary>
            /// 解析 base64 字符串为 SM2 密钥对
            /// </summary>
            /// <param name="privateKey">base64 私钥</param>
            /// <param name="publicKey">base64 公钥</param>
            /// <returns>密钥对</returns>
            public static KeyPair ImportKeyPairFromBase64String(string privateKey, string publicKey)
            {
                return new KeyPair(privateKey.FromBase64(), publicKey.FromBase64());
            }

            /// <summary>
            /// 解析 hex 字符串为 SM2 密钥对
            /// </summary>
            /// <param name="privateKey">hex 私钥</param>
            /// <param name="publicKey">hex 公钥</param>
            /// <returns>密钥对</returns>
            public static KeyPair ImportKeyPairFromHexString(string privateKey, string publicKey)
            {
                return new KeyPair(privateKey.FromHex(), publicKey.FromHex());
            }

            /// <summary>
            /// 解析 utf8 字符串为 SM2 密钥对
            /// </summary>
            /// <param name="privateKey">utf8 字符串私钥</param>
            /// <param name="publicKey">utf8 字符串公钥</param>
            /// <returns>SM2 密钥对</returns>
            public static KeyPair ImportKeyPairFromUTF8String(string privateKey, string publicKey)
            {
                return new KeyPair(privateKey.FromUTF8String(), publicKey.FromUTF8String());
            }

            /// <summary>
            /// 解析 ascii 字符串为 SM2 密钥对
            /// </summary>
            /// <param name="privateKey">ascii 字符串私钥</param>
            /// <param name="publicKey">ascii 字符串公钥</param>
            /// <returns>SM2 密钥对</returns>
            public static KeyPair ImportKeyPairFromASCIIString(string privateKey, string publicKey)
            {
                return new KeyPair(privateKey.FromASCIIString(), publicKey.FromASCIIString());
            }

            /// <summary>
            /// 解析对应编码的字符串为 SM2 密钥对
            /// </summary>
            /// <param name="privateKey">对应编码字符串私钥</param>
            /// <param name="publicKey">对应编码字符串公钥</param>
            /// <param name="charset">字符编码</param>
            /// <returns>SM2 密钥对</returns>
            public static KeyPair ImportKeyPairFromCharsetString(string privateKey, string publicKey, string charset)
            {
                // The bytes are the charset encoding of the given strings, with no check of length
                // or curve membership here.
                return new KeyPair(privateKey.FromCharsetString(charset), publicKey.FromCharsetString(charset));
            }
        }

        /// <summary>
        /// SM2 证书读取器
        /// </summary>
        public class CertReader
        {
            private readonly string _filePath;

            /// <summary>
            /// SM2 证书读取器
            /// </summary>
            /// <param name="filePath">证书文件路径</param>
            /// <exception cref="FileNotFoundException"></exception>
            public CertReader(string filePath)
            {
                // Existence is checked once, at construction; Read opens the file again on every
                // call.
                if (!File.Exists(filePath))
                {
                    throw new FileNotFoundException($"'{filePath}' isn't found!!!");
                }
                _filePath = filePath;
            }

            /// <summary>
            /// 读取 SM2 证书公钥
            /// </summary>
            /// <returns>公钥字节流</returns>
            /// <exception cref="FormatException"></exception>
            public byte[] Read()
            {
                using var fileStream = File.OpenRead(_filePath);
                var certificate = new X509CertificateParser().ReadCertificate(fileStream);

                // Parses one X.509 certificate. FormatException is thrown if none is read or its
                // key is not an EC key; otherwise the encoded public point is returned.
                if (certificate?.GetPublicKey() is not ECPublicKeyParameters ecPublicKey)
                {
                    throw new FormatException("the cert file is invalid sm2 certificate!!!");
                }
                return ecPublicKey.Q.GetEncoded();
            }
        }

        /// <summary>
        /// SM2 pem 密钥读取器
        /// </summary>
        public class PemReader
        {
            private readonly string _filePath;

            /// <summary>
            /// SM2 pem 密钥读取器
            /// </summary>
            /// <param name="filePath">pem 文件路径</param>
            /// <exception cref="FileNotFoundException"></exception>
            public PemReader(string filePath)
            {
                if (!File.Exists(filePath))
                {
                    throw new FileNotFoundException($"'{filePath}' isn't found!!!");
                }

                _filePath = filePath;
            }

            /// <summary>
            /// 读取 SM2 pem 密钥
            /// </summary>
            /// <returns>密钥字节流</returns>
            /// <exception cref="FormatException"></exception>
            public byte[] Read()
            {
                // ReadPemFile supplies bytes that are then parsed as DER; only a null result is
                // checked here.
                byte[] pemBytes = _filePath.ReadPemFile();
                if (pemBytes == null)
                {
                    throw new FormatException("the file is invalid sm2 ec pem file!!!");
                }

                // The decoded structure must be a SEQUENCE with at least two elements; the second
                // one is taken as the key.
                if (new Asn1InputStream(pemBytes).ReadObject() is not DerSequence decSeq || decSeq.Count < 2)
                {
                    throw new FormatException("the file is invalid sm2 ec pem file!!!");
                }

                // GetEncoded returns the element with its DER header. Slicing off two bytes leaves
                // only the content when the length fits in one byte, as it does for a 32-byte
                // octet string.
                var ecPoint = decSeq[1].GetEncoded().AsSpan().Slice(2);
                return ecPoint.ToArray();
            }
        }
    }

    /// <summary>
    /// SM2 扩展方法类
    /// </summary>
    public static class SM2Extension
    {
        /// <summary>
        /// 将 SM2 密钥对转换成 Base64 字符串数组
        /// </summary>
        /// <param name="source">SM2 密钥对</param>
        /// <returns>Base64 字符串数组</returns>
        public static string[] ToBase64Strings(this SM2.KeyPair source)
        {
            // A null key pair yields an empty array rather than throwing. Otherwise index 0 is the
            // private key and index 1 the public key.
            if (source == null)
            {
                return new string[0];
            }
            return new string[2] { source.PrivateKey.ToBase64(), source.PublicKey.ToBase64() };
        }

        /// <summary>
        /// 将 SM2 密钥对转换成 Hex 字符串数组
        /// </summary>
        /// <param name="source">SM2 密钥对</param>
        /// <returns>Hex 字符串数组</returns>
        public static string[] ToHexStrings(this SM2.KeyPair source)
        {
            // Same layout as ToBase64Strings: private key first, then public key, as hex.
            if (source == null)
            {
                return new string[0];
            }
            return new string[2] { source.PrivateKey.ToHex(), source.PublicKey.ToHex() };
        }
    }
}
