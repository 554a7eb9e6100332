/*
 * Declares the WCF web service contract. One POST operation runs a task and returns it as JSON,
 * one answers CORS preflight requests, and one lists substance names for a task type name.
 */
using Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks;
using System.ComponentModel;
using System.ServiceModel;
using System.ServiceModel.Web;
using WCFExtrasPlus.Wsdl.Documentation;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model
{
    [ServiceContract(Namespace = "http://cylevo.ru/")]
    [XmlCommentsAttribute]
    public interface ITaskOperationsContract
    {
        /// <summary>
        /// Синхронное выполнение задачи
        /// </summary>
        /// <remarks> Для REST service </remarks>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.Bare, Method = "POST")]
        [Description("Синхронное выполнение задачи")]
		Task Execute(Task task);

        /// <summary>
        /// Для реализации CORS
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "OPTIONS", UriTemplate = "*")]
        [Description("Для реализации CORS")]
        void GetOptions();

        /// <summary>
        /// Получение списка веществ для указанной задачи (Например, AhovRdTask)
        /// </summary>
        [OperationContract()]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.Bare, Method = "GET")]
        [Description("Получение списка веществ для указанной задачи (Например, AhovRdTask)")]
        string[] GetSubstances(string taskType);
    }
}
