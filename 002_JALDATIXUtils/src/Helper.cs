using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Reflection;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;

namespace JALDATIX.Utils
{
    public class Helper
    {
        /// <summary>
        /// Quotes only when the path contains a space, e.g. for a command-line argument. Tabs do
        /// not trigger quoting. Null or empty returns an empty string.
        /// </summary>
        public static string AddQuotesIfRequired(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            if (!path.Contains(" "))
            {
                return path;
            }
            return "\"" + path + "\"";
        }

        public static bool IsAlphaNumeric(string strToCheck)
        {
            // Fails on any character outside ASCII letters and digits, including accented letters.
            // An empty string returns true. Null makes IsMatch throw.
            Regex objAlphaNumericPattern = new Regex("[^a-zA-Z0-9]");
            return !objAlphaNumericPattern.IsMatch(strToCheck);
        }

        /// <summary>
        /// Format is day, month, two-digit year, hour, minute, second and milliseconds, all from
        /// local time. Milliseconds use "00", so they take two or three digits, e.g. 7 → "07" and
        /// 123 → "123". Two calls within one millisecond return the same name.
        /// </summary>
        public static string GenerateNameFromDateTime(char separator = '_')
        {
            try
            {
                System.DateTime dateTime = System.DateTime.Now;
                string sFileName = "";
                sFileName = dateTime.Day.ToString("00") + separator.ToString()
                + dateTime.Month.ToString("00") + separator.ToString()
                + dateTime.Year.ToString().Substring(2) + separator.ToString()
                + dateTime.Hour.ToString("00") + separator.ToString()
                + dateTime.Minute.ToString("00") + separator.ToString()
                + dateTime.Second.ToString("00") + separator.ToString() + dateTime.Millisecond.ToString("00");
                return sFileName;
            }
            catch (Exception Exc)
            {
                System.Console.WriteLine(Exc.Message);
                return null;
            }
        }

        /// <summary>
        /// Использует FileVersionInfo для доступа к информации о сборке Copyright.
        /// <remarks>Используется информация о сборке, начиная с текущей сборки.</remarks>
        /// </summary>
        /// <returns>Авторские права</returns>
        public static string GetAssemblyCopyright()
        {
            // Reads the entry assembly's file, not this library's. Throws when there is no entry
            // assembly.
            FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
            return fvi.LegalCopyright;
        }

        /// <summary>
        /// Использует FileVersionInfo для доступа к информации о сборке FileVersion.
        /// <remarks>Используется информация о сборке, начиная с текущей сборки.</remarks>
        /// </summary>
        /// <returns>Версия файла</returns>
        public static string GetAssemblyFileVersion()
        {
            FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
            return fvi.FileVersion;
        }

        /// <summary>
        /// Использует FileVersionInfo для доступа к информации о сборке ProductVersion.
        /// <remarks>Используется информация о сборке, начиная с текущей сборки.</remarks>
        /// </summary>
        /// <returns>Версия продукта</returns>
        public static string GetAssemblyProductVersion()
        {
            FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
            return fvi.ProductVersion;
        }

        /// <summary> 
        /// Check whether given path has invalid charachter
        /// </summary> 
        /// <param name="path">path to check</param> 
        /// <returns>
        /// position of the first invalid character, or -3 if there is none
        /// </returns> 
        /// <exception cref="Exception">Exception</exception> 
        public static int GetInvalidPathCharPosition(string path)
        {
            // -3, not -1, means no invalid character, so callers must test for -3. A null path is
            // rethrown as a plain Exception carrying only the message.
            int result = -1;
            char[] invalidPathChars = Path.GetInvalidPathChars();
            try
            {
                result = path.IndexOfAny(invalidPathChars);
                if (result < 0)
                {
                    result = -3;
                }
            }
            catch (Exception Exc)
            {
                throw new Exception(Exc.Message);
            }
            return result;
        }

        /// <summary>
        /// Combine two paths
        /// </summary> 
        /// <param name="path1">base path</param>
        /// <param name="path2">other path which will be added into start path</param>
        /// <returns><see cref="System.String"/> can be is null, or path.</returns> 
        public static string Combine(string path1, string path2)
        {
            // Null or empty on either side returns null rather than the other path. If path2 is
            // rooted, Path.Combine returns path2 alone.
            if (string.IsNullOrEmpty(path1) || string.IsNullOrEmpty(path2))
            {
                return null;
            }
            return Path.Combine(path1, path2);
        }

