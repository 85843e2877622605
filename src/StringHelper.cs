/*
 * Provides text transforms for COM callers: composite formatting through a custom formatter whose
 * "MOD|" format applies a chain of one-letter modifiers, lookup-table or regex replacement driven
 * by a compact rule string, and an MD5 hex digest. ReplaceEx relies on EncodeFormatString to turn
 * the rule string's commas, equals signs and backslash escapes into separator characters before it
 * splits the rules.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Cryptography; // MD5
using System.Text.RegularExpressions; // RegEx

namespace DataceptorLib
{
  [ComVisible(true)]
  public class StringHelper
  {

    /// <summary>
    /// Passing DataceptorFormatter as the provider routes each placeholder through its Format
    /// method, so "{0:MOD|C}" with "ab" yields "AB".
    /// </summary>
    public string Format(string formatString, object value)
    {
      return string.Format(new DataceptorFormatter(), formatString, value);
    }

    /// <summary>
    /// "T:" rules are an exact lookup: the first key equal to stringValue gives its value, and a
    /// "*" key reached first gives its value or stringValue itself, so "*" belongs after the exact
    /// keys. "R:" rules apply the first pattern that matches, replacing every match with its value
    /// or with nothing. Example: "T:a=1,b=2,*" maps "b" to "2" and "c" to "c". With no prefix or no
    /// hit the result is empty.
    /// </summary>
    public string ReplaceEx(string formatString, string stringValue)
    {
      string retVal = "";
      try
      {
        if (formatString.StartsWith("T:") || formatString.StartsWith("R:"))
        {
          var formatStrings = formatString.Substring(2);
          var formatResult = EncodeFormatString(formatStrings);
          var formats = formatResult.Split(new char[] { '\0' });
          foreach (var format in formats)
          {

            var pair = format.Split(new char[] { '\u0001' });
            if (pair.Length > 0)
            {
              if (formatString.StartsWith("T:"))
              {
                if (stringValue == pair[0])
                {

                  if (pair.Length > 1)
                  {
                    retVal = pair[1];
                  }
                  break;
                }
                else if (pair[0] == "*") // Else branch (if non exact not found)
                {
                  if (pair.Length > 1)
                  {
                    retVal = pair[1];
                  }
                  else
                  {
                    retVal = stringValue;
                  }
                  break;
                }

              }
              else if (formatString.StartsWith("R:"))
              {
                var regex = new Regex(pair[0]);

                if (regex.IsMatch(stringValue))
                {
                  var replacement = "";
                  if (pair.Length > 1)
                  {
                    replacement = pair[1];
                  }
                  retVal = regex.Replace(stringValue, replacement);
                  break;
                }
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Failures such as an invalid pattern or a null argument surface with both arguments in
        // the message; only the original message text is carried over.
        throw new Exception("Replace error (\"" + formatString + "\", \"" + stringValue + "\"): " + ex.Message);
      }
      return retVal;
    }

    /// <summary>
    /// Maps ',' to char 0 and '=' to char 1, while a backslash copies the next character literally
    /// so separators can appear inside keys or values; a lone trailing backslash is dropped.
    /// Example: a\,b=c becomes "a,b", char 1, "c".
    /// </summary>
    public string EncodeFormatString(string formatString)
    {
      string retVal = "";

      for (int i = 0; i < formatString.Length; i++)
      {
        if (formatString[i] == ',')
        {
          retVal += (char)0;
        }
        else if (formatString[i] == '=')
        {
          retVal += (char)1;
        }
        else if (formatString[i] == '\\')
        {
          if (i + 1 < formatString.Length)
          {
            retVal += formatString[i + 1];
          }
          i++;
        }
        else
        {
          retVal += formatString[i];
        }
      }
      return retVal;
    }

    public class DataceptorFormatter : IFormatProvider, ICustomFormatter
    {
      public object GetFormat(Type formatType)
      {
        if (formatType == typeof(ICustomFormatter))
        {
          return this;
        }
        else
        {
          return null;
        }
      }

      /// <summary>
      /// Returning null lets string.Format fall back to its default formatting, which happens for
      /// another provider, a missing format, or any format not starting with "MOD|".
      /// </summary>
      public string Format(string format, object arg, IFormatProvider formatProvider)
      {
        if (!formatProvider.Equals(this))
        {
          return null;
        }

        if (format == null)
        {
          return null;
        }

        string retVal = null;

        if (format.StartsWith("MOD|"))
        {
          retVal = arg.ToString();

          var mods = format.Substring(4);
          // Modifiers run left to right, so order matters: "/" with "Uc" gives "%2f" while "cU"
          // gives "%2F"; unrecognised letters are ignored.
          foreach (var mod in mods)
          {
            switch (mod)
            {
              case 'U': // URI_ENCODE
                retVal = Uri.EscapeDataString(retVal);
                break;

              case 'c': // LOWERCASE
                retVal = retVal.ToLower();
                break;

              case 'C': // UPPERCASE
                retVal = retVal.ToUpper();
                break;

              case 't': // TRIM_LEFT
                // Only space characters are trimmed here and in TrimEnd below, not tabs or line
                // breaks.
                retVal = retVal.TrimStart(' ');
                break;

              case 'T': // TRIM_RIGHT
                retVal = retVal.TrimEnd(' ');
                break;

              default:
                break;
            }
          }
        }
        return retVal;
      }
    }

    /// <summary>
    /// Hashes the UTF-8 bytes of input and returns 32 lowercase hex characters, two per digest
    /// byte.
    /// </summary>
    public string CalculateMd5Hash(string input)
    {
      MD5 md5 = new MD5CryptoServiceProvider();
      byte[] bytes = System.Text.Encoding.UTF8.GetBytes(input);
      bytes = md5.ComputeHash(bytes);
      StringBuilder sb = new StringBuilder();
      foreach (var b in bytes)
      {
        sb.Append(b.ToString("x2").ToLower());
      }
      return sb.ToString();
    }
  }
}
