/*
 * Adds a settings page to a JSON web endpoint. A configuration element supplies two file paths.
 * The behavior installs an extra dispatch operation and a selector that sends GET requests for the
 * endpoint address plus "/help" to that operation. The selector, invoker and formatter are tied
 * together by the name "ConfigView": the selector returns it, the operation is registered under
 * it, and the formatter passes the invoker's finished message straight back. The settings file and
 * stylesheet are read only when the reply body is written.
 */
using System;
using System.Configuration;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml;
using System.Xml.Xsl;

namespace Cylevo.CS3.Service.Web.TaskHost
{
    /// <summary>
    /// Configuration element whose cfgFile and xsltFile attributes become the settings file and
    /// stylesheet paths; each behavior it creates gets the values current at that moment.
    /// </summary>
    public class ConfigViewBehaviorExtension : BehaviorExtensionElement
    {
        const string CONFIG_PROPERTY_NAME = "cfgFile";
        const string XSLT_PROPERTY_NAME = "xsltFile";
        [ConfigurationProperty(CONFIG_PROPERTY_NAME, DefaultValue = "Cylevo.CS3.Config")]
        public string ConfigFile
        {
            get { return (string) base[CONFIG_PROPERTY_NAME]; }
            set { base[CONFIG_PROPERTY_NAME] = value; }
        }

        [ConfigurationProperty(XSLT_PROPERTY_NAME, DefaultValue = "Cylevo.CS3.Configuration.xslt")]
        public string XsltFile
        {
            get { return (string) base[XSLT_PROPERTY_NAME]; }
            set { base[XSLT_PROPERTY_NAME] = value; }
        }

        public override Type BehaviorType
        {
            get { return typeof(Json.GeoJsonBehavior); }
        }

        protected override object CreateBehavior()
        {
            return new ConfigViewBehavior(ConfigFile, XsltFile);
        }
    }
    
    /// <summary>
    /// Поведение точки подключения службы задач: JSON (GeoJsonBehavior) и страница настроек
    /// (GET .../help) - файл настроек, преобразованный XSLT в HTML.
    /// </summary>
    public class ConfigViewBehavior : Json.GeoJsonBehavior
    {
        const string OPERATION_NAME = "ConfigView";
        const string PAGE_NAME = "help";

        readonly string _configFile;
        readonly string _xsltFile;

        public ConfigViewBehavior(string configFile, string xsltFile)
        {
            _configFile = configFile;
            _xsltFile = xsltFile;
        }

        public override void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            // Base setup runs first, and the help operation is then added to the same
            // DispatchRuntime so the name the selector returns resolves to a registered operation.
            // The null action and reply action leave the operation reachable only by name through
            // the selector.
            base.ApplyDispatchBehavior(endpoint, endpointDispatcher);
            var operation = new DispatchOperation(endpointDispatcher.DispatchRuntime, OPERATION_NAME, null, null)
            {
                Invoker = new ConfigViewInvoker(endpoint, _configFile, _xsltFile),
                Formatter = new ConfigViewFormatter()
            };
            endpointDispatcher.DispatchRuntime.Operations.Add(operation);
        }

        /// <summary>
        /// Replaces the base selector so the help path is checked before the contract's URI
        /// templates.
        /// </summary>
        protected override WebHttpDispatchOperationSelector GetOperationSelector(ServiceEndpoint endpoint)
        {
            return new ConfigViewOperationSelector(endpoint);
        }

        /// <summary>
        /// Запрос GET .../help направляется на страницу настроек, остальные - по шаблонам URI контракта.
        /// </summary>
        class ConfigViewOperationSelector : WebHttpDispatchOperationSelector
        {
            readonly Uri _pageUri;

            public ConfigViewOperationSelector(ServiceEndpoint endpoint) : base(endpoint)
            {
                // The page path is the endpoint address with trailing slashes removed plus
                // "/help": an endpoint at /tasks/ gives /tasks/help.
                _pageUri = new Uri(endpoint.Address.Uri.AbsoluteUri.TrimEnd('/') + "/" + PAGE_NAME);
            }

