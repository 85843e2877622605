using System;
using DataceptorLib;

namespace Example
{
  class Program
  {
    // Runs the job named by the first argument on the inputs that follow, as a calling program does.
    static void Main(string[] args)
    {
      var http = new HttpHelper();
      var strings = new StringHelper();
      switch (args[0])
      {
        case "format":
          Console.WriteLine(strings.Format(args[1], args[2]));
          break;
        case "replace":
          Console.WriteLine(strings.ReplaceEx(args[1], args[2]));
          break;
        case "md5":
          Console.WriteLine(strings.CalculateMd5Hash(args[1]));
          break;
        case "post":
          string headers;
          Console.WriteLine(http.SendPostRequest(args[1], "data=" + http.UriEscapeDataString(args[2]), out headers));
          Console.Write(headers);
          break;
        case "upload":
          bool async = args.Length > 3 && args[3] == "async";
          Console.WriteLine(http.UploadFile(args[1], args[2], async));
          if (async)
          {
            // The upload goes on in the background only while this process runs.
            Console.ReadLine();
          }
          break;
        case "os":
          var system = new SystemHelper();
          Console.WriteLine(system.OSVersionMajor + "." + system.OSVersionMinor + "." + system.OSVersionRevision);
          break;
      }
    }
  }
}
