/*
 * Lets a WCF web endpoint read request bodies and write reply bodies with Newtonsoft.Json,
 * choosing a formatter for each operation. The custom JsonDispatchFormatter handles requests only
 * for non-GET operations with exactly one parameter, and handles replies for every operation with
 * a non-void result; all other cases keep the WebHttpBehavior formatters. Each formatter builds
 * its serializer settings once, from the operation's known types. On the way in, WCF's XML view of
 * the JSON body is turned back into JSON text for Newtonsoft. On the way out, Newtonsoft's text is
 * wrapped back into that XML view so the web encoder writes it as JSON.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Cylevo.CS3.Service.Json
{
    /// <summary>
    /// Поведение REST-точки подключения, в котором тела запросов и ответов JSON читает и пишет
    /// Newtonsoft.Json (атрибуты JsonProperty/JsonConverter, в т.ч. геометрия WKT как GeoJSON).
    /// Параметр или результат типа object передается с именем типа ("$type"); допускаются только
    /// известные типы контракта (ServiceKnownType).
    /// </summary>
    public class GeoJsonBehavior : WebHttpBehavior
    {
        /// <summary>
        /// Picks the request formatter. For example, a [WebInvoke(Method = "POST")] operation
        /// taking one parameter gets JsonDispatchFormatter, while an operation with two parameters,
        /// or any GET operation, gets the base formatter.
        /// </summary>
        protected override IDispatchMessageFormatter GetRequestDispatchFormatter(OperationDescription operation, ServiceEndpoint endpoint)
        {
            // A missing SyncMethod gives zero parameters and so falls to the base formatter. As a
            // result, the custom formatter only ever sees one-parameter methods, which
            // DeserializeRequest relies on when it indexes parameter 0.
            var parameters = operation.SyncMethod?.GetParameters() ?? new ParameterInfo[0];
            var webGet = operation.Behaviors.Find<WebGetAttribute>();
            // The method comparison ignores case, so Method = "get" also counts as GET.
            if (webGet != null || parameters.Length != 1 || string.Equals(operation.Behaviors.Find<WebInvokeAttribute>()?.Method, "GET", StringComparison.OrdinalIgnoreCase))
            {
                return base.GetRequestDispatchFormatter(operation, endpoint);
            }
            return new JsonDispatchFormatter(operation);
        }

        /// <summary>
        /// Unlike the request side, GET operations are not excluded here. Any operation with a
        /// non-void result has its reply written by Newtonsoft.
        /// </summary>
        protected override IDispatchMessageFormatter GetReplyDispatchFormatter(OperationDescription operation, ServiceEndpoint endpoint)
        {
            if (operation.SyncMethod == null || operation.SyncMethod.ReturnType == typeof(void))
            {
                return base.GetReplyDispatchFormatter(operation, endpoint);
            }
            return new JsonDispatchFormatter(operation);
        }

        /// <summary>
        /// Чтение параметра из тела запроса и запись результата в тело ответа через Newtonsoft.Json.
        /// </summary>
        private class JsonDispatchFormatter : IDispatchMessageFormatter
        {
            private readonly OperationDescription _operation;
            /// <summary>
            /// Built once per formatter, and each formatter belongs to a single operation, so the
            /// binder's known-type set is fixed to that operation.
            /// </summary>
            private readonly JsonSerializerSettings _settings;

            public JsonDispatchFormatter(OperationDescription operation)
            {
                _operation = operation;
                // With TypeNameHandling.Auto, "$type" is written or read only where the runtime
                // type differs from the declared type, such as a parameter or result declared as
                // object. Every such name goes through the binder.
                _settings = new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.Auto,
                    SerializationBinder = new KnownTypesBinder(GetKnownTypes(operation))
                };
            }

            public void DeserializeRequest(Message message, object[] parameters)
            {
                // The declared type of the single parameter is the target type for
                // deserialization.
                var parameterType = _operation.SyncMethod.GetParameters()[0].ParameterType;
                try
                {
                    parameters[0] = JsonConvert.DeserializeObject(ReadBody(message), parameterType, _settings);
                }
                catch (Exception e)
                {
                    // Нераспознанное тело передается операции как null: она сама сообщает об ошибке.
                    Trace.TraceError($"Не удалось прочитать параметр операции '{_operation.Name}': {e.Message}");
                    parameters[0] = null;
                }
            }

            /// <summary>
            /// The parameters argument is not used here; only the result goes into the body.
            /// </summary>
            public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
            {
                // Текст JSON передается кодировщику WCF в его XML-представлении JSON.
                var json = JsonConvert.SerializeObject(result, _operation.SyncMethod.ReturnType, _settings);
                // The JSON reader exposes the text as WCF's XML infoset for JSON. Max quotas stop
                // the default reader limits (string length, depth) from rejecting large results.
                var body = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(json), XmlDictionaryReaderQuotas.Max);
                var reply = Message.CreateMessage(messageVersion, null, body);
                // This property makes the web encoder write the body as JSON instead of XML.
                reply.Properties.Add(WebBodyFormatMessageProperty.Name, new WebBodyFormatMessageProperty(WebContentFormat.Json));
                var httpResponse = new HttpResponseMessageProperty();
                httpResponse.Headers[HttpResponseHeader.ContentType] = "application/json; charset=utf-8";
                reply.Properties.Add(HttpResponseMessageProperty.Name, httpResponse);
                return reply;
            }

            /// <summary>
            /// Текст JSON тела запроса (WCF передает JSON в его XML-представлении).
            /// </summary>
            private static string ReadBody(Message message)
            {
                // An empty message has no body to read, so no body reader is opened for it.
                if (message.IsEmpty)
                {
                    return "";
                }

                using (var reader = message.GetReaderAtBodyContents())
                using (var stream = new MemoryStream())
                {
                    // The writer is disposed before stream.ToArray() so that all of its output has
                    // been flushed into the stream.
                    using (var writer = JsonReaderWriterFactory.CreateJsonWriter(stream, Encoding.UTF8, false))
                    {
                        // Copies the XML infoset node by node through the JSON writer, which turns
                        // it back into JSON text.
                        writer.WriteNode(reader, false);
                    }
                    return Encoding.UTF8.GetString(stream.ToArray());
                }
            }

            /// <summary>
            /// Известные типы операции: указанные атрибутами ServiceKnownType контракта и типы
            /// параметра и результата.
            /// </summary>
            private static HashSet<Type> GetKnownTypes(OperationDescription operation)
            {
                // Starts from the known types already attached to the operation description.
                var types = new HashSet<Type>(operation.KnownTypes);
                var contractType = operation.DeclaringContract.ContractType;
                // ServiceKnownType attributes are collected from both the contract interface and
                // the operation method.
                foreach (var attribute in contractType.GetCustomAttributes<ServiceKnownTypeAttribute>()
                    .Concat(operation.SyncMethod.GetCustomAttributes<ServiceKnownTypeAttribute>()))
                {
                    if (attribute.Type != null)
                    {
                        types.Add(attribute.Type);
                    }
                    else if (attribute.MethodName != null)
                    {
                        // In the MethodName form, a static method is looked up on DeclaringType,
                        // or on the contract if that is unset. It is invoked with the operation's
                        // method as its argument, and its result is treated as a sequence of
                        // types.
                        var method = (attribute.DeclaringType ?? contractType).GetMethod(attribute.MethodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                        types.UnionWith((IEnumerable<Type>)method.Invoke(null, new object[] { operation.SyncMethod }));
                    }
                }
                // Adding the parameter and return types lets a "$type" that names the declared
                // type itself pass the binder.
                types.UnionWith(operation.SyncMethod.GetParameters().Select(parameter => parameter.ParameterType));
                types.Add(operation.SyncMethod.ReturnType);
                return types;
            }
        }

        /// <summary>
        /// Разрешает в "$type" только известные типы операции.
        /// </summary>
        private class KnownTypesBinder : DefaultSerializationBinder
        {
            private readonly HashSet<Type> _knownTypes;

            public KnownTypesBinder(HashSet<Type> knownTypes)
            {
                _knownTypes = knownTypes;
            }

            /// <summary>
            /// Resolves the name in the default way, then checks it against the set. A failure here
            /// during request reading is caught in DeserializeRequest, so the operation receives
            /// null.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                var type = base.BindToType(assemblyName, typeName);
                // The match is exact: a subclass of a known type is rejected unless it is listed
                // itself.
                if (!_knownTypes.Contains(type))
                {
                    throw new JsonSerializationException($"Тип '{typeName}' не входит в известные типы операции.");
                }
                return type;
            }
        }
    }
}
