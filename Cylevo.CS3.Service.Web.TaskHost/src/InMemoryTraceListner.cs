/*
 * Keeps recent trace output in a bounded list stored in MemoryCache.Default under "TraceRecords"
 * with no expiration, so every listener instance in the process shares the same records.
 * TraceEvent and WriteLine text becomes a record whose level is the event type name or "Trace".
 * When the list reaches MaxRecords, the oldest records are dropped first. GetRecords filters by
 * time and level while holding the collection's lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using System.Diagnostics;

namespace Cylevo.CS3.Service.Web.TaskHost
{

    public class InMemoryTraceListner : TraceListener
    {
        private SynchronizedCollection<TraceRecord> _queue;
        private TraceRecord _lastRecord;

        public InMemoryTraceListner() : this(1000)
        {
        }

        public InMemoryTraceListner(int maxRecords = 1000)
        {
            if (MemoryCache.Default.Contains("TraceRecords"))
            {
                _queue = (SynchronizedCollection<TraceRecord>)MemoryCache.Default["TraceRecords"];
            }
            else
            {
                _queue = new SynchronizedCollection<TraceRecord>();
                MemoryCache.Default.Add("TraceRecords", _queue, new CacheItemPolicy() { AbsoluteExpiration = MemoryCache.InfiniteAbsoluteExpiration });
            }
            MaxRecords = maxRecords;
        }

        /// <summary>
        /// The limit belongs to each instance but the list is shared, so instances with different
        /// limits trim the same list to their own size.
        /// </summary>
        public int MaxRecords { get; set; }

        public override void WriteLine(string message, string category)
        {
            // Drops one oldest record when the list is exactly full; AddRecord trims again, so
            // larger overshoots are handled as well.
            if (_queue.Count == MaxRecords)
            {
                _queue.RemoveAt(0);
            }
            AddRecord(message, category);
        }

        public override void Write(string message, string category)
        {
            // Write text goes into a pending record held in _lastRecord, appending while one
            // exists, rather than into the list.
            if (_lastRecord == null) _lastRecord = new TraceRecord(message, category);
            else
            {
                _lastRecord.Message += message;
            }
        }

        public override void Write(string message)
        {
            Write(message, "Trace");
        }

        public override void WriteLine(string message)
        {
            WriteLine(message, "Trace");
        }

        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
        {
            base.TraceData(eventCache, source, eventType, id, data);
        }

        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, params object[] data)
        {
            base.TraceData(eventCache, source, eventType, id, data);
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id)
        {
            base.TraceEvent(eventCache, source, eventType, id);
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            // With null args the format text is kept as is and its braces are not parsed;
            // otherwise it is formatted with the invariant culture. The level is the event type
            // name, such as "Error" or "Warning".
            AddRecord(args == null ? format : string.Format(System.Globalization.CultureInfo.InvariantCulture, format, args), eventType.ToString());
        }

        /// <summary>
        /// This overload and the formatting one above record directly, with the event type as the
        /// level. The other overloads go through the base class, which formats the text and calls
        /// Write and WriteLine.
        /// </summary>
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            AddRecord(message, eventType.ToString());
        }

        public override void TraceTransfer(TraceEventCache eventCache, string source, int id, string message, Guid relatedActivityId)
        {
            base.TraceTransfer(eventCache, source, id, message, relatedActivityId);
        }

        public override void Write(object o, string category)
        {
            base.Write(o, category);
        }

        public override void WriteLine(object o)
        {
            base.WriteLine(o);
        }

        private void AddRecord(string message, string category)
        {
            // Trims until there is room, and the Count > 0 guard stops the loop on an empty list.
            // With MaxRecords 3 and 5 records, three are removed and the new one added, leaving 3.
            // With MaxRecords 0 the list is emptied and then holds the one new record.
            while (_queue.Count > 0 && _queue.Count >= MaxRecords)
            {
                _queue.RemoveAt(0);
            }
            _lastRecord = new TraceRecord(message, category);
            _queue.Add(_lastRecord);
            // Cleared after adding, so the next Write starts a fresh pending record.
            _lastRecord = null;
        }

        /// <summary>
        /// The from bound is exclusive and the to bound is inclusive. A TraceLevel name in level keeps
        /// only records no more detailed than it; null or empty keeps all.
        /// </summary>
        public List<TraceRecord> GetRecords(DateTime from, DateTime to, string level)
        {
            // Matching ignores case, so "warning" works; an unknown name makes Enum.Parse throw
            // ArgumentException to the caller.
            var maxLevel = string.IsNullOrEmpty(level) ? TraceLevel.Verbose : (TraceLevel)Enum.Parse(typeof(TraceLevel), level, true);
            // SyncRoot is the lock the collection's own methods take, so concurrent adds and
            // removals wait while the query is enumerated and copied.
            lock (_queue.SyncRoot)
            {
                return _queue.Where(l=> l.Time> from & l.Time <= to & TaskService.GetTraceLevel(l.Level) <= maxLevel).ToList();
            }
        }
    }
}
