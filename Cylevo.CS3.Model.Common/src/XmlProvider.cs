namespace Cylevo.CS3.Model.Common
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;

    /// <summary>
    /// Провайдер объектов на основе данных из xml-файла.
    /// </summary>
    /// <typeparam name="TObject">Тип возвращаемых объектов.</typeparam>
    public class XmlProvider<TObject> : IObjectProvider<TObject>
    {
        #region Properties

        /// <summary>
        /// Список, в котом хранятся объекты провайдера.
        /// </summary>
        protected List<TObject> List { get; } = new List<TObject>();

        #endregion

        #region Constructors

        /// <summary>
        /// Инициализация объекта.
        /// </summary>
        public XmlProvider()
        {
            // Fill is virtual and called from the base constructor, so a derived override runs
            // before the derived constructor body and sees its own fields uninitialised.
            Fill();
        }

        /// <summary>
        /// Инициализация объекта.
        /// </summary>
        /// <param name="fileName">Полное имя файла.</param>
        public XmlProvider(string fileName)
        {
            // This constructor loads from the file and never calls Fill.
            Load(fileName);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Заполнение списка.
        /// </summary>
        protected virtual void Fill()
        {

        }

        /// <summary>
        /// Загрузка своих данных из xml-файла.
        /// </summary>
        /// <param name="fileName">Имя файла.</param>
        public virtual void Load(string fileName)
        {
            // The list is cleared before searching, so a missing file leaves the provider empty as
            // well as throwing.
            List.Clear();
            string file = fileName;
            // Rooted paths are used as given. Relative names are tried in the current directory,
            // then beside the assembly, then under the private bin path, in that order.
            if (!Path.IsPathRooted(file))
            {
                // 1) поиск в текущей директории
                file = Path.Combine(Directory.GetCurrentDirectory(), fileName);
                Trace.WriteLine($"Ищем справочник по пути '{file}'.");

                if (!File.Exists(file))
                {
                    // 2) Здесь
                    Uri dllCodeBase = new Uri(GetType().Assembly.CodeBase);
                    file = Path.Combine(Path.GetDirectoryName(dllCodeBase.LocalPath), fileName);
                    Trace.WriteLine($"Ищем справочник по пути '{file}'.");
                }

                if (!File.Exists(file))
                {
                    // 3) Приватный путь загрузки
                    string[] bins = AppDomain.CurrentDomain.SetupInformation.PrivateBinPath?.Split(';');
                    if (bins != null)
                    {
                        foreach (var path in bins)
                        {
                            // Each PrivateBinPath entry is reduced to its parent directory before
                            // the file name is appended.
                            file = Path.Combine(Path.GetDirectoryName(path), fileName);
                            Trace.WriteLine($"Ищем справочник по пути '{file}'.");

                            if (File.Exists(file))
                            {
                                break;
                            }
                        }
                    }
                }
            }

            if (!File.Exists(file))
            {
                // Reports the name as passed in, not the last path tried.
                throw new FileNotFoundException($"Файл со справочником не найден ({fileName})");
            }

            using (var inStream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var serializer = new XmlSerializer(typeof(TObject[]));
                // The XML root must be an array of TObject as XmlSerializer writes it, the same
                // shape Save produces.
                List.AddRange((TObject[])serializer.Deserialize(inStream));
            }
        }

        /// <summary>
        /// Save data from list to xml file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        public virtual void Save(string fileName)
        {
            // Always writes beside the assembly, which may differ from the path Load actually
            // read.
            var dllCodeBase = new Uri(GetType().Assembly.CodeBase);
            using (var stream =
                File.Open(Path.Combine(Path.GetDirectoryName(dllCodeBase.LocalPath), fileName), FileMode.Create))
            {
                var serializer = new XmlSerializer(typeof(TObject[]));
                serializer.Serialize(stream, List.ToArray());
            }
        }

        /// <summary>
        /// Gets коллекцию имен элементов списка.
        /// </summary>
        /// <returns>Коллекция имен элементов.</returns>
        public string[] GetNames()
        {
            // Resolved at run time: TObject must expose a string Name, otherwise the binder throws
            // on the call.
            return List.Select(obj => (string)((dynamic)obj).Name).ToArray();
        }

        /// <summary>
        /// Gets объект по имени.
        /// </summary>
        /// <param name="name">Имя объекта.</param>
        /// <returns>Объект.</returns>
        public TObject GetObject(string name)
        {
            // Returns the first case-insensitive match, or default when none matches. A null name
            // throws.
            return List.FirstOrDefault(obj => name.Equals((string)((dynamic)obj).Name, StringComparison.InvariantCultureIgnoreCase));
        }

        #endregion
    }
}
