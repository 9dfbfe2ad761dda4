/*
 * Wraps a native CInfoFormat record for managed callers, keeping managed byte arrays as mirrors of
 * its option buffer and key block. CNETInfoFormat allocates and constructs the native record,
 * points a CNETBuffer at its optbuff and a CNETKeys at its keys, then has each mirror allocate its
 * arrays. Data moves only by explicit call: AssignObject pushes managed arrays and lengths into
 * native memory, and RetrieveFromObject pulls native contents back. OpOpen and OpClose push the
 * buffer, run the native step, then pull the result back. Dispose destructs and frees the native
 * record.
 */
using System;

namespace NetCryptLib 
{
  public enum TNETEnumZip {
      TNETZipNone=0,
      TNETZipGZip=1,
      TNETZipZLib=2
  };

  public enum TNETEnumEncrypt { 
      TNETEncryptNone=0,
      TNETEncryptDEM=1,
      TNETEncryptRSA=2,
      TNETEncryptBlowFish=3,
      TNETEncryptAES=4
  };

  public enum TNETEnumOutput { 
      TNETOutputNone=0,
      TNETOutputBinary=1,
      TNETOutputOctal=2,
      TNETOutputHex=3,
      TNETOutputBase64=4
  };


  public enum TNETEnumOperation { 
  	TNETOperEncode=0,
  	TNETOperDecode=1
  };

  /// <summary>
  /// Managed mirror of one native COptionsBuf; optbuf must be set before AssignObject,
  /// RetrieveFromObject or AssignParams, since each dereferences it.
  /// </summary>
  public class CNETBuffer
  {
    // this variables are the same that in COptionsBuf
	public TNETEnumZip optNetzip;
	public TNETEnumEncrypt optNetencrypt;
	public TNETEnumOutput optNetoutput;
	public TNETEnumOperation optNetoper;
    public unsafe COptionsBuf* optbuf;

    // managed data - .NET compat
 	public byte[] NETbuffer;
	public int NETbufferlen;
	public byte[] NETencleft;
	public int NETencleftlen;
	public void Create()
	{
		// Both arrays have a fixed capacity of 1,000,000 bytes, and nothing here grows them, so
		// lengths used with NETbuffer in the copy calls must stay within that.
		NETbuffer=new byte[1000000];
		NETencleft=new byte[1000000];
		NETencleftlen=0;
		NETbufferlen=0;
	}
	public void Destroy()
	{
    }

   public unsafe void AssignObject()
   {
	 // Only the first NETbufferlen bytes are copied and that count becomes the native length, so
	 // 10 bytes held in the 1,000,000-byte array send exactly 10.
	 Cfunctions.CopyToNative(NETbuffer,optbuf->bufferbegin,NETbufferlen);
	 optbuf->bufferlen=NETbufferlen;
   }
    public unsafe void RetrieveFromObject()
   {
	 // The native length decides how much is read back, and NETbufferlen is set to it afterwards
	 // so both sides report the same size.
	 Cfunctions.CopyFromNative(NETbuffer,optbuf->bufferbegin,optbuf->bufferlen);
	 NETbufferlen=optbuf->bufferlen;
   }
	
   /// <summary>
   /// OpOpen and OpClose do not call this, so option changes reach the native record only when this
   /// is called.
   /// </summary>
   public unsafe void AssignParams() 
   {
         optbuf->optzip=this.optNetzip;
	     optbuf->optencrypt=this.optNetencrypt;
	     optbuf->optoutput=this.optNetoutput;
	     optbuf->optoper = this.optNetoper;
			
  }


  }// end class CNETBuffer

  /// <summary>
  /// Managed mirror of one native CKeys; each byte array pairs with a size or length field saying
  /// how many of its bytes are meaningful.
  /// </summary>
  public class CNETKeys
  {
	public unsafe CKeys* keys;

	// .Net RSAKeys 
	public byte[] NETRSAmodulus;
	public byte[] NETRSAexponent;
	public byte[] NETRSAdp;
	public byte[] NETRSAdq;
	public byte[] NETRSAp;
	public byte[] NETRSAq;
	public byte[] NETRSAinverseq;
	public byte[] NETRSAd;

	public int NETRSAmodulus_size;
	public int NETRSAexponent_size;
	public int NETRSAdp_size;
	public int NETRSAdq_size;
	public int NETRSAp_size;
	public int NETRSAq_size;
	public int NETRSAinverseq_size;
	public int NETRSAd_size;

	public byte[] NETstrDEMKey;
	public int NETiDEMlenKey;
	public int NETRSAKeySize;

	// BlowFish Keys and buffers

	public byte[] NETbfiv;
	public byte[] NETbfkey;
	public int NETbfkeylen;

	public byte[] NETAESiv;
	public byte[] NETAESkey;
	public int NETAESkeylen;

