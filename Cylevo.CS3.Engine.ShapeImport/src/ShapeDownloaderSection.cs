using System.Configuration;

namespace Cylevo.CS3.Engine.ShapeImport
{
    /// <summary>
    /// Секция Cylevo.ShapeDownloader конфигурационного файла приложения: откуда и какие слои загружать и куда их сохранять.
    /// </summary>
    public class ShapeDownloaderSection : ConfigurationSection
    {
        /// <summary>
        /// Строка подключения поставщика WFS: url=..;user=..;password=..;version=WFS_1_1_0|WFS_2_0_0;authMode=Basic|CorClassToken;trace=..
        /// </summary>
        [ConfigurationProperty("initString", IsRequired = true)]
        public string InitString
        {
            get { return (string)this["initString"]; }
        }

        /// <summary>
        /// Имена загружаемых слоёв WFS-сервиса через запятую
        /// </summary>
        [ConfigurationProperty("layers", IsRequired = true)]
        public string Layers
        {
            get { return (string)this["layers"]; }
        }

        /// <summary>
        /// Каталог для shape-файлов и файла version (каталог картографических данных)
        /// </summary>
        [ConfigurationProperty("path", IsRequired = true)]
        public string Path
        {
            get { return (string)this["path"]; }
        }
    }
}
