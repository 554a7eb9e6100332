/*
 * Stores forecast matrices on disk for each task and reads cell values back from them. Each task
 * has a description file in MatrixDirectory, named after the task id with the .mdf extension, that
 * holds an XML list of MatrixDescription records, and each record points to a grid file saved
 * beside it. SaveMatrix writes the grid file and rewrites the task's list. GetValues and
 * GetMatrixDescriptions read that list back. RemoveMatrices and RemoveOldMatrices delete grid
 * files and prune or delete description files. Every per-task method resolves its description file
 * through GetDescriptionFile first, so a task id that would lead outside MatrixDirectory is
 * rejected before any file is read or written.
 */
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Cylevo.CS3.Service.Web.HeliosHost
{
    /// <summary>
    /// One saved matrix as recorded in a task's description file. XmlSerializer writes and reads
    /// its public settable properties, so renaming them changes the stored XML format.
    /// </summary>
    public class MatrixDescription
    {
        public IGrid Load()
        {
            return null;
        }

        /// <summary>
        /// Код координатной системы проекции матрицы
        /// </summary>
        public int CoordinateSysytem { get; set; }
        /// <summary>
        /// Максимальное время актуальности матрицы
        /// </summary>
        public DateTime ExpiredTime { get; set; }
        /// <summary>
        /// Название матрицы
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Путь к файлу с матрицей
        /// </summary>
        public string Path { get; set; }
        /// <summary>
        /// ID задачи
        /// </summary>
        public string TaskId { get; set; }
        /// <summary>
        /// Единицы измерения
        /// </summary>
        public string Units { get; set; }
    }

    /// <summary>
    /// One result row of GetValues. Value stays null when the point falls outside that matrix.
    /// </summary>
    public class CellValue
    {
        /// <summary>
        /// Название матрицы
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Единицы измерения
        /// </summary>
        public string Units { get; set; }
        /// <summary>
        /// Значение в ячейке
        /// </summary>
        public double? Value { get; set; }
    }

    public class CellValues
    {
        /// <summary>
        /// Starts as an empty array rather than null, so a response built without calling GetValues
        /// still carries a list.
        /// </summary>
        public CellValue[] Values { get; set; } = new CellValue[0];
    }

    /// <summary>
    /// Holds no state besides MatrixDirectory, so separate instances that use the same directory
    /// see the same files.
    /// </summary>
    public class MatrixManager
    {
        public MatrixManager()
        {
            // On Unix a fixed shared directory is used, and elsewhere a matrices folder under the
            // temporary path. Callers can still reassign MatrixDirectory after construction.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                MatrixDirectory = "/usr/share/cylevo/prognoz/matrices";
            }
            else
            {
                MatrixDirectory = Path.Combine(Path.GetTempPath(), "matrices");
            }
        }

        string GenerateMatrixFileName(MatrixDescription description)
        {
            using (var md5 = MD5.Create())
            {
                // The MD5 hash of TaskId, a hyphen and Name gives exactly the 16 bytes a Guid
                // needs. The same task and exact name therefore always produce the same file name,
                // and saving that matrix again overwrites its grid file. The text is encoded with
                // Encoding.Default, so the hash of non-ASCII names depends on the platform's
                // default encoding.
                var guid = new Guid(md5.ComputeHash(Encoding.Default.GetBytes(description.TaskId + "-" + description.Name)));
                return guid.ToString();
            }
        }

        private string GetDescriptionFile(string taskId)
        {
            var descriptionFile = Path.Combine(MatrixDirectory, taskId + ".mdf");
            // The base is normalized and always ends with exactly one separator. Without it, a
            // sibling folder such as matrices2 would pass a prefix test meant for matrices. An
            // empty MatrixDirectory is checked against the current directory.
            var baseDirectory = Path.GetFullPath(string.IsNullOrEmpty(MatrixDirectory) ? "." : MatrixDirectory)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // Both sides are full paths compared ordinally. For example, a task id of ../x
            // resolves outside the base and throws ArgumentException.
            if (!Path.GetFullPath(descriptionFile).StartsWith(baseDirectory, StringComparison.Ordinal))
            {
                throw new ArgumentException($"Недопустимый идентификатор задачи '{taskId}'.", nameof(taskId));
            }
            return descriptionFile;
        }

        /// <summary>
        /// Загрузить описания матриц для задачи из файла
        /// </summary>
        /// <param name="descriptionFile"></param>
        /// <returns></returns>
        List<MatrixDescription> LoadDescriptions(string descriptionFile)
        {
            // A task with no description file is treated as having no matrices, so callers get an
            // empty list instead of an error.
            if (!File.Exists(descriptionFile))
            {
                return new List<MatrixDescription>();
            }

            var xmlSerializer = new XmlSerializer(typeof(List<MatrixDescription>));
            using (var fs = new FileStream(descriptionFile, FileMode.Open, FileAccess.Read))
            {
                // The whole file is read as one list. A malformed file makes deserialization
                // throw, and the exception propagates out of whichever public method called this.
                return (List<MatrixDescription>)xmlSerializer.Deserialize(fs);
            }
        }

        /// <summary>
        /// Получить описания матриц для задачи из локального хранилища матриц
        /// </summary>
        /// <param name="taskId">ID задачи</param>
        /// <returns></returns>
        public List<MatrixDescription> GetMatrixDescriptions(string taskId)
        {
            var descriptionFile = GetDescriptionFile(taskId);
            return LoadDescriptions(descriptionFile);
        }

        /// <summary>
        /// Получить значения для матриц через файл описания по taskId и по координатам
        /// </summary>
        /// <param name="taskId">ID задачи</param>
        /// <param name="longitude">Долгота</param>
        /// <param name="latitude">Широта</param>
        /// <returns></returns>
        public List<CellValue> GetValues(string taskId, double longitude, double latitude)
        {
            System.Diagnostics.Trace.WriteLine($"Запрос на получение значений матриц для задачи id='{taskId}' по координатам {longitude};{latitude}.");

            var values = new List<CellValue>();
            var descriptionFile = GetDescriptionFile(taskId);
            var descriptions = LoadDescriptions(descriptionFile);
            // An empty list is only logged; the method still returns an empty result rather than
            // failing.
            if (descriptions.Count == 0)
            {
                System.Diagnostics.Trace.TraceInformation("Для указанной задачи нет матриц! Возможно они устарели или прогнозная задача не имеет матриц.");
            }
            foreach (var description in descriptions)
            {
                // A code of 0 means no coordinate system was recorded. Such a matrix is skipped
                // and gets no entry in the result.
                if (description.CoordinateSysytem == 0)
                {
                    System.Diagnostics.Trace.TraceWarning($"У сохраненной матрицы для задачи id='{taskId}' не задан код координатной системы!");
                    continue;
                }

                var value = new CellValue
                {
                    Name = description.Name,
                    Units = description.Units
                };
                var grid = Grid.Load(description.Path);
                var point = new PointD(longitude, latitude);
                // The input is taken as WGS 84 longitude and latitude (EPSG 4326), with longitude
                // as X, and is projected into the matrix's own coordinate system before the
                // lookup.
                point = GeoTransform.FromCodes(4326, description.CoordinateSysytem).Transform(point);
                try
                {
                    // A point outside the matrix leaves Value null. The entry is still added
                    // below, so the caller still sees that matrix's name and units.
                    value.Value = grid.GetNearest(point);
                }
                catch (Cylevo.InterMap.Geometry.Exceptions.PositionOutOfRangeException)
                {
                    System.Diagnostics.Trace.TraceWarning($"Заданные координаты выходят за пределы сохраненной матрицы. Задача id='{taskId}'");
                }
                values.Add(value);
            }
            return values;
        }

        /// <summary>
        /// Удалить все матрицы для задачи со старыми на сервере
        /// </summary>
        /// <param name="taskId">ID задачи</param>
        public void RemoveMatrices(string taskId)
        {
            var descriptionFile = GetDescriptionFile(taskId);
            var descriptions = LoadDescriptions(descriptionFile);
            // Grid files are deleted first and the description file last, while the list of paths
            // is still at hand. Grid files that are already missing are skipped.
            foreach (var description in descriptions)
            {
                if (File.Exists(description.Path))
                {
                    File.Delete(description.Path);
                }
            }
            if (File.Exists(descriptionFile))
            {
                File.Delete(descriptionFile);
            }
        }

        /// <summary>
        /// Удаление устаревших матриц на сервере
        /// </summary>
        /// <param name="beforeTime">Дата и время</param>
        public void RemoveOldMatrices(DateTime beforeTime)
        {
            // Covers the description files of all tasks. Directory.EnumerateFiles throws when the
            // directory is missing, which is why SaveMatrix creates it before calling this.
            var descriptionFiles = Directory.EnumerateFiles(MatrixDirectory, "*.mdf");
            foreach (var df in descriptionFiles)
            {
                var descriptions = LoadDescriptions(df);
                foreach (var description in descriptions)
                {
                    // Each .mdf is handled independently; a file is deleted only when every
                    // description in it has expired, otherwise it is rewritten with only the
                    // descriptions that are still live.
                    if (description.ExpiredTime < beforeTime)
                    {
                        File.Delete(description.Path);
                    }
                }
                // All returns true for an empty list, so a description file with no entries is
                // deleted as well.
                if (descriptions.All(description => description.ExpiredTime < beforeTime))
                {
                    File.Delete(df);
                }
                else if (descriptions.Any(description => description.ExpiredTime < beforeTime))
                {
                    // This branch runs only when some entries expired and some did not; when none
                    // expired, the file is left as it is. An entry whose ExpiredTime equals
                    // beforeTime counts as live and is kept.
                    var xmlSerializer = new XmlSerializer(typeof(List<MatrixDescription>));
                    using (var writer = XmlWriter.Create(df, new XmlWriterSettings() { Indent = true, Encoding = Encoding.UTF8 }))
                    {
                        xmlSerializer.Serialize(writer, descriptions.Where(description => description.ExpiredTime >= beforeTime).ToList());
                    }
                }
            }
        }

        /// <summary>
        /// Сохранить матрицу
        /// </summary>
        /// <param name="taskId">ID задачи</param>
        /// <param name="expiredTime">Время, после которого матрица считается устаревшей</param>
        /// <param name="grid">Сохраняемая матрица</param>
        public void SaveMatrix(string taskId, DateTime expiredTime, IGrid grid)
        {
            // A null grid is ignored without creating or touching any file.
            if (grid == null)
                return;

            // The directory is created here because RemoveOldMatrices enumerates it, and both
            // files below are written into it.
            if (!Directory.Exists(MatrixDirectory))
            {
                Directory.CreateDirectory(MatrixDirectory);
            }
            // Every save first purges the matrices of all tasks whose ExpiredTime is more than a
            // day before now. This runs before this task's list is loaded, so that list already
            // excludes them.
            RemoveOldMatrices(DateTime.Now.AddDays(-1));

            var descriptionFile = GetDescriptionFile(taskId);

            var descriptions = LoadDescriptions(descriptionFile);

            // remove old matrix
            var oldMatrixDescription = descriptions.FirstOrDefault(description => description.Name.Equals(grid.Name, StringComparison.InvariantCultureIgnoreCase));
            // Only the first entry whose name matches ignoring case is dropped. Its grid file is
            // not deleted here; if the new name matches exactly, it hashes to the same path and is
            // overwritten below.
            if (oldMatrixDescription != null)
            {
                descriptions.Remove(oldMatrixDescription);
            }

            var matrixDescription = new MatrixDescription
            {
                Name = grid.Name,
                Units = grid.ValueUnits,
                CoordinateSysytem = grid.CoordinateSystemCode,
                TaskId = taskId,
                ExpiredTime = expiredTime
            };
            // The file name depends on TaskId and Name, so the path can only be set once those
            // properties are filled in.
            matrixDescription.Path = Path.Combine(MatrixDirectory, GenerateMatrixFileName(matrixDescription) + ".grd");

            // The grid is written before the description list, so if writing fails the stored list
            // of this task stays unchanged.
            Grid.SaveAsGSSurfer(matrixDescription.Path, grid.ToGridF());

            descriptions.Add(matrixDescription);

            // Сохраняем описание файлов задачи в xml файл
            var xmlSerializer = new XmlSerializer(typeof(List<MatrixDescription>));
            // XmlWriter.Create replaces the whole description file with the updated list, written
            // as indented UTF-8.
            using (var writer = XmlWriter.Create(descriptionFile, new XmlWriterSettings() { Indent = true, Encoding = Encoding.UTF8 }))
            {
                xmlSerializer.Serialize(writer, descriptions);
            }
        }

        /// <summary>
        /// Физическое местоположение матриц
        /// </summary>
        public string MatrixDirectory { get; set; }
    }
}
