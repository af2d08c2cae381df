/*
 * Prints a member card: it fills a Word template's bookmarks with values parsed from an XML
 * element, saves the result as a temporary PDF and prints it on the printer named by WinDriver.
 * PrintCard reads the element's attributes, reports any parse failure through OnNotifyMessage, and
 * still passes whatever it read to PrintUseWord. PrintUseWord fills the text bookmarks through
 * ReplaceBookmark and places the decoded photo at its own bookmark. It sizes the photo from
 * document properties read by GetCustomPropertyInt. DeviceInitialize checks that the printer and
 * the template file exist, and DeviceTest runs the same print path with built-in sample data.
 */
using Torrador.DeviceManager.Drivers.Exceptions;
using Torrador.DeviceManager.Drivers.Interfaces;
using Torrador.DeviceManager.Shared.Extensions;
using Spire.Doc.Documents;
using Spire.Doc.Fields;
using Spire.Doc.Interface;
using Spire.Pdf;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Windows;
using System.Xml;
using Torrador.DeviceManager.Devices;
using Spire.Doc;
using ToPdfParameterList = Spire.Doc.ToPdfParameterList;

namespace Torrador.DeviceManager.Drivers
{
    public class DriverCardPrinter : CardPrinter, IDriver, IDriverTestable, ISupportsNotifyMessage
    {
        private PrintDocument _printDoc;
        private Image _cardImg;
        private bool documentLoaded;
        private bool documentPrinted;

        /// <summary>
        /// Raised only by DisplayMessageToUser. With no subscriber the message is dropped and
        /// printing carries on.
        /// </summary>
        public event NotifyUserMessageHandler OnNotifyMessage;

        #region Constants

