#region using

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Web;
using Newtonsoft.Json;

#endregion

namespace Cylevo.CS3.Service.Web.TaskHost
{
    /// <summary>
    /// Интерфейс взаимодействия с сервисом выполнения задач
    /// </summary>
    [ServiceContract]
    [ServiceKnownType("GetKnownTypes", typeof(Helper))]
    public interface ITaskService
    {
        /// <summary>
        /// Отмена выполнения задачи
        /// </summary>
        /// <param name="taskId">Идентификатор задачи, выполнение которой надо прервать</param>
        /// <returns>Признак того, что все получилось</returns>
        [OperationContract]
        [WebInvoke(
            ResponseFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.Bare,
            Method = "GET")]
        [Description("Отмена выполнения задачи")]
        bool CancelTask(string taskId);

        /// <summary>
        /// Синхронное выполнение задачи
        /// </summary>
        /// <param name="task">Задача, которую надо выполнить</param>
        /// <returns>Результат выполнения задачи</returns>
        [OperationContract]
        [WebInvoke(
            ResponseFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.Bare,
            RequestFormat = WebMessageFormat.Json,
            Method = "POST")]
        [Description("Синхронное выполнение задачи")]
        object Execute(object task);

        /// <summary>
        /// Асинхронное выполнение задачи
        /// </summary>
        /// <param name="task">Задача, которую надо выполнить</param>
        /// <returns>Идентификатор запущенной задачи</returns>
        [OperationContract]
        [WebInvoke(
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.Bare,
            Method = "POST")]
        [Description("Асинхронное выполнение задачи")]
        string ExecuteAsynchronous(object task);

        /// <summary>
        /// Получение записей журнала выполнения указанной задачи
        /// </summary>
        /// <param name="taskId">Идентификатор задачи, лог выполнения которой нужно получить</param>
        /// <param name="startTime">Время начала выборки записей журнала</param>
        /// <param name="endTime">Время окончания выборки записей журнала</param>
        /// <param name="logLevel">Максимальный возвращаемый уровень записи журнала</param>
        /// <returns>Записи журнала, ограниченные параметрами startTime и endTime, отсортированные в порядке записи</returns>
        [OperationContract]
        [WebInvoke(
            ResponseFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.Bare,
            Method = "GET")]
        [Description("Получение записей журнала выполнения указанной задачи")]
        List<string> GetTaskLog(string taskId, DateTime startTime, DateTime endTime, TraceLevel logLevel = TraceLevel.Verbose);

        /// <summary>
        /// Получение записей журнала выполнения указанной задачи
        /// </summary>
        /// <param name="startTime">Время начала выборки записей журнала</param>
        /// <param name="endTime">Время окончания выборки записей журнала</param>
        /// <param name="logLevel">Максимальный возвращаемый уровень записи журнала</param>
        /// <returns>Записи журнала, ограниченные параметрами startTime и endTime, отсортированные в порядке записи</returns>
        [OperationContract]
        [WebInvoke(
            ResponseFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.Bare,
            Method = "GET")]
        [Description("Получение записей журнала выполнения указанной задачи")]
        List<TraceRecord> GetLog(DateTime startTime, DateTime endTime, string logLevel);

        /// <summary>
        /// Прогресс выполнения задачи по ее идентификатору
        /// </summary>
        /// <param name="taskId">Идентификатор задачи, прогресс которой нужно получить</param>
        /// <returns>Прогресс выполнения задачи</returns>
        [OperationContract]
        [WebInvoke(
            ResponseFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.Bare,
            Method = "GET")]
        [Description("Прогресс выполнения задачи по ее идентификатору")]
        TaskStatus GetStatus(string taskId);

        /// <summary>
        /// Получение задачи по ее идентификатору
        /// </summary>
        /// <param name="taskId">Идентификатор задачи, которую нужно получить</param>
        /// <returns>Объект запрошенной задачи</returns>
        [OperationContract]
        [WebInvoke(
            ResponseFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.Bare,
            Method = "GET")]
        [Description("Получение задачи по ее идентификатору")]
        object GetTask(string taskId);

        /// <summary>
        /// Для реализации CORS
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "OPTIONS", UriTemplate = "*")]
        [Description("Для реализации CORS")]
        void GetOptions();

        /// <summary>
        /// Получение нового экземпляра задачи указанного типа без параметров
        /// </summary>
        /// <param name="taskType">Имя типа задачи</param>
        /// <returns>Стандартный экземпляр указанной задачи</returns>
        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.Bare,
            UriTemplate = "/DefaultTask?type={taskType}")]
        [Description("Получение нового экземпляра задачи по ее типу")]
        object GetDefaultTask(string taskType);
        /// <summary>
        /// Получение конфигурации сервиса
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.Bare,
            Method = "GET")]
        [Description("Получение конфигурации сервиса")]
        ServiceConfig GetConfig();
    }

}
