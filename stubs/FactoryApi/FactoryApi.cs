// Stand-in for the factory API (a server that can't be had here), written from the calls of
// GetToken_syk and str_HttpPostWithToken. It serves http://127.0.0.1:PORT/:
//   POST /produce/factoryKey/getToken {"encrypted": Base64(16-byte IV + AES-CBC/PKCS7 ciphertext)}
//     decrypted with the AES key; {"apiKey","appId"} that match get {"code":200,"msg":..,"data":token},
//     anything else a code other than 200 and a msg saying why.
//   any other POST with "Authorization: <a token it issued>": 200 and {"code":200,"msg":..,"data":<body>};
//     without one, 401.
// Run: mono FactoryApi.exe PORT APIKEY APPID BASE64_AES_KEY
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace FactoryApi
{
    public class FactoryApiServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly ConcurrentDictionary<string, bool> tokens = new ConcurrentDictionary<string, bool>();
        private readonly string apiKey, appId;
        private readonly byte[] key;

        public FactoryApiServer(int port, string apiKey, string appId, string aesKey)
        {
            this.apiKey = apiKey;
            this.appId = appId;
            key = Convert.FromBase64String(aesKey);
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
                    Answer(context);
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Answer(HttpListenerContext context)
        {
            string body;
            using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
            int status = 200;
            string reply;
            if (context.Request.HttpMethod != "POST")
            {
                status = 405;
                reply = "POST only";
            }
            else if (context.Request.Url.AbsolutePath == "/produce/factoryKey/getToken")
            {
                reply = IssueToken(body).ToString();
            }
            else if (tokens.ContainsKey(context.Request.Headers["Authorization"] ?? ""))
            {
                reply = new JObject { ["code"] = 200, ["msg"] = "ok", ["data"] = body }.ToString();
            }
            else
            {
                status = 401;
                reply = "invalid or missing token";
            }
            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.StatusCode = status;
            context.Response.ContentType = status == 200 ? "application/json; charset=utf-8" : "text/plain; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private JObject IssueToken(string body)
        {
            JObject request;
            try
            {
                byte[] data = Convert.FromBase64String((string)JObject.Parse(body)["encrypted"]);
                using (Aes aes = Aes.Create())
                {
                    aes.Key = key;
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;
                    aes.IV = data.Take(16).ToArray();
                    using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    {
                        byte[] plain = decryptor.TransformFinalBlock(data, 16, data.Length - 16);
                        request = JObject.Parse(Encoding.UTF8.GetString(plain));
                    }
                }
            }
            catch (Exception)
            {
                return new JObject { ["code"] = 400, ["msg"] = "encrypted could not be decrypted with this AES key" };
            }
            if ((string)request["apiKey"] != apiKey || (string)request["appId"] != appId)
            {
                return new JObject { ["code"] = 401, ["msg"] = "apiKey or appId is not known" };
            }
            string token = Guid.NewGuid().ToString("N");
            tokens[token] = true;
            return new JObject { ["code"] = 200, ["msg"] = "success", ["data"] = token };
        }

        static void Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("usage: mono FactoryApi.exe PORT APIKEY APPID BASE64_AES_KEY");
                Environment.Exit(2);
            }
            new FactoryApiServer(int.Parse(args[0]), args[1], args[2], args[3]).Start();
            Console.WriteLine("factory API stand-in on http://127.0.0.1:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
