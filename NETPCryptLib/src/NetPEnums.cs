/*
 * Enums that choose the compression, cipher and text format for CNETPInternal. Values with no case
 * in its switches (None, DEM, Octal) leave data unchanged at that stage.
 */
namespace NETPCryptLib
{
    public enum TNETPEnumEncrypt
    {
        TNETPEncryptNone = 0,
        TNETPEncryptDEM = 1,
        TNETPEncryptRSA = 2,
        TNETPEncryptBlowFish = 3,
        TNETPEncryptAES =4
    }

    public enum TNETPEnumOutput
    {

        TNETPOutputNone = 0,
        TNETPOutputBinary = 1,
        TNETPOutputOctal = 2,
        TNETPOutputHex = 3,
        TNETPOutputBase64 = 4

    }

    public enum TNETPEnumZip
    {
        TNETPZipNone = 0,
        TNETPZipGZip = 1,
        TNETPZipZLib = 2,
        
    }

    public enum TNETPEnumOperation
    {
        TNETPOperEncode,
        TNETPOperDecode
    }
}
