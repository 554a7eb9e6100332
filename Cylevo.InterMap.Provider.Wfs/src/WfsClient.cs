/*
 * Sends WFS requests over HTTP GET and turns the replies into layer descriptions and data tables.
 * GetResponse is the single transport point: it adds Basic or token authentication, optionally
 * traces the request and reply, and returns the body text or throws. GetCapabilities builds a
 * WfsLayer for each advertised feature type. DescribeFeatureType fills a layer's field list from
 * its schema. GetFeature then uses that field list to shape the returned DataTable. The usual
 * order of calls is capabilities, then describe, then get feature, because each step reads what
 * the step before stored in the layer.
 */
using Cylevo.InterMap.Geometry;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Cylevo.InterMap.Provider.Wfs
{
    internal class WfsClient
    {
        /// <summary>
        /// Base query; extra parameters are appended as "&amp;name=value" without URL encoding,
        /// except cql_filter, so other values containing '&amp;', '#' or spaces reach the server as written.
        /// </summary>
        private const string URL_TEMPLATE = "{0}?service=WFS&version={1}&request={2}";

        private readonly string _url;
        private readonly WfsVersion _version;
        private readonly string _user;
        private readonly string _password;
        private readonly bool _isTrace;
        private readonly AuthModeEnum _authMode;

        /// <summary>
        /// Credentials are applied only when both user and password are non-null; authMode then
        /// selects how they are sent.
        /// </summary>
        public WfsClient(string url, WfsVersion version, string user = null, string password = null, bool isTrace = false, AuthModeEnum authMode = AuthModeEnum.Basic)
        {
            _url = url;
            _version = version;
            _user = user;
            _password = password;
            _isTrace = isTrace;
            _authMode = authMode;
        }

        /// <summary>
        /// Any enum value other than the two listed throws ArgumentException carrying the value's
        /// name.
        /// </summary>
        private string VersionToString(WfsVersion version)
        {
            switch (version)
            {
                case WfsVersion.WFS_1_1_0: return "1.1.0";
                case WfsVersion.WFS_2_0_0: return "2.0.0";
                default: throw new ArgumentException(version.ToString());
            }
        }

        /// <summary>
        /// Провести http-запрос к геосерверу 
        /// </summary>
        public string GetResponse(string url)
        {
            try
            {
                using (HttpClient httpClient = new HttpClient())
                {
                    // The URL is captured before a token is appended, so traces and error messages
                    // never contain the token.
                    string logUrl = url;
                    if (_user != null && _password != null)
                    {
                        switch (_authMode)
                        {
                            case AuthModeEnum.Basic:
                                byte[] bytes = Encoding.ASCII.GetBytes($"{_user}:{_password}");
                                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(bytes));
                                break;

                            case AuthModeEnum.CorClassToken:
                                string serverUrl = url.Substring(0, url.IndexOf("/service/wfs", StringComparison.InvariantCultureIgnoreCase));
                                string token = CorClassGisTokenManager.GetToken($"{serverUrl}/auth/token", _user, _password);
                                // If no token comes back, the request is still sent, just without
                                // a token parameter.
                                if (!string.IsNullOrEmpty(token))
                                {
                                    url += $"&token={token}";
                                }
                                break;
                        }
                    }

                    if (_isTrace)
                    {
                        Trace.WriteLine("WFS-Request: " + logUrl);
                    }
                    // The request blocks the calling thread until the response arrives.
                    HttpResponseMessage response = httpClient.GetAsync(url).GetAwaiter().GetResult();
                    using (response)
                    {
                        if (_isTrace)
                        {
                            Trace.WriteLine("WFS-Responce: " + response.Content.ReadAsStringAsync().Result);
                        }
                        if (response.IsSuccessStatusCode)
                        {
                            var result = response.Content.ReadAsStringAsync().Result;
                            // Every "#>" in the body becomes ">" before parsing, and the caller
                            // receives the altered text.
                            result = result.Replace("#>", ">"); ////bugfix
                            // The XML check here only logs. A reply carrying ows:ExceptionText, or
                            // one that does not parse, is still returned as success, and callers
                            // find out when they parse it themselves.
                            try
                            {
                                XmlDocument xmlResponse = new XmlDocument();
                                xmlResponse.LoadXml(result);

                                var nsmanager = new XmlNamespaceManager(xmlResponse.NameTable);
                                nsmanager.AddNamespace("ows", "http://www.opengis.net/ows");
                                XmlNode exceptionNode = xmlResponse.SelectSingleNode("//ows:ExceptionText", nsmanager);
                                if (exceptionNode != null)
                                {
                                    Trace.TraceError("Ошибка '" + exceptionNode.InnerText.Trim() + "' при зпросе к " + logUrl + "!");
                                }
                            }
                            catch (Exception)
                            {
                                Trace.TraceError("Ошибка при парсинге ответа от геосервера. Запрос: " + logUrl + ". Ответ сервера: " + result + ")!");
                            }
                            return result;
                        }
                        else if (response.StatusCode == HttpStatusCode.Forbidden || response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            throw new Exception($"Нет доступа к '" + logUrl + "' для пользователя '" + _user + "'. Проверьте наличие доступа или пароль.");
                        }
                        else
                        {
                            throw new Exception($"Ошибка при зпросе к {logUrl}. Ответ сервера - {response.StatusCode} ({response.ReasonPhrase})");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including the ones thrown above, is replaced by its innermost inner
                // exception before being rethrown.
                while (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                }
                throw ex;
            }
        }

        /// <summary>
        /// Возвращает список объектов по классификатору
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, WfsLayer> GetCapabilities()
        {
            // Layers are keyed by FeatureTypeType.Name, so two feature types with the same name
            // make Add throw. That exception is then logged and rethrown by the catch below.
            Dictionary<string, WfsLayer> features = new Dictionary<string, WfsLayer>();

            //Запрос и ответ
            string url = string.Format(URL_TEMPLATE, _url, VersionToString(_version), "GetCapabilities");
            string response = GetResponse(url);

            try
            {
                XDocument xml = XDocument.Parse(response);

                //Атрибуты элемена FeatureType для разных версий WFS
                XmlAttributeOverrides xOver = new XmlAttributeOverrides();
                XmlAttributes attrxFeatureTypeType = new XmlAttributes();

                // WFS 2.0.0 names the default CRS element DefaultCRS and puts the bounding box and
                // keywords in the OWS 1.1 namespace. These overrides let the single
                // FeatureTypeType class deserialize both versions.
                if (_version == WfsVersion.WFS_2_0_0)
                {
                    xOver.Add(typeof(FeatureTypeType), "DefaultSRS", new XmlAttributes()
                    {
                        XmlElements =
                        {
                            new XmlElementAttribute("DefaultCRS", typeof(string))
                        }
                    });
                    xOver.Add(typeof(FeatureTypeType), "WGS84BoundingBox", new XmlAttributes()
                    {
                        XmlElements =
                        {
                            new XmlElementAttribute("WGS84BoundingBox") { Namespace = "http://www.opengis.net/ows/1.1" }
                        }
                    });
                    xOver.Add(typeof(BoundingBoxType), new XmlAttributes()
                    {
                        XmlType = new XmlTypeAttribute()
                        {
                            Namespace = "http://www.opengis.net/ows/1.1"
                        }
                    });
                    xOver.Add(typeof(FeatureTypeType), "Keywords", new XmlAttributes()
                    {
                        XmlElements =
                        {
                            new XmlElementAttribute("Keywords") { Namespace = "http://www.opengis.net/ows/1.1" }
                        }
                    });
                    xOver.Add(typeof(KeywordsType), new XmlAttributes()
                    {
                        XmlType = new XmlTypeAttribute()
                        {
                            Namespace = "http://www.opengis.net/ows/1.1"
                        }
                    });
                }
                // The root override makes the serializer accept a FeatureType element in the
                // namespace of the configured version.
                attrxFeatureTypeType.XmlRoot = new XmlRootAttribute()
                {
                    ElementName = "FeatureType",
                    Namespace = XmlHelper.NamespaceByVersion(_version).NamespaceName
                };
                xOver.Add(typeof(FeatureTypeType), attrxFeatureTypeType);
                //Опишем FeatureType для десериализации
                var appSerializer = new XmlSerializer(typeof(FeatureTypeType), xOver);

                // Only the first FeatureTypeList is read. If none is present, First throws
                // InvalidOperationException, which goes through the logging catch.
                foreach (XElement featureTypeNode in xml.Descendants(XmlHelper.NamespaceByVersion(_version) + "FeatureTypeList").First().Descendants(XmlHelper.NamespaceByVersion(_version) + "FeatureType"))
                {
                    WfsLayer wfsLayer = new WfsLayer(_version);
                    using (XmlReader reader = featureTypeNode.CreateReader())
                    {
                        wfsLayer.Feature = (FeatureTypeType)appSerializer.Deserialize(reader);
                    }
                    // A layer built here has Feature set but no fields yet; DescribeFeatureType
                    // must run before GetFeature can build its columns.
                    wfsLayer.IsFeatureReady = true;
                    features.Add(wfsLayer.Feature.Name, wfsLayer);
                }
                return features;
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Ошибка при обработке ответа от геосервера (" + ex.Message + ").");
                Trace.TraceInformation($"Request: {url}");
                Trace.TraceInformation($"Responce: {response}");
                throw;
            }
        }

        /// <summary>
        /// DescribeFeatureType - Схема объкта
        /// </summary>
        public void DescribeFeatureType(WfsLayer layer)
        {
            if (layer == null)
            {
                throw new ArgumentNullException(nameof(layer));
            }

            //Запрос и ответ
            StringBuilder uri = new StringBuilder();
            uri.AppendFormat(URL_TEMPLATE, _url, VersionToString(_version), "DescribeFeatureType");
            // The parameter name depends on the enum order: any version below 2.0.0 uses typeName,
            // and 2.0.0 uses typeNames.
            uri.AppendFormat("&{0}={1}", _version < WfsVersion.WFS_2_0_0 ? "typeName" : "typeNames", layer.Feature.Name);
            // Parsing happens outside the try, so malformed XML throws without the request and
            // response being logged.
            XDocument xml = XDocument.Parse(GetResponse(uri.ToString()));

            try
            {
                //Полуим названия полей и их типы
                layer.LoadFields(xml);
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Ошибка при обработке ответа от геосервера (" + ex.Message + ").");
                Trace.TraceInformation($"Request: {uri}");
                Trace.TraceInformation($"Responce: " + xml.ToString(SaveOptions.DisableFormatting));
                throw;
            }
        }

        /// <summary>
        /// GetFeature - Возвращает пространственные объекты запрошенного класса из базы данных.
        /// </summary>
        public DataTable GetFeature(WfsLayer layer,
            uint? maxFeatures = null,
            string featureID = null,
            string[] propertyName = null,
            double[] bbox = null,
            string sortBy = null,
            string cqlFilter = null)
        {
            if (layer == null)
            {
                throw new ArgumentNullException(nameof(layer));
            }

            // The column list defaults to every known field of the layer. The sequence is
            // deferred, so it reflects NestedFields at the moment LoadData enumerates it.
            IEnumerable<string> requestedFieldNames = layer.NestedFields.Keys.AsEnumerable();
            if (propertyName != null)
            {
                // propertyName only narrows the local columns and is not sent to the server.
                // Intersect keeps the caller's order, drops names the layer lacks, and removes
                // duplicates.
                requestedFieldNames = propertyName.Intersect(requestedFieldNames);
            }

            //Запрос и ответ
            StringBuilder uri = new StringBuilder();
            uri.AppendFormat(URL_TEMPLATE, _url, VersionToString(_version), "GetFeature");
            uri.AppendFormat("&typeName={0}", layer.Feature.Name);
            if (maxFeatures.HasValue)
            {
                //Тэг ограничения количества объекто отличается в разных версиях WFS
                uri.AppendFormat("&{0}={1}", (_version == WfsVersion.WFS_2_0_0) ? "count" : "maxFeatures", maxFeatures.Value);
            }
            if (!string.IsNullOrEmpty(featureID))
            {
                uri.AppendFormat("&featureID={0}", featureID);
            }
            // srsName is sent only when the layer's EPSG code is positive and resolves to a
            // geographical coordinate system. Projected layers leave the server's default in
            // place.
            if (layer.EpsgCode > 0)
            {
                var epsg = CoordinateSystem.FromCode(layer.EpsgCode);
                if (epsg.Type == CoordinateSystemType.Geographical)
                {
                    uri.AppendFormat("&srsName=EPSG:{0}", layer.EpsgCode);
                }
            }
            if (bbox != null)
            {
                // The box must hold exactly four numbers, which are written in the given order
                // using GmlConverter.FloatFormat.
                if (bbox.Length != 4)
                {
                    throw new ArgumentException(nameof(bbox));
                }
                uri.AppendFormat("&bbox={0},{1},{2},{3}", bbox[0].ToString(GmlConverter.FloatFormat), bbox[1].ToString(GmlConverter.FloatFormat), bbox[2].ToString(GmlConverter.FloatFormat), bbox[3].ToString(GmlConverter.FloatFormat));
            }
            if (!string.IsNullOrEmpty(sortBy))
            {
                uri.AppendFormat("&sortBy={0}", sortBy);
            }
            if (!string.IsNullOrEmpty(cqlFilter))
            {
                // cql_filter is a vendor parameter outside the WFS standard and is appended
                // URL-encoded.
                uri.AppendFormat("&cql_filter={0}", Uri.EscapeDataString(cqlFilter));
            }
            // This parse also sits outside the try, so only failures inside LoadData get the
            // request and response traced.
            var xml = XDocument.Parse(GetResponse(uri.ToString()));

            try
            {
                return layer.LoadData(xml, requestedFieldNames);
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Ошибка при обработке ответа от геосервера (" + ex.Message + ").");
                Trace.TraceInformation($"Request: {uri}");
                Trace.TraceInformation($"Responce: " + xml.ToString(SaveOptions.DisableFormatting));
                throw;
            }
        }
    }
}
