/*
 * Turns a string into the lowercase hexadecimal MD5 digest of its UTF-8 bytes, and logs any
 * failure and returns null instead.
 */
using Dratavo.Logging;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

namespace Dratavo.Radium.Utilities
{
  public class Md5Helper
  {
    // Hash an input string and return the hash as
    // a 32 character hexadecimal string.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string GetMd5Hash( string input )
    {
      try
      {
        using (MD5 md5Hash = MD5.Create())
        {
          byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

          StringBuilder sBuilder = new StringBuilder();
          for (int i = 0; i < data.Length; i++)
          {
            // "x2" writes each byte as two lowercase hex digits with a leading zero, so 10 becomes
            // "0a" and the 16 digest bytes give 32 characters.
            sBuilder.Append(data[i].ToString("x2"));
          }
          return sBuilder.ToString();
        }
      }
      catch (Exception ex)
      {
        Logger.Error(ex);
        // Callers get null rather than an exception, so they must check for it.
        return null;
      }
    }
  }
}
