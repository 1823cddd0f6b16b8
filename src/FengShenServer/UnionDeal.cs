/*
 * Encodes and decodes login strings exchanged with partner sites, using a per-partner password
 * read from the "List" section of an INI file and cached in a dictionary. Decoding XORs
 * Base64-decoded bytes with the password bytes and parses "&"-separated key=value pairs. Encoding
 * builds such a string with a Unix timestamp, XORs it, and Base64- and URL-encodes the result.
 * SetIniFile must be called before the first password lookup, or the INI path is empty.
 */
using System;
using System.Web;

using ServerUtility;
using System.Collections.Generic;
using System.Text;

namespace FengShenServer
{

    //合作联盟，加密解密
    public class UnionDeal
    {
        /// <summary>
        /// 配置文件
        /// </summary>
        private string _inifile = "";
        /// <summary>
        /// 密钥字符串
        /// </summary>
        private Dictionary<string, string> _unionKeyList = new Dictionary<string, string>();



        private static UnionDeal _instance = new UnionDeal();

        public static UnionDeal Instance
        {
            get { return _instance; }
        }

        public UnionDeal()
        {

        }

        /// <summary>
        /// 生产密钥
        /// </summary>
        /// <param name="keyLength"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        private string GenerateKey(int keyLength, int min, int max)
        {
            // Each of the keyLength characters is min plus a random 32-bit value modulo (max -
            // min), so values fall in [min, max); when max ≤ min every character equals min.
            // Convert.ToByte throws for values outside 0..255. Example: min 65, max 75, random
            // 1000 → 1000 % 10 = 0 → 65.
            string key = "";
            using (System.Security.Cryptography.RNGCryptoServiceProvider r = new System.Security.Cryptography.RNGCryptoServiceProvider())
            {
                byte[] buffer = new byte[4];
                for (int i = 0; i < keyLength; i++)
                {
                    r.GetBytes(buffer);
                    int m = max > min ? min + (int)(BitConverter.ToUInt32(buffer, 0) % (uint)(max - min)) : min;
                    byte bs = Convert.ToByte(m);
                    char c = (char)bs;
                    key = key + c;
                }
            }

            return key;
        }
        /// <summary>
        /// 打乱
        /// </summary>
        /// <param name="inBytes"></param>
        /// <param name="keyBytes"></param>
        /// <param name="outBytes"></param>
        private void DoVernam(byte[] inBytes, byte[] keyBytes, ref byte[] outBytes)
        {
            // XOR is its own inverse, so the same routine both encodes and decodes. keyBytes must
            // be at least as long as inBytes, or an IndexOutOfRangeException is thrown, which
            // Fetch catches and reports as false. Example: 0x41 ^ 0x20 = 0x61, and 0x61 ^ 0x20 =
            // 0x41.
            for (int i = 0; i < inBytes.Length; i++)
            {
                outBytes[i] = (byte)(inBytes[i] ^ keyBytes[i]);
            }
        }
        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="clearText">需要加密字符串</param>
        /// <param name="keyText">密钥</param>
        /// <returns></returns>
        private string VernamEncode(string clearText, string keyText)
        {
            // Encoding.Default follows the platform's code page, so both ends must use the same
            // default for a round trip to give back the same text.
            byte[] inBytes = System.Text.Encoding.Default.GetBytes(clearText);
            byte[] outBytes = new byte[inBytes.Length];
            byte[] keyBytes = System.Text.Encoding.Default.GetBytes(keyText);
            DoVernam(inBytes, keyBytes, ref outBytes);

            return Convert.ToBase64String(outBytes);
        }
        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="cryptographText">解密的字符串</param>
        /// <param name="keyText">密钥</param>
        /// <returns></returns>
        private string VernamDecode(string cryptographText, string keyText)
        {
            byte[] inBytes = Convert.FromBase64String(cryptographText);
            byte[] outBytes = new byte[inBytes.Length];
            byte[] keyBytes = System.Text.Encoding.Default.GetBytes(keyText);
            DoVernam(inBytes, keyBytes, ref outBytes);

            return System.Text.Encoding.Default.GetString(outBytes);
        }

        /// <summary>
        /// 设置配置文件
        /// </summary>
        /// <param name="inifile"></param>
        public void SetIniFile(string inifile)
        {
            _inifile = inifile;
        }

