using Torrador.DeviceManager.Drivers.Constants;
using Torrador.DeviceManager.Shared.Extensions;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;

namespace Torrador.DeviceManager.Drivers;

public static class DriverUtilities
{
  /// <summary>
  /// Check if the specified printer is installed on the system
  /// </summary>
  public static bool DoesPrinterExist(string printerName)
  {
    // Names that fail ContainsData report false without enumerating installed printers.
    if (printerName.ContainsData())
    {
      var ret = false;
      foreach (string printer in PrinterSettings.InstalledPrinters)
      {
        // Exact, case-sensitive match against the installed printer names.
        if (printer == printerName)
          ret = true;
      }

      return ret;
    }

    return false;
  }

  /// <summary>
  /// Turns an image into a byte array for easy transport 
  /// </summary>
  public static byte[] ImageToBytes(Image img)
  {
    using var stream = new MemoryStream();
    // Always JPEG, so the round trip is lossy and does not keep transparency.
    img.Save(stream, ImageFormat.Jpeg);

    return stream.ToArray();
  }

  /// <summary>
  /// Converts a byte array to an Image object. The stream is left open, as GDI+ reads from it for
  /// the image's lifetime.
  /// </summary>
  public static Image BytesToImage(byte[] bytes)
  {
    var stream = new MemoryStream(bytes);
    return Image.FromStream(stream);
  }

  /// <summary>
  /// Return the registry path for devices
  /// </summary>
  public static string GetRegDevicesPath()
  {
    // Joins the three registry key names with backslashes into one relative path.
    return ConfigurationConstants.REG_DEVICES_SOFTWARE + @"\" + ConfigurationConstants.REG_DEVICES_TORRADOR + @"\" + ConfigurationConstants.REG_DEVICES_DEVICEMANAGER;
  }
}
