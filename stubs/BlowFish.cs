// Stand-in for the outside BlowFishCS.BlowFish class, which no registry serves: only what
// CNETPInternal calls. CBC on 8-byte blocks is done here; the Blowfish cipher itself is
// BouncyCastle's BlowfishEngine.
using System;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace BlowFishCS
{
    public class BlowFish
    {
        private const int blocksize = 8;
        private BlowfishEngine m_enc = new BlowfishEngine();
        private BlowfishEngine m_dec = new BlowfishEngine();

        // chain value: the caller may copy an IV into it at any time to restart the chain
        public byte[] IV { get; set; }

        public BlowFish(byte[] key)
        {
            m_enc.Init(true, new KeyParameter(key));
            m_dec.Init(false, new KeyParameter(key));
            IV = new byte[blocksize];
        }

        public byte[] Encrypt_CBC(byte[] data)
        {
            byte[] res = new byte[data.Length];
            for (int pos = 0; pos + blocksize <= data.Length; pos += blocksize)
            {
                for (int i = 0; i < blocksize; i++)
                    IV[i] ^= data[pos + i];
                m_enc.ProcessBlock(IV, 0, res, pos);
                Buffer.BlockCopy(res, pos, IV, 0, blocksize);
            }
            return res;
        }

        public byte[] Decrypt_CBC(byte[] data)
        {
            byte[] res = new byte[data.Length];
            for (int pos = 0; pos + blocksize <= data.Length; pos += blocksize)
            {
                m_dec.ProcessBlock(data, pos, res, pos);
                for (int i = 0; i < blocksize; i++)
                    res[pos + i] ^= IV[i];
                Buffer.BlockCopy(data, pos, IV, 0, blocksize);
            }
            return res;
        }
    }
}
