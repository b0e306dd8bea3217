/*
 * Helpers on DataAccess, plus a standalone SMS sender. SaveStreamToFile writes an uploaded stream
 * into one of two fixed folders, using a path checked by CombineUnderBase. It also stamps a
 * matching order1 or dm_ddfp row through ExeSql or ExeSql2, chosen by DB_TYPE, which must be set
 * before the call. Other helpers prune old files, add minutes across three daily work windows,
 * bulk-copy a DataTable to SQL Server, check 11-digit handset numbers and answer WXBizMsgCrypt
 * callbacks. GetToken_syk, AESEncrypt and str_HttpPostWithToken form one chain: an AES-encrypted
 * token request is posted, and the returned token authorizes a second POST.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.IO;
using Microsoft.Data.SqlClient;  //sql server用此
using System.Data;
using MySql.Data.MySqlClient;//MySql server用此
using System.Management;        //MySql server用此
using System.Configuration;//公开类 Configuration 类 引用
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Windows;
using System.Windows.Forms;
using System.Xml;
using System.Web;
using System.Runtime.Serialization.Json;
using System.Web.Security;
using Newtonsoft.Json;
using System.Net;
using System.Net.Http;
using Tencent;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;



namespace cysavex.Public
{
    public partial class DataAccess
    {
        /// <summary>
        /// Exactly "MYSQL" sends SaveStreamToFile's update through ExeSql with MySqlParameter; any
        /// other value, including the default empty string, goes through ExeSql2 with SqlParameter.
        /// </summary>
        public string DB_TYPE = "";
        public MySqlConnection mysqlcon = null;
        public SqlConnection sqlcon = null;
        public DataAccess()
        {
        }

        ////保存文件
        public void SaveStreamToFile(Stream stream, string str_name, string od_id, string Comm, string formData, string FunType, string User)
        {
            // An empty upload writes no file and updates no row; reading Length needs a seekable
            // stream, and a null stream throws here.
            if (stream.Length == 0) return;



            string ssql = "";
            string strfile = "";
            if (FunType == "BF-VIDEO")
            {
                // The slot is the last character before the first dot of the full path: for
                // A1001_3.mp4 that part ends in 3, so video_time3 is set. The base folder has no
                // dot, so the split always falls inside the file name.
                strfile = CombineUnderBase("D:\\GARRILIX_WEB2016\\jalvoro\\pict\\bf_video\\", str_name);
                string b1 = strfile.Split('.')[0];
                b1 = b1.Substring(b1.Length - 1, 1);

                // Each branch writes the current server time, as text, into one of video_time1 to
                // video_time9 for the order whose id is od_id.
                if (b1 == "1")
                {
                    ssql = "update order1 set video_time1='" + DateTime.Now.ToString() + "' where id=@od_id";
                }
                if (b1 == "2")
                {
                    ssql = "update order1 set video_time2='" + DateTime.Now.ToString() + "' where id=@od_id";
                }
                if (b1 == "3")
                {
                    ssql = "update order1 set video_time3='" + DateTime.Now.ToString() + "' where id=@od_id";
                }
                if (b1 == "4")
                {
                    ssql = "update order1 set video_time4='" + DateTime.Now.ToString() + "' where id=@od_id";
                }
                if (b1 == "5")
                {
                    ssql = "update order1 set video_time5='" + DateTime.Now.ToString() + "' where id=@od_id";
                }
                if (b1 == "6")
                {
                    ssql = "update order1 set video_time6='" + DateTime.Now.ToString() + "' where id=@od_id";
                }
                if (b1 == "7")
                {
                    ssql = "update order1 set video_time7='" + DateTime.Now.ToString() + "' where id=@od_id";
                }
                if (b1 == "8")
                {
                    ssql = "update order1 set video_time8='" + DateTime.Now.ToString() + "' where id=@od_id";
                }
                if (b1 == "9")
                {
                    ssql = "update order1 set video_time9='" + DateTime.Now.ToString() + "' where id=@od_id";
                }



            }
            if (FunType == "BF-hyqm")
            {
                // The name is compared after every occurrence of od_id is removed, so with od_id
                // 5001 the file 5001jia.png gives jia.png; a null od_id makes Replace throw.
                strfile = CombineUnderBase("D:\\GARRILIX_WEB2016\\jalvoro\\pict\\bf_hyqm\\", str_name);
                string b1 = str_name.Replace(od_id, "");

                // jia.png records the qm signer with qscg '0'. Any other name records the qs
                // signer, sets qscg '1' and also fills asp_user3 and asp_time3. Both updates
                // target the row matching both Comm and hybh = od_id.
                if (b1 == "jia.png")
                {
                    ssql = "update dm_ddfp set qm_date='" + DateTime.Now.ToString() + "',qm =@User ,qscg ='0'    where comm =@Comm and  hybh =@od_id ";
                }
                else
                {
                    ssql = "update dm_ddfp set qs_date='" + DateTime.Now.ToString() + "' ,qsqm =@User ,qscg ='1'  ,asp_user3 = @User,asp_time3 = '" + DateTime.Now.ToString() + "'  where comm =@Comm and  hybh =@od_id ";
                }

               
               

            }
            // Null arguments are bound as empty strings, so all three parameters are always
            // supplied. The row is updated before the file is created, and a later failure in
            // File.Create does not undo it.
            if (DB_TYPE == "MYSQL")
            {
                ExeSql(ssql, new MySqlParameter[] { new MySqlParameter("@od_id", od_id ?? ""), new MySqlParameter("@User", User ?? ""), new MySqlParameter("@Comm", Comm ?? "") });
            }
            else
            {
                ExeSql2(ssql, new SqlParameter[] { new SqlParameter("@od_id", od_id ?? ""), new SqlParameter("@User", User ?? ""), new SqlParameter("@Comm", Comm ?? "") });
            }

            //保存文件
            using (FileStream fs = File.Create(strfile, (int)stream.Length))
            {
                // The whole upload is buffered in memory at its reported length. Read may return
                // fewer bytes than requested, so the loop continues until the buffer is full or
                // Read returns 0. Only the bytes actually read are written.
                byte[] bytes = new byte[stream.Length];
                int count = 0, n;
                while (count < bytes.Length && (n = stream.Read(bytes, count, bytes.Length - count)) > 0) { count += n; }
                fs.Write(bytes, 0, count);
            }

            

        }



        /// <summary>
        /// Resolves name under baseDir and rejects any result outside that folder or equal to the
        /// folder itself.
        /// </summary>
        private static string CombineUnderBase(string baseDir, string name)
        {
            // Combining with "." lets Mono (MONO_IOMAP=all) map the backslashes here as it does
            // in fullPath below; on Windows the result is the same folder.
            string basePath = Path.GetFullPath(Path.Combine(baseDir, "."));
            // The trailing separator makes the prefix test folder-exact: without it, a sibling
            // path such as bf_video2\x would start with ...\bf_video and pass.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(basePath, name ?? ""));
            // For a name like ..\bf_hyqm\a.png the full path leaves bf_video and fails the prefix
            // test. A null or empty name resolves to the base folder itself and fails the length
            // test. Both cases throw ArgumentException, and the prefix test ignores case.
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) || fullPath.Length == basePath.Length)
                throw new ArgumentException("文件名无效", nameof(name));
            return fullPath;
        }

        public void DeleteFile(string fileDirect, int saveDay)
        {
            DateTime dt = System.DateTime.Now;
            // Searches fileDirect and every subfolder below it, then checks each file's age by its
            // local creation time.
            string[] Lists = System.IO.Directory.GetFiles(fileDirect, ".", System.IO.SearchOption.AllDirectories);
            foreach (string item in Lists)
            {
                System.IO.FileInfo file = new System.IO.FileInfo(item);//取得文件信息
                TimeSpan ts = dt - file.CreationTime;//实现了两个DateTime实例的减法运算（dt-创建日期）。
                
                // Only whole days count. With saveDay 7, a file created 7 days 23 hours ago gives
                // Days 7 and is kept; at 8 full days it is deleted. An exception from File.Delete
                // ends the loop.
                if (ts.Days > saveDay)//
                {
                    System.IO.File.Delete(item);
                }
            }
        }




        /// <summary>
        /// Counts working time only inside 08:00–12:00, 13:30–17:30 and 18:30–21:30. The same
        /// windows apply every day of the week, so weekends are treated as workdays.
        /// </summary>
        public DateTime AddWorkMinutes(DateTime startTime, int workMinutes)
        {
            // Zero or negative minutes return startTime unchanged, even when it falls outside the
            // windows.
            if (workMinutes <= 0) return startTime;

            DateTime currentTime = startTime;
            int remainingMinutes = workMinutes;

            // 工作时间定义
            TimeSpan morningStart = new TimeSpan(8, 0, 0);    // 08:00
            TimeSpan morningEnd = new TimeSpan(12, 0, 0);     // 12:00
            TimeSpan afternoonStart = new TimeSpan(13, 30, 0); // 13:30
            TimeSpan afternoonEnd = new TimeSpan(17, 30, 0);   // 17:30
            TimeSpan eveningStart = new TimeSpan(18, 30, 0);   // 18:30
            TimeSpan eveningEnd = new TimeSpan(21, 30, 0);     // 21:30

            // Each pass either moves a time that sits in a gap to the next window start, or spends
            // minutes in the current window. Window ends count as gaps, so 12:00 moves to 13:30
            // and 21:30 moves to 08:00 the next day.
            while (remainingMinutes > 0)
            {
                TimeSpan currentTimeOfDay = currentTime.TimeOfDay;

                // 如果当前时间在非工作时间段，调整到下一个工作时间开始
                if (currentTimeOfDay < morningStart)
                {
                    currentTime = currentTime.Date + morningStart;
                }
                else if (currentTimeOfDay >= morningEnd && currentTimeOfDay < afternoonStart)
                {
                    currentTime = currentTime.Date + afternoonStart;
                }
                else if (currentTimeOfDay >= afternoonEnd && currentTimeOfDay < eveningStart)
                {
                    currentTime = currentTime.Date + eveningStart;
                }
                else if (currentTimeOfDay >= eveningEnd)
                {
                    // 晚间结束，跳到第二天的早间开始
                    currentTime = currentTime.Date.AddDays(1) + morningStart;
                }
                else
                {
                    // 在工作时间段内，计算可用的分钟数
                    TimeSpan availableTime = TimeSpan.Zero;
                    // Every time reaching this branch lies inside one of the three windows, so one
                    // of the checks below always sets both values.
                    DateTime nextPeriodStart = currentTime;

                    if (currentTimeOfDay >= morningStart && currentTimeOfDay < morningEnd)
                    {
                        availableTime = morningEnd - currentTimeOfDay;
                        nextPeriodStart = currentTime.Date + afternoonStart;
                    }
                    else if (currentTimeOfDay >= afternoonStart && currentTimeOfDay < afternoonEnd)
                    {
                        availableTime = afternoonEnd - currentTimeOfDay;
                        nextPeriodStart = currentTime.Date + eveningStart;
                    }
                    else if (currentTimeOfDay >= eveningStart && currentTimeOfDay < eveningEnd)
                    {
                        availableTime = eveningEnd - currentTimeOfDay;
                        nextPeriodStart = currentTime.Date.AddDays(1) + morningStart;
                    }

                    // Only whole minutes are used. From 11:30:30 the morning has 29.5 minutes
                    // left, counted as 29, and the extra 30 seconds are skipped by the jump to
                    // 13:30.
                    int availableMinutes = (int)availableTime.TotalMinutes;

                    // Example: 11:30 plus 90 uses the 30 morning minutes, leaves 60, moves to
                    // 13:30 and ends at 14:30. Using exactly the rest of a window ends at its
                    // close, so 11:30 plus 30 gives 12:00, not 13:30.
                    if (remainingMinutes <= availableMinutes)
                    {
                        // 剩余分钟数在当前时间段内可以完成
                        currentTime = currentTime.AddMinutes(remainingMinutes);
                        remainingMinutes = 0;
                    }
                    else
                    {
                        // 使用当前时间段剩余时间，继续循环
                        remainingMinutes -= availableMinutes;
                        currentTime = nextPeriodStart;
                    }
                }
            }

            return currentTime;
        }



        /// <summary>
        /// Always writes through getSqlCon's SQL Server connection, whatever DB_TYPE holds; a null
        /// or empty table does nothing.
        /// </summary>
        public void BulkInsertData(DataTable dt, string tableName, Dictionary<string, string> columnMappings = null)
        {
            if (dt == null || dt.Rows.Count == 0) return;

            using (SqlConnection conn = getSqlCon())
            {
                conn.Open();
                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(conn))
                {
                    bulkCopy.DestinationTableName = tableName;
                    // Rows are sent in batches of 1000, and the whole copy may run for 60 seconds
                    // before timing out.
                    bulkCopy.BatchSize = 1000;
                    bulkCopy.BulkCopyTimeout = 60;

                    // 列映射
                    if (columnMappings != null)
                    {
                        // Each pair maps a source column of dt to a destination column. Without
                        // mappings, SqlBulkCopy matches columns by ordinal position.
                        foreach (KeyValuePair<string, string> map in columnMappings)
                        {
                            bulkCopy.ColumnMappings.Add(map.Key, map.Value);
                        }
                    }

                    try
                    {
                        bulkCopy.WriteToServer(dt);
                    }
                    catch (Exception ex)
                    {
                        // The new exception carries the table name and the original message, but
                        // not the inner exception or its stack trace.
                        throw new Exception("批量写入表 [" + tableName + "] 失败: " + ex.Message);
                    }
                }
            }
        }



        public bool IsHandset(string str_handset)
        {
            // Only an 11-character string can pass, and a null string throws on Length.
            if (str_handset.Length == 11)
                return Regex.IsMatch(str_handset, @"^[1]+[3,4,5,6,7,8,9]+\d{9}");

            return false;
        }



        public string wx_get(string sReqData, string signature, string timestamp, string nonce, bool is_post, string echostr, string msgSignature)
        {
            string sToken = "YOUR_TOKEN";
            string sAppId = "YOUR_APP_ID"; // 开发者的AppId
            // 检验相关变量

            string sEncodingAESKey = "YOUR_ENCODING_AES_KEY";

            // Built from the token, AES key and app id on every call, though only the POST branch
            // uses it.
            WXBizMsgCrypt wxcpt = new WXBizMsgCrypt(sToken, sEncodingAESKey, sAppId); //创建检验类型

            if (is_post == true) //post在这里处理
            {

                XmlDocument doc = new XmlDocument();
                // With XmlResolver set to null, LoadXml resolves no external entities. A body that
                // is not well-formed XML throws here, before decryption.
                doc.XmlResolver = null;
                doc.LoadXml(sReqData);
                string sMsg = "";  // 解析之后的明文
                int ret = 0;
                ret = wxcpt.DecryptMsg(msgSignature, timestamp, nonce, sReqData, ref sMsg);
                // A non-zero code from DecryptMsg returns an empty string; on success the
                // plaintext XML is only written to the console.
                if (ret != 0)
                {
                    System.Console.WriteLine("ERR: Decrypt fail, ret: " + ret);
                    return "";
                }
                System.Console.WriteLine(sMsg);
                // 解密成功，sMsg即为xml格式的明文


                string sRespData = "<xml><ToUserName><![CDATA[mycreate]]></ToUserName><FromUserName><![CDATA[wx582测试一下中文的情况，消息长度是按字节来算的396d3bd56c7]]></FromUserName><CreateTime>1348831860</CreateTime><MsgType><![CDATA[text]]></MsgType><Content><![CDATA[this is a test]]></Content><MsgId>1234567890123456</MsgId></xml>";

                string sEncryptMsg = ""; //xml格式的密文
                // The fixed reply is encrypted and logged, and the method returns "success"
                // whatever EncryptMsg returns.
                ret = wxcpt.EncryptMsg(sRespData, timestamp, nonce, ref sEncryptMsg);
                System.Console.WriteLine("sEncryptMsg");
                System.Console.WriteLine(sEncryptMsg);

                return "success";

            }
            else //get在这里处理
            {

                string[] ArrTmp = { sToken, timestamp, nonce };


                // Array.Sort compares strings using the current culture. The sorted values are
                // then joined with no separator, SHA1-hashed to uppercase hex and lowercased so
                // they can be compared with signature.
                Array.Sort(ArrTmp);     //字典排序
                string tmpStr = string.Join("", ArrTmp);

                tmpStr = FormsAuthentication.HashPasswordForStoringInConfigFile(tmpStr, "SHA1");
                tmpStr = tmpStr.ToLower();
                // A matching signature echoes echostr back; otherwise the reply is empty.
                if (tmpStr == signature)
                {
                    return echostr;
                }
                return "";

            }




        }



        #region 调用
        /// <summary>
        /// 存储响应结果JSON解析类
        /// </summary>
        public class ResponseResult
        {
            /// <summary>
            /// "msg" in the JSON fills Message. Code and Data bind to code and data through
            /// Newtonsoft's case-insensitive name matching.
            /// </summary>
            [JsonProperty("msg")]
            public string Message { get; set; }
            public int Code { get; set; }
            public string Data { get; set; }
        }

        /// <summary>
        /// 获取Token
        /// </summary>
        public string GetToken_syk(string baseUrl, string apiKey, string appId, string aesKey)
        {
            // Sets TLS 1.2 for every ServicePointManager connection in the process, not just this
            // request.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            string token = "";

            try
            {
                // 1. 构造Token请求的原始JSON（根据手册要求）
                string tokenRequestJson = $"{{\"apiKey\":\"{apiKey}\",\"appId\":\"{appId}\"}}";

                // 2. AES加密Token请求
                string encryptedToken = AESEncrypt(tokenRequestJson, aesKey);

                // 3. 构造标准请求体（必须是{"encrypted": "密文"}格式）
                JObject tokenBody = new JObject();
                // The server sees only the encrypted field, holding the Base64 of IV plus
                // ciphertext; apiKey and appId travel inside it.
                tokenBody["encrypted"] = encryptedToken;
                string body = tokenBody.ToString();

                // 4. 拼接URL（确保与手册一致：baseUrl + /produce/factoryKey/getToken）
                string apiUrl = "/produce/factoryKey/getToken";
                string url = baseUrl + apiUrl;
                string ret = "";

                // 5. 使用HttpClient发起POST请求（纯标准头+标准编码，无特殊处理）
                using (var httpClient = new HttpClient())
                {
                    // If this timeout elapses, the blocking Result call below throws, and the
                    // outer catch rewraps the error.
                    httpClient.Timeout = TimeSpan.FromSeconds(30); // 超时时间统一为30秒，避免过长
                                                                   // 头字段1：强制请求JSON格式响应（标准header，仅核心Accept，删除冗余头字段）
                    httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                    // 头字段2：标准Content-Type（仅保留核心标识，编码由StringContent强制指定）
                    StringContent content = new StringContent(body, Encoding.UTF8, "application/json");

                    // 6. 发送POST请求
                    HttpResponseMessage response = httpClient.PostAsync(url, content).Result;
                    // Result blocks until the response arrives. The body is read before the status
                    // check so that error responses keep their text in the exception.
                    ret = response.Content.ReadAsStringAsync().Result;

                    // HTTP状态码校验（确保200之外的状态码能精准返回body错误信息，便于排查标准问题）
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new Exception($"HTTP请求失败，状态码：{(int)response.StatusCode}，响应：{ret}");
                    }
                }

                // 7. 解析响应JSON，提取token
                ResponseResult responseObj = JsonConvert.DeserializeObject<ResponseResult>(ret);

                // Only a parsed body with code 200 yields a token, taken as-is from data. A null
                // parse or any other code throws with msg or a default text.
                if (responseObj != null && responseObj.Code == 200)
                {
                    token = responseObj.Data; // 手册要求：Authorization直接使用data字段的token
                } else {
                    string errorMsg = responseObj?.Message ?? "未知错误";
                    throw new Exception($"获取Token失败：{errorMsg}");
                }


            }
            catch (Exception err)
            {
                // Every failure, including the HTTP and code checks above, is rethrown with this
                // prefix and only the inner message, so callers always receive a plain Exception.
                throw new Exception($"获取Token失败：{err.Message}");
            }

            return token;
        }


        

        /// <summary>
        /// AES加密（CBC模式，PKCS7Padding填充）
        /// </summary>
        /// <param name="plainText">待加密字符串</param>
        /// <param name="aesKey">AES密钥</param>
        /// <returns>Base64编码的加密字符串</returns>
        public string AESEncrypt(string plainText, string aesKey)
        {
            // Null or empty text returns null instead of a ciphertext.
            if (string.IsNullOrEmpty(plainText))
                return null;

            // aesKey must be the Base64 of a 16-, 24- or 32-byte key. Bad Base64 throws here, and
            // any other key length makes the Key assignment throw.
            byte[] keyBytes = Convert.FromBase64String(aesKey);
            byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);

            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = keyBytes;
                aesAlg.Mode = CipherMode.CBC;  // 关键：指定为CBC模式
                aesAlg.Padding = PaddingMode.PKCS7;

                // 生成16字节随机初始化向量IV
                aesAlg.GenerateIV();

                // 创建加密器
                var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                // Output layout is the 16-byte IV followed by the ciphertext. For example, 20
                // bytes of UTF-8 pad to 32, so 48 bytes become 64 Base64 characters. A fresh IV on
                // each call means the same input encrypts differently every time.
                using (var msEncrypt = new MemoryStream())
                {
                    // 先将IV写入流头部
                    msEncrypt.Write(aesAlg.IV, 0, aesAlg.IV.Length);

                    // 再写入加密数据
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        csEncrypt.Write(plainBytes, 0, plainBytes.Length);
                        // Writes the final PKCS7-padded block into the memory stream before its
                        // bytes are read back.
                        csEncrypt.FlushFinalBlock();
                    }

                    // 返回IV+密文的Base64编码
                    return Convert.ToBase64String(msEncrypt.ToArray());
                }
            }
        }



        /// <summary>
        /// 发送POST请求（带Token认证）
        /// </summary>
        public string str_HttpPostWithToken(string baseUrl,string apiUrl, string apiKey, string appId, string aesKey, string body)
        {
            // Each call first requests a new token through GetToken_syk, so one API call costs two
            // HTTP round trips.
            try
            {
                // 1. 获取Token
                string token = GetToken_syk(baseUrl,apiKey, appId, aesKey);

                // 2. 构造API完整URL
                string url = baseUrl + apiUrl;

                // 3. 封装请求体到数据包（假设body已是json字符编码后的字符串）
                Encoding encoding = Encoding.UTF8;

                // 4. 发起HTTP POST请求
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                httpWebRequest.Method = "POST";
                httpWebRequest.Accept = "*/*";
                httpWebRequest.ContentType = "application/json";
                // The token from data is sent as the entire Authorization value, with no scheme
                // prefix.
                httpWebRequest.Headers["Authorization"] = token; // 在请求头中加入Token

                byte[] dataBytes = encoding.GetBytes(body);
                // ContentLength is the UTF-8 byte count, not the character count, so non-ASCII
                // bodies are measured correctly.
                httpWebRequest.ContentLength = dataBytes.Length;

                using (var stream =  httpWebRequest.GetRequestStream())
                {
                    stream.Write(dataBytes, 0, dataBytes.Length);
                }

                // 5. 获取响应
                using (var response = (HttpWebResponse)httpWebRequest.GetResponse())
                using (var sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    return sr.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
                string errorMsg = "请求失败";
                // A WebException caused by an HTTP error status still carries the response, whose
                // body becomes the message. A network failure has no response and keeps the
                // default text.
                if (ex.Response != null)
                {
                    using (var errorSr = new StreamReader(ex.Response.GetResponseStream(), Encoding.UTF8))
                    {
                        errorMsg = errorSr.ReadToEnd();
                    }
                }
                // This throw leaves the whole try statement, so the general catch below does not
                // wrap it again.
                throw new Exception("HTTP请求失败：" + errorMsg);
            }
            catch (Exception ex)
            {
                // Token failures also arrive here and end up double-prefixed, for example
                // HTTP请求异常：获取Token失败：…
                throw new Exception("HTTP请求异常：" + ex.Message);
            }
        }


        #endregion
    }
}

