/*
 * Checks each cipher class end to end: AES and SM4 against fixed block values and by round trip,
 * RSA and SM2 key generation, file readers, signing and verification, and the errors raised for
 * empty input, unsupported options, mismatched formats and bad files. AssertRsaWorks is the shared
 * check for any RSA key pair, and the helpers at the end write PEM, certificate and PFX files
 * through TempFile so the readers have real files to open.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace SelreDex.Crypto.Tests
{
    public class CryptoTests
    {
        private static readonly byte[] Text = "Hello, 你好!".FromUTF8String();
        /// <summary>
        /// Passed as the SM2 signer id; signing and verifying must use the same id.
        /// </summary>
        private static readonly byte[] SM2Id = "1234567812345678".FromUTF8String();

        [Fact]
        public void AesRoundTripsAndMatchesPublishedVector()
        {
            // A 5-byte key still round-trips, so the constructor accepts keys shorter than any AES
            // key size.
            var aes = new AES("short".FromUTF8String());
            Assert.Equal(Text, aes.Decrypt(aes.Encrypt(Text)));

            // ECB with no padding maps one 16-byte block to one 16-byte block, so the result can
            // be compared directly to a fixed value.
            var ecb = new AES("2b7e151628aed2a6abf7158809cf4f3c".FromHex(), null, CipherMode.ECB, PaddingMode.None);
            Assert.Equal("3AD77BB40D7A3660A89ECAF32466EF97", ecb.Encrypt("6bc1bee22e409f96e93d7e117393172a".FromHex()).ToHex());

            // AES256 gives a 32-byte key, while the IV stays 16 bytes, the block size, for every
            // key size.
            var key = AES.GenerateSecretKey(AES.KeySize.AES256);
            Assert.Equal(32, key.Key.Length);
            Assert.Equal(16, key.IV.Length);
        }

        [Fact]
        public void Sm4MatchesPublishedVectorAndRoundTrips()
        {
            var block = "0123456789abcdeffedcba9876543210".FromHex();
            var ecb = new SM4(block, null, CipherMode.ECB, PaddingMode.None);
            Assert.Equal("681EDF34D206965E86B3E94F536E4246", ecb.Encrypt(block).ToHex());

            var key = SM4.GenerateSecretKey();
            var cbc = new SM4(key.Key, key.IV);
            Assert.Equal(Text, cbc.Decrypt(cbc.Encrypt(Text)));

            // Built without an IV, the instance still decrypts its own output.
            var noIv = new SM4(key.Key);
            Assert.Equal(Text, noIv.Decrypt(noIv.Encrypt(Text)));
        }

        [Theory]
        [InlineData(RSA.PrivateKey.PrivateKeyFormat.Pkcs1, RSA.PublicKey.PublicKeyFormat.Pkcs1)]
        [InlineData(RSA.PrivateKey.PrivateKeyFormat.Pkcs8, RSA.PublicKey.PublicKeyFormat.X509)]
        public void RsaGeneratesKeysThatEncryptAndSign(RSA.PrivateKey.PrivateKeyFormat format, RSA.PublicKey.PublicKeyFormat publicFormat)
        {
            var pair = RSA.GenerateKeyPair(format);
            Assert.Equal(format, pair.PrivateKey.Format);
            Assert.Equal(publicFormat, pair.PublicKey.Format);
            AssertRsaWorks(pair);
        }

        [Fact]
        public void RsaKeyFilesGiveWorkingKeyPairs()
        {
            var pkcs1 = RSA.GenerateKeyPair(RSA.PrivateKey.PrivateKeyFormat.Pkcs1);
            var pkcs8 = RSA.GenerateKeyPair(RSA.PrivateKey.PrivateKeyFormat.Pkcs8);
            // The PEM labels must match the key format: the RSA-prefixed labels for Pkcs1, the
            // plain ones for Pkcs8 and X509.
            AssertRsaWorks(new RSA.KeyPair(new RSA.PemReader(WritePem("RSA PRIVATE KEY", pkcs1.PrivateKey.Key)),
                                           new RSA.PemReader(WritePem("RSA PUBLIC KEY", pkcs1.PublicKey.Key))));
            AssertRsaWorks(new RSA.KeyPair(new RSA.PemReader(WritePem("PRIVATE KEY", pkcs8.PrivateKey.Key)),
                                           new RSA.PemReader(WritePem("PUBLIC KEY", pkcs8.PublicKey.Key))));

            var (cer, pfx) = WriteRsaCertificate();
            // The private key comes from the password-protected PFX and the public key from the
            // certificate; both are written from the same key.
            AssertRsaWorks(new RSA.KeyPair(new RSA.PfxReader(pfx, "secret"), new RSA.CertReader(cer)));
        }

        [Fact]
        public void Sm2EncryptsInBothFormatsAndSigns()
        {
            var pair = SM2.GenerateKeyPair();
            // Each format must round-trip with a single instance; mixing formats is covered in
            // Sm2CipherFormatsDoNotMix.
            foreach (var format in new[] { SM2.CipherFormat.C1C2C3, SM2.CipherFormat.C1C3C2 })
            {
                var sm2 = new SM2(pair, format);
                Assert.Equal(Text, sm2.Decrypt(sm2.Encrypt(Text)));
            }

            var signer = new SM2(pair, SM2Id);
            var signature = signer.Sign(Text);
            Assert.True(signer.Verify(Text, signature));
            Assert.False(signer.Verify("changed".FromUTF8String(), signature));
            // Converting the signature to raw R and S and back to ASN.1 must still verify.
            Assert.True(signer.Verify(Text, SM2.ToAsn1(SM2.ToRs(signature))));

            // The two exported strings are fed straight back into the import methods, which must
            // rebuild the same keys.
            var hex = pair.ToHexStrings();
            var base64 = pair.ToBase64Strings();
            foreach (var imported in new[] { SM2.KeyPair.ImportKeyPairFromHexString(hex[0], hex[1]),
                                             SM2.KeyPair.ImportKeyPairFromBase64String(base64[0], base64[1]) })
            {
                Assert.Equal(pair.PrivateKey, imported.PrivateKey);
                Assert.Equal(pair.PublicKey, imported.PublicKey);
            }
        }

        [Fact]
        public void Sm2KeyFilesGiveWorkingKeyPair()
        {
            var privateKey = new SM2.PemReader(DataFile("sm2.pem")).Read();
            var publicKey = new SM2.CertReader(DataFile("sm2.crt")).Read();
            Assert.Equal(32, privateKey.Length);
            // 32 bytes is the private scalar and 65 bytes the uncompressed public point (one
            // prefix byte plus two 32-byte coordinates).
            Assert.Equal(65, publicKey.Length);

            var sm2 = new SM2(new SM2.KeyPair(privateKey, publicKey), SM2.CipherFormat.C1C3C2);
            Assert.Equal(Text, sm2.Decrypt(sm2.Encrypt(Text)));
        }

        [Fact]
        public void EmptyInputIsRejected()
        {
            var sm4 = SM4.GenerateSecretKey();
            var encryptors = new IEncryptor[] { new AES(sm4.Key), new SM4(sm4.Key, sm4.IV), new SM2(SM2.GenerateKeyPair(), SM2.CipherFormat.C1C2C3) };
            foreach (var encryptor in encryptors)
            {
                // Empty arrays are reported as ArgumentNullException, not ArgumentException, by
                // all three encryptors.
                Assert.Throws<ArgumentNullException>(() => encryptor.Encrypt(Array.Empty<byte>()));
                Assert.Throws<ArgumentNullException>(() => encryptor.Decrypt(Array.Empty<byte>()));
            }
        }

        [Fact]
        public void UnsupportedOptionsThrow()
        {
            var key = SM4.GenerateSecretKey();
            // The lambda covers both construction and Encrypt, so either step may throw for
            // ANSIX923 padding or CFB mode.
            Assert.Throws<NotSupportedException>(() => new SM4(key.Key, key.IV, CipherMode.CBC, PaddingMode.ANSIX923).Encrypt(Text));
            Assert.Throws<NotSupportedException>(() => new SM4(key.Key, key.IV, CipherMode.CFB).Encrypt(Text));

            var rsa = new RSA(RSA.GenerateKeyPair(), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            Assert.Throws<NotSupportedException>(() => rsa.Sign(Text, HashAlgorithms.SM3));
        }

        [Fact]
        public void Sm2CipherFormatsDoNotMix()
        {
            var pair = SM2.GenerateKeyPair();
            var cipher = new SM2(pair, SM2.CipherFormat.C1C3C2).Encrypt(Text);
            // C1C3C2 output fed to a C1C2C3 instance fails inside the decrypt with
            // InvalidCipherTextException.
            Assert.Throws<Org.BouncyCastle.Crypto.InvalidCipherTextException>(() => new SM2(pair, SM2.CipherFormat.C1C2C3).Decrypt(cipher));
        }

        [Fact]
        public void ReadersRejectMissingAndWrongFiles()
        {
            // A new Guid name in the temp folder gives a path that does not exist.
            var missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // The readers check the path in their constructors, before any Read.
            Assert.Throws<FileNotFoundException>(() => new RSA.PemReader(missing));
            Assert.Throws<FileNotFoundException>(() => new RSA.CertReader(missing));
            Assert.Throws<FileNotFoundException>(() => new RSA.PfxReader(missing, "secret"));
            Assert.Throws<FileNotFoundException>(() => new SM2.PemReader(missing));
            Assert.Throws<FileNotFoundException>(() => new SM2.CertReader(missing));

            var (cer, _) = WriteRsaCertificate();
            // An RSA certificate parses as a file, but reading it as SM2 fails with
            // FormatException.
            Assert.Throws<FormatException>(() => new SM2.CertReader(cer).Read());
        }

        private static void AssertRsaWorks(RSA.KeyPair pair)
        {
            var rsa = new RSA(pair, RSAEncryptionPadding.Pkcs1);
            Assert.Equal(Text, rsa.Decrypt(rsa.Encrypt(Text)));

            var signature = rsa.Sign(Text);
            Assert.True(rsa.Verify(Text, signature));
            // Changing the data must make verification fail, not only succeed for the original.
            Assert.False(rsa.Verify("changed".FromUTF8String(), signature));
        }

        private static (string Cer, string Pfx) WriteRsaCertificate()
        {
            using var key = System.Security.Cryptography.RSA.Create(2048);
            var request = new CertificateRequest("CN=test", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // Validity runs from a day ago to a day ahead, so the certificate is valid while the
            // test runs.
            using var cert = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            // The .cer export holds only the certificate and public key; the private key travels
            // in the password-protected PFX.
            return (TempFile.Write("test.cer", cert.Export(X509ContentType.Cert)),
                    TempFile.Write("test.pfx", cert.Export(X509ContentType.Pfx, "secret")));
        }

        private static string WritePem(string label, byte[] data) =>
            TempFile.Write("key.pem", new string(PemEncoding.Write(label, data)).FromASCIIString());

        private static string DataFile(string name) => Path.Combine(AppContext.BaseDirectory, "data", name);
    }

    internal static class TempFile
    {
        public static string Write(string name, byte[] data)
        {
            // Each call gets its own new temp directory, so repeated names such as key.pem do not
            // overwrite each other.
            var folder = Directory.CreateTempSubdirectory().FullName;
            var path = Path.Combine(folder, name);
            File.WriteAllBytes(path, data);
            return path;
        }
    }
}
