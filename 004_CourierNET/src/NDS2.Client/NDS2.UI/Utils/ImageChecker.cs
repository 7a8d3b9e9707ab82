/*
 * Checks scanned image files against a fixed rule set: horizontal and vertical resolution from 150
 * to 300 dpi and an 8-bit indexed pixel format. checkImageException holds the actual test and
 * throws an exception whose message names the file and the failed rule. checkImage shows that
 * message as a warning. checkAttachIfImage lets the user accept a failing image, and
 * checkImagesPack collects failures per file name. Only files whose lowercased extension is in
 * filesExtensions are tested by the last two; the remaining helpers convert bitmaps to grayscale,
 * build temp paths and format collections as text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Courier.NET.DB;
using MelveLin.DB;
using Courier.NET.engine;
using MelveLin.engine;
using MelveLin.GUI;
using MelveLin.util;
using Courier.NET.GUI;

namespace Courier.NET.Utils {
    public class ImageChecker {
        /// <summary>
        /// Both bounds are inclusive: 150 and 300 pass, while 149.9 or 301 fail.
        /// </summary>
        private const float MIN_RESOLUTION = 150;
        private const float MAX_RESOLUTION = 300;
        /// <summary>
        /// ERR_TAIL contains a single colon, before the line break; checkImagesPack relies on that
        /// to cut off the file-name prefix.
        /// </summary>
        private const string ERR_TAIL = " не соответствует требованиям ФНС:\r\n" +
                                        "черно-белое изображение с разрешением отсканированного документа не менее 150 и не более 300 точек на дюйм с использованием 256 градаций серого цвета.";

        /// <summary>
        /// Extensions are lowercased before lookup, so ".JPG" matches while ".gif" and files with
        /// no extension are never checked.
        /// </summary>
        public static HashSet<string> filesExtensions = new HashSet<string>() {".jpg", ".jpeg", ".bmp", ".tif", ".tiff", ".png"};

        /// <summary>
        /// Any failure, including one from opening or decoding the file, is shown as a warning and
        /// not passed on.
        /// </summary>
        public static void checkImage(string filename) {
            try {
                checkImageException(filename);
            } catch (Exception e) {
                CourierEngine.Instance.getGUI().showWarningMessage(e.Message);
            }
        }

        //возвращает true, если изображение корректно или не было выполнено окончательного подтверждения пользователем.
        public static bool checkAttachIfImage(string file) {
            string filename = Path.GetFileName(file);
            // Files that are not images return true without being opened.
            if (filesExtensions.Contains(Path.GetExtension(filename).ToLower())) {
                try {
                    checkImageException(file);
                    return true;
                } catch (Exception e) {
                    // For a failing image, the user's answer decides the result: true imports
                    // anyway, false rejects.
                    return CourierEngine.Instance.getGUI().showWarningDlg(e.Message + "\r\n Все равно выполнить импорт файла?", "Найдены некорректные сканы документов!", null);
                }
            }

            return true;
        }

        public static Dictionary<string, string> checkImagesPack(List<string> files) {
            Dictionary<string, string> errors = new Dictionary<string, string>();
            foreach (var f in files) {
                string filename = f;
                if (!filesExtensions.Contains(Path.GetExtension(filename).ToLower())) continue;
                try {
                    checkImageException(f);
                } catch (Exception e) {
                    // Keeps the text after the last colon, which for a rule failure is the
                    // requirement line plus the detail in parentheses; a second failing path with
                    // the same file name makes Add throw.
                    errors.Add(Path.GetFileName(f), e.Message.Split(':').Last());
                }
            }

            return errors;
        }

        /// <summary>
        /// Reads the file through a read-only stream and disposes both the stream and the image;
        /// the resolution test runs before the format test, so a file failing both reports only the
        /// resolution.
        /// </summary>
        public static void checkImageException(string filename) {
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read)) {
                // Embedded color management is off and the image data is not validated up front,
                // so only header-level properties are needed for the checks.
                using (Image img = Image.FromStream(fs, false, false)) {
                    checkResolution(img.HorizontalResolution, filename);
                    checkResolution(img.VerticalResolution, filename);

                    // Format8bppIndexed is the only accepted format; 1-bit, 24-bit or 32-bit scans
                    // fail here even at a valid resolution.
                    if (!img.PixelFormat.Equals(PixelFormat.Format8bppIndexed))
                        throw new Exception("Изображение " + Path.GetFileName(filename) + ERR_TAIL + " (цветовая схема " + img.PixelFormat.ToString() + ")");
                }
            }
        }

        private static void checkResolution(float resolution, string filename) {
            if (resolution < MIN_RESOLUTION || resolution > MAX_RESOLUTION)
                throw new Exception("Изображение " + Path.GetFileName(filename) + ERR_TAIL + " (неверное разрешение " + resolution.ToString() + "dpi)");
        }

        /// <summary>
        /// Each output channel becomes 0.3·R + 0.59·G + 0.11·B of the source pixel, with alpha
        /// kept; the caller owns, and must dispose, both the original and the returned bitmap.
        /// </summary>
        public static Bitmap MakeGrayscale3(Bitmap original) {
            //create a blank bitmap the same size as original
            var newBitmap = new Bitmap(original.Width, original.Height);
            //get a graphics object from the new image
            var g = Graphics.FromImage(newBitmap);
            // create the grayscale ColorMatrix
            var colorMatrix = new ColorMatrix(
                new[] {
                    new[] {.3f, .3f, .3f, 0, 0},
                    new[] {.59f, .59f, .59f, 0, 0},
                    new[] {.11f, .11f, .11f, 0, 0},
                    new float[] {0, 0, 0, 1, 0},
                    new float[] {0, 0, 0, 0, 1}
                });
            // create some image attributes
            var attributes = new ImageAttributes();
            //set the color matrix attribute
            attributes.SetColorMatrix(colorMatrix);
            //draw the original image on the new image using the grayscale color matrix
            g.DrawImage(original, new Rectangle(0, 0, original.Width, original.Height),
                0, 0, original.Width, original.Height, GraphicsUnit.Pixel, attributes);
            //dispose the Graphics object
            g.Dispose();
            return newBitmap;
        }

        /// <summary>
        /// Matches by format GUID among the installed decoders and returns null when none matches.
        /// </summary>
        private static ImageCodecInfo GetEncoder(ImageFormat format) {
            var codecs = ImageCodecInfo.GetImageDecoders();
            foreach (var codec in codecs) {
                if (codec.FormatID == format.Guid) {
                    return codec;
                }
            }

            return null;
        }

        private static string getGuid() {
            // The first five characters of a new GUID, i.e. five lowercase hex digits, to tell
            // apart temp copies of the same file.
            return Guid.NewGuid().ToString().Substring(0, 5).ToLower();
        }


        private static string getPath(string filename) {
            // Keeps only the part after the last backslash, so a full Windows path or a bare file
            // name both give e.g. TempPath\grayscale_3fa9c_scan.png.
            return GenericArmEngine.TempPath + Path.DirectorySeparatorChar.ToString() + "grayscale_" + getGuid() + "_" + filename.Split('\\').Last();
        }

        /// <summary>
        /// Writes one "key : value" line per entry in the dictionary's enumeration order; an empty
        /// dictionary gives an empty string.
        /// </summary>
        public static string dictionaryToString<T>(Dictionary <T, T> dict) {
            string res = "";
            foreach (var k in dict.Keys) {
                res += k.ToString() + " : " + dict[k].ToString() + "\r\n";
            }
            return res;
        }


        /// <summary>
        /// One line per item, each ending in CRLF; an empty list gives an empty string.
        /// </summary>
        public static string listToString(List <string> lst) {
            string res = "";
            foreach (var s in lst) {
                res += s + "\r\n";
            }
            return res;
        }
    }
}
