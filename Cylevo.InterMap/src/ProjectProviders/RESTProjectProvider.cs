using System;
using System.ComponentModel;
using System.Net;

namespace Cylevo.InterMap.ProjectProviders
{
    /// <summary>
    /// Поставщик проектов, хранящихся на веб-сервисе: блок данных проекта читается запросом GET
    /// и записывается запросом PUT по адресу <see cref="InitString"/>.
    /// </summary>
    [Serializable]
    [DisplayName("REST-провайдер проектов")]
    public sealed class RESTProjectProvider : IProjectProvider
    {
        public RESTProjectProvider()
        {
        }

        /// <summary>
        /// Адрес проекта на сервисе.
        /// </summary>
        public string InitString { get; set; } = string.Empty;

        public byte[] LoadDataBlock()
        {
            using (WebClient client = new WebClient())
            {
                return client.DownloadData(InitString);
            }
        }

        public void SaveDataBlock(byte[] dataBlock)
        {
            using (WebClient client = new WebClient())
            {
                client.UploadData(InitString, "PUT", dataBlock);
            }
        }

        public override string ToString()
        {
            return InitString;
        }
    }
}
