/*
 * Tests the managed engine CNETPInfoFormat directly. Every combination of compression, cipher and
 * output format must encode to something other than the input and decode back to it. The tests
 * also cover data split into OpOpen chunks followed by a final OpClose, engines from two separate
 * CGlobalKeys objects reading each other's data, and RSA data decoded with another engine's keys
 * throwing. Run feeds the data; RoundTrip calls InitKeysCrypt on each engine before encoding and
 * before decoding.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using NETPCryptLib;
using Xunit;

public class NETPCryptLibTests
{
    /// <summary>
    /// No input reaches int.MaxValue bytes, so with this chunk size Run skips OpOpen and passes all
    /// the data to a single OpClose.
    /// </summary>
    const int Whole = int.MaxValue;

    // OpOpen on each full chunk of data, then OpClose on what is left (empty when the chunks fill it)
    internal static byte[] Run(CNETPInfoFormat f, TNETPEnumZip zip, TNETPEnumEncrypt encrypt, TNETPEnumOutput output,
        TNETPEnumOperation oper, byte[] data, int chunk = Whole)
    {
        f.NETPBuf.optPNetzip = zip;
        f.NETPBuf.optPNetencrypt = encrypt;
        f.NETPBuf.optPNetoutput = output;
        f.NETPBuf.optPNetoper = oper;
        MemoryStream res = new MemoryStream();
        int pos = 0;
        // For example, with 1000 bytes and a chunk of 7, there are 142 OpOpen calls covering 994
        // bytes, then OpClose on the last 6 bytes.
        for (; data.Length - pos >= chunk; pos += chunk)
        {
            Buffer.BlockCopy(data, pos, f.NETPBuf.NETPbuffer, 0, chunk);
            f.NETPBuf.NETPbufferlen = chunk;
            f.OpOpen();
            res.Write(f.NETPBuf.NETPbuffer, 0, f.NETPBuf.NETPbufferlen);
        }
        // This runs even when nothing is left, so every message ends with exactly one OpClose.
        Buffer.BlockCopy(data, pos, f.NETPBuf.NETPbuffer, 0, data.Length - pos);
        f.NETPBuf.NETPbufferlen = data.Length - pos;
        f.OpClose();
        res.Write(f.NETPBuf.NETPbuffer, 0, f.NETPBuf.NETPbufferlen);
        return res.ToArray();
    }

    // encodes on f, then decodes on g, each from a fresh start of its streams
    static byte[] RoundTrip(CNETPInfoFormat f, CNETPInfoFormat g, TNETPEnumZip zip, TNETPEnumEncrypt encrypt,
        TNETPEnumOutput output, byte[] data, int chunk = Whole)
    {
        f.InitKeysCrypt();
        byte[] enc = Run(f, zip, encrypt, output, TNETPEnumOperation.TNETPOperEncode, data, chunk);
        // Ensures the chosen settings actually changed the bytes, so the round trip is not passing
        // through unchanged data.
        Assert.NotEqual(data, enc);
        g.InitKeysCrypt();
        return Run(g, zip, encrypt, output, TNETPEnumOperation.TNETPOperDecode, enc, chunk);
    }

    static CNETPInfoFormat NewEngine()
    {
        CNETPInfoFormat f = new CNETPInfoFormat();
        f.Initialize();
        return f;
    }

    [Fact]
    public void EachCompressionCipherAndOutputDecodesToTheInput()
    {
        CNETPInfoFormat f = NewEngine();
        byte[] data = Encoding.ASCII.GetBytes("The quick brown fox jumps over the lazy dog, again and again and again.");
        // The 36 combinations all run on one engine, with InitKeysCrypt between the encode and
        // decode steps.
        foreach (TNETPEnumZip zip in new[] { TNETPEnumZip.TNETPZipNone, TNETPEnumZip.TNETPZipGZip, TNETPEnumZip.TNETPZipZLib })
            foreach (TNETPEnumEncrypt encrypt in new[] { TNETPEnumEncrypt.TNETPEncryptNone, TNETPEnumEncrypt.TNETPEncryptBlowFish,
                TNETPEnumEncrypt.TNETPEncryptAES, TNETPEnumEncrypt.TNETPEncryptRSA })
                foreach (TNETPEnumOutput output in new[] { TNETPEnumOutput.TNETPOutputBinary, TNETPEnumOutput.TNETPOutputHex,
                    TNETPEnumOutput.TNETPOutputBase64 })
                    Assert.Equal(data, RoundTrip(f, f, zip, encrypt, output, data));
        foreach (TNETPEnumEncrypt encrypt in new[] { TNETPEnumEncrypt.TNETPEncryptBlowFish, TNETPEnumEncrypt.TNETPEncryptAES,
            TNETPEnumEncrypt.TNETPEncryptRSA })
        {
            Assert.Equal(data, RoundTrip(f, f, TNETPEnumZip.TNETPZipNone, encrypt, TNETPEnumOutput.TNETPOutputNone, data));
            // a second message on the same engine, with no InitKeysCrypt between
            Run(f, TNETPEnumZip.TNETPZipNone, encrypt, TNETPEnumOutput.TNETPOutputNone, TNETPEnumOperation.TNETPOperEncode, data);
            byte[] enc = Run(f, TNETPEnumZip.TNETPZipNone, encrypt, TNETPEnumOutput.TNETPOutputNone, TNETPEnumOperation.TNETPOperEncode, data);
            Assert.Equal(data, Run(f, TNETPEnumZip.TNETPZipNone, encrypt, TNETPEnumOutput.TNETPOutputNone, TNETPEnumOperation.TNETPOperDecode, enc));
        }
        // Base64 text broken into lines
        string base64 = Encoding.ASCII.GetString(Run(f, TNETPEnumZip.TNETPZipNone, TNETPEnumEncrypt.TNETPEncryptNone,
            TNETPEnumOutput.TNETPOutputBase64, TNETPEnumOperation.TNETPOperEncode, data)).Insert(20, "\r\n").Insert(42, "\r\n");
        // Decoding must skip the inserted CR LF pairs. The second insert position, 42, counts the
        // two characters added by the first insert.
        Assert.Equal(data, Run(f, TNETPEnumZip.TNETPZipNone, TNETPEnumEncrypt.TNETPEncryptNone, TNETPEnumOutput.TNETPOutputBase64,
            TNETPEnumOperation.TNETPOperDecode, Encoding.ASCII.GetBytes(base64)));
    }

    [Fact]
    public void LargeDataDecodesWhole()
    {
        CNETPInfoFormat f = NewEngine();
        // 100000 random bytes make the compressed stream run across many internal output chunks.
        byte[] data = RandomNumberGenerator.GetBytes(100000);
        Assert.Equal(data, RoundTrip(f, f, TNETPEnumZip.TNETPZipGZip, TNETPEnumEncrypt.TNETPEncryptNone, TNETPEnumOutput.TNETPOutputNone, data));
        Assert.Equal(data, RoundTrip(f, f, TNETPEnumZip.TNETPZipZLib, TNETPEnumEncrypt.TNETPEncryptNone, TNETPEnumOutput.TNETPOutputNone, data));
    }

    [Fact]
    public void StreamedChunksThatAreNotWholeBlocksDecodeToTheInput()
    {
        CNETPInfoFormat f = NewEngine();
        byte[] data = RandomNumberGenerator.GetBytes(1000);
        // OpOpen with the whole input, then OpClose with an empty buffer
        Assert.Equal(data, RoundTrip(f, f, TNETPEnumZip.TNETPZipNone, TNETPEnumEncrypt.TNETPEncryptAES, TNETPEnumOutput.TNETPOutputNone, data, 1000));
        Assert.Equal(data, RoundTrip(f, f, TNETPEnumZip.TNETPZipNone, TNETPEnumEncrypt.TNETPEncryptNone, TNETPEnumOutput.TNETPOutputBase64, data, 5));
        Assert.Equal(data, RoundTrip(f, f, TNETPEnumZip.TNETPZipNone, TNETPEnumEncrypt.TNETPEncryptRSA, TNETPEnumOutput.TNETPOutputNone, data, 100));
        // Seven-byte chunks do not line up with Blowfish's 8-byte blocks or with Base64's 3-byte
        // groups, so the engine must carry partial data from one call to the next.
        Assert.Equal(data, RoundTrip(f, f, TNETPEnumZip.TNETPZipZLib, TNETPEnumEncrypt.TNETPEncryptBlowFish, TNETPEnumOutput.TNETPOutputBase64, data, 7));
        Assert.Equal(data, RoundTrip(f, f, TNETPEnumZip.TNETPZipGZip, TNETPEnumEncrypt.TNETPEncryptAES, TNETPEnumOutput.TNETPOutputBase64, data, 7));
    }

    [Fact]
    public void GlobalKeysEnginesReadEachOthersData()
    {
        // Two separate CGlobalKeys instances produce engines whose data each can decode from the
        // other.
        CNETPInfoFormat f = new CGlobalKeys().GetInfoFormat();
        CNETPInfoFormat g = new CGlobalKeys().GetInfoFormat();
        byte[] data = RandomNumberGenerator.GetBytes(300);
        foreach (TNETPEnumEncrypt encrypt in new[] { TNETPEnumEncrypt.TNETPEncryptRSA, TNETPEnumEncrypt.TNETPEncryptAES,
            TNETPEnumEncrypt.TNETPEncryptBlowFish })
            Assert.Equal(data, RoundTrip(f, g, TNETPEnumZip.TNETPZipNone, encrypt, TNETPEnumOutput.TNETPOutputNone, data));
    }

    [Fact]
    public void RSADataDecodedWithOtherKeysThrows()
    {
        CNETPInfoFormat f = NewEngine();
        CNETPInfoFormat g = NewEngine();
        // ThrowsAny also accepts any exception type derived from CryptographicException.
        Assert.ThrowsAny<CryptographicException>(() => RoundTrip(f, g, TNETPEnumZip.TNETPZipNone, TNETPEnumEncrypt.TNETPEncryptRSA,
            TNETPEnumOutput.TNETPOutputNone, RandomNumberGenerator.GetBytes(50)));
    }
}
