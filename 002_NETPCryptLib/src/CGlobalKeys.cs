using System;

namespace NETPCryptLib
{
    public class CGlobalKeys
    {
        // placeholder key material: supply the real values
        private byte[] parammodulus = new byte[128];
        private byte[] exponent = new byte[] { 1, 0, 1 };
        private byte[] paramdp = new byte[64];
        private byte[] paramdq = new byte[64];
        private byte[] paramp = new byte[64];
        private byte[] paramq = new byte[64];
        private byte[] inverseq = new byte[64];
        private byte[] paramd = new byte[128];

        private byte[] IV = new byte[16];
        


        private byte[] AESKey = new byte[32];
        private byte[] BfKey = new byte[56];


        public CNETPInfoFormat GetInfoFormat()
        {
            CNETPInfoFormat res = new CNETPInfoFormat();
            res.Initialize();


            
            System.Buffer.BlockCopy(paramd, 0, res.NETPKeys.NETPRSAd, 0, paramd.Length);
            System.Buffer.BlockCopy(paramdp , 0, res.NETPKeys.NETPRSAdp , 0, paramdp .Length);
            System.Buffer.BlockCopy(paramdq , 0, res.NETPKeys.NETPRSAdq , 0, paramdq .Length);
            System.Buffer.BlockCopy(exponent , 0, res.NETPKeys.NETPRSAexponent , 0, exponent .Length);
            System.Buffer.BlockCopy( inverseq, 0,res.NETPKeys.NETPRSAinverseq , 0, inverseq .Length);
            System.Buffer.BlockCopy( parammodulus, 0,res.NETPKeys.NETPRSAmodulus , 0, parammodulus .Length);
            System.Buffer.BlockCopy( paramp, 0, res.NETPKeys.NETPRSAp, 0, paramp .Length);
            System.Buffer.BlockCopy(paramq, 0, res.NETPKeys.NETPRSAq , 0, paramq .Length);

            System.Buffer.BlockCopy(IV, 0, res.NETPKeys.NETPAESiv, 0, IV.Length);
            System.Buffer.BlockCopy(IV, 0, res.NETPKeys.NETPbfiv, 0, res.NETPKeys.NETPbfiv.Length);

            System.Buffer.BlockCopy(AESKey, 0, res.NETPKeys.NETPAESkey, 0, AESKey.Length);
            res.NETPKeys.NETPAESkeylen = AESKey.Length;
            System.Buffer.BlockCopy(BfKey, 0, res.NETPKeys.NETPbfkey, 0, BfKey.Length);
            res.NETPKeys.NETPbfkeylen = BfKey.Length;



            res.InitKeysCrypt ();
            return res; 



        }

    }
}
