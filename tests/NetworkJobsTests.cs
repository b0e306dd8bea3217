/*
 * Runs DataAccess network calls end to end against loopback servers: FTP download and delete, an
 * HTTP existence check, token fetch and token-authenticated POST to a FactoryApiServer, wx_get
 * signature handling, and an SMS example's console output. xUnit builds a new instance per test,
 * so each test gets its own temp directory, port and key. FTP credentials and root come from app
 * settings. Dispose stops the factory server only when a test started it.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using cysavex.Public;
using FactoryApi;
using Newtonsoft.Json.Linq;
using Xunit;

// The network jobs against servers on 127.0.0.1: the FTP server that .ci/setup starts, an HTTP
// listener and the factory API stand-in that the tests start and stop themselves.
public class NetworkJobsTests : IDisposable
{
    private readonly DataAccess da = new DataAccess();
    private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "backend-net-" + Guid.NewGuid().ToString("N"))).FullName;
    private readonly int port = FreePort();
    /// <summary>
    /// Key bytes 1 to 32 in Base64; server and client get this same key, so tokens the server
    /// encrypts decrypt on the client.
    /// </summary>
    private readonly string aesKey = Convert.ToBase64String(Enumerable.Range(1, 32).Select(i => (byte)i).ToArray());
    private FactoryApiServer factory;

    /// <summary>
    /// Binding port 0 makes the OS pick an unused port; it is read, then released, so it is free
    /// only at the moment of return.
    /// </summary>
    private static int FreePort()
    {
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    public void Dispose()
    {
        // Null when the test never called StartFactory.
        if (factory != null) factory.Stop();
    }

    private string StartFactory()
    {
        // Client calls must pass the same apiKey, app id and key to be accepted.
        factory = new FactoryApiServer(port, "KEY1", "APP1", aesKey);
        factory.Start();
        return "http://127.0.0.1:" + port;
    }

    private static string CaptureConsole(Action action)
    {
        TextWriter was = Console.Out;
        StringWriter sw = new StringWriter();
        Console.SetOut(sw);
        try { action(); }
        finally { Console.SetOut(was); }
        return sw.ToString();
    }

    private static string PutOnFtp(string text)
    {
        // A random name keeps runs from colliding on the shared FTP server.
        string name = Guid.NewGuid().ToString("N") + ".jpg";
        using (WebClient client = new WebClient { Credentials = new NetworkCredential(ConfigurationManager.AppSettings["FtpUser"], ConfigurationManager.AppSettings["FtpPassword"]) })
        {
            // FtpRoot is joined to the name with no separator, so it must end with a slash.
            client.UploadData(ConfigurationManager.AppSettings["FtpRoot"] + name, Encoding.UTF8.GetBytes(text));
        }
        return name;
    }

    [Fact]
    public void FTP_Download_writes_the_servers_file_into_filePath()
    {
        string name = PutOnFtp("picture");

        da.FTP_Download(dir, name);

        Assert.Equal("picture", File.ReadAllText(Path.Combine(dir, name)));
    }

    [Fact]
    public void FTP_Delete_removes_the_file_so_its_download_throws_leaving_an_empty_file()
    {
        string name = PutOnFtp("picture");

        da.FTP_Delete(name);

        Assert.ThrowsAny<WebException>(() => da.FTP_Download(dir, name));
        // The failed download still leaves a zero-length file at the target path.
        Assert.Equal(0, new FileInfo(Path.Combine(dir, name)).Length);
    }

    [Fact]
    public void GetServerFileExists_tells_a_served_url_from_404_and_a_closed_port()
    {
        using (HttpListener http = new HttpListener())
        {
            http.Prefixes.Add("http://127.0.0.1:" + port + "/");
            http.Start();
            // The accept loop must be armed before the requests are sent.
            http.BeginGetContext(Answer, http);

            Assert.True(da.GetServerFileExists("http://127.0.0.1:" + port + "/pict/a.jpg"));
            Assert.False(da.GetServerFileExists("http://127.0.0.1:" + port + "/pict/missing.jpg"));
        }
        // Once the listener is disposed, nothing listens on a fresh free port, so the check must
        // return false rather than throw.
        Assert.False(da.GetServerFileExists("http://127.0.0.1:" + FreePort() + "/pict/a.jpg"));
    }

    private static void Answer(IAsyncResult ar)
    {
        HttpListener http = (HttpListener)ar.AsyncState;
        HttpListenerContext context;
        // EndGetContext throws after the listener closes, and returning there ends the loop.
        try { context = http.EndGetContext(ar); }
        catch (Exception) { return; }
        // Re-arming before answering lets the next request be accepted.
        http.BeginGetContext(Answer, http);
        // Only /pict/a.jpg gets 200; every other path gets 404.
        context.Response.StatusCode = context.Request.Url.AbsolutePath == "/pict/a.jpg" ? 200 : 404;
        context.Response.Close();
    }

    [Fact]
    public void GetToken_syk_gets_a_token_from_the_factory_api()
    {
        string token = da.GetToken_syk(StartFactory(), "KEY1", "APP1", aesKey);

        Assert.Matches("^[0-9a-f]{32}$", token);
    }

    [Fact]
    public void str_HttpPostWithToken_returns_the_reply_to_the_posted_body()
    {
        string reply = da.str_HttpPostWithToken(StartFactory(), "/produce/order/list", "KEY1", "APP1", aesKey, "{\"od_no\":\"OD1\"}");

        // The server puts the posted body, as a string, in the reply's data field.
        Assert.Equal("{\"od_no\":\"OD1\"}", (string)JObject.Parse(reply)["data"]);
    }

    [Fact]
    public void A_wrong_aesKey_or_apiKey_gets_no_token_and_no_post()
    {
        string baseUrl = StartFactory();
        // A key of the right length that differs from the server's.
        string otherKey = Convert.ToBase64String(new byte[32]);

        Exception wrongKey = Assert.Throws<Exception>(() => da.GetToken_syk(baseUrl, "KEY1", "APP1", otherKey));
        Exception wrongApiKey = Assert.Throws<Exception>(() => da.GetToken_syk(baseUrl, "KEY2", "APP1", aesKey));
        Exception refused = Assert.Throws<Exception>(() => da.str_HttpPostWithToken(baseUrl, "/produce/order/list", "KEY2", "APP1", aesKey, "{}"));

        Assert.StartsWith("获取Token失败：", wrongKey.Message);
        Assert.Contains("decrypted", wrongKey.Message);
        Assert.StartsWith("获取Token失败：", wrongApiKey.Message);
        Assert.Contains("apiKey", wrongApiKey.Message);
        // The POST wraps the token failure message in its own prefix.
        Assert.StartsWith("HTTP请求异常：获取Token失败：", refused.Message);
    }

    private static string Sha1Hex(params string[] parts)
    {
        // Ordinal sort, then concatenation, then lowercase hex SHA-1; for example "1700000000",
        // "5381" and "YOUR_TOKEN" stay in that order because '1' < '5' < 'Y'.
        Array.Sort(parts, StringComparer.Ordinal);
        using (SHA1 sha = SHA1.Create())
        {
            return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(string.Concat(parts))).Select(b => b.ToString("x2")));
        }
    }

    [Fact]
    public void wx_get_echoes_echostr_for_a_signed_url_check_only()
    {
        string signature = Sha1Hex("YOUR_TOKEN", "1700000000", "5381");

        Assert.Equal("echo-1", da.wx_get("", signature, "1700000000", "5381", false, "echo-1", ""));
        // Changing the timestamp by one breaks the signature, so the result is empty instead of
        // the echostr.
        Assert.Equal("", da.wx_get("", signature, "1700000001", "5381", false, "echo-1", ""));
    }

    [Fact]
    public void wx_get_post_with_the_coded_placeholder_key_fails_to_decrypt()
    {
        string result = null;
        string output = CaptureConsole(() => result = da.wx_get("<xml><ToUserName><![CDATA[gh_1]]></ToUserName><Encrypt><![CDATA[AAAA]]></Encrypt></xml>",
            "", "1700000000", "5381", true, "", "sig"));

        Assert.Equal("", result);
        // On the encrypted POST path, a failed decrypt prints its code and returns an empty
        // string.
        Assert.Contains("ERR: Decrypt fail, ret: -40004", output);
    }

    [Fact]
    public void SendSms_SendInfo_sends_the_message_to_the_86_number()
    {
        string output = CaptureConsole(() => TencentCloudExamples.SendSms.SendInfo("13800000000", "订单已发货"));

        // The number gets the +86 prefix, and SendInfo adds 30 after the message in the parameter
        // list.
        Assert.Contains("to +8613800000000, sign 示例公司, template 859508, parameters [订单已发货, 30]", output);
        Assert.Contains("\"PhoneNumber\":\"+8613800000000\"", output);
    }
}
