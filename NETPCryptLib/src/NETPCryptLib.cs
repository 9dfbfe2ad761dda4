using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using System.IO.Compression;

namespace NETPCryptLib
{
    // Buffer tempo pour les données au debut du buffer
    class CNETBufTemp
    {
        public int blocksize;
        public int ires;
        private byte[] bres;

        /// <summary>
        /// bres holds at most one block of leftover bytes between calls; ires counts how many are
        /// held.
        /// </summary>
        public CNETBufTemp(int pblocksize)
        {
            blocksize = pblocksize;
            ires = 0;
            bres = new byte[blocksize];
        }

        // copie décale
        public void AddInit(ref byte[] buffer, ref int bufferlen)
        {
            // Carried-over bytes always go in front of the new data. The caller must leave at
            // least ires spare bytes after bufferlen in buffer.
            if (ires != 0)
            { 
                // decalage des infos
                Buffer.BlockCopy(buffer, 0, buffer, ires, bufferlen);
                // The data is first shifted right by ires, then the held bytes are copied in
                // front, so the old remainder comes before the new data.
                Buffer.BlockCopy(bres, 0, buffer, 0, ires);

                bufferlen += ires;
                ires = 0;
            }
        }

        // copie au bout 
        public void AddEnd(ref byte[] buffer, int poffset, int size)
        {
            if (size > 0)
            {
                // No bound check here: ires + size must stay within blocksize, or the copy throws.
                Buffer.BlockCopy(buffer, poffset, bres, ires, size);
                ires += size;
            }
        }

    }

    public class CNETPBuffer
    {
        public TNETPEnumZip optPNetzip;                     // zip ou pas
        public TNETPEnumEncrypt optPNetencrypt;             // encrytpe ou pas
        public TNETPEnumOutput optPNetoutput;               // sortie speciale (base64)
        public TNETPEnumOperation optPNetoper;              // operation

        public byte[] NETPbuffer;                           // données pas encodées
        public int NETPbufferlen;                           // longueur d'octet pour les données pas encodées
        public byte[] NETPencleft;                           // données encodées a retourner
        public int NETPencleftlen;                           // longueur encodé a retourner

        /// <summary>
        /// Both working buffers are fixed at 1,000,000 bytes; a block or an encoded result larger
        /// than this does not fit.
        /// </summary>
        private const int maxoutputlen = 1000000;
        private const int maxleftenclen = 1000000;

        public void Create()
        {
            NETPbuffer = new byte[maxoutputlen];
            NETPencleft = new byte[maxleftenclen];

            NETPbufferlen = 0;
            NETPencleftlen = 0;
        }
    }

    public class CNETPInfoFormat
    {
        public CNETPBuffer NETPBuf;
        public CNETPKeys NETPKeys;
        public CNETPInternal m_internal;        // a partager
        public Boolean IsInit;

        public void Initialize()
        {
            // true si le ficher est init
            IsInit = true;

            // initialisation de l'ensemble
            m_internal = new CNETPInternal();
            NETPBuf = new CNETPBuffer();
            NETPKeys = new CNETPKeys();

            // création des différentes classes utilisées
            m_internal.Create();
            NETPBuf.Create();
            NETPKeys.Create();

            // definition des classes "dépendantes/utilisés"
            m_internal.m_buf = NETPBuf;
            // The links must be set before InitKeysCrypt, which runs on m_internal with these
            // buffers and keys.
            m_internal.m_keys = NETPKeys;

            // initialisation des cryptages
            m_internal.InitKeysCrypt();
        }

        /// <summary>
        /// Passing false starts or continues the chosen operation, and OpClose passes true to
        /// finish it; any value other than encode is treated as decode.
        /// </summary>
        public void OpOpen()
        {
            if (NETPBuf.optPNetoper == TNETPEnumOperation.TNETPOperEncode)
                m_internal.Encode(false);
            else
                m_internal.Decode(false);
        }

        public void OpClose()
        {
            if (NETPBuf.optPNetoper == TNETPEnumOperation.TNETPOperEncode)
                m_internal.Encode(true);
            else
                m_internal.Decode(true);
        }

        public void InitKeysCrypt()
        {
            m_internal.InitKeysCrypt();
        }

    }


}
