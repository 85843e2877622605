/*
 * Exposes the running operating system's major, minor and revision version numbers from
 * Environment.OSVersion as separate integer properties for COM callers.
 */
using System;
using System.Runtime.InteropServices;

namespace DataceptorLib
{
  [ComVisible(true)]
  public class SystemHelper
  {
    public int OSVersionMajor
    {
      get
      {
        return Environment.OSVersion.Version.Major;
      }
    }

    public int OSVersionMinor
    {
      get
      {
        return Environment.OSVersion.Version.Minor;
      }
    }

    public int OSVersionRevision
    {
      get
      {
        // Version.Revision is -1 when the version has no revision component.
        return Environment.OSVersion.Version.Revision;
      }
    }
  }
}
