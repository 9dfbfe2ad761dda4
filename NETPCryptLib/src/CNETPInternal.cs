/*
 * Turns data into text and back in chunks. Encode compresses with GZip or zlib, then encrypts with
 * Blowfish, AES or RSA, then writes the bytes as Base64, binary or hex text; Decode runs the same
 * stages in reverse order. Every stage reads m_buf.NETPbuffer up to NETPbufferlen and leaves its
 * result in the same place for the next stage. Each call handles one chunk, and pend marks the
 * last chunk of a message. Block stages hand a trailing partial block to their CNETBufTemp between
 * chunks. Call Create first, then assign m_keys and m_buf, then call InitKeysCrypt before encoding
 * or decoding.
 */
using System;
using System.Text;
using BlowFishCS;
using System.Security.Cryptography;
using System.IO;
using System.IO.Compression; 
using ComponentAce.Compression.Libs.zlib;
///
/// This is the core class, that has all the resources to implement all the algorithms
/// used during the encryption and compression.

namespace NETPCryptLib
{
    public class CNETPInternal
    {
       

        /// <summary>
        /// Upper bound on the bytes one Decode call reads back from decompression; the GZip path
        /// needs NETPbuffer to be at least this long, because ReadAtLeast checks minimumBytes
        /// against the buffer size.
        /// </summary>
        private const int maxoutputlen = 1000000;

        /// <summary>
        /// Built in InitKeysCrypt; CBC runs change its IV, and EncDecBlowFish copies the key's IV
        /// back into it at the end of each message.
        /// </summary>
        private BlowFish m_bwf;
        /// <summary>
        /// Must be assigned before InitKeysCrypt, which copies every key and IV out of it.
        /// </summary>
        public  CNETPKeys m_keys;
        /// <summary>
        /// Shared in/out buffer for all stages. NETPencleft is scratch space for stages whose
        /// output is longer than their input or is collected apart from it.
        /// </summary>
        public CNETPBuffer m_buf;
        
        //gzip
        private MemoryStream mgzipenc;
        /// <summary>
        /// Each compressor writes into its own MemoryStream, and that stream is drained and emptied
        /// after every chunk.
        /// </summary>
        private MemoryStream mgzipdec;
        private GZipStream gzipenc;
        private GZipStream gzipdec;

        //zlib
        private MemoryStream mzlibenc;
        private MemoryStream mzlibdec;
        private ZOutputStream zlibenc;
        private ZOutputStream zlibdec;

        //encode
        private ToBase64Transform base64enc;
        private FromBase64Transform base64dec;

        //AES
        private System.Security.Cryptography.RijndaelManaged rijman;
        private ICryptoTransform AESEnc;
        private ICryptoTransform AESDec;

        //RSA keys
        private RSACryptoServiceProvider RSAProv;

        //temporal arrays to do the mod operations
        private CNETBufTemp  res64;
        private CNETBufTemp  resbfish;
        private CNETBufTemp resRSA;
        private CNETBufTemp resAES;


        /// <summary>
        /// Must run before InitKeysCrypt, which configures rijman and imports into RSAProv, both
        /// created here.
        /// </summary>
        public void Create()
        {

            base64enc = new ToBase64Transform();
            base64dec = new FromBase64Transform(FromBase64TransformMode.IgnoreWhiteSpaces);
            
                
            // allocated for the encode functions it is possible that increase 4 bytes every time more information is read.
            res64 = new CNETBufTemp(10);
            // fixed for blockcipher of 8 bytes
            resbfish = new CNETBufTemp(8);
            // fixed for blockcipher of 16 bytes
            resAES = new CNETBufTemp(16);
            rijman = new System.Security.Cryptography.RijndaelManaged();
            RSAProv = new RSACryptoServiceProvider();

        }

        /// <summary>
        /// Recreates every compression stream, so each call starts a message with fresh stream
        /// state. After a final GZip or zlib chunk has closed or ended its stream, it must be
        /// called again before another message.
        /// </summary>
        public void InitKeysCrypt()

