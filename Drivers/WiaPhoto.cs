using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Torrador.DeviceManager.Drivers
{
    public class WiaPhoto
    {
        
        #region Public Static Methods
        /// <summary>
        /// Opens the WIA selection UI for a single image. Returns null if the user cancels. If
        /// width and height are both positive, the image is resized to exactly that size, otherwise
        /// the original is returned.
        /// </summary>
        public static Image RequestPhoto(int width, int height)
        {
            // Stays null (cancelled) unless a picture is transferred.
            Image img = null;
            
            WIALib.Wia WIA = new WIALib.WiaClass();
            object missing = Missing.Value;
            WIALib.Item Item;
            Item = WIA.Create(ref missing);

            // Set it up as a WIA camera and capture the image
            WIALib.Collection Col;
            // A null collection means the user dismissed the dialog.
            Col = ((WIALib.ItemClass)Item).GetItemsFromUI(WIALib.WiaFlag.SingleImage, WIALib.WiaIntent.BestPreview);

            if (Col != null)
            {
                // Get the image from the Photoshoot into a temporary file
                foreach (object entry in (WIALib.ICollection)Col)
                {
                    WIALib.ItemClass picture = (WIALib.ItemClass)Marshal.CreateWrapperOfType(entry, typeof(WIALib.ItemClass));
                    // GetTempFileName creates the file on disk, and nothing here deletes it
                    // afterwards.
                    string TempFilename = Path.GetTempFileName();
                    picture.Transfer(TempFilename, false);

                    // Load the image from that temp file
                    img = Image.FromFile(TempFilename); 
                    // The stretch ignores the aspect ratio, so a 4:3 shot asked for at 100x100
                    // comes out distorted.
                    if (width > 0 && height > 0)
                    {
                        Bitmap bmp = new Bitmap(width, height); //where 'width' and 'height' are your own values for the desired width and height of the new image
                        Graphics g = Graphics.FromImage(bmp);
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.DrawImage(img, 0, 0, width, height);
                        g.Dispose();
                        img.Dispose();
                        img = bmp;
                    }
                }
            }
            else
                img = null;
            Col = null;
            // Forces collection so the COM wrappers from the WIA calls are released.
            GC.Collect();

            return img;
        }

        #endregion
    }
}
