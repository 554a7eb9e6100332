/*
 * Builds small Word templates in memory with the Open XML SDK, runs them through
 * WordReportGenerator and inspects the paragraphs and fields of the output. The first test covers
 * merge-field switches and the generator's format and precision attributes under the ru-RU
 * culture. The second covers a table row repeated once for each element of a collection. Each
 * template is saved to a byte array and reopened through a new stream, so the generator reads a
 * complete saved package.
 */
using System;
using System.IO;
using System.Linq;
using Cylevo.CS3;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Xunit;

namespace Cylevo.Tests.Models
{
    public class WordReportTests
    {
        [Fact]
        public void MergeFieldsAreFilledWithSwitchesAndAttributes()
        {
            byte[] template;
            using (var stream = new MemoryStream())
            {
                using (var document = WordprocessingDocument.Create(stream, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
                {
                    // The whitespace-preserving run keeps the single space between the title and
                    // the date; merge fields and the PAGE field sit in one paragraph.
                    document.AddMainDocumentPart().Document = new Document(new Body(
                        new Paragraph(
                            new SimpleField { Instruction = " MERGEFIELD Title \\* Upper \\b \"отчёт о \" \\* MERGEFORMAT " },
                            new Run(new Text(" ") { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve }),
                            new SimpleField { Instruction = " MERGEFIELD AccidentDate format=dd_MMMM_yyyy " },
                            new SimpleField { Instruction = " MERGEFIELD Depth precision=1 " },
                            new SimpleField { Instruction = " PAGE " })));
                }
                // ToArray is taken only after the document is disposed, because the package is
                // written to the stream on disposal.
                template = stream.ToArray();
            }

            var generator = WordReportGenerator.FromTempalate(new MemoryStream(template));
            // The culture sets month names and the decimal separator: with ru-RU the date renders
            // as '15 апреля 2024', and 2.345 at precision 1 renders as '2,3'.
            generator.CultureInfo = System.Globalization.CultureInfo.GetCultureInfo("ru-RU");
            using (var output = new MemoryStream())
            {
                // Field names are matched to the properties of the anonymous object.
                generator.GenerateReport(new { Title = "паводке", AccidentDate = new DateTime(2024, 4, 15), Depth = 2.345 }, output);
                using (var report = WordprocessingDocument.Open(output, false))
                {
                    // InnerText joins all runs of a paragraph, so the date and the depth appear
                    // glued together, '20242,3', because the template has no separator between
                    // them.
                    var paragraphs = report.MainDocumentPart.Document.Body.Elements<Paragraph>().Select(p => p.InnerText).ToArray();
                    // \b вставляет текст абзацем перед полем, \* Upper меняет регистр обоих, '_' в формате — пробел.
                    Assert.Equal(new[] { "ОТЧЁТ О ", "ПАВОДКЕ 15 апреля 20242,3" }, paragraphs);
                    // Поле другого типа (PAGE) остаётся полем.
                    Assert.Single(report.MainDocumentPart.Document.Descendants<SimpleField>());
                }
            }
        }

        [Fact]
        public void TableRowWithNumberingFieldIsRepeated()
        {
            // Строка таблицы: поле нумерации SEQ (не поле слияния - остаётся полем) и имя элемента коллекции.
            byte[] template;
            using (var stream = new MemoryStream())
            {
                using (var document = WordprocessingDocument.Create(stream, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
                {
                    document.AddMainDocumentPart().Document = new Document(new Body(new Table(new TableRow(
                        new TableCell(new Paragraph(new SimpleField { Instruction = " SEQ Row \\* ARABIC " })),
                        new TableCell(new Paragraph(new SimpleField { Instruction = " MERGEFIELD Items.Name " }))))));
                }
                template = stream.ToArray();
            }

            var generator = WordReportGenerator.FromTempalate(new MemoryStream(template));
            using (var output = new MemoryStream())
            {
                // With two items, the single template row must become two rows, and Items.Name is
                // resolved from each element in turn.
                var data = new { Items = new[] { new { Name = "Заречье" }, new { Name = "Луговое" } } };
                // Runs on a worker with a 60-second limit, so a generation that never finishes
                // fails the test instead of blocking the run.
                Assert.True(System.Threading.Tasks.Task.Run(() => generator.GenerateReport(data, output)).Wait(TimeSpan.FromSeconds(60)));
                using (var report = WordprocessingDocument.Open(output, false))
                {
                    var rows = report.MainDocumentPart.Document.Descendants<TableRow>().ToArray();
                    // The last cell of each row holds the merged name; the first cell holds the
                    // SEQ field.
                    Assert.Equal(new[] { "Заречье", "Луговое" }, rows.Select(r => r.Elements<TableCell>().Last().InnerText));
                    // Two SEQ fields, one per repeated row, show that the numbering field was
                    // copied with the row and kept as a field.
                    Assert.Equal(2, report.MainDocumentPart.Document.Descendants<SimpleField>().Count());
                }
            }
        }
    }
}
