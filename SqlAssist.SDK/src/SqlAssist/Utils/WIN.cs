using System;
using System.Runtime.InteropServices;

namespace SqlAssist.Utils
{
  /// <summary>
  /// Access to exports of native libraries through kernel32.
  /// </summary>
  public static class WIN
  {
    [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
    private static extern IntPtr LoadLibrary(string dllName);

    [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
    private static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

    /// <summary>
    /// Loads the library and returns a delegate of type T for its export, or null where the
    /// library or the export is not found.
    /// </summary>
    public static Delegate LoadProcAddr<T>(string dllName, string procName)
    {
      IntPtr hModule = LoadLibrary(dllName);
      if (hModule == IntPtr.Zero)
        return null;
      IntPtr proc = GetProcAddress(hModule, procName);
      if (proc == IntPtr.Zero)
        return null;
      return Marshal.GetDelegateForFunctionPointer(proc, typeof(T));
    }
  }
}
