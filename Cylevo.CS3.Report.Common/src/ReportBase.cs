/*
 * Fills a Word template from the report object's own properties. GenerateReport loads the
 * template, applies the formatting defaults from SetupReportGenerator and writes the result to the
 * output stream.
 */
using System.Globalization;
using System.IO;
using Cylevo.CS3;

namespace Cylevo.CS3.Report.Common
{
    public abstract class ReportBase
    {
        protected ReportBase()
        {
        }

        protected virtual void SetupReportGenerator(WordReportGenerator reportGenerator)
        {
            // Derived reports may override this to change the defaults; the "-" marker matches
            // what the Total properties return for missing lists.
            reportGenerator.IsExplainErrors = true;
            reportGenerator.DefaultNumericFormat = "0.##";
            reportGenerator.DefaultDateTimeFormat = "dd.MM.yyyy HH:mm";
            reportGenerator.DefaultDateFormat = "dd.MM.yyyy";
            reportGenerator.DefaultTimeFormat = "HH:mm";
            reportGenerator.NoDataMarker = "-";
            reportGenerator.IsIgnoreKeyNotFoundError = true;
            reportGenerator.CultureInfo = new CultureInfo("Ru");
        }

        public virtual void GenerateReport(Stream template, Stream report)
        {
            var reportGenerator = WordReportGenerator.FromTempalate(template);
            SetupReportGenerator(reportGenerator);
            reportGenerator.GenerateReport(this, report);
        }
    }
}
