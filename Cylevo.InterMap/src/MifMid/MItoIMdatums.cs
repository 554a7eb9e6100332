/*
 * Loads a table of integer code pairs from a text resource embedded in the assembly, once, in the
 * static constructor, and exposes it as a dictionary that maps the first code of each pair to the
 * second.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Cylevo.InterMap.MifMid
{
    internal static class MItoIMdatums
    {
        #region Константы
        private const string MITOIM_DATUMS_RESOURCE_NAME = "Cylevo.InterMap.MifMid.MItoIMdatums.txt";
        #endregion

        #region Поля
        private static Dictionary<int, int> _DatumsCodes;
        #endregion

        #region Конструкторы
        static MItoIMdatums()
        {
            _DatumsCodes = new Dictionary<int, int>();
            Assembly assembly = Assembly.GetExecutingAssembly();
            // GetManifestResourceStream returns null when no resource has this name, and the
            // StreamReader constructor then throws, failing type initialization.
            Stream stream = assembly.GetManifestResourceStream(MITOIM_DATUMS_RESOURCE_NAME);

            using (StreamReader sr = new StreamReader(stream))
            {
                while (!sr.EndOfStream)
                {
                    // Only lines of exactly two single-space-separated integers are kept; other
                    // lines are skipped.
                    string[] splitted = sr.ReadLine().Split(' ');
                    if (splitted.Length == 2)
                    {
                        int id1, id2;
                        // Dictionary.Add throws on a repeated first code, which makes type
                        // initialization fail.
                        if (int.TryParse(splitted[0], out id1) && int.TryParse(splitted[1], out id2))
                            _DatumsCodes.Add(id1, id2);
                    }
                }
            }
            stream.Close();
        }
        #endregion

        #region Вспомогательные методы
        private static string _GetBaseDir(string path)
        {
            path = path.Substring(0, path.LastIndexOf('\\'));
            path = path.Substring(0, path.LastIndexOf('\\'));
            path = path.Substring(0, path.LastIndexOf('\\') + 1);
            return path;
        }
        #endregion

        #region Свойства
        /// <summary>
        /// Returns the shared dictionary itself, so callers see and can change the single instance.
        /// </summary>
        public static Dictionary<int, int> DatumsCodes
        {
            get { return _DatumsCodes; }
        }
        #endregion
    }
}
