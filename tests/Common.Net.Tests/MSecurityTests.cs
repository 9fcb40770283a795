/*
 * Round-trips MSecurity's password encryption of text and of files, checking that repeated
 * encryption differs and that wrong or short input fails.
 */
using System.Security.Cryptography;
using telneno;
using Xunit;

public class MSecurityTests {

    [Fact]
    public void EncryptsAndDecryptsATextWithAPassword() {
        string sCipher = MSecurity.EncryptText("motion profile é", "secret");

        // Two encryptions of the same input differ, yet both still decrypt, so each call adds
        // randomness that the cipher text carries along.
        Assert.NotEqual(sCipher, MSecurity.EncryptText("motion profile é", "secret"));
        Assert.Equal("motion profile é", MSecurity.DecryptText(sCipher, "secret"));
        Assert.ThrowsAny<CryptographicException>(() => MSecurity.DecryptText(sCipher, "wrong"));
        // Twenty zero bytes run out before the decryptor has read what it needs, which ends in
        // EndOfStreamException rather than a CryptographicException.
        Assert.Throws<EndOfStreamException>(() => MSecurity.DecryptText(Convert.ToBase64String(new byte[20]), "secret"));
    }

    [Fact]
    public void EncryptsAndDecryptsAFileWithAPassword() {
        string sDir = Directory.CreateTempSubdirectory().FullName;
        string sPlain = Path.Combine(sDir, "plain.bin"), sCipher = Path.Combine(sDir, "cipher.bin"), sBack = Path.Combine(sDir, "back.bin");
        byte[] aData = RandomNumberGenerator.GetBytes(100_003);
        File.WriteAllBytes(sPlain, aData);

        MSecurity.EncryptFile(sPlain, sCipher, "pw");
        MSecurity.DecryptFile(sCipher, sBack, "pw");

        // The 100_003 plain bytes are padded up to 100_016, the next multiple of 16 (6251 × 16),
        // and two 16-byte blocks come ahead of them.
        Assert.Equal(16 + 16 + 100_016, new FileInfo(sCipher).Length);
        Assert.Equal(aData, File.ReadAllBytes(sBack));
    }
}