        {


            mzlibenc = new MemoryStream();
            // Level -1 is zlib's default compression level.
            zlibenc = new ZOutputStream(mzlibenc, -1);

            mzlibdec = new MemoryStream();
            // With no level given, this ZOutputStream inflates what is written to it and puts the
            // result in mzlibdec.
            zlibdec = new ZOutputStream(mzlibdec);


            mgzipenc = new MemoryStream();
            // leaveOpen is true so that closing gzipenc at the end of a message leaves mgzipenc
            // open for reading the output.
            gzipenc = new GZipStream(mgzipenc, CompressionMode.Compress, true);

            mgzipdec = new MemoryStream();
            gzipdec = new GZipStream(mgzipdec, CompressionMode.Decompress, true);



            byte[] bfkey=new byte[m_keys.NETPbfkeylen];
            // Only the first NETPbfkeylen bytes of the key are used.
            System.Buffer.BlockCopy(m_keys.NETPbfkey, 0, bfkey, 0, m_keys.NETPbfkeylen);
            m_bwf = new BlowFish(bfkey);
            m_bwf.IV = new byte[m_keys.NETPbfiv.Length];
            System.Buffer.BlockCopy(m_keys.NETPbfiv, 0, m_bwf.IV, 0, m_bwf.IV.Length);

            byte[] aeskey = new byte[m_keys.NETPAESkeylen];
            System.Buffer.BlockCopy(m_keys.NETPAESkey, 0, aeskey, 0, m_keys.NETPAESkeylen);


            // PKCS7 matches PadPKCSBuf, so the decryptor's TransformFinalBlock strips the padding
            // that encryption added.
            rijman.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
            rijman.Mode = System.Security.Cryptography.CipherMode.CBC;

            AESEnc = rijman.CreateEncryptor(aeskey, m_keys.NETPAESiv);
            AESDec = rijman.CreateDecryptor(aeskey, m_keys.NETPAESiv);



            //RSA
             // load the keys.   
            RSAParameters rsaparams;
            rsaparams = new RSAParameters();
            rsaparams.Modulus = m_keys.NETPRSAmodulus;
            rsaparams.Exponent = m_keys.NETPRSAexponent;
            rsaparams.DP = m_keys.NETPRSAdp;
            rsaparams.DQ = m_keys.NETPRSAdq;
            rsaparams.P = m_keys.NETPRSAp;
            rsaparams.Q = m_keys.NETPRSAq;
            rsaparams.InverseQ = m_keys.NETPRSAinverseq;
            rsaparams.D = m_keys.NETPRSAd;
            // The private parameters are imported too, so the same provider can both encrypt and
            // decrypt.
            RSAProv.ImportParameters(rsaparams);
            // allocate the result variable.
            resRSA = new CNETBufTemp(rsaparams.Modulus.Length);
               

        }