	/// <summary>
	/// keys must already be set: RSA arrays get fixed capacity, BlowFish and AES arrays are sized
	/// from native lengths, and only then is native content pulled in, because RetrieveFromObject
	/// writes into these arrays.
	/// </summary>
	public unsafe void Create()
	{
		SetRSABufferSizes();
		NETbfkey=new byte[keys->bflenkey];
		NETbfiv=new byte[keys->bflenivlen];
		NETAESkey=new byte[keys->AESlenkey];
		NETAESiv=new byte[keys->AESlenivlen];
		this.RetrieveFromObject();
	}
	public void Destroy()
	{
    }

	// this function sets up buffers for string keys
    public void SetRSABufferSizes()
    {
        // Each RSA component gets 3000 bytes whatever the key size, so component sizes copied in
        // either direction must fit within that.
        this.NETRSAmodulus=new byte[3000];
		this.NETRSAexponent=new byte[3000];
		this.NETRSAdp=new byte[3000];
		this.NETRSAdq=new byte[3000];
		this.NETRSAp=new byte[3000];
		this.NETRSAinverseq=new byte[3000];
		this.NETRSAq=new byte[3000];
		this.NETRSAd=new byte[3000];
	}

    /// <summary>
    /// Reallocation drops any managed contents, so follow it with RetrieveFromObject to refill from
    /// native memory.
    /// </summary>
    public unsafe void SetBlowFishSizes()
	{
		
      this.NETbfkey=new byte[keys->bflenkey];
      this.NETbfiv=new byte[keys->bflenivlen];

	}
	public unsafe void SetAESSizes()
	{
     this.NETAESkey=new byte[keys->AESlenkey];
     this.NETAESiv=new byte[keys->AESlenivlen];
	}


	/// <summary>
	/// The native call receives only the native pointer; the managed mirrors are unchanged until
	/// RetrieveFromObject runs.
	/// </summary>
	public unsafe void GenerateRandomRSAKeys() 
	{
         Clibrary.GenerateRandomRSAKeys(keys);
	}
	public unsafe void GenerateRandomBlowFishKeys()
	{
         Clibrary.GenerateRandomBlowFishKeys(keys);
	}
	
        public unsafe void GenerateRandomAESKeys() 
	{
         Clibrary.GenerateRandomAESKeys(keys);	
	}
    /// <summary>
    /// Each component copies its managed size in bytes, except the AES and BlowFish IVs, which use
    /// the native IV length; the size fields are written only after all copies.
    /// </summary>
    public unsafe void AssignObject() 
	{
		// .Net - RSA Assignments
		keys->RSAKeySize=NETRSAKeySize;
		Cfunctions.CopyToNative(this.NETRSAmodulus, keys->RSAmodulus, NETRSAmodulus_size);
		Cfunctions.CopyToNative(this.NETRSAexponent, keys->RSAexponent, NETRSAexponent_size);
		Cfunctions.CopyToNative(this.NETRSAdp, keys->RSAdp, NETRSAdp_size);
		Cfunctions.CopyToNative(this.NETRSAdq, keys->RSAdq, NETRSAdq_size);
		Cfunctions.CopyToNative(this.NETRSAp, keys->RSAp, NETRSAp_size);
		Cfunctions.CopyToNative(this.NETRSAq, keys->RSAq, NETRSAq_size);
		Cfunctions.CopyToNative(this.NETRSAinverseq, keys->RSAinverseq, NETRSAinverseq_size);
		Cfunctions.CopyToNative(this.NETRSAd, keys->RSAd, NETRSAd_size);
		Cfunctions.CopyToNative(this.NETAESkey, keys->AESkey, NETAESkeylen);
        Cfunctions.CopyToNative(this.NETAESiv, keys->AESiv, keys->AESlenivlen);

		Cfunctions.CopyToNative(this.NETbfkey, keys->bfkey, this.NETbfkeylen);
        Cfunctions.CopyToNative(this.NETbfiv, keys->bfiv, keys->bflenivlen);


		keys->RSAmodulus_size = NETRSAmodulus_size;
		keys->RSAexponent_size = NETRSAexponent_size;
		keys->RSAdp_size = NETRSAdp_size;
		keys->RSAdq_size = NETRSAdq_size;
		keys->RSAp_size = NETRSAp_size;
		keys->RSAq_size = NETRSAq_size;
		keys->RSAinverseq_size = NETRSAinverseq_size;
		keys->RSAd_size = NETRSAd_size;

		keys->demlenKey=NETiDEMlenKey;
        // Key lengths are overwritten from managed values, while the IV lengths stay as the native
        // side set them.
        keys->bflenkey=NETbfkeylen;
        keys->AESlenkey=NETAESkeylen;
	}
  /// <summary>
  /// Reverse of AssignObject: copies use the native sizes first, then the managed size fields are
  /// updated to match what was pulled.
  /// </summary>
  public unsafe void RetrieveFromObject()
   {

  	 NETRSAKeySize=keys->RSAKeySize;
  	 Cfunctions.CopyFromNative(NETRSAmodulus,  keys->RSAmodulus,keys->RSAmodulus_size);
	 Cfunctions.CopyFromNative(NETRSAexponent,keys->RSAexponent, keys->RSAexponent_size);
	 Cfunctions.CopyFromNative(NETRSAdp, keys->RSAdp, keys->RSAdp_size);
	 Cfunctions.CopyFromNative(NETRSAdq,keys->RSAdq, keys->RSAdq_size);
	 Cfunctions.CopyFromNative(NETRSAp,keys->RSAp, keys->RSAp_size);
	 Cfunctions.CopyFromNative(NETRSAq,keys->RSAq, keys->RSAq_size);
	 Cfunctions.CopyFromNative(NETRSAinverseq,  keys->RSAinverseq,keys->RSAinverseq_size);
	 Cfunctions.CopyFromNative(NETRSAd, keys->RSAd, keys->RSAd_size);
	 Cfunctions.CopyFromNative(NETAESkey,keys->AESkey , keys->AESlenkey);
	 Cfunctions.CopyFromNative(NETAESiv, keys->AESiv, keys->AESlenivlen);

	 Cfunctions.CopyFromNative(NETbfkey, keys->bfkey, keys->bflenkey);
	 Cfunctions.CopyFromNative(NETbfiv, keys->bfiv, keys->bflenivlen);

  	
		NETRSAmodulus_size=keys->RSAmodulus_size;
		NETRSAexponent_size=keys->RSAexponent_size;
		NETRSAdp_size= keys->RSAdp_size;
		NETRSAdq_size=keys->RSAdq_size;
		NETRSAp_size=keys->RSAp_size;
		NETRSAq_size=keys->RSAq_size;
		NETRSAinverseq_size= keys->RSAinverseq_size;
		NETRSAd_size=keys->RSAd_size;
  	
		NETiDEMlenKey=keys->demlenKey;
  	NETbfkeylen=keys->bflenkey;
  	NETAESkeylen=keys->AESlenkey;
   }



  }// end class CNETKeys

