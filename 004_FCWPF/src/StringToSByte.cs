using System;
using System.Text;

public static class StringToSByte
{   
    /// <summary>
    /// Uses ASCII encoding, so non-ASCII characters become '?'. Bytes are copied unchanged into
    /// signed values, followed by the zero that ends the string for the library.
    /// </summary>
    public static SByte[] StringToSbyteArray(string strIn) 
    {
        var unicode = new System.Text.ASCIIEncoding();
        Byte[] test = unicode.GetBytes(strIn);
        sbyte[] sarr = new sbyte[test.Length + 1];
        Buffer.BlockCopy(test, 0, sarr, 0, test.Length);

        return sarr;
    }
}
