/*
 * Wraps outbound HTTP for COM callers: a form-encoded POST that returns the response body plus its
 * headers as text, a URI data escaper, and a file upload through WebClient that returns the
 * server's reply decoded as text.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Runtime.InteropServices;

namespace DataceptorLib
{
  [ComVisible(true)]
  public class HttpHelper
  {
    /// <summary>
    /// Writes postData as the request body and returns the response body read to its end; headers
    /// receives one "Name: value" line per response header, in the order AllKeys lists them.
    /// </summary>
    public string SendPostRequest(string url, string postData, out string headers)
    {
      HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
      ASCIIEncoding encoding = new ASCIIEncoding();
      byte[] postBytes = encoding.GetBytes(postData);

      req.Method = "POST";
      req.ContentType = "application/x-www-form-urlencoded";
      // ContentLength is the byte count of the encoded body and is set before the request stream
      // is opened.
      req.ContentLength = postBytes.Length;

      using (Stream post = req.GetRequestStream())
      {
        post.Write(postBytes, 0, postBytes.Length);
      }

      using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
      using (StreamReader reader = new StreamReader(resp.GetResponseStream()))
      {
        string content = reader.ReadToEnd();
        StringBuilder headersBuilder = new StringBuilder();
        foreach (string headerName in resp.Headers.AllKeys)
        {
          headersBuilder.AppendLine(string.Format("{0}: {1}", headerName, resp.Headers[headerName]));
        }
        headers = headersBuilder.ToString();
        return content;
      }
    }

    public string UriEscapeDataString(string input)
    {
      return Uri.EscapeDataString(input);
    }

    /// <summary>
    /// With async false the call blocks until the server replies and returns the reply bytes
    /// decoded as UTF-8; with async true it only starts the upload and returns an empty string.
    /// </summary>
    public string UploadFile(string url, string fileName, bool async = false)
    {
      string retVal = "";
      using (WebClient client = new WebClient())
      {
        // Expect100Continue is a process-wide ServicePointManager setting, so clearing it here
        // also affects later requests made elsewhere in the process.
        ServicePointManager.Expect100Continue = false;
        if (async)
        {
          client.UploadFileAsync(new Uri(url), fileName);
        }
        else
        {
          retVal = Encoding.UTF8.GetString(client.UploadFile(url, fileName));
        }
      }
      return retVal;
    }
  }
}
