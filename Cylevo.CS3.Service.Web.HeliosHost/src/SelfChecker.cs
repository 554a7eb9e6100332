/*
 * Runs a self-test of the forecast service. LoadFromXML reads a test file that names a
 * configuration file and lists serialized tasks. RunTests then applies that configuration and
 * executes each task through Service, reporting to the console. LoadFromXML must run first,
 * because RunTests relies on the ConfigFile and TestingTasks it fills. RunTests returns 0 only
 * when the configuration loads and every task executes without an exception, and -1 otherwise.
 */
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;

namespace Cylevo.CS3.Service.Web.HeliosHost
{
    public class SelfChecker
    {
        public SelfChecker()
        {
            TestingTasks = new List<Task>();
        }

        /// <summary>
        /// Set from the configFile attribute of the Tasks element, and null until LoadFromXML finds
        /// that attribute.
        /// </summary>
        public string ConfigFile { get; private set; }

        /// <summary>
        /// Чтение задачи из xml
        /// </summary>
        /// <param name="xml">Xml строка</param>
        /// <returns></returns>
        private Task ReadTaskFromXml(string xml)
        {
            // Each task element is deserialized on its own, so one bad element does not stop the
            // rest from loading.
            using (var reader = new System.Xml.XmlTextReader(new StringReader(xml)))
            {
                return (Task)new DataContractSerializer(typeof(Task)).ReadObject(reader);
            }
        }

        /// <summary>
        /// Загрузить список тестовых параметров расчета по прогнозным задачам из xml.
        /// </summary>
        /// <param name="fileName">Имя файла с тестами</param>
        /// <returns></returns>
        public bool LoadFromXML(string fileName)
        {
            // A missing file is reported both to trace listeners and to standard error, and leaves
            // TestingTasks and ConfigFile as they were.
            if (!File.Exists(fileName))
            {
                System.Diagnostics.Trace.TraceWarning($"Файл с тестами ({fileName}) не найден.");
                Console.Error.WriteLine($"Файл с тестами ({fileName}) не найден.");
                return false;
            }

            System.Diagnostics.Trace.WriteLine($"Загрузка тестов из файла '{fileName}'");

            // The list is cleared before parsing, so a later false return for a missing configFile
            // leaves it empty.
            TestingTasks.Clear();

            string text = File.ReadAllText(fileName);

            var doc = new XmlDocument();
            doc.LoadXml(text);
            var root = doc.DocumentElement;
            if (root != null)
            {
                // //Tasks selects the first Tasks element anywhere in the document, and its
                // configFile attribute is required.
                var tasks = root.SelectSingleNode("//Tasks");
                ConfigFile = tasks?.Attributes["configFile"]?.Value;
                if (string.IsNullOrEmpty(ConfigFile))
                {
                    System.Diagnostics.Trace.TraceError("Не задан конфигурационный файл (аттрибут configFile)!");
                    return false;
                }
                // Every child element of every Tasks element is read as one task. The * step
                // matches elements only, so text and comments are skipped.
                foreach (XmlNode node in root.SelectNodes("//Tasks/*"))
                {
                    try
                    {
                        var forecastTask = ReadTaskFromXml(node.OuterXml);
                        TestingTasks.Add(forecastTask);
                        System.Diagnostics.Trace.WriteLine($"Загружена тестовая задача {forecastTask.GetType().Name}");
                    }
                    catch (Exception ex)
                    {
                        // Walks to the innermost exception so that its message, not a wrapper's,
                        // is logged. The element text is cut to 100 characters, so a 250-character
                        // element logs only its first 100.
                        while (ex.InnerException != null)
                        {
                            ex = ex.InnerException;
                        }

                        System.Diagnostics.Trace.TraceWarning($"Не удалось загрузить задачу ({node.OuterXml.Substring(0, Math.Min(100, node.OuterXml.Length))}). Ошибка: {ex.Message}");
                    }
                }
            }
            // Returns true even when some or all task elements failed to load.
            return true;
        }

        /// <summary>
        /// Тестовые задачи
        /// </summary>
        public List<Task> TestingTasks { get; set; }
        /// <summary>
        /// Запуск самотестирования
        /// </summary>
        /// <returns></returns>
        public int RunTests()
        {
            // The result stays -1 when the configuration cannot be loaded or Service cannot be
            // created.
            var result = -1;
            try
            {
                System.Diagnostics.Trace.WriteLine("Запуск тестов");

                if (CommonSettings.FromXml(ConfigFile))
                {
                    // The variable is set only while the tasks run, and the finally block clears
                    // it even if an exception escapes.
                    Environment.SetEnvironmentVariable("DISABLE_AUTOCONFIG", "true");
                    try
                    {
                        var service = new Service();
                        // Set to 0 only after Service is constructed. Any failing task sets it
                        // back to -1, but the loop still runs the remaining tasks.
                        result = 0;
                        foreach (Task testingTask in TestingTasks)
                        {
                            try
                            {
                                service.Execute(testingTask);
                                Console.WriteLine($"Задача {testingTask.GetType().Name} рассчитана успешно.");
                            }
                            catch (Exception e)
                            {
                                result = -1;
                                Console.Error.WriteLine($"Ошибка при тестировании задачи {testingTask.GetType().Name}: {e.Message}");
                            }
                        }
                    }
                    finally
                    {
                        Environment.SetEnvironmentVariable("DISABLE_AUTOCONFIG", null);
                    }
                }

                System.Diagnostics.Trace.WriteLine("Тесты завешены");
                Console.WriteLine("Тестирование завершено");
            }
            catch (Exception e)
            {
                // Unexpected errors are printed, not rethrown, and the method still returns the
                // result as it stood when the error occurred.
                Console.WriteLine(e.Message + ":" + e.StackTrace);
            }
            return result;
        }
    }
}