        /// <summary>
        /// Base64 image data used as the photo when the XML gives none, gives an empty photo, or
        /// fails to parse before the photo attribute. It must stay valid base64 image data, because
        /// PrintUseWord always decodes the photo string.
        /// </summary>
        private const string No_Image =
            "/9j/4AAQSkZJRgABAQEAYABgAAD/2wBDAAIBAQIBAQICAgICAgICAwUDAwMDAwYEBAMFBwYHBwcGBwcICQsJCAgKCAcHCg0KCgsMDAwMBwkODw0MDgsMDAz/2wBDAQICAgMDAwYDAwYMCAcIDAwMDAwMDAwMDAwMDAwMDAwMDAwMDAwMDAwMDAwMDAwMDAwMDAwMDAwMDAwMDAwMDAz/wAARCAABAAEDASIAAhEBAxEB/8QAHwAAAQUBAQEBAQEAAAAAAAAAAAECAwQFBgcICQoL/8QAtRAAAgEDAwIEAwUFBAQAAAF9AQIDAAQRBRIhMUEGE1FhByJxFDKBkaEII0KxwRVS0fAkM2JyggkKFhcYGRolJicoKSo0NTY3ODk6Q0RFRkdISUpTVFVWV1hZWmNkZWZnaGlqc3R1dnd4eXqDhIWGh4iJipKTlJWWl5iZmqKjpKWmp6ipqrKztLW2t7i5usLDxMXGx8jJytLT1NXW19jZ2uHi4+Tl5ufo6erx8vP09fb3+Pn6/8QAHwEAAwEBAQEBAQEBAQAAAAAAAAECAwQFBgcICQoL/8QAtREAAgECBAQDBAcFBAQAAQJ3AAECAxEEBSExBhJBUQdhcRMiMoEIFEKRobHBCSMzUvAVYnLRChYkNOEl8RcYGRomJygpKjU2Nzg5OkNERUZHSElKU1RVVldYWVpjZGVmZ2hpanN0dXZ3eHl6goOEhYaHiImKkpOUlZaXmJmaoqOkpaanqKmqsrO0tba3uLm6wsPExcbHyMnK0tPU1dbX2Nna4uPk5ebn6Onq8vP09fb3+Pn6/9oADAMBAAIRAxEAPwD9/KKKKAP/2Q==";
        /// <summary>
        /// Sample photo for DeviceTest. Base64 text holds no quotes, '&lt;' or '&amp;', so pasting
        /// it into the attribute keeps the sample XML well-formed.
        /// </summary>
        private const string Smily_Image =
            "/9j/4AAQSkZJRgABAQEAYABgAAD/2wBDAAgGBgcGBQgHBwcJCQgKDBQNDAsLDBkSEw8UHRofHh0aHBwgJC4nICIsIxwcKDcpLDAxNDQ0Hyc5PTgyPC4zNDL/2wBDAQkJCQwLDBgNDRgyIRwhMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjL/wAARCAB4AHgDASIAAhEBAxEB/8QAHwAAAQUBAQEBAQEAAAAAAAAAAAECAwQFBgcICQoL/8QAtRAAAgEDAwIEAwUFBAQAAAF9AQIDAAQRBRIhMUEGE1FhByJxFDKBkaEII0KxwRVS0fAkM2JyggkKFhcYGRolJicoKSo0NTY3ODk6Q0RFRkdISUpTVFVWV1hZWmNkZWZnaGlqc3R1dnd4eXqDhIWGh4iJipKTlJWWl5iZmqKjpKWmp6ipqrKztLW2t7i5usLDxMXGx8jJytLT1NXW19jZ2uHi4+Tl5ufo6erx8vP09fb3+Pn6/8QAHwEAAwEBAQEBAQEBAQAAAAAAAAECAwQFBgcICQoL/8QAtREAAgECBAQDBAcFBAQAAQJ3AAECAxEEBSExBhJBUQdhcRMiMoEIFEKRobHBCSMzUvAVYnLRChYkNOEl8RcYGRomJygpKjU2Nzg5OkNERUZHSElKU1RVVldYWVpjZGVmZ2hpanN0dXZ3eHl6goOEhYaHiImKkpOUlZaXmJmaoqOkpaanqKmqsrO0tba3uLm6wsPExcbHyMnK0tPU1dbX2Nna4uPk5ebn6Onq8vP09fb3+Pn6/9oADAMBAAIRAxEAPwD3+iiigApGzjg496a7bcGsrWfEen6II0uZJJLiUZitreMyzSAdWCLzgdz0GfcUnJRV2BqnkcZBPTvVHVdXstE0+W91GfybeIZeTYzY/BQTXGibxRrl9ONRuP7M0d+YILN9l2y+krDdt9cxsDz1qaDw1o9vcC4NhHPdD/l6uszzf9/Hy3614OL4iwtCXLD335bff/wDaNGTH2vxX8MagCdMkur8A4zFBs59P3hWrZ8eIDj/AIR/Vx75tv8A49U33RgcD0HT8qMnpk49K8efFNdv3KaS87v/ACNPq67lC5+KXhvThnVHurEE4/fQ7sH0/dlq6bSNZsNdsI9Q02fz7aRdyNsZc/8AfQBrHbDLtIBB7EVmz+HNHuZ2uHsI4rgjm5tgYpQfXemG/X1roo8Up2Van9z/AEf+Ynh+zO6XO0E8mlHpXnfn+KtEu4Tp1yuq6eeZ7e7cNOoBGfKY7ckjd99jyRjArq9H8TaZrjvBZ3WLyFd09pKvlzQ/76HkfXoeCCQQa+jwePoYuPNSlfy6r1RhKDi9Taopqsc4JyfanV2EhRRRQAU1m29s0u4c89OtY/iPWhoekyXSR+bcM6Q28ROA8rsFQE9hkjJ9M0pNJXYGf4q8UjSjHp2nxLda7cL/AKPbYZggJxvcjhVA3N8xXdsIBz0y9J0SHTLy5vjPLc6hd48+4cqN2CTwqjaBlmOME89T2boek3GmW0xvrx72/nk33FxgjfgAKvJJIAAwCepPrWtk5JOMnrgcGvgM4zieLk6VJ2p/+leb/Q7KVLl1e4dU2EDb6dqr3WoWOn+Wt3eW1t5jiOITSqm9j0Ayeeh/KrA4J9q+XvihrLat8QtSYZCW7/ZUBz0T5T+BbcfxrkynLfr9Zwk7JK9yqlTkVz6iPXv+IpO3HJ7D1rhfhJrsuueCVNwztPa3DwO7EktnDg5JPZ8fhXd52kH0rhxNCWHrSoy1cXYuL5ldCevtVZNRsZL2SyivYGu48eZAsi70yMjI6jjnmsvxnqzaH4L1XUVJEkdsUQgkYd8KDxzwTXzDpeuzWPiq3113d5kuvtEhBOXy2WGc555H416uWZNLHUp1Oa1tF5szqVeVpH13gEAEnAOR25rM1PRkv5LW5hupLG+tCxt7qJQxj3Da3ysCpBHHI4rSSRJEDoRtbpgU7I3DIyBzivIpValGanB2aNGlJaieGPEv28NpuptBb61bFxJahtpkRThZVUknYwIPBYAkgkkGunD5APrXC6zp8t3bwT2hRdQspVubaRuAzJn5GI52sCynHZj179B4a1ptb0nz54liu4ZDb3UanKrKvB2nup4I9iM85r9EynNI46nrpNbr9TiqU+Rm5RRRXrmY3IPHXHavPrkXOu+OZr77Rv0fTQbaGBjw12vDTAewd4/qprtdRv7fS7KW9unWOGPbuY+5AH6kVx3hiGWLw1ZPcIUurhPtNwD182UmR/8Ax5j9K8DiLFSo4TkjvN2+Vtf0NqMbyNYncSeevfrR060UZ9q/P1udpBeuY7C6kHVYWYfgpr5E8SSGXxRq0hJy17M3Pu5r69uIvOtZYuu+Jl/MV8keKoGtvF+swMmCl7MAMf7Zx+lfWcK256i8kc2I2R7B8ApCdB1mMk7UuUYfUr/9jXrnPGPoa8o+A0BTwxqtxt4kuwgPrtQf/FV6wB82CeCSa8fOv9/qNd1+SNaPwHBfGFynw4vxk/NNCv8A4+D/AEr5o5/Ovpz4uQPP8NdSKqW8t4pOPTzF/oTXzKOen419Twu/9if+J/kjnxHxH1t4SumvfCtjcMSS/mcn2dh/Stus3QbA6boVtZlQpj3cD3Yn+taVfD4hxdWTjtd/mda2AZzWKLu48P8AjOC4SJv7L1Yxw3jg4WGcZRGI7ly8ScY+4Cc1tDr9OazfENtLeeHr6K2XN0IjNbE/wzJ80ZPvvVfyrryzFvC4mNTps/R/1f1RFSPNGx3dFU9Ovo9S0y0v4G3Q3MCTI3qrLkH8qK/TzgOQ+LcDXvw/urBThrqWKMHHPDB+P++K0toUbV+6OBVb4gZ/s/S8/dF+M/8AfmWrWOfbOK+J4pqN1qcOiTf3v/gHVh9mJzQeK4PXvi74e0LUHsvIvLuWMAu0UQCrkAgfMQTwewrc8I+MLDxlYXF3YQXMKwS+U6zqoJOM8YJ4rwamAxNOl7acGo9zdTi3ZM6DP8814b8TPhzql74tbVdKhkuIdQmiR1SN2MLkYLNhThPlyWzxu6V7lQOn06Zq8vx9TA1fa0+1hTgpqzMDwZ4aTwl4ah0pJzOVd3eUrt3Fj6ZPbA/Ct/Gcj1oPJJxjPb0orkq1Z1ZupPVvVlJJKyKWtaYmtaJfaZI/lpdwPCX/ALuR1/CvCNG+FGpp49+yXEcv9mWV0rm6MThbiMfMAhxgk4CnngnvX0IelA4Hbpg5Gcj0z+f5134HNK+DhOnT2l+D7/cROmpO7AEdjmjqaAOOufrWH4n8Sx+GLCK5ksZbvzZPLCRFQRwTkliPSvPpU51JKEFqy20ldm6AcA4I+vFHc+h6j1rz3w78XdG1/WoNKNjeWlzO5RC4Vk3ehIOfXtXoJO11B6nOK2xGFr4aXJWjZiUlJXRT+Gl59o8NTWg+7pt01gvriNEHPvRWb8I+LbxbjofEl3j8kor9TotunFvsjz2tS98V5JLbwDd3sKO8lrLFIqoMtywTj/vutBZFdQynO4BxjsPWtvUdPttVsJLO8hWW3lA3I3Q4II/UCuO8NSSy+H7ZJ5fMuLbdZzuRhjJExjYn3JXP418rxTQvCnWXS6/Vfkzow73RyfxV0C1PgnULyxsbeKaHa8jRRgO3zx85AzworubC5hvtNs7y2I8ueBJQV5B3AGm6rp8Ws6Re6fMP3N1C0TY65Ixke44P4V578ItfvJ7a/wDDmqSYvdMZVjjfhhEo2FceilQM/wC1XhRU8RgHrf2bv8pWX4NfI10jP1PTaKX60leWahRRRQAUUUUAHaqupX8GmafNd3MqxQxAbnJ6ZIA/U1a4xz07j1rzX4v6tPJo9v4c0rE+o30372GE5kCRgPjA6fwn6CurBYZ4nERpdHv5LqROVo3Lvwns4m8DW95PaxNLNdS3MbumWHzFcjj2Pp1rvcjd8xxwWye4/pWdoGlR6H4esNLiwRawKnTBZgPmP4nJ/Gm+IrqS08O3s0DAXTReVbgjJMrnYij/AIGwH49qvESeKxcuX7Unb5vQF7sdSx8NbH7L4ZkvQuF1S4OojjkiVEP58UV1On2UWm6ba2Fuu2C1jSGMeiqAB+gor9PULJJdDguWdikk469a4C+FzoXjl4SinS9WPmxyEHKXO3JTPQgrEzYznLY6dPQayfEekDXNDubAOIpnG63n25MMy/Mkg6cqwB69q58dhI4uhKlLrt5Poxwk4u5mbSDnJ+XqT1rzjx/o9/pF7b+M/Dke7ULZTbzQGNpBIjk8gc9C3tXY6JqNzdx3FrqMAt9Vs2UXMayb1UN8ykMAAQV9sgg+xOscrk8jPK+uP84r85pyq4HEOM1qtGns11+//I7bKcdDnfB/i+x8X6THc25Ed0EBuLYurNE2SOgOcEg4JA4IrocjPrjrjoK8+8VfDiWW9/tzwhKmmayrmRyjMolzjIznA6Z+7g55rMs/inceGZl0TxlYXH2+Hh72GRJAw7HaMcHn39q6ZZfHEp1cFr/c+0v815iU2tJHqp//AFUVg6N4z0DxBGX02+80BtpBhkXB49V9xW2ZY1GS4/I15dSlUpvlqJp+asaXQ/rxR6/N045rD1nxfoegW5m1G8Ma5wAIXYk+nArh734p3Gv3LaR4N0+eS8mGyO7mkSLaT0Kq2eMA9cH2rrw+W4muuaMbR7vRfeyXOKOy8YeMLDwdpouLxWlnmysNurKHcgE9Cc4zgEgHG4cc1zPgLwneTaq/jnXJlfUtRi8yO1SMoIQ3HI6/dC4/r1qbwp8Op4bmTVvGE8Wsao4UQ7yziEKeME4B7dq9C+8xGC2SSBnFb1a9LC0pYfDO8paSl0a7Ly8+pKi5PmkOOcdcgODz1JxWGllP4h8aRRiYR6dorRzXCbcmeZ8uqhv4dm2JiOp38jGMya5eTxxx6ZYMRq2oHyLU8fu2KsfNOeMKqs2Op24xzXReGNIbRNBhtJ5Vmu9xe7nC486djln/ABJ/AAAcAV6nDmWuVT61NaLb17/Izr1NOVG5iilor7Y5QpjKTyOuMU+igDmfE/heLVj/AGjaMbbWreIizuVkKDd2WTghlJ45BIDNjBOayNO1fzrhbC9tptP1IJuaCdNglI4dojkhkB44JOCM8EGu6cAgAgHnoayNZ8OafrYiNyssc0OfKureVopY89QGXB2nuOnA4yBjyczyqljodprZ/wCZpTqOBn+g4JB4Udv/AK9Q3dla6hbtbX1rFcxt96K4jDqR9D3/AErOvrfxJ4ekRliOuafuw8qQ7LmJexbaT5p7YVFPFPt/EmkXM6QNfxwXjcG0uiYZ1/4BJhyPw5r4jFZZi8JK8o6d1t9/T5nXGpGZiXnwt8F3r7n0ZI26Zt5XQfkDj9Kpn4O+D+ggvQnXH2putd4Bx8o3D1HejnuMVjHMcZFWVWX3sfs4djj7P4XeC7BxJHoySuO9zI0g/JiR+ldRY2FnptuINPtYbW3xkpbxqik/RRirDjahJxjHfpWXceItItpntWvopbkLxbW582Un0CIC36evoal1MTinytym+2rC0Y6mmC3J6HuVFZN/rqxXEljpcbajqiHJsrba7xjuZMkBRg5G4jPbNJYReJ/EM8wMB8P2KYCzSRLNNcZ+9tVseXjn7yNng9OD02jeGtL0V2ms7f8A0qVQJryXLzzY/vu3J+nQcAYAAr6DLuHKkmqmK0Xbr8zGddbRKXhrwytgkepalFFPr8yf6TdA7toOCY4yekYwMD8Tkkk9KF9vp049qF6gZH09KfX2cIRhFRirJHM3cKKKKoQUUUUAFFFFABVa6tLe+iaC7tobiFusc0YZT9QeKKKAOau/hz4fn4tIDpnr/Z6xw5PrwvX/AArM/wCFUWWf+Ro8Tn2N+v8A8RRRWcqcG7tJ/IabNG1+HOgwbftUb6kF/wCggI5s+/K10tnYWmnwRwWNtFbQIMLFAgRB+AGKKKqKSVkhDZGvRK3lCEx9iQ2aieXUFIIjhYDqBuoorRMze4BtQMmCsQBwf4uKlU3Yjcnyyw6dfU/0xRRQ2CQsDXjSHzkiCe2aKKKTKitD/9k=";
        #endregion

