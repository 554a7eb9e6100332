/*
 * Builds a prediction report from one task object. The constructor stores the task and then calls
 * a chain of overridable getters for input data, result, weather, map image, location, operations,
 * localities and objects of interest. Each non-null answer goes to the matching setter of the base
 * report. The input data and result getters read properties named InputData and Result from the
 * task's runtime type by reflection. The other getters return nothing until a derived report
 * overrides them. SaveTask writes the stored task to an XML file with a data contract serializer.
 */
using System.IO;
using System.Runtime.Serialization;
using Cylevo.CS3.Configurations.Reports;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.Operations;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Provider.Wms;


namespace Cylevo.CS3.Report.Common
{
    /// <summary>
    /// Отчет, который описывает моделирование
    /// </summary>

    public class PredictionReport<TTask, TInputData, TResult> : PredictionReportBase
    {
        #region Public Properties

        /// <summary>
        /// Задача
        /// </summary>
        public TTask? Task { get; }
        /// <summary>
        /// Входные данные
        /// </summary>
        public TInputData? InputData { get; }
        /// <summary>
        /// Результат
        /// </summary>
        public TResult? Result { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="task">Задача</param>
        public PredictionReport(TTask? task)
        {
            // Task is assigned before the getters run, but those overrides are called inside this
            // base constructor, before any derived constructor body, so they cannot rely on state
            // set there.
            Task = task;

            InputData = GetInputData(task);
            Result = GetResult(task);
            Weather = GetWeather(task);
            MapImage = GetMapImage(task);

            // A null location skips SetLocation and leaves Location null; an out-of-range point
            // only logs warnings in the base.
            var location = GetLocation(task);
            if (location.HasValue)
            {
                SetLocation(location.Value);
            }

            var operations = GetOperations(task);
            if (operations is not null)
            {
                SetOperations(operations);
            }

            // Null lists leave the base arrays and their district groups null, so the matching
            // totals show "-".
            var populatedLocalities = GetPopulatedLocalities(task);
            if (populatedLocalities != null)
            {
                SetPopulatedLocalities(populatedLocalities);
            }
            var objectsOfInterest = GetObjectsOfInterest(task);
            if (objectsOfInterest != null)
            {
                SetObjectsOfInterest(objectsOfInterest);
            }
        }

        #endregion

        protected virtual TInputData? GetInputData(TTask? task)
        {
            // Reads the property named InputData from the task's runtime type; a type without it
            // yields null, a null task throws, and a value of another type fails the cast.
            return (TInputData?)task!.GetType().GetProperty("InputData")?.GetValue(task);
        }

        protected virtual TResult? GetResult(TTask? task)
        {
            return (TResult?)task!.GetType().GetProperty("Result")?.GetValue(task);
        }
        /// <summary>
        /// Получить погоду
        /// </summary>
        protected virtual Weather? GetWeather(TTask? task)
        {
            // Defaults like this one return null, which makes the constructor skip the matching
            // setter; derived reports override them to fill the report.
            return default;
        }

        /// <summary>
        /// Получить координаты эпицентра
        /// </summary>
        protected virtual PointD? GetLocation(TTask? task)
        {
            return default;
        }
        /// <summary>
        /// Получить снимок карты.
        /// </summary>
        protected virtual object? GetMapImage(TTask? task)
        {
            return default;
        }
        /// <summary>
        /// Получить операции
        /// </summary>
        protected virtual Operation[]? GetOperations(TTask? task)
        {
            return default;
        }
        /// <summary>
        /// Получить населенные пункты
        /// </summary>
        protected virtual PopulatedLocalityInfo[]? GetPopulatedLocalities(TTask? task)
        {
            return default;
        }
        /// <summary>
        /// Получить объекты, представляющие интерес
        /// </summary>
        protected virtual ObjectOfInterestInfo[]? GetObjectsOfInterest(TTask? task)
        {
            return default;
        }

        /// <summary>
        /// Сохранить задачу на диске.
        /// </summary>
        /// <param name="fileName">Имя файла, если не указано, задача сохраняется в файле текущей директории.</param>
        public void SaveTask(string? fileName = null)
        {
            if (fileName is null)
            {
                // Without a name the file is the task's runtime type name plus .xml, relative to
                // the current directory, so a task of type FireTask gives FireTask.xml.
                fileName = Task!.GetType().Name + ".xml";
            }

            // File.Create overwrites an existing file, and the serializer is built for the runtime
            // type so derived task types are written with their own members.
            using (var file = File.Create(fileName))
            {
                var serializer = new DataContractSerializer(Task!.GetType());
                serializer.WriteObject(file, Task);
            }
        }
    }
}
