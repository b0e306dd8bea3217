// Stand-in for WeChat's message-encryption helper class Tencent.WXBizMsgCrypt, which no package
// registry serves. Written from its callers and WeChat's published message-encryption protocol:
// only the members that the project calls.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Tencent
{
    public class WXBizMsgCrypt
    {
        // Error codes of the published protocol.
        public const int ValidateSignature_Error = -40001;
        public const int ParseXml_Error = -40002;
        public const int IllegalAesKey = -40004;
        public const int ValidateAppid_Error = -40005;
        public const int EncryptAES_Error = -40006;
        public const int DecryptAES_Error = -40007;

        private readonly string m_sToken;
        private readonly string m_sEncodingAESKey;
        private readonly string m_sAppID;

        public WXBizMsgCrypt(string sToken, string sEncodingAESKey, string sAppID)
        {
            m_sToken = sToken;
            m_sEncodingAESKey = sEncodingAESKey;
            m_sAppID = sAppID;
        }

        // Reads <Encrypt> from the posted XML, checks the signature, decrypts and checks the AppId.
        public int DecryptMsg(string sMsgSignature, string sTimeStamp, string sNonce, string sPostData, ref string sMsg)
        {
            byte[] key = AesKey();
            if (key == null) return IllegalAesKey;
            string sEncryptMsg;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(sPostData);
                sEncryptMsg = doc.DocumentElement["Encrypt"].InnerText;
            }
            catch (Exception)
            {
                return ParseXml_Error;
            }
            if (Signature(sTimeStamp, sNonce, sEncryptMsg) != sMsgSignature) return ValidateSignature_Error;

            byte[] plain;
            try
            {
                using (Aes aes = NewAes(key))
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    // In this stub, a ciphertext that is not valid Base64 gives DecryptAES_Error,
                    // unlike the library class, which returns its separate Base64 decoding error
                    // code, -40010.
                    byte[] cipher = Convert.FromBase64String(sEncryptMsg);
                    plain = Unpad(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
                }
            }
            catch (Exception)
            {
                return DecryptAES_Error;
            }
            if (plain == null || plain.Length < 20) return DecryptAES_Error;
            int len = (plain[16] << 24) | (plain[17] << 16) | (plain[18] << 8) | plain[19];
            if (len < 0 || 20 + len > plain.Length) return DecryptAES_Error;
            string appId = Encoding.UTF8.GetString(plain, 20 + len, plain.Length - 20 - len);
            if (appId != m_sAppID) return ValidateAppid_Error;
            sMsg = Encoding.UTF8.GetString(plain, 20, len);
            return 0;
        }

        // Encrypts the reply and wraps it in the XML with Encrypt, MsgSignature, TimeStamp and Nonce.
        public int EncryptMsg(string sReplyMsg, string sTimeStamp, string sNonce, ref string sEncryptMsg)
        {
            byte[] key = AesKey();
            if (key == null) return IllegalAesKey;
            string sCipher;
            try
            {
                byte[] random = new byte[16];
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) rng.GetBytes(random);
                byte[] msg = Encoding.UTF8.GetBytes(sReplyMsg);
                byte[] len = { (byte)(msg.Length >> 24), (byte)(msg.Length >> 16), (byte)(msg.Length >> 8), (byte)msg.Length };
                byte[] plain = Pad(random.Concat(len).Concat(msg).Concat(Encoding.UTF8.GetBytes(m_sAppID)).ToArray());
                using (Aes aes = NewAes(key))
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    sCipher = Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
                }
            }
            catch (Exception)
            {
                return EncryptAES_Error;
            }
            sEncryptMsg = "<xml><Encrypt><![CDATA[" + sCipher + "]]></Encrypt><MsgSignature><![CDATA["
                + Signature(sTimeStamp, sNonce, sCipher) + "]]></MsgSignature><TimeStamp>" + sTimeStamp
                + "</TimeStamp><Nonce><![CDATA[" + sNonce + "]]></Nonce></xml>";
            return 0;
        }

        // The key is the Base64 decoding of the 43-character EncodingAESKey plus "=".
        private byte[] AesKey()
        {
            if (m_sEncodingAESKey == null || m_sEncodingAESKey.Length != 43) return null;
            try
            {
                return Convert.FromBase64String(m_sEncodingAESKey + "=");
            }
            catch (FormatException)
            {
                return null;
            }
        }

        // AES-256-CBC, IV = the key's first 16 bytes; the padding is done by hand to 32-byte blocks.
        private static Aes NewAes(byte[] key)
        {
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.None;
            aes.Key = key;
            aes.IV = key.Take(16).ToArray();
            return aes;
        }

        private static byte[] Pad(byte[] data)
        {
            int pad = 32 - data.Length % 32;
            return data.Concat(Enumerable.Repeat((byte)pad, pad)).ToArray();
        }

        private static byte[] Unpad(byte[] data)
        {
            int pad = data.Length == 0 ? 0 : data[data.Length - 1];
            if (pad < 1 || pad > 32 || pad > data.Length) return null;
            return data.Take(data.Length - pad).ToArray();
        }

        // SHA-1 hex of token, timestamp, nonce and ciphertext, sorted and joined.
        private string Signature(string sTimeStamp, string sNonce, string sEncrypt)
        {
            string[] parts = { m_sToken, sTimeStamp, sNonce, sEncrypt };
            Array.Sort(parts, StringComparer.Ordinal);
            using (SHA1 sha = SHA1.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(string.Join("", parts)));
                return string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }
    }
}