        /// <summary>
        /// Pass pend = false for every chunk but the last. Example: with GZip, AES and Base64, a
        /// 1000-byte chunk is compressed, encrypted in 16-byte blocks, and turned into Base64 text
        /// that replaces the chunk in NETPbuffer.
        /// </summary>
        public void Encode(bool pend)
        {
            // start the encode

            //compress
            switch (m_buf.optPNetzip)
            {
                case TNETPEnumZip.TNETPZipGZip:
                    
                    gzipenc.Write(m_buf.NETPbuffer,0, m_buf.NETPbufferlen);
                    
                    if (pend)
                    {
                        // Closing flushes the data GZipStream still holds, plus the gzip trailer.
                        // The stream cannot be written again afterwards.
                        gzipenc.Close();
                    }

                    // The stream's whole content is copied back, and SetLength(0) then empties it,
                    // so the next chunk returns only new output.
                    m_buf.NETPbufferlen =(int) mgzipenc.Length;
                    mgzipenc.Position = 0;
                    mgzipenc.Read(m_buf.NETPbuffer, 0, m_buf.NETPbufferlen);
                    mgzipenc.SetLength(0);

                    break;
                case TNETPEnumZip.TNETPZipZLib:

                    zlibenc.Write(m_buf.NETPbuffer, 0, m_buf.NETPbufferlen);
                    if (pend)
                    {
                        zlibenc.finish();
                        zlibenc.end();
                    }
                    m_buf.NETPbufferlen = (int)mzlibenc.Length;
                    mzlibenc.Position = 0;
                    mzlibenc.Read(m_buf.NETPbuffer, 0, m_buf.NETPbufferlen);
                    mzlibenc.SetLength(0);


                    break;
            }

            // encrypt
            switch (m_buf.optPNetencrypt)
            {
                // Encryption runs on the compressed bytes. None and DEM have no case here and
                // leave the bytes unchanged.
                case TNETPEnumEncrypt.TNETPEncryptBlowFish:
                    EncDecBlowFish(pend,true);
                    break;
                case TNETPEnumEncrypt.TNETPEncryptAES:
                    EncDecAES(pend,true);
                    break;
                case TNETPEnumEncrypt.TNETPEncryptRSA :
                    EncDecRSA (pend, true);
                    break;

            }

            // encode the output 
            switch (m_buf.optPNetoutput)
            {
                // Text encoding comes last, so the final result is ASCII characters; None and
                // Octal leave it as bytes.
                case TNETPEnumOutput.TNETPOutputBase64 :
                    TransformBase64(pend,base64enc, true);
                    break;
                case TNETPEnumOutput.TNETPOutputBinary :
                    TransformBase(TNETPEnumOutput.TNETPOutputBinary, true);
                    break;
                case TNETPEnumOutput.TNETPOutputHex :
                    TransformBase(TNETPEnumOutput.TNETPOutputHex, true);
                    break;
            }
        }



        /// <summary>
        /// Converts between bytes and fixed-width digit text in base 2 or 16. It has no carry
        /// between chunks, so a decode chunk must hold whole digit groups.
        /// </summary>
        private void TransformBase(TNETPEnumOutput format, bool pencode)
        {
            string res = "";
            int i;
            byte[] rawtext;
            if (pencode)
            {
                // encode
                for (i = 0; i < m_buf.NETPbufferlen; i++)
                {
                    if (format == TNETPEnumOutput.TNETPOutputBinary)
                    {
                        // Example: 0x0A becomes "00001010" in binary, or "0a" in hex (lowercase, 2
                        // digits), so the output is 8 or 2 times as long as the input.
                        res += System.Convert.ToString(m_buf.NETPbuffer[i], 2).PadLeft(8, '0');
                    }
                    else
                    {
                        res += System.Convert.ToString(m_buf.NETPbuffer[i], 16).PadLeft(2, '0');
                    }
                }
                rawtext = Encoding.ASCII.GetBytes(res);

                // ASCII gives one byte per character, so res.Length is the byte count; NETPbuffer
                // must have room for the longer text.
                System.Buffer.BlockCopy(rawtext, 0, m_buf.NETPbuffer, 0, res.Length);
                m_buf.NETPbufferlen = res.Length;
                
            }
            else
            {
                // decode
                int ndigits = (format == TNETPEnumOutput.TNETPOutputBinary) ? 8 : 2;
                int tobase = (format == TNETPEnumOutput.TNETPOutputBinary) ? 2 : 16;
                int ioutlen;
                int j;
                ioutlen = 0;
                // Every group of ndigits characters becomes one byte in NETPencleft, which is then
                // copied back over the shorter result.
                for (j = 0; j < m_buf.NETPbufferlen; j += ndigits)
                {
                    res = Encoding.ASCII.GetString(m_buf.NETPbuffer, j, ndigits);
                    // Example: "ff" in base 16 gives 255, and "00001010" in base 2 gives 10.
                    m_buf.NETPencleft[ioutlen]= System.Convert.ToByte(res, tobase);
                    ioutlen++;
                }
                System.Buffer.BlockCopy(m_buf.NETPencleft , 0, m_buf.NETPbuffer, 0, ioutlen);
                m_buf.NETPbufferlen = ioutlen;
                

            }
        }

