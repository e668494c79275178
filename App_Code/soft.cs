/*
 * Turns the regcode setting back into text with the RSA public key in publickey.config.
 * getSoftInfo reports its first line together with this machine's CPU identifier, and checkRegInfo
 * reads the third line as the user limit and counts the rows in table ut.
 */
using System;
using System.IO;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using LitJson;

/// <summary>
/// 软件信息：平台地址、注册(授权)信息
/// regcode由平台以私钥加密，用publickey.config中的公钥解出，各行依次为：序列号、注册名称、授权用户数、是否注册过
/// </summary>
public class soft
{
    /// <summary>平台接口地址：web.config中platform的值加接口名</summary>
    public static string addr(string name)
    {
        return tools.getWebConfigKeyContent("platform") + name;
    }

    /// <summary>{id:序列号, regmode:绑定类型, regmodeinfo:绑定内容}，未注册时id为空</summary>
    public static JsonData getSoftInfo()
    {
        string id = "";
        try
        {
            // Any failure, from a missing setting to bad padding, leaves id as the empty string.
            id = new soft().PublicKeyDecrypt(tools.getWebConfigKeyContent("regcode")).Split('\n')[0];
        }
        catch (Exception)
        {
        }
        JsonData jd = new JsonData();
        jd["id"] = id;
        jd["regmode"] = "cpu";
        jd["regmodeinfo"] = CpuInfoObject.GetCpuID();
        return jd;
    }

    /// <summary>{result:ok|notreg, usernum:授权用户数, usernum_curr:已有用户数}</summary>
    public JsonData checkRegInfo()
    {
        JsonData jd = new JsonData();
        try
        {
            string[] arr = PublicKeyDecrypt(tools.getWebConfigKeyContent("regcode")).Split('\n');
            // Fewer than three lines or a non-number lands in the catch and reports notreg.
            jd["usernum"] = Convert.ToInt32(arr[2]);
            jd["result"] = "ok";
        }
        catch (Exception)
        {
            jd["usernum"] = 0;
            jd["result"] = "notreg";
        }
        // Outside the try, so a database error propagates instead of becoming notreg.
        jd["usernum_curr"] = Convert.ToInt32(SqlHelper.GetSingle("SELECT COUNT(1) FROM ut"));
        return jd;
    }

    /// <summary>用站点根目录publickey.config中的RSA公钥(XML)解出私钥加密的base64文本(PKCS#1填充)</summary>
    public string PublicKeyDecrypt(string str)
    {
        RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
        rsa.FromXmlString(File.ReadAllText(HttpContext.Current.Server.MapPath("/publickey.config")));
        RSAParameters key = rsa.ExportParameters(false);
        BigInteger n = toBigInteger(key.Modulus, 0, key.Modulus.Length);
        BigInteger e = toBigInteger(key.Exponent, 0, key.Exponent.Length);
        // Blocks are modulus-sized: with a 2048-bit key k is 256, so 512 bytes of decoded data
        // give two blocks.
        int k = key.Modulus.Length;
        byte[] data = Convert.FromBase64String(str);
        MemoryStream ms = new MemoryStream();
        for (int i = 0; i < data.Length; i += k)
        {
            byte[] block = BigInteger.ModPow(toBigInteger(data, i, Math.Min(k, data.Length - i)), e, n).ToByteArray();
            // ToByteArray is little-endian and drops leading zeros, so after reversing, the block
            // begins with the 01 padding byte and the search from index 1 finds the separator.
            Array.Reverse(block);
            int start = Array.IndexOf(block, (byte)0, 1) + 1;   // 01 FF..FF 00 明文
            if (start <= 0) throw new CryptographicException("bad padding");
            ms.Write(block, start, block.Length - start);
        }
        return Encoding.UTF8.GetString(ms.ToArray());
    }

    private static BigInteger toBigInteger(byte[] bigEndian, int offset, int length)
    {
        // One extra zero byte at the high end keeps the value non-negative: {0x80} becomes
        // {0x80,0x00}, which is 128 rather than -128.
        byte[] little = new byte[length + 1];
        for (int i = 0; i < length; i++) little[i] = bigEndian[offset + length - 1 - i];
        return new BigInteger(little);
    }
}
