/*
 * Tests the CNETInfoFormat wrapper, which sits over the native record. Run starts the object
 * afresh with Initialize, sets the options, and then streams the data. CopyKeys uses reflection to
 * move one object's keys into another, so a second object can decode what the first encoded. The
 * tests also check the generated key sizes, check that regenerating the keys changes them, and
 * check that RSA data decoded with a different object's keys throws.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using NetCryptLib;
using Xunit;

public class NetCryptLibTests
{
    // starts info afresh, then OpOpen on each full chunk of data and OpClose on what is left
    static byte[] Run(CNETInfoFormat info, TNETEnumZip zip, TNETEnumEncrypt encrypt, TNETEnumOutput output,
        TNETEnumOperation oper, byte[] data, int chunk = int.MaxValue)
    {
        // Initialize comes first so that both sides of a round trip start from the object's
        // current keys and from an empty stream state.
        info.Initialize();
        info.NETbuf.optNetzip = zip;
        info.NETbuf.optNetencrypt = encrypt;
        info.NETbuf.optNetoutput = output;
        info.NETbuf.optNetoper = oper;
        // The options take effect only once AssignParams runs, so it must come after all four
        // assignments.
        info.NETbuf.AssignParams();
        MemoryStream res = new MemoryStream();
        int pos = 0;
        for (; data.Length - pos >= chunk; pos += chunk)
        {
            Buffer.BlockCopy(data, pos, info.NETbuf.NETbuffer, 0, chunk);
            info.NETbuf.NETbufferlen = chunk;
            info.OpOpen();
            res.Write(info.NETbuf.NETbuffer, 0, info.NETbuf.NETbufferlen);
        }
        Buffer.BlockCopy(data, pos, info.NETbuf.NETbuffer, 0, data.Length - pos);
        info.NETbuf.NETbufferlen = data.Length - pos;
        info.OpClose();
        res.Write(info.NETbuf.NETbuffer, 0, info.NETbuf.NETbufferlen);
        return res.ToArray();
    }

    static byte[] RoundTrip(CNETInfoFormat a, CNETInfoFormat b, TNETEnumZip zip, TNETEnumEncrypt encrypt,
        TNETEnumOutput output, byte[] data, int chunk = int.MaxValue)
    {
        byte[] enc = Run(a, zip, encrypt, output, TNETEnumOperation.TNETOperEncode, data, chunk);
        Assert.NotEqual(data, enc);
        return Run(b, zip, encrypt, output, TNETEnumOperation.TNETOperDecode, enc, chunk);
    }

    // gives b the keys that a's native record holds
    static void CopyKeys(CNETInfoFormat a, CNETInfoFormat b)
    {
        // Reads the current native key bytes into a's managed fields before they are copied.
        a.NETkeys.RetrieveFromObject();
        // Copies every public CNETKeys field except the one named "keys".
        foreach (FieldInfo field in typeof(CNETKeys).GetFields())
            if (field.Name != "keys")
                field.SetValue(b.NETkeys, field.GetValue(a.NETkeys));
        // Writes the copied values into b's native record. b's engine takes them at its next
        // Initialize.
        b.NETkeys.AssignObject();
    }

    [Fact]
    public void SecondObjectWithTheFirstsKeysDecodesEachCompressionCipherAndOutput()
    {
        using CNETInfoFormat a = new CNETInfoFormat();
        using CNETInfoFormat b = new CNETInfoFormat();
        CopyKeys(a, b);
        byte[] data = RandomNumberGenerator.GetBytes(500);
        foreach (TNETEnumZip zip in new[] { TNETEnumZip.TNETZipNone, TNETEnumZip.TNETZipGZip, TNETEnumZip.TNETZipZLib })
            foreach (TNETEnumEncrypt encrypt in new[] { TNETEnumEncrypt.TNETEncryptNone, TNETEnumEncrypt.TNETEncryptBlowFish,
                TNETEnumEncrypt.TNETEncryptAES, TNETEnumEncrypt.TNETEncryptRSA })
                foreach (TNETEnumOutput output in new[] { TNETEnumOutput.TNETOutputNone, TNETEnumOutput.TNETOutputBinary,
                    TNETEnumOutput.TNETOutputHex, TNETEnumOutput.TNETOutputBase64 })
                    if (zip != TNETEnumZip.TNETZipNone || encrypt != TNETEnumEncrypt.TNETEncryptNone || output != TNETEnumOutput.TNETOutputNone)
                        Assert.Equal(data, RoundTrip(a, b, zip, encrypt, output, data));
    }

    [Fact]
    public void StreamedChunksDecodeToTheInput()
    {
        using CNETInfoFormat a = new CNETInfoFormat();
        byte[] data = RandomNumberGenerator.GetBytes(1000);
        Assert.Equal(data, RoundTrip(a, a, TNETEnumZip.TNETZipZLib, TNETEnumEncrypt.TNETEncryptAES, TNETEnumOutput.TNETOutputBase64, data, 7));
    }

    [Fact]
    public void GeneratedKeysAreShownAndUsedAfterInitialize()
    {
        using CNETInfoFormat a = new CNETInfoFormat();
        using CNETInfoFormat b = new CNETInfoFormat();
        Assert.Equal(1024, a.NETkeys.NETRSAKeySize);
        // A 1024-bit modulus is 1024 / 8 = 128 bytes.
        Assert.Equal(128, a.NETkeys.NETRSAmodulus_size);
        // Only the first 128 bytes, the modulus length asserted above, are compared.
        byte[] modulus = a.NETkeys.NETRSAmodulus[..128];
        byte[] bfkey = (byte[])a.NETkeys.NETbfkey.Clone();
        byte[] aeskey = (byte[])a.NETkeys.NETAESkey.Clone();
        Assert.NotEqual(new byte[56], bfkey);
        Assert.NotEqual(new byte[32], aeskey);

        // The generators write new values into the native record. RetrieveFromObject then reads
        // them back so they can be compared with the saved copies.
        a.NETkeys.GenerateRandomRSAKeys();
        a.NETkeys.GenerateRandomBlowFishKeys();
        a.NETkeys.GenerateRandomAESKeys();
        a.NETkeys.RetrieveFromObject();
        Assert.NotEqual(modulus, a.NETkeys.NETRSAmodulus[..128]);
        Assert.NotEqual(bfkey, a.NETkeys.NETbfkey);
        Assert.NotEqual(aeskey, a.NETkeys.NETAESkey);

        // b holds a's new keys; a's engine takes them at Initialize, which Run calls
        CopyKeys(a, b);
        byte[] data = RandomNumberGenerator.GetBytes(100);
        foreach (TNETEnumEncrypt encrypt in new[] { TNETEnumEncrypt.TNETEncryptRSA, TNETEnumEncrypt.TNETEncryptBlowFish,
            TNETEnumEncrypt.TNETEncryptAES })
            Assert.Equal(data, RoundTrip(a, b, TNETEnumZip.TNETZipNone, encrypt, TNETEnumOutput.TNETOutputNone, data));
    }

    [Fact]
    public void RSADataDecodedWithOtherKeysThrows()
    {
        using CNETInfoFormat a = new CNETInfoFormat();
        using CNETInfoFormat b = new CNETInfoFormat();
        // a and b each generated their own keys at construction, so b cannot decrypt what a's RSA
        // key encrypted.
        Assert.ThrowsAny<CryptographicException>(() => RoundTrip(a, b, TNETEnumZip.TNETZipNone, TNETEnumEncrypt.TNETEncryptRSA,
            TNETEnumOutput.TNETOutputNone, RandomNumberGenerator.GetBytes(50)));
    }
}
