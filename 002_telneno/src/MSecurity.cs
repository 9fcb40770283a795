/*
 * Encrypts and decrypts text, streams and files with AES-256 in CBC mode under a password. Each
 * encryption draws a fresh 16-byte salt and 16-byte IV and writes them in the clear ahead of the
 * ciphertext. The key comes from the password and salt through PBKDF2-SHA256. Decryption reads
 * those 32 bytes back first, so both sides depend on this layout. The text versions carry the same
 * bytes as UTF-8 in and Base64 out.
 */
using System.Security.Cryptography;

namespace telneno;

public static class MSecurity {

    private const int SALT_LEN = 16;
    private const int IV_LEN = 16;
    private const int PBKDF2_ITER = 100_000;
    private const int KEY_LEN = 32; // AES‑256
    private const int COPY_BUFFER = 1 << 22; // 4 MiB for file copies

    public static string EncryptText(string sPlainText, string sPassword) {

        byte[] aPlain = System.Text.Encoding.UTF8.GetBytes(sPlainText);
        using var cipherStream = new MemoryStream();

        // The crypto stream must be disposed before ToArray, since disposal writes the final
        // padded block; reading earlier would lose the tail.
        using (Stream oEncryptS = EncryptStream(cipherStream, sPassword)) {
            oEncryptS.Write(aPlain, 0, aPlain.Length);
        }
        return Convert.ToBase64String(cipherStream.ToArray());
    }

    public static string DecryptText(string sCipherTextBase64, string sPassword) {

        byte[] aCipher = Convert.FromBase64String(sCipherTextBase64);
        using var cipherIn = new MemoryStream(aCipher);
        using var plainOut = new MemoryStream();

        using (Stream oDecryptS = DecryptStream(cipherIn, sPassword)) {
            oDecryptS.CopyTo(plainOut);
        }
        return System.Text.Encoding.UTF8.GetString(plainOut.ToArray());
    }

    /// <summary>
    /// The returned stream writes ciphertext into oDestStream as data is written to it and must be
    /// disposed to finish the last block; the salt and IV are already written when it is returned.
    /// With bLeaveOpen true, oDestStream stays open for its owner.
    /// </summary>
    public static Stream EncryptStream(Stream oDestStream, string sPassword, bool bLeaveOpen = true) {
        Aes oAes = Aes.Create();
        oAes.KeySize = 256;
        oAes.Mode = CipherMode.CBC;

        byte[] aSalt = RandomNumberGenerator.GetBytes(SALT_LEN);
        byte[] aIV = RandomNumberGenerator.GetBytes(IV_LEN);
        oAes.Key = DeriveKey(sPassword, aSalt);
        oAes.IV = aIV;

        oDestStream.Write(aSalt, 0, aSalt.Length);
        oDestStream.Write(aIV, 0, aIV.Length);

        ICryptoTransform oEncryptor = oAes.CreateEncryptor();
        return new OwningCryptoStream(oDestStream, oAes, oEncryptor, CryptoStreamMode.Write, bLeaveOpen);
    }

    /// <summary>
    /// Consumes the first 32 bytes of oSourceStream as salt and IV, throwing EndOfStreamException
    /// if fewer are there, then returns a stream that yields plaintext as it is read.
    /// </summary>
    public static Stream DecryptStream(Stream oSourceStream, string sPassword, bool bLeaveOpen = true) {
        byte[] aSalt = new byte[SALT_LEN];
        byte[] aIV = new byte[IV_LEN];

        oSourceStream.ReadExactly(aSalt);
        oSourceStream.ReadExactly(aIV);

        Aes oAes = Aes.Create();
        oAes.KeySize = 256;
        oAes.Mode = CipherMode.CBC;
        oAes.Key = DeriveKey(sPassword, aSalt);
        oAes.IV = aIV;

        ICryptoTransform oDecryptor = oAes.CreateDecryptor();
        return new OwningCryptoStream(oSourceStream, oAes, oDecryptor, CryptoStreamMode.Read, bLeaveOpen);
    }

    /// <summary>
    /// A CryptoStream that also owns the Aes instance, so the key object is released together with
    /// the stream rather than left to the caller.
    /// </summary>
    private sealed class OwningCryptoStream : CryptoStream {

        private Aes oOwnedAes;

        public OwningCryptoStream(Stream oStream, Aes oAes, ICryptoTransform oTransform, CryptoStreamMode eMode, bool bLeaveOpen) : base(oStream, oTransform, eMode, bLeaveOpen) {
            oOwnedAes = oAes;
        }

        protected override void Dispose(bool bDisposing) {
            // The base stream is finished first, and only then is the Aes object that created its
            // transform disposed.
            base.Dispose(bDisposing);
            if (bDisposing) { oOwnedAes.Dispose(); }
        }
    }

    /// <summary>
    /// FileMode.Create overwrites any existing destination; the file handle outlives the crypto
    /// stream, so the final block is written before the file closes.
    /// </summary>
    public static void EncryptFile(string sSourceFilePath, string sDestFilePath, string sPassword) {
        using var fsIn  = new FileStream(sSourceFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
        using var fsOut = new FileStream(sDestFilePath, FileMode.Create, FileAccess.Write, FileShare.None);
        using (Stream enc = EncryptStream(fsOut, sPassword, bLeaveOpen: true)) {
            fsIn.CopyTo(enc, COPY_BUFFER);
        }
    }

    public static void DecryptFile(string sSourceFilePath, string sDestFilePath, string sPassword) {
        using var fsIn  = new FileStream(sSourceFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
        using var fsOut = new FileStream(sDestFilePath, FileMode.Create, FileAccess.Write, FileShare.None);
        using (Stream dec = DecryptStream(fsIn, sPassword, bLeaveOpen: true)) {
            dec.CopyTo(fsOut, COPY_BUFFER);
        }
    }

    /// <summary>
    /// PBKDF2 with SHA-256 and 100,000 iterations turns the password and salt into a 32-byte key;
    /// the same password and salt always give the same key, which is how decryption recovers it.
    /// </summary>
    private static byte[] DeriveKey(string sPassword, byte[] aSalt) {
        return Rfc2898DeriveBytes.Pbkdf2(
            password: sPassword,
            salt: aSalt,
            iterations: PBKDF2_ITER,
            hashAlgorithm: HashAlgorithmName.SHA256,
            outputLength: KEY_LEN);
    }
}