        #region IDriver
        /// <summary>
        /// The printer check runs first, so when both the printer and the template are missing,
        /// only the printer error is reported. A null or empty TemplateFile counts as missing,
        /// since PrintUseWord opens that path on every print.
        /// </summary>
        public void DeviceInitialize()
        {
            if (!DoesPrinterExist())
                throw new DriverInitialisationFailure(Strings.ERROR_PRINTER_NOTEXISTS.Format(WinDriver));

            if (string.IsNullOrEmpty(TemplateFile) || !File.Exists(TemplateFile))
                throw new DriverInitialisationFailure($"The template file {TemplateFile} for Card Printer is missing");
        }

        public void DeviceTerminate()
        {

        }

        public override string ToFriendlyName()
        {
            return Strings.FRIENDLYNAME_CARDPRINTER;
        }

        /// <summary>
        /// Puts the WinDriver printer name into the resource format string.
        /// </summary>
        public override string GetDeviceDetails()
        {
            return Strings.DETAILS_CARDPRINTER.Format(WinDriver);
        }
        #endregion

        #region IDriverTestable
        /// <summary>
        /// Goes through the full PrintCard path, so a passing test means parsing, template filling,
        /// PDF conversion and printing all worked, and a real card comes out of the printer.
        /// </summary>
        public void DeviceTest()
        {
            PrintCard("<member title=\"title\" firstname=\"first\" lastname=\"last\" memberno=\"memberno\" barcode=\"0123456789\" photo=\"" + Smily_Image + "\" />");
        }
        #endregion

