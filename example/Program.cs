using System;
using System.Text;
using NetCryptLib;

// usage: dotnet run --project example -- <zip> <cipher> <output> <text...>
// for instance: dotnet run --project example -- ZLib BlowFish Hex hello world
class Program
{
    static void Main(string[] args)
    {
        using (CNETInfoFormat info = new CNETInfoFormat())
        {
            info.NETbuf.optNetzip = Enum.Parse<TNETEnumZip>("TNETZip" + args[0]);
            info.NETbuf.optNetencrypt = Enum.Parse<TNETEnumEncrypt>("TNETEncrypt" + args[1]);
            info.NETbuf.optNetoutput = Enum.Parse<TNETEnumOutput>("TNETOutput" + args[2]);
            byte[] text = Encoding.UTF8.GetBytes(string.Join(" ", args, 3, args.Length - 3));

            info.Initialize();
            info.NETbuf.optNetoper = TNETEnumOperation.TNETOperEncode;
            info.NETbuf.AssignParams();
            Buffer.BlockCopy(text, 0, info.NETbuf.NETbuffer, 0, text.Length);
            info.NETbuf.NETbufferlen = text.Length;
            info.OpClose();
            Console.WriteLine("encoded: " + Encoding.ASCII.GetString(info.NETbuf.NETbuffer, 0, info.NETbuf.NETbufferlen));

            // the encoded data is still in NETbuffer: decode it in place
            info.Initialize();
            info.NETbuf.optNetoper = TNETEnumOperation.TNETOperDecode;
            info.NETbuf.AssignParams();
            info.OpClose();
            Console.WriteLine("decoded: " + Encoding.UTF8.GetString(info.NETbuf.NETbuffer, 0, info.NETbuf.NETbufferlen));
        }
    }
}