            protected override string SelectOperation(ref Message message, out bool uriMatched)
            {
                // A match needs an HTTP request property, the GET method and a To header. The path
                // is trimmed of trailing slashes and compared ignoring case, so /tasks/help/ and
                // /TASKS/Help both match, and the query string is ignored because only
                // AbsolutePath is compared. Any other request, including a POST to the same path,
                // goes to the base selector.
                if (message.Properties.TryGetValue(HttpRequestMessageProperty.Name, out var property)
                    && ((HttpRequestMessageProperty)property).Method == "GET"
                    && message.Headers.To != null
                    && string.Equals(message.Headers.To.AbsolutePath.TrimEnd('/'), _pageUri.AbsolutePath, StringComparison.OrdinalIgnoreCase))
                {
                    uriMatched = true;
                    return OPERATION_NAME;
                }
                return base.SelectOperation(ref message, out uriMatched);
            }
        }

        /// <summary>
        /// Выполнение операции страницы настроек: сообщение с HTML.
        /// </summary>
        class ConfigViewInvoker : IOperationInvoker
        {
            readonly ServiceEndpoint _endpoint;
            readonly string _configFile;
            readonly string _xsltFile;

            public ConfigViewInvoker(ServiceEndpoint endpoint, string configFile, string xsltFile)
            {
                _endpoint = endpoint;
                _configFile = configFile;
                _xsltFile = xsltFile;
            }

            public bool IsSynchronous => true;

            public object[] AllocateInputs() => new object[0];

            /// <summary>
            /// The service instance and inputs are unused; each call builds a new HelpPageMessage,
            /// so the files are read again for every request.
            /// </summary>
            public object Invoke(object instance, object[] inputs, out object[] outputs)
            {
                outputs = new object[0];
                return new HelpPageMessage(_endpoint, _configFile, _xsltFile);
            }

            /// <summary>
            /// With IsSynchronous true the dispatcher calls Invoke, and the asynchronous pair is
            /// not supported.
            /// </summary>
            public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state) => throw new NotSupportedException();

            public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result) => throw new NotSupportedException();
        }

        /// <summary>
        /// Ответ операции - уже готовое сообщение; тело запроса не читается.
        /// </summary>
        class ConfigViewFormatter : IDispatchMessageFormatter
        {
            /// <summary>
            /// Nothing is read because the operation declares no parameters.
            /// </summary>
            public void DeserializeRequest(Message message, object[] parameters)
            {
            }

            /// <summary>
            /// The invoker's result is cast to Message and returned as is; the requested message
            /// version is not applied, and the reply keeps its own.
            /// </summary>
            public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result) => (Message)result;
        }
    }

    /// <summary>
    /// Reply message whose body comes from an XSLT transform; MessageVersion.None means no envelope
    /// or addressing headers, so the body is the raw HTTP response.
    /// </summary>
    class HelpPageMessage : Message
    {
        MessageHeaders headers;
        MessageProperties properties;
        ServiceEndpoint endpoint;
        string configFile;
        string xsltFile;

        public HelpPageMessage(ServiceEndpoint endpoint, string configFile, string xsltFile)
        {
            this.headers = new MessageHeaders(MessageVersion.None);
            this.properties = InitializeMessageProperties();
            this.endpoint = endpoint;
            this.configFile = configFile;
            this.xsltFile = xsltFile;
        }


        public override MessageHeaders Headers { get { return this.headers; } }

        public override MessageProperties Properties { get { return this.properties; } }
        public override MessageVersion Version { get { return MessageVersion.None; } }

        /// <summary>
        /// The stylesheet is compiled and the settings file is transformed directly into the
        /// message writer each time the body is written. A missing or malformed file therefore
        /// fails while the reply is written, not in Invoke.
        /// </summary>
        protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
        {
            var xslCompiledTransform = new XslCompiledTransform();
            using (XmlReader stylesheet = XmlReader.Create(xsltFile))
                xslCompiledTransform.Load(stylesheet);

            var tw = new StringWriter();
            using (XmlReader config = XmlReader.Create(configFile))
                xslCompiledTransform.Transform(config, null, writer);

        }

        /// <summary>
        /// Fixes status 200 and Content-Type text/html, which the HTTP transport applies to the
        /// outgoing response.
        /// </summary>
        MessageProperties InitializeMessageProperties()
        {
            var properties = new MessageProperties();
            var responseProperty = new HttpResponseMessageProperty() { StatusCode = System.Net.HttpStatusCode.OK };
            responseProperty.Headers[System.Net.HttpResponseHeader.ContentType] = "text/html";
            properties.Add(HttpResponseMessageProperty.Name, responseProperty);
            return properties;
        }
    }
}