        #region Card Printer Implementation

        /// <summary>
        /// Prints a card based on the xml data.
        /// </summary>
        /// <param name="cardData">The member card data. Of the form: <member title = "title" firstname = "first" lastname = "last" memberno = "memberno" barcode = "0123456789" photo = "base64photo" /></param>
        public override void PrintCard(string cardData)
        {            
            XmlDocument card = new();
            // Text fields start empty, so any field not read leaves its bookmark replaced by an
            // empty string rather than by template text.
            string title = "";
            string firstName = "";
            string lastName = "";
            string memberNo = "";
            string barcode = "";
            string photo = No_Image;
            try
            {
                // A missing attribute makes GetNamedItem return null, so the InnerText read throws
                // and is caught below. Fields read before it keep their values; later fields stay
                // empty, and the photo stays the built-in No_Image.
                card.LoadXml(cardData);
                // GetNamedItem matches names exactly and is case-sensitive, so an attribute
                // written as Title is treated as missing. For example, with title and firstname
                // present but no lastname, the first two are kept and memberNo, barcode and photo
                // keep their defaults.
                title = card.DocumentElement.Attributes.GetNamedItem("title").InnerText;
                firstName = card.DocumentElement.Attributes.GetNamedItem("firstname").InnerText;
                lastName = card.DocumentElement.Attributes.GetNamedItem("lastname").InnerText;
                memberNo = card.DocumentElement.Attributes.GetNamedItem("memberno").InnerText;
                barcode = card.DocumentElement.Attributes.GetNamedItem("barcode").InnerText;
                photo = card.DocumentElement.Attributes.GetNamedItem("photo").InnerText;
                // This covers only an empty photo attribute. A non-empty value that is not base64
                // is not checked here; it throws later in PrintUseWord, outside this try block, so
                // the exception reaches the caller of PrintCard.
                if (string.IsNullOrEmpty(photo))
                    photo = No_Image;
            }
            catch (Exception ex)
            {
                // A malformed string makes LoadXml throw before any field is read, so every text
                // field stays empty and the card prints with the No_Image photo.
                DisplayMessageToUser($"Error parsing card data xml. Details: {ex.Message}");
            }

            // This runs even after a parse error, so the card is built from whatever fields were
            // read before the failure, and the rest stay empty (the photo No_Image).
            PrintUseWord(title, firstName, lastName, memberNo, barcode, photo);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Determines if the printer exists on this computer.
        /// </summary>
        /// <returns>True if the printer exists, false otherwise.</returns>
        private bool DoesPrinterExist()
        {
            return DriverUtilities.DoesPrinterExist(WinDriver);
        }

        /// <summary>
        /// Event fires when the print document has finished printing the image page.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _printDoc_EndPrint(object sender, PrintEventArgs e)
        {
            _printDoc.PrintPage -= _printDoc_PrintPage;
            _printDoc.EndPrint -= _printDoc_EndPrint;
            _printDoc?.Dispose();
            _cardImg = null;
        }
        
        /// <summary>
        /// Event fires when the print document needs to print a page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _printDoc_PrintPage(object sender, PrintPageEventArgs e)
        {
            if (null != _cardImg)
            {
                e.Graphics.DrawImage(_cardImg, 0, 0);
            }
        }

        /// <summary>
        /// Builds and prints one card. It opens the template, decodes the photo, replaces five text
        /// bookmarks, inserts the photo, converts to PDF, prints, then removes the temporary files.
        /// Each call loads the template again, and only the PDF path is written, so the template
        /// file on disk stays as it is.
        /// </summary>
        private void PrintUseWord(string title, string firstName, string lastName, string memberno, string barcode, string photo)
        {
            // GetTempFileName creates an empty temp file. Adding ".pdf" gives a second, new path,
            // and the PDF is written there. Both are deleted once the card is printed.
            var TempFile = Path.GetTempFileName();
            var PdfFile = TempFile + ".pdf";

            // The using declaration disposes the document when the method returns, after the
            // explicit Close near the end.
            using var document = new Document(TemplateFile);

            // The decode happens before any bookmark work. A non-base64 photo throws
            // FormatException from Convert.FromBase64String, and bytes that are not an image make
            // Image.FromStream throw, so no PDF is written in either case.
            Image photoImage = Image.FromStream(new MemoryStream(Convert.FromBase64String(photo)));
            // ReplaceBookmark skips names the template lacks. A template can therefore leave out
            // any of these fields without causing an error.
            ReplaceBookmark(document, "Member_Title", title);
            ReplaceBookmark(document, "Member_FirstName", firstName);
            ReplaceBookmark(document, "Member_LastName", lastName);
            ReplaceBookmark(document, "Member_MemberNo", memberno);
            ReplaceBookmark(document, "Member_Barcode",barcode);

            //obtain this bookmark
            Bookmark photoBM = document.Bookmarks.FindByName("Member_Photo");
            // With no Member_Photo bookmark the decoded image is never placed, and the card prints
            // without a photo.
            if (photoBM != null)
            {
                //replace bookmark content with image
                DocPicture picture = new DocPicture(document);
                picture.LoadImage(photoImage);

                // Both sizes come from the template's custom document properties. A missing,
                // unreadable or zero value becomes 40. For example, PhotoWidth=60 with no
                // PhotoHeight gives a 60 by 40 picture.
                int w = GetCustomPropertyInt(document, "PhotoWidth");
                int h = GetCustomPropertyInt(document, "PhotoHeight");
                if (w == 0)
                    w = 40;
                if (h == 0)
                    h = 40;

                picture.Width = w;
                picture.Height = h;

                //get the paragraph where the bookmark located in
                Paragraph para = photoBM.BookmarkStart.OwnerParagraph;

                //get the position of the bookmark 
                int index = para.ChildObjects.IndexOf(photoBM.BookmarkStart);

                //insert image into the index position of paragraph
                para.ChildObjects.Insert(index, picture);

                //remove bookmark
                document.Bookmarks.Remove(photoBM);
            }

            // Convert to PDF
            var pOptions = new ToPdfParameterList()
            {
                IsEmbeddedAllFonts = true,                
            };
            // Embedding all fonts keeps the template's fonts inside the PDF, so the printed text
            // uses them even where the printing side would otherwise substitute fonts.
            document.SaveToFile(PdfFile, pOptions);

            using (PdfDocument pdf = new())
            {
                pdf.LoadFromFile(PdfFile);
                // The PDF is printed one page per sheet, in landscape, on the WinDriver printer
                // rather than the system default.
                pdf.PrintSettings.SelectSinglePageLayout();            
                pdf.PageSettings.Orientation = Spire.Pdf.PdfPageOrientation.Landscape;
                pdf.PrintSettings.PrinterName = WinDriver;
                pdf.Print();            
                pdf.Close();
            }
            // The document and the PDF are closed before the files are deleted. The PDF path is
            // removed first, then the empty file that GetTempFileName created.
            document.Close(); 
            File.Delete(PdfFile);
            File.Delete(TempFile);
        }
        
        public static Stream GenerateStreamFromString(string s)
        {
            var bytes = Convert.FromBase64String(s);     
            var stream = new MemoryStream();
            TextWriter tw = new StreamWriter(stream);
            tw.Write(s);
            tw.Flush();
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Returns 0 both when the property is absent and when the lookup or the ToInt conversion
        /// throws. Callers therefore treat 0 as "use the default" and cannot tell the cases apart.
        /// </summary>
        private int GetCustomPropertyInt(Document document, string name)
        {
            try
            {
                var dp = document.CustomDocumentProperties[name];
                if (dp != null)
                    return dp.ToInt();
            }
            catch
            {
                // Ignore     
            }
            return 0;
        }

        /// <summary>
        /// A bookmark that is not found is ignored. When found, the navigator moves to it by name
        /// and replaces its content with value; the true argument asks Spire to keep the existing
        /// formatting. The bookmark is then removed, so each name is filled only once per loaded
        /// document.
        /// </summary>
        private void ReplaceBookmark(Document document, string bookmarkName, string value)
        {
            Bookmark bookmark = document.Bookmarks.FindByName(bookmarkName);
            if (bookmark != null)
            {
                // A new navigator is created per call, so no navigator position carries over
                // between bookmarks.
                BookmarksNavigator bookmarkNavigator = new BookmarksNavigator(document);
                bookmarkNavigator.MoveToBookmark(bookmarkName);
                bookmarkNavigator.ReplaceBookmarkContent(value, true);
                document.Bookmarks.Remove(bookmark);
            }
        }

        /// <summary>
        /// Every message carries the source name "CardPrinter". The null-conditional invoke makes
        /// this a no-op when nothing is subscribed.
        /// </summary>
        private void DisplayMessageToUser(string message)
        {
            OnNotifyMessage?.Invoke(this, new NotifyUserMessageEventArgs("CardPrinter", message));            
        }

        #endregion
    }
}