namespace TencentCloudExamples
{
    class SendSms
    {
        /// <summary>
        /// Sends one templated text to a single number. arrid must be given without a country code,
        /// because +86 is added to form an E.164 number.
        /// </summary>
        public static void SendInfo(string arrid, string str_mes)
        {
            try
            {

                //必须加上‘+86'
                arrid = "+86" + arrid;

                /* 必要步骤：
                 * 实例化一个认证对象，入参需要传入腾讯云账户密钥对secretId，secretKey。
                 * 您也可以直接在代码中写入密钥对，但需谨防泄露，不要将代码复制、上传或者分享给他人，
                 * CAM 密钥查询：https://console.cloud.tencent.com/cam/capi
                 */
                TencentCloud.Common.Credential cred = new TencentCloud.Common.Credential
                {
                    SecretId = "YOUR_SECRET_ID",
                    SecretKey = "YOUR_SECRET_KEY"

                };

                /* 非必要步骤:
                 * 实例化一个客户端配置对象，可以指定超时时间等配置 */
                TencentCloud.Common.Profile.ClientProfile clientProfile = new TencentCloud.Common.Profile.ClientProfile();

                /* SDK默认使用POST方法。
                 * 如需使用GET方法，可以在此处设置，但GET方法无法处理较大的请求 */
                TencentCloud.Common.Profile.HttpProfile httpProfile = new TencentCloud.Common.Profile.HttpProfile();

                /* SDK有默认的域名，视客户的网络情况，可以选择就近地域接入域名 */
                httpProfile.Endpoint = ("sms.tencentcloudapi.com");
                // The profile only changes the endpoint; all other client settings keep the SDK
                // defaults.
                clientProfile.HttpProfile = httpProfile;
                /* 实例化要请求产品(以sms为例)的client对象
                 * 第二个参数是地域信息，可以直接填写字符串ap-guangzhou */
                TencentCloud.Sms.V20190711.SmsClient client = new TencentCloud.Sms.V20190711.SmsClient(cred, "", clientProfile);

                /* 实例化一个请求对象,每个接口都会对应一个request对象 */
                TencentCloud.Sms.V20190711.Models.SendSmsRequest req = new TencentCloud.Sms.V20190711.Models.SendSmsRequest();

                /* 填充请求参数,这里request对象的成员变量即对应接口的入参
                 * 您可以通过官网接口文档或跳转到request对象的定义处查看请求参数的定义 */

                /* 短信应用ID: 短信SmsSdkAppId在 [短信控制台] 添加应用后生成的实际SmsSdkAppId，示例如1400006666 */
                // 应用 ID 可前往 [短信控制台](https://console.cloud.tencent.com/smsv2/app-manage) 查看
                req.SmsSdkAppid = "YOUR_SMS_SDK_APP_ID";

                /* 短信签名内容: 使用 UTF-8 编码，必须填写已审核通过的签名，签名信息可前往 [国内短信](https://console.cloud.tencent.com/smsv2/csms-sign) 或 [国际/港澳台短信](https://console.cloud.tencent.com/smsv2/isms-sign) 的签名管理查看 */
                req.Sign = "示例公司";

                // 普通短息
                req.TemplateID = "859508";
              
                    // The template receives two values in this order: the message text, then the
                    // fixed "30".
                    req.TemplateParamSet = new string[] { str_mes, "30" };//设定参数值，注意此处的参数均为嵌套在模板中的参数
              
                   


                /* 下发手机号码，采用 E.164 标准，+[国家或地区码][手机号]
                 * 示例如：+8613711112222， 其中前面有一个+号 ，86为国家码，13711112222为手机号，最多不要超过200个手机号*/
                req.PhoneNumberSet = new string[] { arrid };

                /* 通过client对象调用SendSmsSync方法发起请求。注意请求方法名与请求对象是对应的
                 * 返回的res是一个SendSmsResponse类的实例，与请求对象对应 */
                var resp = client.SendSmsSync(req);

                // 输出json格式的字符串回包
                Console.WriteLine(TencentCloud.Common.AbstractModel.ToJsonString(resp));

            }

            catch (Exception e)
            {
                // Failures are only printed and never rethrown or returned, so callers cannot tell
                // whether the message was sent.
                Console.WriteLine(e.ToString());
            }
        }
    }



}