        /// <summary>
        /// Encrypts or decrypts in RSA blocks with PKCS#1 v1.5 padding (the false argument). It
        /// collects the output in NETPencleft, because ciphertext blocks are longer than plaintext
        /// blocks.
        /// </summary>
        private void EncDecRSA (bool pend, bool pencrypt)
        {
            resRSA.AddInit(ref m_buf.NETPbuffer, ref m_buf.NETPbufferlen);

            int ksize;
            // The 11 bytes are the PKCS#1 v1.5 padding overhead. A 1024-bit key has a 128-byte
            // modulus, so encryption takes 117-byte blocks and gives 128 bytes each, and
            // decryption takes 128-byte blocks.
            if (pencrypt)
                ksize = m_keys.NETPRSAmodulus.Length - 11; // size of padding
            else
                ksize = m_keys.NETPRSAmodulus.Length;

            int posbin = 0;
            int posout = 0;

            
            byte[] bdata = new byte[ksize];
            byte[] bres;

            // Strict > holds back the last 1 to ksize bytes. Example: encrypting 300 bytes runs
            // blocks at 0 and 117, then stops at 234 with 66 bytes left; the final step encrypts
            // those 66, for 384 bytes of output.
            while (m_buf.NETPbufferlen - posbin > ksize)
            {
                System.Buffer.BlockCopy(m_buf.NETPbuffer, posbin, bdata, 0, ksize);
                if (pencrypt)
                    bres = RSAProv.Encrypt(bdata, false);
                else
                    bres = RSAProv.Decrypt(bdata, false);
                System.Buffer.BlockCopy(bres, 0, m_buf.NETPencleft, posout, bres.Length);
                posbin = posbin + ksize;
                posout = posout + bres.Length;


            }

            int nbytesleft = m_buf.NETPbufferlen -posbin ;
            if (pend)
            {
                // The last piece may be shorter than ksize; on encryption it still gives a full
                // modulus-length block.
                byte[] bend = new byte[nbytesleft];
                System.Buffer.BlockCopy(m_buf.NETPbuffer, posbin,bend, 0,nbytesleft);

                if (pencrypt)
                    bdata = RSAProv.Encrypt(bend, false);
                else
                    bdata = RSAProv.Decrypt(bend, false);

                System.Buffer.BlockCopy(bdata, 0, m_buf.NETPencleft, posout,bdata.Length  );
                posout = posout + bdata.Length;
                // don't save the rest of the data because the buffer is in the end
                resRSA.ires = 0;

            }
            else
            {
                // On a chunk that is not last, the unprocessed tail goes to AddEnd for the next
                // call.
                resRSA.AddEnd(ref m_buf.NETPbuffer, posbin, nbytesleft);
                m_buf.NETPbufferlen = posout;
            }

            System.Buffer.BlockCopy(m_buf.NETPencleft, 0, m_buf.NETPbuffer, 0, posout);
            m_buf.NETPbufferlen = posout;

        }

       

        /// <summary>
        /// Appends PKCS#7 padding in place. Example: with 13 bytes and block 8, 3 bytes of value 3
        /// are added (16 bytes in all); with 16 bytes, a full block of eight 8s is added.
        /// NETPbuffer needs room past NETPbufferlen.
        /// </summary>
        private void PadPKCSBuf(int blocksize)
        {
            int npad;
            if (m_buf.NETPbufferlen % blocksize == 0)
            {// extra block full fill
                npad = blocksize;
            }
            else
            {
                npad = blocksize - (m_buf.NETPbufferlen % blocksize);
            }
            int i;
            for (i = 1; i <= npad; i++)
            {
                m_buf.NETPbuffer[m_buf.NETPbufferlen + i - 1] = (byte)npad;
            }
            m_buf.NETPbufferlen = m_buf.NETPbufferlen + npad;


        }

