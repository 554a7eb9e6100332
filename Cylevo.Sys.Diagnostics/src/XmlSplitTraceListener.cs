/*
 * Writes XML trace output to a file and rolls that file over into archives named after the time of
 * the rollover. Each trace override first calls AccureStream. AccureStream checks either the
 * calendar day or the byte count of the nested ArchivingStream and, when the limit is passed, has
 * it close, rename and reopen the file before the base writer continues. ArchivingStream wraps a
 * FileStream, counts the bytes written, records the time of the last write and swallows exceptions
 * from the inner stream. Settings come from configuration attributes and are read on trace calls,
 * not in the constructors.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace Cylevo.Sys.Diagnostics
{
    /// <summary>
    /// XmlWriterTraceListener implementation that accept following attributes:
    /// 1. maxFileSizeKB - max file size (in kilobytes, 10MB default)
    /// 2. splitByDay - split files by day, possible values : false(default), true
    /// 3. archiveCount - max number of log archives to keep (10 by default, should be positive number)
    /// </summary>
    public class XmlSplitTraceListener : XmlWriterTraceListener
    {
        #region File stream

        /// <summary>
        /// The base writer keeps a reference to this adapter, while SwitchFiles replaces the
        /// FileStream held in _stream underneath it, so output moves to the new file without
        /// rebuilding the writer.
        /// </summary>
        private class ArchivingStream : Stream
        {
            /// <summary>
            /// Directory, name without extension, and extension including its dot; every archive
            /// name and the cleanup search pattern are built from these three.
            /// </summary>
            private readonly string _fileBase;
            private readonly string _fileExt;
            private readonly string _filePath;
            /// <summary>
            /// Bytes in the live file, used for the size quota; SwitchFiles resets it, and the
            /// failure path in SwitchFiles recomputes it from the file length.
            /// </summary>
            private long _dataWritten;
            private FileStream _stream;

            public ArchivingStream(string fileName)
            {
                // A failure anywhere here leaves the later fields unset, possibly with _stream
                // null; every member below catches the resulting exception, so the listener keeps
                // running without writing.
                try
                {
                    _filePath = Path.GetDirectoryName(fileName);
                    if (!Path.IsPathRooted(fileName))
                    {
                        // A relative name resolves against the application base directory; for a
                        // bare name such as "trace.svclog" the directory part is empty, and the
                        // combine yields the base directory itself.
                        _filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _filePath ?? "");
                    }

                    if (_filePath != null && !Directory.Exists(_filePath))
                    {
                        Directory.CreateDirectory(_filePath);
                    }

                    _fileBase = Path.GetFileNameWithoutExtension(fileName);
                    _fileExt = Path.GetExtension(fileName);

                    if (string.IsNullOrEmpty(_filePath))
                    {
                        _filePath = AppDomain.CurrentDomain.BaseDirectory;
                    }

                    FilePath = Path.Combine(_filePath, _fileBase + _fileExt);

                    if (File.Exists(FilePath))
                    {
                        // When a file already exists, counting starts from its length, so appended
                        // output counts toward the quota, and its last write time drives the day
                        // check.
                        FileInfo fileInfo = new FileInfo(FilePath);

                        _dataWritten = fileInfo.Length;
                        LastWrite = fileInfo.LastWriteTime;
                    }

                    // Append mode creates the file if it is missing and places writes after any
                    // existing content.
                    _stream = new FileStream(FilePath, FileMode.Append);
                }
                catch
                {
                }
            }

            #region Overrides

            public override void Close()
            {
                try
                {
                    _stream.Close();
                }
                catch (Exception)
                {
                }
            }

            public override void Flush()
            {
                try
                {
                    _stream.Flush();
                }
                catch (Exception)
                {
                }
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                try
                {
                    return _stream.Read(buffer, offset, count);
                }
                catch (Exception)
                {
                    return -1;
                }
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                try
                {
                    return _stream.Seek(offset, origin);
                }
                catch (Exception)
                {
                    return -1;
                }
            }

            public override void SetLength(long value)
            {
                try
                {
                    _stream.SetLength(value);
                }
                catch (Exception)
                {
                }
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                try
                {
                    _stream.Write(buffer, offset, count);
                    // The counters follow the write inside the try, so a write that throws updates
                    // neither of them.
                    _dataWritten += count;
                    LastWrite = DateTime.Now;
                }
                catch (Exception)
                {
                }
            }

            #endregion

            #region Public properties

            public override bool CanRead
            {
                get
                {
                    try
                    {
                        return _stream.CanRead;
                    }
                    catch (Exception)
                    {
                        return true;
                    }
                }
            }

            public override bool CanSeek
            {
                get
                {
                    try
                    {
                        return _stream.CanSeek;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }

            public override bool CanWrite
            {
                get
                {
                    try
                    {
                        return _stream.CanWrite;
                    }
                    catch (Exception)
                    {
                        return true;
                    }
                }
            }

            public override long Length
            {
                get
                {
                    try
                    {
                        return _stream.Length;
                    }
                    catch (Exception)
                    {
                        return -1;
                    }
                }
            }

            public override long Position
            {
                get
                {
                    try
                    {
                        return _stream.Position;
                    }
                    catch (Exception)
                    {
                        return -1;
                    }
                }
                set
                {
                    try
                    {
                        _stream.Position = value;
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            /// <summary>
            /// Both limits are assigned from AccureStream before any call to SwitchFiles or
            /// IsOverQuota.
            /// </summary>
            public int ArchiveCount { get; internal set; }
            public long MaxQuotaSize { get; internal set; }
            public string FilePath { get; private set; }

            public bool IsOverQuota
            {
                // Uses >=, so reaching the quota exactly counts as over; with a 10,240,000-byte
                // quota, 10,240,000 bytes written gives true.
                get { return _dataWritten >= MaxQuotaSize; }
            }

            /// <summary>
            /// Stays DateTime.MinValue when no file existed at construction, so in day mode the
            /// first trace call then switches files.
            /// </summary>
            public DateTime LastWrite { get; private set; }

            #endregion

            /// <summary>
            /// This method closes the live file, renames it to a dated archive, opens a fresh file
            /// under the original name, and then trims old archives. Any exception aborts the
            /// remaining steps silently; a live file left closed is then reopened for appending.
            /// </summary>
            public void SwitchFiles(bool splitByDays)
            {
                try
                {
                    _dataWritten = 0;

                    // Flushing and closing before the move puts every buffered byte into the file
                    // that becomes the archive.
                    _stream.Flush();
                    _stream.Close();

                    string archiveName;

                    // Day mode stamps the archive with the date only; size mode stamps it to the
                    // second, giving "E2ETraces (<date> <time>).svclog" for the default file.
                    if (splitByDays)
                    {
                        archiveName = Path.Combine(_filePath,
                            string.Format("{0} ({1}){2}", _fileBase, DateTime.Now.ToString("yyyy-MM-dd"), _fileExt));
                    }
                    else
                    {
                        archiveName = Path.Combine(_filePath,
                            string.Format("{0} ({1}){2}", _fileBase, DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss"),
                                _fileExt));
                    }

                    // Two splits within one second (or one day) would give the same name, and the
                    // move would fail; a counter inside the brackets keeps every archive.
                    for (int n = 1; File.Exists(archiveName); n++)
                    {
                        // On a clash the counter follows the stamp, e.g. "E2ETraces (<date>
                        // 1).svclog", then 2, until a free name turns up.
                        archiveName = Path.Combine(_filePath, string.Format("{0} ({1} {2}){3}", _fileBase,
                            DateTime.Now.ToString(splitByDays ? "yyyy-MM-dd" : "yyyy-MM-dd HH-mm-ss"), n, _fileExt));
                    }

                    if (File.Exists(FilePath))
                    {
                        File.Move(FilePath, archiveName);
                    }

                    // Create truncates, and the old file has just been moved away, so writing
                    // restarts in an empty file.
                    _stream = new FileStream(FilePath, FileMode.Create);

                    DirectoryInfo dirInfo = new DirectoryInfo(_filePath);

                    // The trailing * covers both the time and the counter, so one pattern matches
                    // archives from both modes; sorting puts the newest first.
                    List<FileInfo> superfluousFiles = dirInfo.GetFiles(string.Format("{0} (????-??-??*){1}", _fileBase, _fileExt),
                        SearchOption.TopDirectoryOnly)
                        .OrderByDescending(f => f.LastWriteTime)
                        .DefaultIfEmpty(null)
                        .ToList();

                    // The newest ArchiveCount entries are kept; with 10 allowed and 13 found,
                    // indexes 10 to 12, the three oldest, are deleted.
                    for (int i = ArchiveCount; i < superfluousFiles.Count; i++)
                    {
                        if (File.Exists(superfluousFiles[i].FullName))
                        {
                            File.Delete(superfluousFiles[i].FullName);
                        }
                    }
                }
                catch (Exception)
                {
                    try
                    {
                        // A failure after Close leaves the stream unwritable, so the file is
                        // reopened for appending and the byte count resumes from its real length.
                        if (!_stream.CanWrite)
                        {
                            _stream = new FileStream(FilePath, FileMode.Append);
                            _dataWritten = _stream.Length;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Attribute names as they appear in configuration; GetSupportedAttributes lists the first
        /// three.
        /// </summary>
        private const string SPLIT_BY_DAY_ATTRIBUTE = "splitByDay";
        private const string FILE_SIZE_QUOTA_ATTRIBUTE = "maxFileSizeKB";
        private const string ARCHIVE_COUNT_ATTRIBUTE = "archiveCount";
        /// <summary>
        /// Relative, so it resolves against the application base directory.
        /// </summary>
        private const string DEFAULT_TRACE_FILE = "E2ETraces.svclog";
        /// <summary>
        /// Given in kilobytes; the getter multiplies by 1024, making 10,240,000 bytes.
        /// </summary>
        private const long DEFAULT_MAX_QUOTA = 10000L;
        /// <summary>
        /// Read-only and assigned nowhere in this class, so it stays false and AccureStream copies
        /// ArchivesCount to the stream on every trace call.
        /// </summary>
        private readonly bool _archiveCountInitialized;
        private DateTime _currentDay;
        /// <summary>
        /// Set in the MaxQuotaSize getter on its first read, which makes AccureStream fetch the
        /// quota only once.
        /// </summary>
        private bool _maxQuotaInitialized;
        /// <summary>
        /// Shared by all instances and overwritten by each new listener, so only the instance field
        /// identifies a listener's own stream.
        /// </summary>
        private static ArchivingStream _mStream;
        private readonly ArchivingStream _archivingStream;

        #endregion

        #region Constructors

        /// <summary>
        /// The stream is stored in a static field while the base constructor runs, and then kept
        /// in an instance field so the trace overrides can reach it.
        /// </summary>
        public XmlSplitTraceListener(string file)
            : base(_mStream = new ArchivingStream(file))
        {
            _archivingStream = _mStream;
        }

        public XmlSplitTraceListener()
            : base(_mStream = new ArchivingStream(DEFAULT_TRACE_FILE))
        {
            _archivingStream = _mStream;
        }

        #endregion

        #region Logs overriding

        /// <summary>
        /// Runs before every trace write and, if a limit has passed, switches files so the entry
        /// goes into the fresh file.
        /// </summary>
        private void AccureStream()
        {
            if(!_archiveCountInitialized)
            {
                _archivingStream.ArchiveCount = ArchivesCount;
            }

            if(IsSplitByDays)
            {
                // LastWrite keeps its time of day while Date is today's midnight, so this is true
                // once the last write happened before today; a write yesterday at 23:50 triggers a
                // switch today.
                if(DateTime.Now.Date > _archivingStream.LastWrite)
                {
                    _archivingStream.SwitchFiles(true);
                }
            }
            else
            {
                if(!_maxQuotaInitialized)
                {
                    // The quota is read once; the getter parses the attribute only on its first
                    // call.
                    _archivingStream.MaxQuotaSize = MaxQuotaSize;
                }

                if(!_archivingStream.IsOverQuota)
                {
                    return;
                }
                // Flush pushes XML held by the base writer into the old file before SwitchFiles
                // closes and archives it.
                Flush();
                _archivingStream.SwitchFiles(false);
            }
        }

        #region Overrides

        /// <summary>
        /// Every trace override follows the same pattern: check the limits first, then let the base
        /// class write.
        /// </summary>
        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
        {
            AccureStream();
            base.TraceData(eventCache, source, eventType, id, data);
        }

        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, params object[] data)
        {
            AccureStream();
            base.TraceData(eventCache, source, eventType, id, data);
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id)
        {
            AccureStream();
            base.TraceEvent(eventCache, source, eventType, id);
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id,
            string format, params object[] args)
        {
            AccureStream();
            base.TraceEvent(eventCache, source, eventType, id, format, args);
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id,
            string message)
        {
            AccureStream();
            base.TraceEvent(eventCache, source, eventType, id, message);
        }

        public override void TraceTransfer(TraceEventCache eventCache, string source, int id, string message,
            Guid relatedActivityId)
        {
            AccureStream();
            base.TraceTransfer(eventCache, source, id, message, relatedActivityId);
        }

        #endregion

        #endregion

        #region Configuration

        /// <summary>
        /// The configuration system accepts these attribute names and places their values in
        /// Attributes, which the getters below read.
        /// </summary>
        protected override string[] GetSupportedAttributes()
        {
            return new[] {FILE_SIZE_QUOTA_ATTRIBUTE, SPLIT_BY_DAY_ATTRIBUTE, ARCHIVE_COUNT_ATTRIBUTE};
        }

        /// <summary>
        /// A missing or unparseable value gives 10; the attribute is parsed again on every read.
        /// </summary>
        private int ArchivesCount
        {
            get
            {
                int archivesQuota;
                try
                {
                    string archiveQuotaStr = Attributes[ARCHIVE_COUNT_ATTRIBUTE];
                    archivesQuota = archiveQuotaStr == null
                        ? 10
                        : int.Parse(archiveQuotaStr, NumberStyles.Integer);
                }
                catch (Exception)
                {
                    archivesQuota = 10;
                }

                return archivesQuota;
            }
        }

        private bool IsSplitByDays
        {
            get
            {
                bool isSplitByDay;
                try
                {
                    string splitByDayStr = Attributes[SPLIT_BY_DAY_ATTRIBUTE];
                    // bool.Parse accepts "true" or "false" in any letter case; other text throws,
                    // and the catch turns it into false.
                    isSplitByDay = splitByDayStr != null && bool.Parse(splitByDayStr);
                }
                catch (Exception)
                {
                    isSplitByDay = false;
                }
                return isSplitByDay;
            }
        }

        private long MaxQuotaSize
        {
            get
            {
                long maxSize = 0;
                // Only the first read parses the attribute; later reads skip this block, leave
                // maxSize at 0 and fall back to the default.
                if(!_maxQuotaInitialized)
                {
                    try
                    {
                        string maxQuotaStr = Attributes[FILE_SIZE_QUOTA_ATTRIBUTE];
                        // Parsed as an int with the invariant culture, so "5000" means 5000
                        // kilobytes.
                        maxSize = maxQuotaStr == null
                            ? DEFAULT_MAX_QUOTA
                            : int.Parse(maxQuotaStr, CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    {
                        maxSize = DEFAULT_MAX_QUOTA;
                    }
                    finally
                    {
                        _maxQuotaInitialized = true;
                    }
                }

                // Zero, negative or unparsed values fall back to 10000 kilobytes.
                if(maxSize <= 0)
                {
                    maxSize = DEFAULT_MAX_QUOTA;
                }

                // Converts kilobytes to bytes; 5000 becomes 5,120,000, which IsOverQuota compares
                // with the bytes written.
                maxSize *= 1024;

                return maxSize;
            }
        }

        #endregion
    }
}
