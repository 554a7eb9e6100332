using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;

namespace Cylevo.InterMap.Provider.Wms
{
    /// <summary>
    /// Запрос снимка карты к WMS-серверу (GetMap, WMS 1.1.1, изображение PNG).
    /// </summary>
    public class MapRequestBuilder
    {
        private const string URL_TEMPLATE = "service=WMS&version=1.1.1&request=GetMap&styles=&format=image/png&transparent=false";

        private readonly Uri _serviceUri;

        /// <summary>
        /// Слои сервера через запятую
        /// </summary>
        public string Layers { get; set; }

        /// <summary>
        /// Ограничивающий прямоугольник "xmin,ymin,xmax,ymax" (см. ToWMSExtent)
        /// </summary>
        public string BoundingBox { get; set; }

        /// <summary>
        /// Система координат, например "EPSG:3857"
        /// </summary>
        public string Srs { get; set; }

        /// <summary>
        /// Ширина снимка в пикселях
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Высота снимка в пикселях
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Дополнительные параметры запроса вида "имя=значение"
        /// </summary>
        public List<string> Filters { get; } = new List<string>();

        public MapRequestBuilder(Uri serviceUri)
        {
            _serviceUri = serviceUri;
        }

        /// <summary>
        /// Адрес запроса GetMap
        /// </summary>
        private Uri _GetMapUri()
        {
            var query = new StringBuilder(URL_TEMPLATE);
            query.Append("&layers=").Append(Uri.EscapeDataString(Layers ?? ""));
            query.Append("&srs=").Append(Uri.EscapeDataString(Srs ?? ""));
            query.Append("&bbox=").Append(Uri.EscapeDataString(BoundingBox ?? ""));
            query.Append("&width=").Append(Width);
            query.Append("&height=").Append(Height);
            foreach (string filter in Filters)
            {
                int equalsIndex = filter.IndexOf('=');
                if (equalsIndex > 0)
                    query.Append('&').Append(Uri.EscapeDataString(filter.Substring(0, equalsIndex).Trim()))
                        .Append('=').Append(Uri.EscapeDataString(filter.Substring(equalsIndex + 1).Trim()));
            }
            // Параметры адреса сервиса (например, map=...) сохраняются.
            var builder = new UriBuilder(_serviceUri);
            string serviceQuery = builder.Query.TrimStart('?');
            builder.Query = string.IsNullOrEmpty(serviceQuery) ? query.ToString() : serviceQuery + "&" + query;
            return builder.Uri;
        }

        /// <summary>
        /// Выполнить запрос GetMap
        /// </summary>
        /// <returns>Снимок карты (PNG) в потоке, установленном на начало</returns>
        public Stream GetMap()
        {
            Uri uri = _GetMapUri();
            Trace.WriteLine("WMS-Request: " + uri);
            using (var httpClient = new HttpClient())
            using (HttpResponseMessage response = httpClient.GetAsync(uri).GetAwaiter().GetResult())
            {
                byte[] content = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                string mediaType = response.Content.Headers.ContentType?.MediaType ?? "";
                // Сервер сообщает об ошибке документом XML (ServiceExceptionReport) вместо изображения.
                if (!response.IsSuccessStatusCode || !mediaType.StartsWith("image/"))
                    throw new InvalidOperationException($"Ошибка запроса снимка карты к WMS-серверу {_serviceUri}: {(int)response.StatusCode} {Encoding.UTF8.GetString(content)}");
                return new MemoryStream(content);
            }
        }
    }
}
