using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Collections.Generic;

namespace Cylevo.CS3
{
    static partial class OpenXmlHelper
    {
        /// <summary>
        /// Ближайший предок элемента заданного типа; null, если такого нет.
        /// </summary>
        public static T GetFirstParent<T>(OpenXmlElement element) where T : OpenXmlElement
        {
            for (OpenXmlElement parent = element?.Parent; parent != null; parent = parent.Parent)
            {
                if (parent is T result)
                    return result;
            }
            return null;
        }

        /// <summary>
        /// Текстовые элементы прогона для строки; пробелы по краям сохраняются.
        /// </summary>
        public static IEnumerable<Text> GetRunsForText(this string text)
        {
            yield return new Text(text) { Space = SpaceProcessingModeValues.Preserve };
        }
    }
}