        /// <summary>
        /// 通过key获取密钥
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private string GetPassword(string key)
        {
            // Only non-empty passwords are cached. An unknown key rereads the INI file on every
            // call and returns "".
            if (_unionKeyList.ContainsKey(key))
                return _unionKeyList[key];
            else
            {
                string Password = HTBaseFunc.GetIniFileString(_inifile, "List", key, "");
                if (Password != "")
                {
                    _unionKeyList[key] = Password;
                    return Password;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// 解析登录串
        /// </summary>
        /// <param name="srcStr"></param>
        /// <param name="keyStr"></param>
        /// <returns></returns>
        public bool Fetch(string srcStr, string keyStr, out string webuserid, out string loginName, out string loginPass, out string cardID, out DateTime loginTime)
        {
            // Any exception during decoding or parsing, such as invalid Base64 or a non-numeric
            // time, lands in the catch. The method then returns false with empty outputs and a
            // time of 1900-01-01.
            try
            {
            //将带过来的字符串变回来
            srcStr = System.Web.HttpUtility.UrlDecode(srcStr);
            //获取密钥
            string Password = GetPassword(keyStr);
            //解密
            string src = VernamDecode(srcStr, Password);
            // For these two key names, the decrypted text is also URL-decoded as UTF-8 before the
            // fields are read.
            if (keyStr == "nubb" || keyStr =="baidu")
                //解码
                src = System.Web.HttpUtility.UrlDecode(src, System.Text.Encoding.UTF8);
            //获取用户名 密码 游戏登录时间
            string name = HTBaseFunc.GetParmStr(src, "&", "=", "username");
            string pwd = HTBaseFunc.GetParmStr(src, "&", "=", "userpwd");
            string t = HTBaseFunc.GetParmStr(src, "&", "=", "time");
            string id = HTBaseFunc.GetParmStr(src, "&", "=", "userid");
            string card = HTBaseFunc.GetParmStr(src, "&", "=", "usercard");//防沉迷uid
            if (card == "")
            {
               card="";
            }

                webuserid = id;
                loginName = name;
                loginPass = pwd;
                // time is read as seconds since 1970-01-01; for example, "86400" gives 1970-01-02
                // 00:00. The resulting DateTime is not marked as UTC.
                loginTime = Convert.ToDateTime("1970-01-01").AddSeconds(Convert.ToInt64(t));
                cardID = card;
                return true;
            }
            catch
            {
                webuserid = "";
                loginName = "";
                loginPass = "";
                loginTime = Convert.ToDateTime("1900-01-01");
                cardID = "";
                return false;
            }
        }
        /// <summary>
        /// 解析第三方平台传入的登录参数
        /// </summary>
        /// <param name="srcStr"></param>
        /// <param name="keyStr"></param>
        /// <returns></returns>
        public bool Fetch(string srcStr, string keyStr, out string webuserid, out string loginName, out string keyValue, out string cardID)
        {
            try
            {
                keyValue = HTBaseFunc.GetParmStr(srcStr, "&", "", "");
                loginName = HTBaseFunc.GetParmStr(srcStr, "&", "=", "uname");
                webuserid = HTBaseFunc.GetParmStr(srcStr, "&", "=", "userid");
                cardID = HTBaseFunc.GetParmStr(srcStr, "&", "=", "usercard");//防沉迷uid
                if (cardID == "")
                {
                    cardID = "";
                }
                // An absent userid becomes "-1", so callers always receive a non-empty id. This
                // overload does no decryption.
                if (webuserid == "")
                {
                    webuserid = "-1";
                }
                return true;
            }
            catch
            {
                webuserid = "";
                loginName = "";
                cardID = "";
                keyValue = "";
                return false;
            }

        }

        /// <summary>
        /// 生成密文
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="loginname"></param>
        /// <returns></returns>
        public string Encrpytion(string tag, string loginname)
        {
            // On a server whose ServerTag is 1, a 32-character tag is replaced with a fixed tag
            // before the password lookup.
            if (tag.Length == 32 && ConfigInfo.Instance.ServerTag == 1)
                tag = "51fswd";
            //获取密钥
            string Password = GetPassword(tag);
            // If the tag has no password, the caller gets an empty string instead of a query
            // fragment.
            if (Password == "")
            {
                return Password;
            }
            //获取登录时间
            TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0);
            // Whole seconds since the Unix epoch in UTC, truncated to int. This is the same scale
            // Fetch reads back from the "time" field.
            int timeStamp = (int)ts.TotalSeconds;

            string src = string.Format("username={0}&userfrom={1}&time={2}"
                , loginname, tag, timeStamp);
            // Base64 output can contain "+", "/" and "=", so it is URL-encoded before being placed
            // in the query string. Fetch reverses this with UrlDecode.
            string key = VernamEncode(src, Password);
            string url = string.Format("from={0}&key={1}",
                tag, HttpUtility.UrlEncode(key));
            return url;
        }

    }
}
