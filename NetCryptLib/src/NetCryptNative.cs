/*
 * Holds the crypto object's state in unmanaged memory and runs its operations through a managed
 * engine. ConstructInfoFormat fills a caller-supplied CInfoFormat record: it allocates the key and
 * option records, fills the keys with random values, and creates one CNETPInfoFormat engine, which
 * it pins behind a GCHandle kept in the record. Initialize copies the record's keys into that
 * engine. OpOpen and OpClose go through Run, which copies the native options and buffer into the
 * engine, runs the operation and copies the result back. DestructInfoFormat frees everything that
 * ConstructInfoFormat allocated.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using NETPCryptLib;

///
/// The native half of NetCryptLib, written in C#: records in unmanaged memory that the wrapper
/// reads and writes, and the operations, which run through one NETPCryptLib engine per object.
///

namespace NetCryptLib
{
    /// <summary>
    /// The operation request and its data. Run reads every field before the engine runs, and
    /// afterwards rewrites only the buffer bytes and bufferlen.
    /// </summary>
    public unsafe struct COptionsBuf
    {
        /// <summary>
        /// Points to maxbufferlen zeroed bytes. bufferlen counts the valid bytes: on entry to Run
        /// it is the input length, and on return it is the output length.
        /// </summary>
        public byte* bufferbegin;
        public int bufferlen;
        /// <summary>
        /// Run casts these four values to the TNETP enums by their numeric value, so each pair of
        /// enums must list its members in the same order.
        /// </summary>
        public TNETEnumZip optzip;
        public TNETEnumEncrypt optencrypt;
        public TNETEnumOutput optoutput;
        public TNETEnumOperation optoper;
    }

    /// <summary>
    /// Each RSA pointer has RSApartlen bytes of room. The matching _size field records how many of
    /// them are in use: GenerateRandomRSAKeys sets it, and Initialize copies exactly that many
    /// bytes.
    /// </summary>
    public unsafe struct CKeys
    {
        public int RSAKeySize;
        public byte* RSAmodulus;
        public byte* RSAexponent;
        public byte* RSAdp;
        public byte* RSAdq;
        public byte* RSAp;
        public byte* RSAq;
        public byte* RSAinverseq;
        public byte* RSAd;
        public int RSAmodulus_size;
        public int RSAexponent_size;
        public int RSAdp_size;
        public int RSAdq_size;
        public int RSAp_size;
        public int RSAq_size;
        public int RSAinverseq_size;
        public int RSAd_size;
        public int demlenKey;
        public byte* bfkey;
        public byte* bfiv;
        public int bflenkey;
        public int bflenivlen;
        public byte* AESkey;
        public byte* AESiv;
        public int AESlenkey;
        public int AESlenivlen;
    }

    /// <summary>
    /// Every pointer here is set by ConstructInfoFormat and released by DestructInfoFormat.
    /// </summary>
    public unsafe struct CInfoFormat
    {
        public CKeys* keys;
        public COptionsBuf* optbuff;
        public IntPtr engine;       // GCHandle of its CNETPInfoFormat
    }

    public static unsafe class Cfunctions
    {
        // zero-filled unmanaged memory
        public static void* New(uint size)
        {
            // Memory from here must be released with Delete, which uses the same NativeMemory
            // allocator.
            return NativeMemory.AllocZeroed(size);
        }

        public static void Delete(void* p)
        {
            NativeMemory.Free(p);
        }

        public static void CopyToNative(byte[] source, byte* dest, int len)
        {
            // Marshal.Copy throws if len exceeds source.Length. The native side has no bounds
            // check, so dest must have room for len bytes.
            Marshal.Copy(source, 0, (IntPtr)dest, len);
        }

        public static void CopyFromNative(byte[] dest, byte* source, int len)
        {
            // len must not exceed dest.Length. Run relies on the engine buffer being at least
            // bufferlen bytes long.
            Marshal.Copy((IntPtr)source, dest, 0, len);
        }
    }

    public static unsafe class Clibrary
    {
        // the sizes CNETPKeys.Create uses, the room the managed side keeps for each RSA part, and
        // the buffer length of CNETBuffer
        private const int RSAKeySize = 1024;
        private const int bflenkey = 56;
        private const int bflenivlen = 8;
        private const int AESlenkey = 32;
        private const int AESlenivlen = 16;
        /// <summary>
        /// A 1024-bit key exports a 128-byte modulus and D, and 64-byte P, Q, DP, DQ and InverseQ,
        /// so each part fits easily within 3000 bytes.
        /// </summary>
        private const int RSApartlen = 3000;
        private const int maxbufferlen = 1000000;

        /// <summary>
        /// p must point to storage the caller owns; every field is overwritten. The steps must run
        /// in this order: the key buffers exist before the generators write into them, and
        /// p-&gt;engine is set before Initialize, which reaches the engine through it.
        /// </summary>
        public static CInfoFormat* ConstructInfoFormat(CInfoFormat* p)
        {
            CKeys* k = (CKeys*)Cfunctions.New((uint)sizeof(CKeys));
            k->RSAKeySize = RSAKeySize;
            k->RSAmodulus = (byte*)Cfunctions.New(RSApartlen);
            k->RSAexponent = (byte*)Cfunctions.New(RSApartlen);
            k->RSAdp = (byte*)Cfunctions.New(RSApartlen);
            k->RSAdq = (byte*)Cfunctions.New(RSApartlen);
            k->RSAp = (byte*)Cfunctions.New(RSApartlen);
            k->RSAq = (byte*)Cfunctions.New(RSApartlen);
            k->RSAinverseq = (byte*)Cfunctions.New(RSApartlen);
            k->RSAd = (byte*)Cfunctions.New(RSApartlen);
            k->bflenkey = bflenkey;
            k->bflenivlen = bflenivlen;
            k->bfkey = (byte*)Cfunctions.New(bflenkey);
            k->bfiv = (byte*)Cfunctions.New(bflenivlen);
            k->AESlenkey = AESlenkey;
            k->AESlenivlen = AESlenivlen;
            k->AESkey = (byte*)Cfunctions.New(AESlenkey);
            k->AESiv = (byte*)Cfunctions.New(AESlenivlen);
            // The RSA _size fields are still zero from the zeroed allocation until this call sets
            // them.
            GenerateRandomRSAKeys(k);
            GenerateRandomBlowFishKeys(k);
            GenerateRandomAESKeys(k);

            // Because the allocation is zeroed, every option starts at its enum's value 0 and
            // bufferlen starts at 0.
            COptionsBuf* o = (COptionsBuf*)Cfunctions.New((uint)sizeof(COptionsBuf));
            o->bufferbegin = (byte*)Cfunctions.New(maxbufferlen);

            p->keys = k;
            p->optbuff = o;
            CNETPInfoFormat engine = new CNETPInfoFormat();
            engine.Initialize();
            // A normal GCHandle keeps the engine from being collected while only this IntPtr
            // refers to it. The handle is freed in DestructInfoFormat.
            p->engine = GCHandle.ToIntPtr(GCHandle.Alloc(engine));
            Initialize(p);
            return p;
        }

        // releases what ConstructInfoFormat made, but not the object itself
        public static void DestructInfoFormat(CInfoFormat* p)
        {
            CKeys* k = p->keys;
            Cfunctions.Delete(k->RSAmodulus);
            Cfunctions.Delete(k->RSAexponent);
            Cfunctions.Delete(k->RSAdp);
            Cfunctions.Delete(k->RSAdq);
            Cfunctions.Delete(k->RSAp);
            Cfunctions.Delete(k->RSAq);
            Cfunctions.Delete(k->RSAinverseq);
            Cfunctions.Delete(k->RSAd);
            Cfunctions.Delete(k->bfkey);
            Cfunctions.Delete(k->bfiv);
            Cfunctions.Delete(k->AESkey);
            Cfunctions.Delete(k->AESiv);
            // The parts are freed first because their pointers are read through k.
            Cfunctions.Delete(k);
            Cfunctions.Delete(p->optbuff->bufferbegin);
            Cfunctions.Delete(p->optbuff);
            GCHandle.FromIntPtr(p->engine).Free();
        }

        // the engine takes the keys that the record holds now, and starts afresh on them
        public static void Initialize(CInfoFormat* p)
        {
            CKeys* k = p->keys;
            CNETPKeys keys = Engine(p).NETPKeys;
            keys.NETPRSAKeySize = k->RSAKeySize;
            keys.NETPRSAmodulus = ToManaged(k->RSAmodulus, k->RSAmodulus_size);
            keys.NETPRSAexponent = ToManaged(k->RSAexponent, k->RSAexponent_size);
            keys.NETPRSAdp = ToManaged(k->RSAdp, k->RSAdp_size);
            keys.NETPRSAdq = ToManaged(k->RSAdq, k->RSAdq_size);
            keys.NETPRSAp = ToManaged(k->RSAp, k->RSAp_size);
            keys.NETPRSAq = ToManaged(k->RSAq, k->RSAq_size);
            keys.NETPRSAinverseq = ToManaged(k->RSAinverseq, k->RSAinverseq_size);
            keys.NETPRSAd = ToManaged(k->RSAd, k->RSAd_size);
            keys.NETPbfkey = ToManaged(k->bfkey, k->bflenkey);
            keys.NETPbfkeylen = k->bflenkey;
            keys.NETPbfiv = ToManaged(k->bfiv, k->bflenivlen);
            keys.NETPAESkey = ToManaged(k->AESkey, k->AESlenkey);
            keys.NETPAESkeylen = k->AESlenkey;
            keys.NETPAESiv = ToManaged(k->AESiv, k->AESlenivlen);
            // Runs after every key field is assigned, so the engine rebuilds its ciphers from the
            // complete new set.
            Engine(p).InitKeysCrypt();
        }

        public static void OpOpen(CInfoFormat* p)
        {
            Run(p, false);
        }

        public static void OpClose(CInfoFormat* p)
        {
            Run(p, true);
        }

        /// <summary>
        /// Writes only into the buffers that ConstructInfoFormat allocated, and stores each part's
        /// length in its _size field.
        /// </summary>
        public static void GenerateRandomRSAKeys(CKeys* k)
        {
            // ExportParameters(true) includes the private parts (D, P, Q, DP, DQ and InverseQ) as
            // well as the modulus and exponent.
            RSAParameters rsa = RSA.Create(k->RSAKeySize).ExportParameters(true);
            ToNative(rsa.Modulus, k->RSAmodulus, &k->RSAmodulus_size);
            ToNative(rsa.Exponent, k->RSAexponent, &k->RSAexponent_size);
            ToNative(rsa.DP, k->RSAdp, &k->RSAdp_size);
            ToNative(rsa.DQ, k->RSAdq, &k->RSAdq_size);
            ToNative(rsa.P, k->RSAp, &k->RSAp_size);
            ToNative(rsa.Q, k->RSAq, &k->RSAq_size);
            ToNative(rsa.InverseQ, k->RSAinverseq, &k->RSAinverseq_size);
            ToNative(rsa.D, k->RSAd, &k->RSAd_size);
        }

        public static void GenerateRandomBlowFishKeys(CKeys* k)
        {
            // Fills the native key and IV in place through a Span over the unmanaged pointer,
            // using the lengths stored in the record.
            RandomNumberGenerator.Fill(new Span<byte>(k->bfkey, k->bflenkey));
            RandomNumberGenerator.Fill(new Span<byte>(k->bfiv, k->bflenivlen));
        }

        public static void GenerateRandomAESKeys(CKeys* k)
        {
            RandomNumberGenerator.Fill(new Span<byte>(k->AESkey, k->AESlenkey));
            RandomNumberGenerator.Fill(new Span<byte>(k->AESiv, k->AESlenivlen));
        }

        private static CNETPInfoFormat Engine(CInfoFormat* p)
        {
            return (CNETPInfoFormat)GCHandle.FromIntPtr(p->engine).Target;
        }

        // hands the options and the native buffer to the engine, and writes its result back
        private static void Run(CInfoFormat* p, bool pend)
        {
            // Everything the engine reads is set before the operation: first the four options,
            // then the input bytes and their length.
            CNETPInfoFormat engine = Engine(p);
            COptionsBuf* o = p->optbuff;
            engine.NETPBuf.optPNetzip = (TNETPEnumZip)o->optzip;
            engine.NETPBuf.optPNetencrypt = (TNETPEnumEncrypt)o->optencrypt;
            engine.NETPBuf.optPNetoutput = (TNETPEnumOutput)o->optoutput;
            engine.NETPBuf.optPNetoper = (TNETPEnumOperation)o->optoper;
            Cfunctions.CopyFromNative(engine.NETPBuf.NETPbuffer, o->bufferbegin, o->bufferlen);
            engine.NETPBuf.NETPbufferlen = o->bufferlen;
            if (pend)
                engine.OpClose();
            else
                engine.OpOpen();
            // Copies back NETPbufferlen bytes, which may differ from the input length. It must fit
            // within maxbufferlen.
            Cfunctions.CopyToNative(engine.NETPBuf.NETPbuffer, o->bufferbegin, engine.NETPBuf.NETPbufferlen);
            o->bufferlen = engine.NETPBuf.NETPbufferlen;
        }

        private static byte[] ToManaged(byte* part, int size)
        {
            // With size 0 this returns an empty array and copies nothing.
            byte[] res = new byte[size];
            Cfunctions.CopyFromNative(res, part, size);
            return res;
        }

        /// <summary>
        /// Does not compare value.Length with the room behind part. The caller supplies a buffer of
        /// RSApartlen bytes.
        /// </summary>
        private static void ToNative(byte[] value, byte* part, int* size)
        {
            Cfunctions.CopyToNative(value, part, value.Length);
            *size = value.Length;
        }
    }
}
