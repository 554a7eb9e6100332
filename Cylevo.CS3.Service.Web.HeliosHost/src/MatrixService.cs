/*
 * Exposes the matrix store as a JSON REST contract. One GET returns the values of all of a task's
 * matrices at a given longitude and latitude; another returns the names of the matrices saved for
 * a task. Each call creates a fresh MatrixManager with its default directory and wraps the result
 * in a response object.
 */
using Cylevo.CS3.Configurations;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Cylevo.CS3.Service.Web.HeliosHost
{
    public class MatrixInfos
    {
        public string[] MatrixNames { get; set; }
    }

    [ServiceContract(Namespace = "http://provider.example/")]
    public interface IMatrixContract
    {
        /// <summary>
        /// UriTemplate binds {id} to the task id and the query parameters to longitude and
        /// latitude.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, Method = "GET", UriTemplate = "tasks/{id}/matrix/cell?longitude={longitude}&latitude={latitude}")]
        [Description("Получение значений матриц для заданных координат")]
        CellValues GetCellValues(string id, double longitude, double latitude);

        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, Method = "GET", UriTemplate = "tasks/{id}")]
        [Description("Получение информации о существующих матрицах для задачи")]
        MatrixInfos GetMatrixDescriptions(string id);
    }

    public class MatrixService: IMatrixContract
    {
        public CellValues GetCellValues(string id, double longitude, double latitude)
        {
            // A new manager for each request uses the directory chosen in its constructor, never a
            // reassigned one.
            var matrixManager = new MatrixManager();
            var cellValues = new CellValues();
            try
            {
                cellValues.Values = matrixManager.GetValues(id, longitude, latitude).ToArray();
            }
            catch (Exception e)
            {
                // Only the message is traced. The bare throw passes the original exception on
                // unchanged, with its stack.
                Trace.TraceError(e.Message);
                throw;
            }
            return cellValues;
        }

        public MatrixInfos GetMatrixDescriptions(string id)
        {
            var matrixManager = new MatrixManager();
            var matrixInfos = new MatrixInfos();
            try
            {
                // An unknown task has no description file, so this yields an empty array rather
                // than an error.
                matrixInfos.MatrixNames = matrixManager.GetMatrixDescriptions(id).Select(description => description.Name).ToArray();
            }
            catch (Exception e)
            {
                Trace.TraceError(e.Message);
                throw;
            }
            return matrixInfos;
        }
    }
}