        /// <summary>
        /// Combine 2 path and create directory if it not exists
        /// </summary> 
        /// <param name="path1">base path</param>
        /// <param name="path2">other path which will be added into start path</param>
        public static string CombineIfNotCreate(string path1, string path2)
        {
            try
            {
                if (string.IsNullOrEmpty(path1) || string.IsNullOrEmpty(path2))
                {
                    return null;
                }
                // The combined path is taken as a directory and created along with any missing
                // parents. An existing directory is left untouched.
                string result = Path.Combine(path1, path2);
                if (!Directory.Exists(result)) { Directory.CreateDirectory(result); }
                return result;
            }
            catch (Exception Exc)
            {
                throw new Exception(Exc.Message);
            }
        }

        /// <summary>
        /// Сохраняет растровое изображение на жесткий диск
        /// </summary>
        /// <param name="bmp">Изображение</param>
        /// <param name="filename">Полное имя файла с раширением</param>
        /// <returns>TRUE, если все нормально</returns>
        public static bool SaveBmpToFile(Bitmap bmp, String filename)
        {
            // Always encodes as BMP whatever the file extension. FileMode.Create truncates an
            // existing file. The method returns true or throws; it never returns false.
            bool bResult = false;
            try
            {
                /*поток для BMP файла*/
                using (MemoryStream fileBuffer = new MemoryStream())
                {
                    /*Открываем файл на диске*/
                    using (FileStream fileStream = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite))
                    {
                        /*Записываем BMP в поток*/
                        bmp.Save(fileBuffer, ImageFormat.Bmp);
                        /*Записываем на диск*/
                        byte[] file = fileBuffer.ToArray();
                        fileStream.Write(file, 0, file.Length);
                        bResult = true;
                    }
                }
            }
            catch (System.Exception error)
            {
                throw new System.Exception(error.Message);
            }
            /*Возвращаем результат*/
            return bResult;
        }

        /// <summary>
        /// Загружает растровое изображение с жесткого диска
        /// </summary>
        /// <param name="filename">Полное имя файла с раширением</param>
        /// <returns>Растровые данные</returns>
        public static Bitmap GetBmpFromFile(String filename)
        {
            try
            {
                /*Растровое изображение*/
                Bitmap src = (Bitmap)Image.FromFile(filename);
                /*Захватываем информацию*/
                BitmapData srcBmpData = src.LockBits(new System.Drawing.Rectangle(0, 0, src.Width, src.Height),
                       ImageLockMode.ReadWrite, src.PixelFormat);
                // Stride * Height covers whole rows, including row padding.
                int srcLen = srcBmpData.Stride * srcBmpData.Height;
                byte[] srcData = new byte[srcLen];
                /*Копируем данные*/
                Marshal.Copy(srcBmpData.Scan0, srcData, 0, srcLen);
                /*Отпускаем информацию*/
                src.UnlockBits(srcBmpData);
                /*Создаем второе растровое изображение*/
                Bitmap dst = new Bitmap(src.Width, src.Height, src.PixelFormat);
                /*Захватываем информацию*/
                BitmapData dstBmpData = dst.LockBits(new System.Drawing.Rectangle(System.Drawing.Point.Empty, dst.Size),
                                        ImageLockMode.ReadWrite, src.PixelFormat);
                /*Заисняем данные*/
                Marshal.Copy(srcData, 0, dstBmpData.Scan0, srcData.Length);
                /*Отпускаем информацию*/
                dst.UnlockBits(dstBmpData);
                // Without this an indexed copy keeps the new bitmap's default palette and shows
                // wrong colours.
                if ((src.PixelFormat & PixelFormat.Indexed) != 0) { dst.Palette = src.Palette; }
                if (src != null) { src.Dispose(); src = null; }
                /*Возвращаем результат*/
                return dst;
            }
            catch (System.Exception error)
            {
                throw new System.Exception(error.Message);
            }
        }

    }
}
