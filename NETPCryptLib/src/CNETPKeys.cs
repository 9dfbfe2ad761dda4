/*
 * Generates a fresh key set in public fields for CNETPInternal.InitKeysCrypt to read: a 1024-bit
 * RSA pair with all private parameters, a 56-byte Blowfish key with an 8-byte IV, and a 32-byte
 * AES key with a 16-byte IV. Random bytes come from RNGCryptoServiceProvider.
 */
using System.Text;
using System.Security;
using System.Security.Cryptography;




///
///Permit to create all the keys needed for the module
///

namespace NETPCryptLib
{
    public  class CNETPKeys
    {



        public int NETPRSAKeySize;
        public byte[]NETPRSAmodulus ;
        public byte[]    NETPRSAexponent ;
        public byte[]    NETPRSAdp ;
        public byte[]    NETPRSAdq ;
        public byte[]    NETPRSAp ;
        public byte[]    NETPRSAq ;
        public byte[]    NETPRSAinverseq ;
        public byte[]    NETPRSAd ;
        public byte[] NETPstrDEMKey;
        public byte[] NETPAESkey;
        public byte[] NETPAESiv;
        public byte[] NETPbfkey;
        public byte[] NETPbfiv;
        public int NETPbfkeylen;
        public int NETPAESkeylen;

        /// <summary>
        /// Sets the sizes and allocates both IV arrays first, because the generators below read the
        /// lengths and fill the existing IV arrays in place.
        /// </summary>
        public void Create()

        {

            NETPbfkeylen = 56;
            NETPAESkeylen = 32;
            NETPRSAKeySize = 1024;

            NETPbfiv = new byte[8];
            NETPAESiv = new byte[16];
            GenerateRandomRSAKeys();


            GenerateRandomBlowFishKeys();
            GenerateRandomAESKeys();

        }



        private void GenerateRandomRSAKeys()
        {
            // A 1024-bit key gives a 128-byte modulus, so EncDecRSA's encrypt blocks are 117
            // bytes.
            RSACryptoServiceProvider RSAProvider = new RSACryptoServiceProvider(NETPRSAKeySize);
            // true exports the private parameters, which decryption needs after import.
            RSAParameters RSAKeyInfo = RSAProvider.ExportParameters(true);

            NETPRSAmodulus = RSAKeyInfo.Modulus;
            NETPRSAexponent = RSAKeyInfo.Exponent;
            NETPRSAdp = RSAKeyInfo.DP;
            NETPRSAdq = RSAKeyInfo.DQ;
            NETPRSAp = RSAKeyInfo.P;
            NETPRSAq = RSAKeyInfo.Q;
            NETPRSAinverseq = RSAKeyInfo.InverseQ;
            NETPRSAd = RSAKeyInfo.D;


        }

        private void GenerateRandomBlowFishKeys()
        {

            RNGCryptoServiceProvider RandomNumGen = new RNGCryptoServiceProvider();
            NETPbfkey = new byte[NETPbfkeylen];
            // The key array is made here from NETPbfkeylen, but the IV array must already exist
            // from Create.
            RandomNumGen.GetBytes(NETPbfkey);
            RandomNumGen.GetBytes(NETPbfiv);

        }

        private void GenerateRandomAESKeys()
        {

            RNGCryptoServiceProvider RandomNumGen = new RNGCryptoServiceProvider();
            NETPAESkey = new byte[NETPAESkeylen];
            RandomNumGen.GetBytes(NETPAESkey);
            RandomNumGen.GetBytes(NETPAESiv);

        }





    }
}
