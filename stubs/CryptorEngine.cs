// Stand-in for the host's cryptor assembly: TripleDES (ECB, PKCS7) of UTF-8 text, in Base64.
using System;
using System.Security.Cryptography;
using System.Text;
namespace MercatorCryptorEngine
{
  public static class CryptorEngine
  {
    public static string SecurityKey="";
    public static string Encrypt(string text,bool useHashing)
      {
      byte[] Key=Encoding.UTF8.GetBytes(SecurityKey);
      if(useHashing)
        using(MD5 Md5=MD5.Create())
          Key=Md5.ComputeHash(Key);
      using(TripleDES Des=TripleDES.Create())
        {
        Des.Key=Key;
        Des.Mode=CipherMode.ECB;
        Des.Padding=PaddingMode.PKCS7;
        byte[] Data=Encoding.UTF8.GetBytes(text);
        return Convert.ToBase64String(Des.CreateEncryptor().TransformFinalBlock(Data,0,Data.Length));
        }
      }
  }
}