        /// <summary>
        /// Removes PKCS#7 padding only if the last lastbyte bytes all equal lastbyte; otherwise the
        /// length is left as it is.
        /// </summary>
        private void UnPadPKCS()
        {
            byte lastbyte = m_buf.NETPbuffer[m_buf.NETPbufferlen - 1];

            // nunca deberia pasar
            if (lastbyte == 0)
                return;
            bool isPKCS7 = true;
            int i;
            for (i = 1; i <= lastbyte; i++)
            {
                if (m_buf.NETPbuffer[m_buf.NETPbufferlen-i] != lastbyte )
                {
                    isPKCS7 = false;
                    break;
                }
            }
            if (!isPKCS7) 
                return;
            m_buf.NETPbufferlen = m_buf.NETPbufferlen - lastbyte;
           
        }

        
        

        /// <summary>
        /// Blowfish CBC in 8-byte blocks, written back in place because every block keeps its size.
        /// The last chunk is padded before encryption and unpadded after decryption, so each
        /// message is a whole number of blocks.
        /// </summary>
        private void EncDecBlowFish(bool pend, bool pencrypt)
        {

            resbfish.AddInit(ref m_buf.NETPbuffer, ref m_buf.NETPbufferlen);
            // codify
            int blksize = 8;
            
            if (pencrypt)
            {
                if (pend)
                {
                    PadPKCSBuf(blksize);
                }
            }
            

            


            int iblock = 0;

            byte[] bblock = new byte[blksize ];
            byte[] bf;
            // Strict > keeps the last block back for the final step. Example: a padded 24-byte
            // final chunk runs blocks at 0 and 8; the block at 16 is handled below.
            while (m_buf.NETPbufferlen - iblock > blksize  )
            {

                System.Buffer.BlockCopy(m_buf.NETPbuffer, iblock, bblock, 0, blksize);
                if (pencrypt)
                    bf = m_bwf.Encrypt_CBC(bblock);
                else
                    bf = m_bwf.Decrypt_CBC(bblock);

                System.Buffer.BlockCopy(bf, 0, m_buf.NETPbuffer, iblock, bf.Length);
                iblock += bf.Length;
                
            }
            
            int nbytesleft = m_buf.NETPbufferlen-iblock;


            
            if (pend)
            {
                 
                // bend starts zeroed. A padded chunk leaves exactly 8 bytes here; a shorter tail
                // is filled out with zeros.
                byte[] bend = new byte[blksize];
                System.Buffer.BlockCopy(m_buf.NETPbuffer, iblock, bend, 0, nbytesleft);
                if (pencrypt)
                    bblock = m_bwf.Encrypt_CBC(bend);
                else
                    bblock = m_bwf.Decrypt_CBC(bend);
                System.Buffer.BlockCopy(bblock, 0, m_buf.NETPbuffer, iblock, bblock.Length);
                m_buf.NETPbufferlen = iblock + bblock.Length;

                resbfish.ires = 0;
                if (!pencrypt)
                {
                    // Padding sits only in the last block of a message, so it is stripped only
                    // after the final block.
                    UnPadPKCS();
                }
                //reset IV to original
                System.Buffer.BlockCopy(m_keys.NETPbfiv, 0, m_bwf.IV, 0, m_bwf.IV.Length);

            }
            else
            {
                // NETPbufferlen drops the carried tail, so only whole processed blocks go on to
                // the next stage.
                resbfish.AddEnd(ref m_buf.NETPbuffer, iblock, nbytesleft);
                m_buf.NETPbufferlen = iblock;
            }



        }

        /// <summary>
        /// Shortens the length while the last byte is 0, dropping trailing zero bytes.
        /// </summary>
        private void UnPad0()
        {
            while (m_buf.NETPbuffer[m_buf.NETPbufferlen - 1] == 0)
            {
                m_buf.NETPbufferlen--;
                
            }

        }
        
        
        
