/*
 * Base for titled series of values with units and tags, which can be enumerated without knowing
 * the element type. The typed subclasses add their constructor argument to the inherited Data
 * list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Cylevo.CS3.Model.Common
{
	public abstract class Series : IEnumerable
	{
		public abstract int Count { get; }
		public abstract Type ValueType { get; }

		public string Units { get; set; }
		public string Title { get; set; }
		public IList<Tag> Tags { get; set; } = new List<Tag>();

		/// <summary>
		/// Example: Title "T", Units "mm" and 3 points give "T, mm; 3 points". Without a Title,
		/// Units are dropped and the text is "3 points".
		/// </summary>
		public override string ToString()
		{
			string result;
			if (string.IsNullOrEmpty(Title)) result = "";
			else
			{
				result = Title;
				if (!string.IsNullOrEmpty(Units)) result += ", " + Units;
			}
			if (result.Length > 0) result+="; ";
			result += string.Format("{0} points", Count);
			return result;
		}
		/// <summary>
		/// Non-generic enumeration goes to DoGetEnumerator, which each subclass must supply.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return DoGetEnumerator();
		}
		protected abstract IEnumerator DoGetEnumerator();
	}

	public class TimeSeries : Series<DateTime>
	{
		public TimeSeries() {}
		public TimeSeries(IEnumerable<DateTime> data) { Data.AddRange(data); }
	}

	public class NumericSeries : Series<double>
	{
		public NumericSeries() {}
		public NumericSeries(IEnumerable<double> data) { Data.AddRange(data); }
	}
}
