/*
 * Encrypts and decrypts strings with Triple DES in CBC mode with PKCS7 padding, passing UTF-8 text
 * through base64; both directions build their provider from the des_key and des_iv settings.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// 3DES加解密，密钥为web.config中的des_key(24位)与des_iv(8位)
/// </summary>
public class my3des
{
    public static string EncryptString(string str)
    {
        using (TripleDESCryptoServiceProvider des = create())
        {
            byte[] data = Encoding.UTF8.GetBytes(str);
            return Convert.ToBase64String(des.CreateEncryptor().TransformFinalBlock(data, 0, data.Length));
        }
    }

    public static string DecryptString(string str)
    {
        using (TripleDESCryptoServiceProvider des = create())
        {
            byte[] data = Convert.FromBase64String(str);
            return Encoding.UTF8.GetString(des.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
        }
    }

    private static TripleDESCryptoServiceProvider create()
    {
        TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();
        // Key and IV are the UTF-8 bytes of the settings, so lengths count bytes: a key not of 16
        // or 24 bytes, or an IV not of 8, makes the setter throw.
        des.Key = Encoding.UTF8.GetBytes(tools.getWebConfigKeyContent("des_key"));
        des.IV = Encoding.UTF8.GetBytes(tools.getWebConfigKeyContent("des_iv"));
        des.Mode = CipherMode.CBC;
        des.Padding = PaddingMode.PKCS7;
        return des;
    }
}
