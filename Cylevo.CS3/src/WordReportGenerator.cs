/*
 * Fills a Word (.docx) template with values from an object graph and writes the result to a stream
 * or file. The template bytes are copied into the output stream, which is then opened for editing
 * with the Open XML SDK. Complex fields split across runs are first collapsed into SimpleField
 * elements, and each field is then resolved through DataContextAccessor. Collection-valued fields
 * expand their enclosing table, row pair, row or paragraph into one copy per element, while other
 * fields become formatted text runs, images from the registered providers, a no-data marker or a
 * red error marker. The open document and the data context are kept in instance fields during one
 * GenerateReport call, and all private helpers work on that shared state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Cylevo.Diagnostics;

namespace Cylevo.CS3
{
    /// <summary>
    /// Instances come only from the FromTempalate factories, which load the template bytes once, so
    /// one instance can produce several reports. Each GenerateReport call overwrites the document
    /// and data context fields, so calls on one instance must not overlap.
    /// </summary>
    public class WordReportGenerator
    {
        private const int BUFFER_SIZE = 1024;
        static Logger _Logger = Log.GetLogger("WordReportGenerator");
        /// <summary>
        /// Registers the default image providers once per process. The list is static and public,
        /// so a provider added to it applies to every generator. _TryGetImage uses the first
        /// provider whose IsImage accepts a value, so the WPF provider is asked before the stream
        /// provider.
        /// </summary>
        static WordReportGenerator()
        {
            ImageProviders = new List<IReportImageProvider>();
            ImageProviders.Add(new Cylevo.CS3.ImageProviders.WpfImageProvider());
            ImageProviders.Add(new Cylevo.CS3.ImageProviders.StreamImageProvider());
        }
        /// <summary>
        /// The whole template package, kept in memory so each report starts from an unmodified
        /// copy.
        /// </summary>
        byte[] _Template;
        /// <summary>
        /// The open package for the report being generated; it is valid only inside GenerateReport.
        /// </summary>
        WordprocessingDocument _Document;
        object _DataContext;
        /// <summary>
        /// Resolves field names against _DataContext and is rebuilt for each report.
        /// </summary>
        DataContextAccessor _DataContextAccessor;
        public static List<IReportImageProvider> ImageProviders { get; private set; }
        /// <summary>
        /// Reads the stream from its current position to its end. The stream is not closed here, so
        /// the caller keeps ownership of it.
        /// </summary>
        public static WordReportGenerator FromTempalate(Stream templateStream)
        {
            return new WordReportGenerator() { _Template = _ReadAllBytes(templateStream) };
        }
        /// <summary>
        /// The file is open only while its bytes are read, so it stays unlocked while reports are
        /// generated.
        /// </summary>
        public static WordReportGenerator FromTempalate(string templateFilePath)
        {
            using (Stream templateStream = File.OpenRead(templateFilePath))
                return FromTempalate(templateStream);
        }
        /// <summary>
        /// Copies in chunks of BUFFER_SIZE until Read returns zero or less, so an empty stream
        /// gives an empty array. For example, a 2500-byte stream takes reads of 1024, 1024 and 452
        /// bytes, and a final read of 0 ends the loop.
        /// </summary>
        private static byte[] _ReadAllBytes(Stream templateStream)
        {
            byte[] buffer = new byte[BUFFER_SIZE];
            List<byte> content = new List<byte>();
            while (true)
            {
                int count = templateStream.Read(buffer, 0, BUFFER_SIZE);
                if (count <= 0)
                    break;
                for (int i = 0; i < count; i++)
                    content.Add(buffer[i]);
            }
            return content.ToArray();
        }
        public string TemplateName { get; set; }
        /// <summary>
        /// Used for Double and Single values that have no format or precision attribute. Its
        /// default is null, and Double.ToString with a null format uses the general format.
        /// </summary>
        public string DefaultNumericFormat { get; set; }
        public string DefaultDateTimeFormat { get; set; }
        public string DefaultDateFormat { get; set; }
        public string DefaultTimeFormat { get; set; }
        /// <summary>
        /// Written in place of a field whose value is null; when this is null or empty, such a
        /// field is removed instead.
        /// </summary>
        public string NoDataMarker { get; set; }
        public string NaNMarker { get; set; }
        /// <summary>
        /// Used for number and date formatting and for Caps title casing; the UPPER, LOWER and
        /// FirstCap transforms use the thread's current culture instead.
        /// </summary>
        public System.Globalization.CultureInfo CultureInfo { get; set; }
        /// <summary>
        /// When false, every error marker shows the same generic text in place of the specific
        /// message.
        /// </summary>
        public bool IsExplainErrors { get; set; }
        /// <summary>
        /// When true, a KeyNotFoundException from a lookup is treated as a null value, so the field
        /// gets NoDataMarker in place of an error.
        /// </summary>
        public bool IsIgnoreKeyNotFoundError { get; set; }
        /// <summary>
        /// Private, so instances come only from FromTempalate. DefaultNumericFormat and
        /// TemplateName are left null here.
        /// </summary>
        private WordReportGenerator()
        {
            CultureInfo = System.Globalization.CultureInfo.CurrentCulture;
            DefaultDateTimeFormat = "yyyy.MM.dd HH:mm:ss";
            DefaultDateFormat = "yyyy.MM.dd";
            DefaultTimeFormat = "HH:mm:ss";
            NoDataMarker = "[НЕТ ДАННЫХ]";
            NaNMarker = "NaN";
        }
        /// <summary>
        /// The output stream must allow reading and writing, because the copied template is opened
        /// for editing in place. The steps run in a fixed order. Split fields are joined first so
        /// later passes only handle SimpleField elements. Collection expansion runs before the
        /// final fill so rows and paragraphs are cloned while their fields are still unfilled.
        /// </summary>
        public void GenerateReport(object dataContext, Stream outputStream)
        {
            // The template is written at the stream's current position, and the document is then
            // parsed from that same stream.
            outputStream.Write(_Template, 0, _Template.Length);
            _DataContext = dataContext;
            _DataContextAccessor = new DataContextAccessor(_DataContext);
            using (_Document = WordprocessingDocument.Open(outputStream, true))
            {
                // Each call joins one field and returns true, because the tree it was enumerating
                // has just changed. The empty loop repeats until no FieldCode is left.
                do { } while (_JoinSplittedFields(_Document.MainDocumentPart.Document));
                // Each pass returns true if it changed any field, and it returns early after every
                // collection expansion. Passes repeat until one changes nothing, so fields skipped
                // while the tree was being rewritten are reached on a later pass.
                do { } while (_FillDocument());
                _CleanEmptyTables();
                // Fills any SimpleField still left in the body with root-level values before the
                // main part is saved.
                _FillWordFieldsInElement(_Document.MainDocumentPart.Document);
                _Document.MainDocumentPart.Document.Save();
                // Header and footer fields are never expanded as collections, because
                // _FillSimpleField is called without a collection element, so they take values
                // from the root data context only.
                foreach (HeaderPart header in _Document.MainDocumentPart.HeaderParts)
                {
                    _FillWordFieldsInElement(header.Header);
                    header.Header.Save();
                }
                foreach (FooterPart footer in _Document.MainDocumentPart.FooterParts)
                {
                    _FillWordFieldsInElement(footer.Footer);
                    footer.Footer.Save();
                }
            }
        }
        public void GenerateReport(object dataContext, string reportFileName)
        {
            // File.Create truncates an existing file, and the file is closed after the report is
            // written, even when generation fails.
            using (Stream outputStream = File.Create(reportFileName))
                GenerateReport(dataContext, outputStream);
        }
        /// <summary>
        /// Shows the template name when one is set and otherwise falls back to the base ToString.
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrEmpty(TemplateName))
                return base.ToString();
            return TemplateName;
        }
        /// <summary>
        /// Collapses one complex field into a SimpleField and returns true, or returns false when
        /// the document has no FieldCode left. From the first instruction run it walks back to the
        /// run holding the begin FieldChar and forward to the run holding the end FieldChar. It
        /// concatenates the instruction text of every run in that span and keeps only the run with
        /// the longest Text, whose text is replaced by the new field. Missing begin or end marks
        /// raise an exception.
        /// </summary>
        private bool _JoinSplittedFields(Document document)
        {
            foreach (FieldCode endFieldCode in document.Descendants<FieldCode>())
            {
                // All runs of the field are removed from this element, so they must be siblings
                // under one parent.
                Run endFieldRun = (Run)endFieldCode.Parent;
                OpenXmlElement cell = endFieldRun.Parent;
                // The search starts before the instruction run, so that run itself is never taken
                // as the begin run.
                Run startFieldRun = endFieldRun.PreviousSibling<Run>();
                while (startFieldRun != null)
                {
                    FieldChar startFieldChar = startFieldRun.Descendants<FieldChar>().FirstOrDefault();
                    if (startFieldChar != null && startFieldChar.FieldCharType == FieldCharValues.Begin)
                        break;
                    startFieldRun = startFieldRun.PreviousSibling<Run>();
                }
                Run deletingRun = endFieldRun.NextSibling<Run>();
                while (deletingRun != null)
                {
                    FieldChar deletingChar = deletingRun.Descendants<FieldChar>().FirstOrDefault();
                    if (deletingChar != null && deletingChar.FieldCharType == FieldCharValues.End)
                        break;
                    deletingRun = deletingRun.NextSibling<Run>();
                }
                if (startFieldRun == null || deletingRun == null)
                    throw new Exception("Не удалось собрать поле SimpleField из частей");
                List<Run> runsInSplittedField = new List<Run>();
                Run currentRun = startFieldRun;
                while (currentRun != deletingRun)
                {
                    runsInSplittedField.Add(currentRun);
                    currentRun = currentRun.NextSibling<Run>();
                }
                runsInSplittedField.Add(deletingRun);
                // For example, instruction runs holding " MERGEFIELD " and "Name " give "
                // MERGEFIELD Name ", which becomes the instr attribute of the new SimpleField.
                string instructionString = "";
                foreach (Run run in runsInSplittedField)
                {
                    FieldCode instr = run.Descendants<FieldCode>().FirstOrDefault();
                    if (instr != null)
                        instructionString += instr.InnerText;
                }
                // With runs for begin, two instructions, separate, a 6-character result and end,
                // the result run wins. Only a strictly longer text changes the choice, so ties
                // keep the earlier run, and if no run has text the instruction run is kept.
                int maxTextLen = 0;
                Run keptRun = endFieldRun;
                OpenXmlElement keptElement = endFieldCode;
                foreach (Run run in runsInSplittedField)
                {
                    Text t = run.Descendants<Text>().FirstOrDefault();
                    if (t != null && t.Text.Length > maxTextLen)
                    {
                        keptRun = run;
                        keptElement = t;
                        maxTextLen = t.Text.Length;
                    }
                }
                SimpleField field = new SimpleField();
                // The instr attribute is set in the WordprocessingML main namespace, where
                // fldSimple expects it.
                field.SetAttribute(new OpenXmlAttribute("instr", "http://schemas.openxmlformats.org/wordprocessingml/2006/main", instructionString));
                keptRun.ReplaceChild(field, keptElement);
                foreach (Run run in runsInSplittedField)
                {
                    if (!object.ReferenceEquals(run, keptRun))
                        cell.RemoveChild(run);
                }
                // Returning inside the loop stops the enumeration before the removed runs can
                // disturb it.
                return true;
            }
            return false;
        }
        /// <summary>
        /// Handles each SimpleField in the body. Keywords and failures become error markers, and
        /// any name that is not a collection is filled directly. A collection-valued name expands
        /// its surrounding structure, and the method returns at once because the cloned elements
        /// invalidate the enumeration. Fields with an empty name are left as they are and do not
        /// count as a change.
        /// </summary>
        private bool _FillDocument()
        {
            bool anySimpleField = false;
            foreach (SimpleField field in _Document.MainDocumentPart.Document.Descendants<SimpleField>())
            {
                FieldInfo info = FieldInfo.ParseField(field);
                string fieldName = info.FieldName;
                string[] switches = info.Switches;
                // A scope attribute equal to "table", in any letter case, asks for the whole table
                // to be copied once per element. When the attribute is absent, the default empty
                // string makes this false.
                bool isTableDependent = info.TryGetAttributeValue("scope", "").ToLower() == "table";
                try
                {
                    if (string.IsNullOrEmpty(fieldName))
                        continue;
                    if (_IsKeyword(fieldName))
                    {
                        _FillError(field, "Keyword");
                        anySimpleField = true;
                        continue;
                    }
                    // Expansion targets are tried in order: the whole table for scope=table, a
                    // list paragraph found by TryFindListParagraph, the enclosing table row
                    // (paired with a detail row when the next row depends on this collection), and
                    // finally the enclosing paragraph.
                    if (_DataContextAccessor.IsEnumerable(fieldName))
                    {
                        EnumerableInfo enumerableInfo = _DataContextAccessor.GetEnumerable(fieldName);
                        if (isTableDependent)
                        {
                            Table tableTemplate = OpenXmlHelper.GetFirstParent<Table>(field);
                            _ReplicateTable(tableTemplate, enumerableInfo);
                            return true;
                        }
                        else
                        {
                            Paragraph listTemplateElement = OpenXmlHelper.TryFindListParagraph(field);
                            if (listTemplateElement != null)
                            {
                                _FillList(listTemplateElement, enumerableInfo);
                                return true;
                            }
                            else
                            {
                                TableRow rowTemplate = OpenXmlHelper.GetFirstParent<TableRow>(field);
                                if (rowTemplate != null)
                                {
                                    // Only the row right after the template row is checked for
                                    // fields that depend on this collection.
                                    TableRow dependentRow = _TryGetDependentRow(rowTemplate, enumerableInfo);
                                    if (dependentRow != null)
                                        _FillTableWithGrouping(rowTemplate, dependentRow, enumerableInfo);
                                    else
                                        _FillTable(rowTemplate, enumerableInfo);
                                    return true;
                                }
                                else
                                {
                                    Paragraph listParagraph = OpenXmlHelper.GetFirstParent<Paragraph>(field);
                                    if (listParagraph != null)
                                    {
                                        _FillList(listParagraph, enumerableInfo);
                                        return true;
                                    }
                                    else
                                        _FillError(field, "[Не удалось вывести коллекцию]");
                                }
                            }
                        }
                    }
                    else
                        _FillSimpleField(field);
                    anySimpleField = true;
                }
                catch (Exception ex)
                {
                    // Any failure, including one from an expansion helper, turns this field into
                    // an error marker, so the next pass does not retry it.
                    _FillError(field, ex);
                    anySimpleField = true;
                }
            }
            return anySimpleField;
        }
        /// <summary>
        /// Returns the row right after the given one when one of its fields names a collection
        /// dependent on enumerableInfo. Otherwise it returns null, which includes the case where
        /// the row is last in the table.
        /// </summary>
        private TableRow _TryGetDependentRow(TableRow tableRow, EnumerableInfo enumerableInfo)
        {
            TableRow next = tableRow.NextSibling<TableRow>();
            if (next == null)
                return null;
            if (_IsDependentRow(next, enumerableInfo))
                return next;
            return null;
        }
        /// <summary>
        /// A row is dependent when any of its fields names a collection that
        /// DataContextAccessor.IsDependentEnumerable accepts for enumerableInfo.
        /// </summary>
        private bool _IsDependentRow(TableRow tableRow, EnumerableInfo enumerableInfo)
        {
            foreach (SimpleField field in tableRow.Descendants<SimpleField>())
            {
                string fieldName = FieldInfo.ParseField(field).FieldName;
                if (_DataContextAccessor.IsDependentEnumerable(fieldName, enumerableInfo))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// For each outer element, emits a filled copy of the group row followed by one filled copy
        /// of the detail row per element of that outer element's dependent collection, then removes
        /// both templates. Outer elements whose dependent collection is empty produce no rows at
        /// all. For example, A with two details, B with none and C with one give rows A, A1, A2, C,
        /// C1. The order passed is 0 for every row here.
        /// </summary>
        void _FillTableWithGrouping(TableRow groupTemplateRow, TableRow detailTemplateRow, EnumerableInfo enumerableInfo)
        {
            Table tableElement = OpenXmlHelper.GetFirstParent<Table>(groupTemplateRow);
            if (tableElement == null)
                return;
            // Each new row is inserted after the one inserted before it, so the output keeps
            // collection order.
            TableRow lastElement = groupTemplateRow;
            foreach (object collectionElement in enumerableInfo.Collection)
            {
                EnumerableInfo dependentEnumerable = _GetDependentEnumerable(detailTemplateRow, enumerableInfo, collectionElement);
                if (!_IsEmpty(dependentEnumerable.Collection))
                {
                    OpenXmlElement previous = lastElement;
                    lastElement = (TableRow)groupTemplateRow.Clone();
                    _FillFieldsByElementValues(lastElement, collectionElement, enumerableInfo, 0);
                    tableElement.InsertAfter(lastElement, previous);
                    foreach (object dependentCollectionElement in dependentEnumerable.Collection)
                    {
                        previous = lastElement;
                        lastElement = (TableRow)detailTemplateRow.Clone();
                        _FillFieldsByElementValues(lastElement, dependentCollectionElement, dependentEnumerable, 0);
                        tableElement.InsertAfter(lastElement, previous);
                    }
                }
            }
            groupTemplateRow.Remove();
            detailTemplateRow.Remove();
        }
        /// <summary>
        /// Returns the dependent collection for one outer element, using the first field whose name
        /// is a dependent collection. _TryGetDependentRow has already checked that the detail row
        /// holds such a field; without one this throws.
        /// </summary>
        private EnumerableInfo _GetDependentEnumerable(OpenXmlElement openXmlElement, EnumerableInfo enumerableInfo, object element)
        {
            foreach (SimpleField field in openXmlElement.Descendants<SimpleField>())
            {
                string fieldName = FieldInfo.ParseField(field).FieldName;
                if (_DataContextAccessor.IsDependentEnumerable(fieldName, enumerableInfo))
                    return _DataContextAccessor.GetDependentEnumerable(fieldName, enumerableInfo, element);
            }
            throw new Exception();
        }
        private void _CleanEmptyTables()
        {
            foreach (SimpleField field in _Document.MainDocumentPart.Document.Descendants<SimpleField>())
            {
                FieldInfo info = FieldInfo.ParseField(field);
                string fieldName = info.FieldName;
                string[] switches = info.Switches;
                if (string.IsNullOrEmpty(fieldName))
                    continue;
                if (!fieldName.StartsWith("TBL_"))
                    continue;
                TableRow parentTableRow = OpenXmlHelper.GetFirstParent<TableRow>(field);
                if (parentTableRow != null)
                    OpenXmlHelper.GetFirstParent<Table>(parentTableRow);
            }
        }
        /// <summary>
        /// Inserts one filled copy of the paragraph per element, each after the previous copy, with
        /// a 1-based order, then removes the template. An empty collection simply removes the
        /// template.
        /// </summary>
        void _FillList(Paragraph templateParagraph, EnumerableInfo enumerableInfo)
        {
            Paragraph lastElement = templateParagraph;
            OpenXmlElement parent = templateParagraph.Parent;
            if (parent == null)
                return;
            int order = 0;
            foreach (object collectionElement in enumerableInfo.Collection)
            {
                OpenXmlElement previous = lastElement;
                lastElement = (Paragraph)templateParagraph.Clone();
                ++order;
                _FillFieldsByElementValues(lastElement, collectionElement, enumerableInfo, order);
                parent.InsertAfter(lastElement, previous);
            }
            templateParagraph.Remove();
        }
        /// <summary>
        /// Works like _FillList for table rows: it inserts copies with a 1-based order in
        /// collection order after the template, then removes the template.
        /// </summary>
        private void _FillTable(TableRow templateRow, EnumerableInfo enumerableInfo)
        {
            Table tableElement = OpenXmlHelper.GetFirstParent<Table>(templateRow);
            if (tableElement == null)
                return;
            int order = 0;
            TableRow lastElement = templateRow;
            foreach (object collectionElement in enumerableInfo.Collection)
            {
                OpenXmlElement previous = lastElement;
                lastElement = (TableRow)templateRow.Clone();
                ++order;
                _FillFieldsByElementValues(lastElement, collectionElement, enumerableInfo, order);
                tableElement.InsertAfter(lastElement, previous);
            }
            templateRow.Remove();
        }
        void _FillFieldsByElementValues(OpenXmlElement openXmlElement, object collectionElement, EnumerableInfo enumerableInfo, int elementOrder)
        {
            // The direct child fields are taken as a snapshot, so a field that is left in place
            // is not fetched again.
            foreach (SimpleField field in openXmlElement.Elements<SimpleField>().ToArray())
                _FillSimpleField(field, collectionElement, enumerableInfo, elementOrder);
            foreach (OpenXmlElement child in openXmlElement.ChildElements)
                _FillFieldsByElementValues(child, collectionElement, enumerableInfo, elementOrder);
        }
        /// <summary>
        /// Copies the whole table once per element. In each copy, fields naming a collection
        /// dependent on enumerableInfo have their row expanded with that element's dependent
        /// collection. The scan restarts after each expansion because the rows have just changed,
        /// and it stops when a full scan expands nothing. The remaining fields are then filled from
        /// the element with a 1-based order, and the template table is removed at the end.
        /// </summary>
        private void _ReplicateTable(Table tableTemplate, EnumerableInfo enumerableInfo)
        {
            int tableOrder = 0;
            Table lastElement = tableTemplate;
            // Copies go into the template's parent, each inserted after the previous copy.
            OpenXmlElement parent = tableTemplate.Parent;
            foreach (object collectionElement in enumerableInfo.Collection)
            {
                OpenXmlElement previous = lastElement;
                lastElement = (Table)tableTemplate.Clone();
                bool rowsReplicated;
                do
                {
                    rowsReplicated = false;
                    foreach (SimpleField field in lastElement.Descendants<SimpleField>())
                    {
                        string fieldName = FieldInfo.ParseField(field).FieldName;
                        if (string.IsNullOrEmpty(fieldName))
                            continue;
                        if (_DataContextAccessor.IsDependentEnumerable(fieldName, enumerableInfo))
                        {
                            EnumerableInfo dependentEnumerableInfo = _DataContextAccessor.GetDependentEnumerable(fieldName, enumerableInfo, collectionElement);
                            TableRow parentTableRow = OpenXmlHelper.GetFirstParent<TableRow>(field);
                            if (parentTableRow != null)
                            {
                                _FillChildRows(parentTableRow, dependentEnumerableInfo);
                                rowsReplicated = true;
                                break;
                            }
                            else
                                _FillError(field, "Не реализовано");
                        }
                    }
                } while (rowsReplicated);
                ++tableOrder;
                _FillFieldsByElementValues(lastElement, collectionElement, enumerableInfo, tableOrder);
                parent.InsertAfter(lastElement, previous);
                // From the second copy on, an empty paragraph is placed before each table so
                // consecutive copies stay separate tables.
                Paragraph empty = new Paragraph(new Run());
                if (tableOrder > 1)
                    parent.InsertBefore(empty, lastElement);
            }
            tableTemplate.Remove();
        }
        /// <summary>
        /// Expands one row inside a replicated table using the same pattern as _FillTable, with a
        /// 1-based row order.
        /// </summary>
        private void _FillChildRows(TableRow templateRow, EnumerableInfo enumerableInfo)
        {
            Table tableElement = OpenXmlHelper.GetFirstParent<Table>(templateRow);
            if (tableElement == null)
                return;
            int rowOrder = 0;
            TableRow lastElement = templateRow;
            foreach (object collectionElement in enumerableInfo.Collection)
            {
                OpenXmlElement previous = lastElement;
                lastElement = (TableRow)templateRow.Clone();
                ++rowOrder;
                _FillFieldsByElementValues(lastElement, collectionElement, enumerableInfo, rowOrder);
                tableElement.InsertAfter(lastElement, previous);
            }
            templateRow.Remove();
        }
        /// <summary>
        /// The fields are copied to an array first because each fill replaces a field in the tree
        /// being enumerated.
        /// </summary>
        private void _FillWordFieldsInElement(OpenXmlElement element)
        {
            foreach (SimpleField field in element.Descendants<SimpleField>().ToArray())
                _FillSimpleField(field);
        }
        /// <summary>
        /// Resolves one field and replaces it in its parent. Without a collection element the value
        /// comes from the root data context; otherwise it comes from that element with its order.
        /// Lookup errors become error markers, except a KeyNotFoundException when
        /// IsIgnoreKeyNotFoundError is set, which gives a null value. An image value becomes an
        /// inline picture, other non-null values become formatted text, and a null value becomes
        /// NoDataMarker or is removed.
        /// </summary>
        private void _FillSimpleField(SimpleField field, object collectionElement = null, EnumerableInfo enumerableInfo = null, int elementOrder = 0)
        {
            FieldInfo info = FieldInfo.ParseField(field);
            string fieldName = info.FieldName;
            string[] switches = info.Switches;
            string[] options = info.Options;
            // An empty name leaves the field untouched.
            if (string.IsNullOrEmpty(fieldName))
                return;
            if (_IsKeyword(fieldName))
            {
                _FillError(field, "Keyword");
                return;
            }
            object fieldValue;
            try
            {
                if (collectionElement == null)
                    fieldValue = _DataContextAccessor.GetFieldValue(fieldName);
                else
                    fieldValue = _DataContextAccessor.GetElementValue(fieldName, enumerableInfo, collectionElement, elementOrder);
            }
            catch (KeyNotFoundException ex)
            {
                if (IsIgnoreKeyNotFoundError)
                    fieldValue = null;
                else
                {
                    _FillError(field, ex);
                    return;
                }
            }
            catch (Exception ex)
            {
                _FillError(field, ex);
                return;
            }
            ImageInfo imageInfo = _TryGetImage(fieldValue);
            if (imageInfo != null)
            {
                // The size comes from the width and height attributes when both are present. With
                // only one of them, the other keeps the image's aspect ratio: an image of 400 by
                // 200 with width=100 gets height 100 * 200 / 400 = 50. These attributes are parsed
                // with the thread's current culture.
                string imagePartId = OpenXmlHelper.AddPngImagePart(_Document, imageInfo.Stream);
                double width, height;
                if (info.Attributes != null && info.Attributes.ContainsKey("width") && info.Attributes.ContainsKey("height"))
                {
                    width = double.Parse(info.Attributes["width"]);
                    height = double.Parse(info.Attributes["height"]);
                }
                else if (info.Attributes != null && info.Attributes.ContainsKey("width"))
                {
                    width = double.Parse(info.Attributes["width"]);
                    height = width * imageInfo.Height / imageInfo.Width;
                }
                else if (info.Attributes != null && info.Attributes.ContainsKey("height"))
                {
                    height = double.Parse(info.Attributes["height"]);
                    width = height * imageInfo.Width / imageInfo.Height;
                }
                else
                {
                    width = imageInfo.Width;
                    height = imageInfo.Height;
                }
                Drawing drawing = OpenXmlHelper.ConstructDrawingFromImage(width, height, imagePartId);
                Run drawingRunElement = new Run();
                drawingRunElement.AppendChild(drawing);
                field.Parent.ReplaceChild(drawingRunElement, field);
                return;
            }
            if (fieldValue != null)
            {
                string fillColor = null;
                // Cell colours are looked up only inside a collection. If that lookup throws, the
                // shown value becomes an error text and the fill becomes red, whatever the actual
                // value was.
                if (fieldValue != null && collectionElement != null)
                {
                    try
                    {
                        fillColor = _DataContextAccessor.GetElementColor(fieldName, enumerableInfo, collectionElement, fieldValue);
                    }
                    catch
                    {
                        if (IsExplainErrors)
                            fieldValue = "[При получении цвета поля возникла ошибка]";
                        else
                            fieldValue = "[ОШИБКА]";
                        fillColor = "ff0000";
                    }
                }
                string formattedValue = _FormatFieldValue(fieldValue, info);
                if (formattedValue == null)
                    return;
                // options holds the text transform, the text for a new paragraph before the
                // field's parent, and the text for a new paragraph after it. The transform applies
                // to all three.
                string[] formattedStrings = _ApplyFormatting(options[0], formattedValue, options[1], options[2]);
                if (!string.IsNullOrEmpty(options[1]))
                    field.Parent.InsertBeforeSelf(_GetPreOrPostParagraphToInsert(formattedStrings[1], field));
                if (!string.IsNullOrEmpty(options[2]))
                    field.Parent.InsertAfterSelf(_GetPreOrPostParagraphToInsert(formattedStrings[2], field));
                // The replacement run copies the field's first RunProperties, so the inserted text
                // keeps the field's formatting.
                Run tableCellRun = _GetRunElementForText(formattedStrings[0], field);
                field.Parent.ReplaceChild(tableCellRun, field);
                if (!string.IsNullOrEmpty(fillColor))
                    _SetRunFillColor(tableCellRun, fillColor);
            }
            else
            {
                if (string.IsNullOrEmpty(NoDataMarker))
                    field.Remove();
                else
                {
                    Run tableCellRun = _GetRunElementForText(NoDataMarker, field);
                    field.Parent.ReplaceChild(tableCellRun, field);
                }
            }
        }
        /// <summary>
        /// When the run is the only run in its table cell, the whole cell is shaded; otherwise only
        /// the run is. The colour is a hex fill value such as "ff0000".
        /// </summary>
        private void _SetRunFillColor(Run run, string color)
        {
            Shading shading = new Shading() { Fill = color };
            TableCell tableCell = OpenXmlHelper.GetFirstParent<TableCell>(run);
            if (tableCell != null && tableCell.Descendants<Run>().Count() == 1)
            {
                if (tableCell.TableCellProperties == null)
                    tableCell.TableCellProperties = new TableCellProperties();
                tableCell.TableCellProperties.Shading = shading;
                return;
            }
            if (run.RunProperties == null)
                run.RunProperties = new RunProperties();
            run.RunProperties.Shading = shading;
        }
        /// <summary>
        /// Copies the first RunProperties under the placeholder by rebuilding it from its XML, so
        /// the new run does not share that element with the field being replaced. The text is split
        /// into Text elements by GetRunsForText, and null or empty text gives a run with only the
        /// properties.
        /// </summary>
        private Run _GetRunElementForText(string text, SimpleField placeHolder)
        {
            string runPropertiesString = null;
            if (placeHolder != null)
            {
                foreach (RunProperties runProps in placeHolder.Descendants<RunProperties>())
                {
                    runPropertiesString = runProps.OuterXml;
                    break;
                }
            }
            Run tableCellRun = new Run();
            if (!string.IsNullOrEmpty(runPropertiesString))
                tableCellRun.Append(new RunProperties(runPropertiesString));
            if (!string.IsNullOrEmpty(text))
            {
                foreach (Text t in text.GetRunsForText())
                    tableCellRun.Append(t);
            }
            return tableCellRun;
        }
        /// <summary>
        /// Wraps the text in its own paragraph, formatted like the field, for a field's pre text
        /// and post text.
        /// </summary>
        private Paragraph _GetPreOrPostParagraphToInsert(string text, SimpleField fieldToMimic)
        {
            Run run = _GetRunElementForText(text, fieldToMimic);
            Paragraph p = new Paragraph();
            p.Append(run);
            return p;
        }
        /// <summary>
        /// Returns the value, pre text and post text at indexes 0, 1 and 2 after the named
        /// transform. Names must match exactly, including case, and any other name leaves all three
        /// unchanged. For example, FirstCap turns "hELLO wORLD" into "Hello world", and Caps turns
        /// it into " Hello World", with the leading space coming from _ToTitleCaseHelper. Under
        /// FirstCap an empty part stays null in the result.
        /// </summary>
        private string[] _ApplyFormatting(string format, string fieldValue, string preText, string postText)
        {
            string[] result = new string[3];
            if ("UPPER".Equals(format))
            {
                result[0] = fieldValue.ToUpper(System.Globalization.CultureInfo.CurrentCulture);
                result[1] = preText.ToUpper(System.Globalization.CultureInfo.CurrentCulture);
                result[2] = postText.ToUpper(System.Globalization.CultureInfo.CurrentCulture);
            }
            else if ("LOWER".Equals(format))
            {
                result[0] = fieldValue.ToLower(System.Globalization.CultureInfo.CurrentCulture);
                result[1] = preText.ToLower(System.Globalization.CultureInfo.CurrentCulture);
                result[2] = postText.ToLower(System.Globalization.CultureInfo.CurrentCulture);
            }
            else if ("FirstCap".Equals(format))
            {
                if (!string.IsNullOrEmpty(fieldValue))
                {
                    result[0] = fieldValue.Substring(0, 1).ToUpper(System.Globalization.CultureInfo.CurrentCulture);
                    if (fieldValue.Length > 1)
                        result[0] += fieldValue.Substring(1).ToLower(System.Globalization.CultureInfo.CurrentCulture);
                }
                if (!string.IsNullOrEmpty(preText))
                {
                    result[1] = preText.Substring(0, 1).ToUpper(System.Globalization.CultureInfo.CurrentCulture);
                    if (preText.Length > 1)
                        result[1] += preText.Substring(1).ToLower(System.Globalization.CultureInfo.CurrentCulture);
                }
                if (!string.IsNullOrEmpty(postText))
                {
                    result[2] = postText.Substring(0, 1).ToUpper(System.Globalization.CultureInfo.CurrentCulture);
                    if (postText.Length > 1)
                        result[2] += postText.Substring(1).ToLower(System.Globalization.CultureInfo.CurrentCulture);
                }
            }
            else if ("Caps".Equals(format))
            {
                result[0] = _ToTitleCase(fieldValue);
                result[1] = _ToTitleCase(preText);
                result[2] = _ToTitleCase(postText);
            }
            else
            {
                result[0] = fieldValue;
                result[1] = preText;
                result[2] = postText;
            }
            return result;
        }
        private void _ExecuteSwitches(OpenXmlElement element, string[] switches)
        {
            if (switches == null || switches.Count() == 0)
                return;
            if (switches.Contains("dp"))
            {
                Paragraph p = OpenXmlHelper.GetFirstParent<Paragraph>(element);
                if (p != null)
                    p.Remove();
                return;
            }
            if (switches.Contains("dr"))
            {
                TableRow tableRow = OpenXmlHelper.GetFirstParent<TableRow>(element);
                if (tableRow != null)
                    tableRow.Remove();
                return;
            }
            if (switches.Contains("dt"))
            {
                Table table = OpenXmlHelper.GetFirstParent<Table>(element);
                if (table != null)
                    table.Remove();
            }
        }
        /// <summary>
        /// Logs the full exception; the field shows only the message, and only when IsExplainErrors
        /// is set.
        /// </summary>
        private void _FillError(SimpleField field, Exception ex)
        {
            _Logger.Error(ex);
            _FillError(field, "[ОШИБКА: " + ex.Message + "]");
        }
        /// <summary>
        /// Replaces the field with a red run holding either the given text or a generic marker,
        /// depending on IsExplainErrors.
        /// </summary>
        private void _FillError(SimpleField field, string error)
        {
            Text t;
            if (IsExplainErrors)
                t = new Text(error);
            else
                t = new Text("[ОШИБКА]");
            Run tableCellRun = new Run(t);
            tableCellRun.RunProperties = new RunProperties() { Color = new Color { Val = "FF0000" } };
            field.Parent.ReplaceChild(tableCellRun, field);
        }
        private string _ToTitleCase(string toConvert)
        {
            return _ToTitleCaseHelper(toConvert, string.Empty);
        }
        /// <summary>
        /// Builds the result one word at a time by recursion: each word gets a leading space, an
        /// uppercase first letter and a lowercase rest under the CultureInfo property. Runs of
        /// spaces collapse because the rest is trimmed, and only the space character separates
        /// words, so "a  b" becomes " A B".
        /// </summary>
        string _ToTitleCaseHelper(string toConvert, string alreadyConverted)
        {
            if (string.IsNullOrEmpty(toConvert))
                return alreadyConverted;
            int firstSpaceIndex = toConvert.IndexOf(' ');
            if (firstSpaceIndex == 0)
                return _ToTitleCaseHelper(toConvert.TrimStart(), alreadyConverted);
            string firstWord;
            string theRest;
            if (firstSpaceIndex != -1)
            {
                firstWord = toConvert.Substring(0, firstSpaceIndex);
                theRest = toConvert.Substring(firstSpaceIndex).Trim();
            }
            else
            {
                firstWord = toConvert.Substring(0);
                theRest = string.Empty;
            }
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(alreadyConverted);
            sb.Append(" ");
            sb.Append(firstWord.Substring(0, 1).ToUpper(CultureInfo));
            if (firstWord.Length > 1)
                sb.Append(firstWord.Substring(1).ToLower(CultureInfo));
            return _ToTitleCaseHelper(theRest, sb.ToString());
        }
        /// <summary>
        /// Asks each registered provider in list order and uses the first one that accepts the
        /// value. The image is encoded into a new MemoryStream together with the provider's width
        /// and height. The method returns null when no provider accepts the value.
        /// </summary>
        private ImageInfo _TryGetImage(object fieldValue)
        {
            foreach (IReportImageProvider imageProvider in ImageProviders)
            {
                if (imageProvider.IsImage(fieldValue))
                {
                    ImageInfo result = new ImageInfo();
                    result.Stream = new MemoryStream();
                    imageProvider.Encode(fieldValue, result.Stream);
                    result.Width = imageProvider.GetImageWidth(fieldValue);
                    result.Height = imageProvider.GetImageHeight(fieldValue);
                    return result;
                }
            }
            return null;
        }
        /// <summary>
        /// Turns a non-null value into text; the value must not be null because its type is read
        /// first. Enums use EnumHelper's description, and strings and Int32 values are used as they
        /// are. Double and Single go through scale, NaN, format, precision and
        /// DefaultNumericFormat, in that order. DateTime uses the format attribute or a name-based
        /// default, and Boolean can use true and false attributes.
        /// </summary>
        private string _FormatFieldValue(object value, FieldInfo fieldInfo)
        {
            string format = fieldInfo.TryGetAttributeValue("format", null);
            // Underscores in the format attribute become spaces, so format=dd.MM.yyyy_HH:mm gives
            // "dd.MM.yyyy HH:mm".
            if (format != null)
                format = format.Replace('_', ' ');
            System.Type type = value.GetType();
            if (type.IsEnum)
                return EnumHelper.GetEnumFieldDescription(type, value);
            switch (type.Name)
            {
                case "String":
                    return (string)value;
                case "Int32":
                    return value.ToString();
                case "Double":
                case "Single":
                    double doubleValue = System.Convert.ToDouble(value);
                    if (fieldInfo.Attributes != null && fieldInfo.Attributes.ContainsKey("scale"))
                    {
                        // scale is parsed with the invariant culture, so it takes a dot, and it
                        // multiplies the value before NaN and precision are checked; scale=100
                        // turns 0.25 into 25.
                        double scale = double.Parse(fieldInfo.Attributes["scale"], System.Globalization.NumberStyles.Number, System.Globalization.NumberFormatInfo.InvariantInfo);
                        doubleValue *= scale;
                    }
                    if (double.IsNaN(doubleValue))
                        return NaNMarker;
                    if (format != null)
                        return doubleValue.ToString(format, CultureInfo);
                    if (fieldInfo.Attributes != null && fieldInfo.Attributes.ContainsKey("precision"))
                    {
                        string precisionString = fieldInfo.Attributes["precision"];
                        int numDecimalDigits;
                        // A precision ending in % asks for enough decimals to show the value to
                        // that relative precision. A plain number is a fixed count of decimals,
                        // and a negative count throws.
                        if (precisionString.EndsWith("%"))
                        {
                            double precision;
                            if (!double.TryParse(precisionString.Remove(precisionString.Length - 1), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out precision))
                                throw new Exception(string.Format("Неверно задан атрибут формата поля {0}: {1}", fieldInfo.FieldName, precisionString));
                            numDecimalDigits = _NumDigitsByRelativePrecision(precision / 100.0, System.Math.Abs(doubleValue));
                        }
                        else
                        {
                            numDecimalDigits = int.Parse(precisionString);
                            if (numDecimalDigits < 0)
                                throw new Exception("Отрацательное значение атрибута Precision");
                        }
                        return doubleValue.ToString("F" + numDecimalDigits, CultureInfo);
                    }
                    return doubleValue.ToString(DefaultNumericFormat, CultureInfo);
                case "DateTime":
                    if (format != null)
                        return ((DateTime)value).ToString(format, CultureInfo);
                    return _FormatDateTime((DateTime)value, fieldInfo.FieldName);
                // The true and false attributes give the text for each value; without them
                // Boolean.ToString gives "True" or "False".
                case "Boolean":
                    if (value.Equals(true) && fieldInfo.Attributes != null && fieldInfo.Attributes.ContainsKey("true"))
                        return fieldInfo.Attributes["true"];
                    if (value.Equals(false) && fieldInfo.Attributes != null && fieldInfo.Attributes.ContainsKey("false"))
                        return fieldInfo.Attributes["false"];
                    return value.ToString();
                default:
                    return value.ToString();
            }
        }
        /// <summary>
        /// Counts how many times 0.5 must be divided by 10 before it no longer exceeds
        /// relativePrecision * absValue. For 1% of 123.456 the threshold is about 1.23, so 0
        /// decimals. For 1% of 0.0123 the threshold is 0.000123, and 0.5, 0.05, 0.005 and 0.0005
        /// all exceed it, giving 4 decimals. Zero gives 0 decimals.
        /// </summary>
        private int _NumDigitsByRelativePrecision(double relativePrecision, double absValue)
        {
            if (absValue <= 0.0)
                return 0;
            double absPrecision = relativePrecision * absValue;
            int numDigits = 0;
            for (double half = 0.5; half > absPrecision; half *= 0.1, numDigits += 1) {; }
            return numDigits;
        }
        /// <summary>
        /// Chooses the default format by field name, ignoring case. A name with "time" but not
        /// "date" gets DefaultTimeFormat, and one with "date" but not "time" gets
        /// DefaultDateFormat. Any other name, such as "ReportDateTime" or "Created", gets
        /// DefaultDateTimeFormat.
        /// </summary>
        private string _FormatDateTime(DateTime dateTime, string fieldName)
        {
            string fieldNameLow = fieldName.ToLower();
            bool forceTimeFormat = fieldNameLow.Contains("time");
            bool forceDateFormat = fieldNameLow.Contains("date");
            if (forceTimeFormat && !forceDateFormat)
                return dateTime.ToString(DefaultTimeFormat, CultureInfo);
            if (forceDateFormat && !forceTimeFormat)
                return dateTime.ToString(DefaultDateFormat, CultureInfo);
            return dateTime.ToString(DefaultDateTimeFormat, CultureInfo);
        }
        /// <summary>
        /// Only the first element is requested, so a lazy sequence is not run to its end.
        /// </summary>
        private bool _IsEmpty(System.Collections.IEnumerable enumerable)
        {
            foreach (object element in enumerable)
                return false;
            return true;
        }
        /// <summary>
        /// Conditional keywords are matched case-sensitively: a name starting with "IF ", or
        /// exactly "ELSE", "ENDIF" or "END IF". Such fields are shown as error markers and never
        /// filled.
        /// </summary>
        private bool _IsKeyword(string fieldName)
        {
            if (fieldName.StartsWith("IF "))
                return true;
            if (fieldName == "ELSE")
                return true;
            if (fieldName == "ENDIF" || fieldName == "END IF")
                return true;
            return false;
        }
    }
}