        /// <summary>
        /// Runs a Base64 transform over the chunk, block by block. Output goes into NETPencleft,
        /// because encoding turns 3 bytes into 4 characters, which would overwrite unread input.
        /// </summary>
        private void TransformBase64(bool pend, ICryptoTransform objbase64, bool pencode)
        {
            
            
            res64.AddInit(ref m_buf.NETPbuffer, ref m_buf.NETPbufferlen);
            // codify
            int inblk;
            if (pencode)
            {
                // ToBase64Transform takes 3-byte blocks and FromBase64Transform takes 4-character
                // blocks.
                inblk = 3;
            }
            else
            {
                inblk = 4;
            }
            int iblock = 0;
            int oblock = 0;
            // Example: encoding a final 10 bytes runs blocks at 0, 3 and 6 (12 characters), then
            // the 1 byte left becomes 4 characters with '=' padding, 16 in all.
            while (m_buf.NETPbufferlen - iblock > inblk  )
            {
                // whitespace that the decoder skips gives fewer bytes than a block
                oblock += objbase64.TransformBlock(m_buf.NETPbuffer, iblock, inblk, m_buf.NETPencleft, oblock);
                iblock += inblk;
            }
            int nbytesleft = m_buf.NETPbufferlen - iblock;
            // the last block needs a final transform
            if (pend)
            {
                byte[] b = objbase64.TransformFinalBlock(m_buf.NETPbuffer, iblock, nbytesleft);

                System.Buffer.BlockCopy(b, 0, m_buf.NETPencleft, oblock, b.Length);
                oblock += b.Length;
                res64.ires = 0;
            }
            else
            {
                // the last bytes will be compute in the next loop
                res64.AddEnd(ref m_buf.NETPbuffer, iblock, nbytesleft);
            }
            
            // copy the result
            System.Buffer.BlockCopy(m_buf.NETPencleft, 0, m_buf.NETPbuffer, 0, oblock);
            m_buf.NETPbufferlen = oblock;
        }


        /// <summary>
        /// Runs one AES block through the encryptor or decryptor and returns the byte count in
        /// ressize. The decryptor in PKCS7 mode keeps the latest block back inside TransformBlock,
        /// so ressize can be 0 and its output lags one block behind.
        /// </summary>
        private void EncDecAESBlock(bool pend, bool pencrypt, ref byte[] buffer, int offset, ref byte[] mblockout, ref int ressize)
        {
            if (pencrypt)
            {
                ressize = AESEnc.TransformBlock(buffer, offset, resAES.blocksize, mblockout, 0);
                // the block is padded already: the final call only restarts the chain on the IV, as the decryptor's does
                if (pend)
                    AESEnc.TransformFinalBlock(buffer, offset, 0);
                return;
            }
            if (pend)
            {
                // TransformFinalBlock returns a new array: the held-back block plus this one, with
                // the padding removed, so its length varies.
                mblockout = AESDec.TransformFinalBlock(buffer, offset, resAES.blocksize);
                ressize = mblockout.Length;
            }
            else
            {
                ressize = AESDec.TransformBlock(buffer, offset, resAES.blocksize, mblockout, 0);
            }
        }



