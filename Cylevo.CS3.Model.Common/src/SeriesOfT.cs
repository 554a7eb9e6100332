/*
 * Stores values in a List<T>, reports Count and ValueType through the base Series overrides, and
 * serves both typed and untyped enumeration from that same list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Cylevo.CS3.Model.Common
{
    /// <summary>
    /// Ряд значений типа <typeparamref name="T"/>.
    /// </summary>
    public class Series<T> : Series, IEnumerable<T>
    {
        public List<T> Data { get; } = new List<T>();

        public override int Count => Data.Count;

        public override Type ValueType => typeof(T);

        public void Add(T value)
        {
            Data.Add(value);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Data.GetEnumerator();
        }

        /// <summary>
        /// The untyped enumerator delegates to the typed one, so both yield the same items in the
        /// same order.
        /// </summary>
        protected override IEnumerator DoGetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