  /// <summary>
  /// Owns the native CInfoFormat for its lifetime and exposes buffer and key mirrors bound to that
  /// record's inner parts.
  /// </summary>
  public class CNETInfoFormat :IDisposable
  {
  	public CNETBuffer NETbuf;
  	public CNETKeys NETkeys;
  	public unsafe CInfoFormat* infoformat;

  	public unsafe CNETInfoFormat() 
  	{
		NETbuf=new CNETBuffer();
		NETkeys=new CNETKeys();
		// The native object is allocated at its own size; if construction throws, the raw
		// allocation is released before rethrowing so it is not lost.
		CInfoFormat* allocated=(CInfoFormat*)Cfunctions.New((uint)sizeof(CInfoFormat));
		try
		{
			// A null allocation leaves infoformat null instead of constructing into it.
			infoformat=allocated!=null ? Clibrary.ConstructInfoFormat(allocated) : null;
		}
		catch
		{
			Cfunctions.Delete(allocated);
			throw;
		}
		// Pointers are wired before Create, because CNETKeys.Create reads native key lengths
		// through keys.
		NETkeys.keys=infoformat->keys;
		NETbuf.optbuf=infoformat->optbuff;
		NETkeys.Create();
		NETbuf.Create();
	}

    private void DisposeManaged() 
    {
	}
	public void Create()
	{
	}
	public void Destroy()
	{
    }
	public unsafe void Initialize()
	{
      Clibrary.Initialize(infoformat);		
	}
	public unsafe void OpOpen()
	{
		// The managed data becomes the native input, and whatever the native step leaves in the
		// buffer, including its new length, is read back.
		NETbuf.AssignObject();
        Clibrary.OpOpen(infoformat);
		NETbuf.RetrieveFromObject();
	}
    public unsafe void OpClose()
	{
	  NETbuf.AssignObject();
      Clibrary.OpClose(infoformat);
      NETbuf.RetrieveFromObject();
	}

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Managed cleanup runs, then the native object allocated in the constructor is released with
    /// its keys, buffer and engine.
    /// </summary>
    protected virtual unsafe void Dispose(bool disposing)
    {
        if (disposing)
        {
            DisposeManaged();
        }
        // Clearing infoformat after freeing makes a second Dispose call skip the native destruct
        // and delete.
        if (infoformat!=null)
        {
            Clibrary.DestructInfoFormat(infoformat);
            Cfunctions.Delete(infoformat);
            infoformat=null;
        }
    }
  }// end class CNETInfoFormat
}
