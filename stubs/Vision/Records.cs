// Stand-in for the vision library: result records (a keyed content with sub-records).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Cognex.VisionPro
{
    public interface ICogRecord
    {
        string RecordKey { get; set; }
        object Content { get; set; }
        CogRecords SubRecords { get; }
    }

    public class CogRecord : ICogRecord
    {
        public CogRecord() { }

        public CogRecord(string recordKey, object content)
        {
            RecordKey = recordKey;
            Content = content;
        }

        public string RecordKey { get; set; }
        public object Content { get; set; }
        public CogRecords SubRecords { get; } = new CogRecords();
    }

    /// <summary>An ordered list of records; any ICogRecord implementation may be added.</summary>
    public class CogRecords : IEnumerable<ICogRecord>
    {
        private readonly List<ICogRecord> _items = new List<ICogRecord>();

        public int Count => _items.Count;

        public ICogRecord this[int index] => _items[index];

        /// <summary>The first record whose RecordKey equals <paramref name="recordKey"/>, or null when there is none.</summary>
        public ICogRecord this[string recordKey] => _items.FirstOrDefault(r => r.RecordKey == recordKey);

        public void Add(ICogRecord record) => _items.Add(record ?? throw new ArgumentNullException(nameof(record)));

        public IEnumerator<ICogRecord> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
