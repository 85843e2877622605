/*
 * Exercises the helper library through xUnit, covering Format modifiers, the ReplaceEx table and
 * pattern forms, MD5 output, form POSTs, multipart uploads and OS version reporting. The HTTP
 * tests call Serve first, which answers a single request on a local port in the background. They
 * then run the helper against that URL and await the returned task to check the method, content
 * type and body the server received.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace DataceptorLib.Tests
{
  public class HelperTests
  {
    /// <summary>
    /// The two MOD rows differ only in modifier order and expect %2f against %2F, which fixes the
    /// left-to-right order.
    /// </summary>
    [Theory]
    [InlineData("<{0:MOD|Uc}>", "A B/", "<a%20b%2f>")]
    [InlineData("{0:MOD|cU}", "A B/", "a%20b%2F")]
    [InlineData("[{0:MOD|xCt}]", "  ab  ", "[AB  ]")]
    [InlineData("[{0:MOD|T}]", "  ab  ", "[  ab]")]
    [InlineData("{0}", 7, "7")]
    [InlineData("{0:D3}", 7, "007")]
    public void FormatAppliesModifiersLeftToRight(string format, object value, string expected)
    {
      Assert.Equal(expected, new StringHelper().Format(format, value));
    }

    /// <summary>
    /// A "*" entry sets the fallback: "*=none" gives none, a bare "*" gives the value itself, and
    /// with no "*" the result is empty. R rows expect the first matching pattern, $1
    /// backreferences, backslash-escaped comma and equals, and an empty replacement when "=" is
    /// absent.
    /// </summary>
    [Theory]
    [InlineData("T:a=1,b=2,*=none", "b", "2")]
    [InlineData("T:a=1,b=2,*=none", "z", "none")]
    [InlineData("T:a=1,*", "z", "z")]
    [InlineData("T:a,*=none", "a", "")]
    [InlineData("T:a=1", "z", "")]
    [InlineData("X:a=1", "a", "")]
    [InlineData("R:x=y,([0-9]+)=<$1>,a=b", "a12", "a<12>")]
    [InlineData("R:\\,=\\=", "a,b", "a=b")]
    [InlineData("R:[0-9]", "a1", "a")]
    public void ReplaceExUsesTableOrFirstMatchingPattern(string format, string value, string expected)
    {
      Assert.Equal(expected, new StringHelper().ReplaceEx(format, value));
    }

    [Fact]
    public void ReplaceExNamesFormatAndValueOnError()
    {
      // "R:(" is not a valid pattern, so the expected message starts with the quoted format and
      // value.
      var ex = Assert.Throws<Exception>(() => new StringHelper().ReplaceEx("R:(", "v"));
      Assert.StartsWith("Replace error (\"R:(\", \"v\"): ", ex.Message);
    }

    /// <summary>
    /// The "é" row checks which bytes the string is hashed as, beyond the empty case.
    /// </summary>
    [Theory]
    [InlineData("", "d41d8cd98f00b204e9800998ecf8427e")]
    [InlineData("é", "66ddcd97cfdeabb2f6fb8a999b4bc76f")]
    public void CalculateMd5HashGivesLowercaseHex(string input, string expected)
    {
      Assert.Equal(expected, new StringHelper().CalculateMd5Hash(input));
    }

    [Fact]
    public async Task SendPostRequestPostsFormAndReturnsBodyAndHeaders()
    {
      var http = new HttpHelper();
      var request = Serve(200, "ok", out string url);
      // The escaping is expected to use UTF-8, so ü becomes %C3%BC and the & becomes %26.
      string body = http.SendPostRequest(url, "name=" + http.UriEscapeDataString("a b&ü"), out string headers);
      Assert.Equal(new[] { "POST", "application/x-www-form-urlencoded", "name=a%20b%26%C3%BC" }, await request);
      Assert.Equal("ok", body);
      // Each header comes back as a "Name: value" line ending in Environment.NewLine.
      Assert.Contains("X-Test: 1" + Environment.NewLine, headers);
    }

    [Fact]
    public void SendPostRequestThrowsOnErrorStatus()
    {
      Serve(404, "missing", out string url);
      // A 404 must raise WebException instead of returning the body.
      Assert.Throws<WebException>(() => new HttpHelper().SendPostRequest(url, "a=1", out string headers));
    }

    /// <summary>
    /// A synchronous upload returns the decoded answer, while an async one returns an empty string
    /// at once.
    /// </summary>
    [Theory]
    [InlineData(false, "é")]
    [InlineData(true, "")]
    public async Task UploadFilePostsMultipart(bool async, string expected)
    {
      string file = Path.GetTempFileName();
      File.WriteAllText(file, "file content");
      var request = Serve(200, "é", out string url);
      Assert.Equal(expected, new HttpHelper().UploadFile(url, file, async));
      string[] received = await request.WaitAsync(TimeSpan.FromSeconds(10));
      Assert.StartsWith("multipart/form-data", received[1]);
      Assert.Contains("file content", received[2]);
      File.Delete(file);
    }

    [Fact]
    public void SystemHelperGivesRunningVersion()
    {
      var system = new SystemHelper();
      Version version = Environment.OSVersion.Version;
      Assert.Equal(new[] { version.Major, version.Minor, version.Revision },
        new[] { system.OSVersionMajor, system.OSVersionMinor, system.OSVersionRevision });
    }

    // Answers one request on a free loopback port and gives its method, content type and body.
    static Task<string[]> Serve(int status, string answer, out string url)
    {
      // Port 0 lets the system choose a free port, which the HttpListener then takes over.
      var probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
      probe.Stop();
      var listener = new HttpListener();
      listener.Prefixes.Add(url);
      listener.Start();
      return Task.Run(() =>
      {
        // GetContext blocks until one request arrives, and the listener is closed after answering
        // it.
        HttpListenerContext context = listener.GetContext();
        string body = new StreamReader(context.Request.InputStream).ReadToEnd();
        context.Response.StatusCode = status;
        context.Response.Headers.Add("X-Test", "1");
        byte[] bytes = Encoding.UTF8.GetBytes(answer);
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
        listener.Close();
        return new[] { context.Request.HttpMethod, context.Request.ContentType, body };
      });
    }
  }
}