        /// <summary>
        /// AES CBC over 16-byte blocks. It tracks the read position (iblock) and the write position
        /// (oblock) separately, because decryption output lags the input.
        /// </summary>
        private void EncDecAES(bool pend, bool pencrypt)
        {
            int tempressize = 0;
            resAES.AddInit(ref m_buf.NETPbuffer, ref m_buf.NETPbufferlen);
            // codify
            int blksize = 16;

            if (pencrypt)
            {
                if (pend)
                {
                    PadPKCSBuf(blksize);
                }
            }




            int iblock = 0;
            int oblock = 0;

         
            // Three blocks leave room for TransformBlock's output of one block and for the final
            // decrypt result.
            byte[] mblockout= new byte[blksize *3]; 
            while (m_buf.NETPbufferlen - iblock > blksize  )
            {

                EncDecAESBlock(false, pencrypt, ref m_buf.NETPbuffer, iblock, ref mblockout, ref tempressize);
                // Writing in place is allowed because oblock never passes iblock, so no unread
                // input is overwritten.
                System.Buffer.BlockCopy(mblockout, 0, m_buf.NETPbuffer, oblock, tempressize);

                iblock += blksize;
                oblock += tempressize;

            }


            int nbytesleft = m_buf.NETPbufferlen - iblock;
            if (pend)
            {
                // Copies the held-back tail into a zeroed buffer for the final transform.
                byte[] mblocktmp = new byte[blksize*3];
                System.Buffer.BlockCopy(m_buf.NETPbuffer, iblock, mblocktmp, 0, nbytesleft);
                EncDecAESBlock(true,pencrypt, ref mblocktmp, 0, ref mblockout, ref tempressize);
                System.Buffer.BlockCopy(mblockout, 0, m_buf.NETPbuffer, oblock, tempressize);
                oblock = oblock + tempressize;
                m_buf.NETPbufferlen = oblock;
                resAES.ires = 0;
            }
            else
            {

                resAES.AddEnd(ref m_buf.NETPbuffer, iblock, nbytesleft);
                m_buf.NETPbufferlen = oblock;
            }


        }

        /// <summary>
        /// Reverses Encode: text to bytes, then decryption, then decompression, with pend meaning
        /// the same as in Encode.
        /// </summary>
        public void Decode(bool pend)
        {
            // decode the output 
            switch (m_buf.optPNetoutput)
            {
                case TNETPEnumOutput.TNETPOutputBase64:
                    TransformBase64(pend,base64dec, false);
                    break;
                case TNETPEnumOutput.TNETPOutputBinary:
                    TransformBase(TNETPEnumOutput.TNETPOutputBinary, false);
                    break;
                case TNETPEnumOutput.TNETPOutputHex:
                    TransformBase(TNETPEnumOutput.TNETPOutputHex, false);
                    break;
            }
            //decrypt
            switch (m_buf.optPNetencrypt)
            {
                case TNETPEnumEncrypt.TNETPEncryptBlowFish:
                    EncDecBlowFish(pend, false);
                    break;
                case TNETPEnumEncrypt.TNETPEncryptAES:
                    EncDecAES(pend, false);
                    break;
                case TNETPEnumEncrypt.TNETPEncryptRSA:
                    EncDecRSA(pend, false);
                    break;
            }
            // decode Zip
            switch (m_buf.optPNetzip)
            {
                case TNETPEnumZip.TNETPZipGZip:

                    // The compressed chunk is written into mgzipdec, which is rewound so gzipdec
                    // reads it from the start.
                    mgzipdec.Write(m_buf.NETPbuffer, 0, m_buf.NETPbufferlen);
                    mgzipdec.Position = 0;

                    // ReadAtLeast keeps reading until maxoutputlen bytes or the end of the stream;
                    // false makes the end of the stream return the count instead of throwing.
                    m_buf.NETPbufferlen = gzipdec.ReadAtLeast(m_buf.NETPbuffer, maxoutputlen, false);
                    mgzipdec.SetLength(0);

                    break;
                case TNETPEnumZip.TNETPZipZLib:
                    
                    // Written bytes are inflated into mzlibdec; finish and end on the last chunk
                    // flush the rest.
                    zlibdec.Write(m_buf.NETPbuffer, 0, m_buf.NETPbufferlen);
                    if (pend)
                    {
                        zlibdec.finish();
                        zlibdec.end();
                    }
                    mzlibdec.Position = 0;
                    
                    // Reads back at most maxoutputlen inflated bytes, and SetLength(0) then
                    // empties the stream for the next chunk.
                    m_buf.NETPbufferlen = mzlibdec.Read(m_buf.NETPbuffer, 0, maxoutputlen);
                    mzlibdec.SetLength(0);

                    break;
            }


        }

    }
}
