/*
 * Interop layout: a BITMAPINFOHEADER followed by an inline array of 1024 ints.
 */
using System.Runtime.InteropServices;

namespace Torrador.DeviceManager.Drivers
{
  public struct BITMAPINFO
  {
    [MarshalAs(UnmanagedType.Struct)] public BITMAPINFOHEADER bmiHeader;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)] public int[] bmiColors;
  }
}   
