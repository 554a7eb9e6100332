using System.IO;

namespace Cylevo.CS3.Engine.Common
{
    public static class Utils
    {
        /// <summary>
        /// Создаёт уникальное имя для файла в директории.
        /// </summary>
        /// <param name="dir">Каталог</param>
        /// <param name="extension">Расширение файла</param>
        /// <param name="fileName">Имя файла без расширения и номера</param>
        /// <returns>Возвращает имя файла c номером(если нужно)</returns>
        public static string GenerateUniqueFileName(string dir, string extension, string fileName)
        {
            string newFileName = fileName + extension;
            // Numbering is only added when the plain name is already taken.
            if (!File.Exists(Path.Combine(dir, newFileName))) return newFileName;
            int number = 1;
            while (File.Exists(Path.Combine(dir, newFileName)))
                newFileName = string.Format("{0}({1}){2}", fileName, number++, extension);
            return newFileName;
        }
    }
}
