/*
 * Supplies the coefficient tables used by the pollution calculation: roughness coefficients by
 * name, longitudinal dispersion factors by depth band and roughness, and mixing factors by
 * distance band and flow value. The constructor builds each table from an XML file when its path
 * variable is non-empty, and otherwise fills it in code. The ice tables have no in-code defaults,
 * so without files they stay empty. Lookups treat each range as excluding Begin and including End,
 * and take the first match. A value outside every band makes First throw
 * InvalidOperationException, and a roughness value that is not an exact key makes the dictionary
 * indexer throw KeyNotFoundException.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Cylevo.CS3.Model.WaterSourcePollution;

namespace Cylevo.CS3.Provider.WaterSourcePollution.Factors
{
	public class XmlFactorProvider : IFactorsProvider
	{
		/// <summary>
		/// Each depth band maps a roughness coefficient to a dispersion factor. The keys are exact
		/// doubles, so callers must pass the same values stored in the roughness tables.
		/// </summary>
		private readonly Collection<Range<Dictionary<double, double>>> _channelLongitudinalDispersionFactors;
		private readonly Dictionary<string, double> _channelRoughnessFactors;
		private readonly Collection<Range<Dictionary<double, double>>> _iceLongitudinalDispersionFactors;
		private readonly Dictionary<string, double> _iceRoughnessFactors;
		/// <summary>
		/// Outer ranges are keyed by distance and inner ranges by the flow value passed to
		/// GetMixingFactor.
		/// </summary>
		private readonly Collection<Range<Range<double>[]>> _mixingFactors;

		#region Конструкторы

		/// <summary>
		/// The roughness dictionaries are created first because LoadRoughnessFactors and
		/// FillChannelRoughnessFactors add to them rather than assign them.
		/// </summary>
		public XmlFactorProvider()
		{
			_channelRoughnessFactors = new Dictionary<string, double>();
			_iceRoughnessFactors = new Dictionary<string, double>();

			#region Загрузка данных из файлов

			//во время отладки лучше задавать значения по умолчанию программно
			//чтобы был исключен случай, если файл испорчен
			var roughnessFactorsFile = "";
			var iceRoughnessFactorsFile = "";
			var channelLongitudinalDispersionFactorsFile = "";
			var iceLongitudinalDispersionFactorsFile = "";
			var mixingFactorsFile = "";

			// A channel roughness file replaces the table entirely, because LoadRoughnessFactors
			// clears its target before adding.
			if (!string.IsNullOrEmpty(roughnessFactorsFile))
				LoadRoughnessFactors(roughnessFactorsFile, _channelRoughnessFactors);
			else
				FillChannelRoughnessFactors();

			// There is no else branch, so without a file the ice roughness table stays empty and
			// only channel names resolve.
			if (!string.IsNullOrEmpty(iceRoughnessFactorsFile))
				LoadRoughnessFactors(iceRoughnessFactorsFile, _iceRoughnessFactors);

			if (!string.IsNullOrEmpty(channelLongitudinalDispersionFactorsFile))
				_channelLongitudinalDispersionFactors = LoadLongitudinalDispersionFactors(channelLongitudinalDispersionFactorsFile);
			else
			{
				// The collection must exist before FillLongitudinalDispersionFactors runs, because
				// that method adds to the field.
				_channelLongitudinalDispersionFactors = new Collection<Range<Dictionary<double, double>>>();
				FillLongitudinalDispersionFactors();
			}

			// Without a file the ice dispersion table is empty, so
			// GetIceLongitudinalDispersionFactorValue throws for any depth when IsFrost is set.
			if (!string.IsNullOrEmpty(iceLongitudinalDispersionFactorsFile))
				_iceLongitudinalDispersionFactors = LoadLongitudinalDispersionFactors(iceLongitudinalDispersionFactorsFile);
			else
				_iceLongitudinalDispersionFactors = new Collection<Range<Dictionary<double, double>>>();

			if (!string.IsNullOrEmpty(mixingFactorsFile))
				_mixingFactors = LoadMixingFactors(mixingFactorsFile);
			else
			{
				// As with dispersion, the collection is created before FillMixingFactors adds to
				// it.
				_mixingFactors = new Collection<Range<Range<double>[]>>();
				FillMixingFactors();
			}
			#endregion
		}

		#endregion

		#region Методы заполнения данных

		/// <summary>
		/// The two values 0.025 and 0.03 are exactly the roughness keys used in the dispersion
		/// table. Calling this twice throws ArgumentException on the duplicate names.
		/// </summary>
		public void FillChannelRoughnessFactors()
		{
			_channelRoughnessFactors.Add(
				"Реки в весьма благоприятных условиях (чистое прямое ложе со свободным течением, без обвалов и глубоких промоин)", 0.025);
			_channelRoughnessFactors.Add("Реки в благоприятных условиях течения", 0.03);
		}

		/// <summary>
		/// Ten depth bands cover (0, MaxValue]. For example, depth 2.0 falls in (1.5, 2.5], so
		/// roughness 0.03 gives 5.6. Depth 1.5 falls in the first band because End is inclusive.
		/// Depth 0 or below matches no band.
		/// </summary>
		public void FillLongitudinalDispersionFactors()
		{
			_channelLongitudinalDispersionFactors.Add(new Range<Dictionary<double, double>>
			{
				Begin = 0,
				End = 1.5,
				Value = new Dictionary<double, double>
				{
					{0.025, 2.6},
					{0.03, 4.3}
				},
			});
			_channelLongitudinalDispersionFactors.Add(new Range<Dictionary<double, double>>
			{
				Begin = 1.5,
				End = 2.5,
				Value = new Dictionary<double, double>
				{
					{0.025, 3.6},
					{0.03, 5.6}
				},
			});
			_channelLongitudinalDispersionFactors.Add(new Range<Dictionary<double, double>>
			{
				Begin = 2.5,
				End = 3.5,
				Value = new Dictionary<double, double>
				{
					{0.025, 4.6},
					{0.03, 7}
				},
			});
			_channelLongitudinalDispersionFactors.Add(new Range<Dictionary<double, double>>
			{
				Begin = 3.5,
				End = 4.5,
				Value = new Dictionary<double, double>
				{
					{0.025, 5.5},
					{0.03, 8.4}
				},
			});
			_channelLongitudinalDispersionFactors.Add(new Range<Dictionary<double, double>>
			{
				Begin = 4.5,
				End = 5.5,
				Value = new Dictionary<double, double>
				{
					{0.025, 6.5},
					{0.03, 9.9}
				},
			});
			_channelLongitudinalDispersionFactors.Add(new Range<Dictionary<double, double>>
			{
				Begin = 5.5,
				End = 6.5,
				Value = new Dictionary<double, double>
				{
					{0.025, 7.5},
					{0.03, 11.5}
				},
			});
			_channelLongitudinalDispersionFactors.Add(new Range<Dictionary<double, double>>
			{
				Begin = 6.5,
				End = 7.5,
				Value = new Dictionary<double, double>
				{
					{0.025, 8.6},
					{0.03, 13.3}
				},
			});
			_channelLongitudinalDispersionFactors.Add(new Range<Dictionary<double, double>>
			{
				Begin = 7.5,
				End = 8.5,
				Value = new Dictionary<double, double>
				{
					{0.025, 9.7},
					{0.03, 15.2}
				},
			});
			_channelLongitudinalDispersionFactors.Add(new Range<Dictionary<double, double>>
			{
				Begin = 8.5,
				End = 9.5,
				Value = new Dictionary<double, double>
				{
					{0.025, 10.9},
					{0.03, 17.2}
				},
			});
			_channelLongitudinalDispersionFactors.Add(new Range<Dictionary<double, double>>
			{
				Begin = 9.5,
				End = double.MaxValue,
				Value = new Dictionary<double, double>
				{
					{0.025, 12.2},
					{0.03, 19.4}
				},
			});
		}

		/// <summary>
		/// Distance bands are 10000 wide from 20000 upward, with the first band open below. Inner
		/// flow bands are ≤10, (10,100] and &gt;100. For example, distance 35000 and flow 50 select
		/// (30000,40000] and then (10,100], giving 0.9. Factors grow with distance and reach 1 in
		/// every inner band beyond 90000.
		/// </summary>
		public void FillMixingFactors()
		{
			_mixingFactors.Add(new Range<Range<double>[]>
			{
				Begin = double.MinValue,
				End = 20000,
				Value = new[]
				{
					new Range<double> {Begin = double.MinValue, End = 10, Value = 0.8},
					new Range<double> {Begin = 10, End = 100, Value = 0.5},
					new Range<double> {Begin = 100, End = double.MaxValue, Value = 0.2}
				}
			});

			_mixingFactors.Add(new Range<Range<double>[]>
			{
				Begin = 20000,
				End = 30000,
				Value = new[]
				{
					new Range<double> {Begin = double.MinValue, End = 10, Value = 1},
					new Range<double> {Begin = 10, End = 100, Value = 0.7},
					new Range<double> {Begin = 100, End = double.MaxValue, Value = 0.3}
				}
			});

			_mixingFactors.Add(new Range<Range<double>[]>
			{
				Begin = 30000,
				End = 40000,
				Value = new[]
				{
					new Range<double> {Begin = double.MinValue, End = 10, Value = 1},
					new Range<double> {Begin = 10, End = 100, Value = 0.9},
					new Range<double> {Begin = 100, End = double.MaxValue, Value = 0.4}
				}
			});

			_mixingFactors.Add(new Range<Range<double>[]>
			{
				Begin = 40000,
				End = 50000,
				Value = new[]
				{
					new Range<double> {Begin = double.MinValue, End = 10, Value = 1},
					new Range<double> {Begin = 10, End = 100, Value = 1},
					new Range<double> {Begin = 100, End = double.MaxValue, Value = 0.5}
				}
			});

			_mixingFactors.Add(new Range<Range<double>[]>
			{
				Begin = 50000,
				End = 60000,
				Value = new[]
				{
					new Range<double> {Begin = double.MinValue, End = 10, Value = 1},
					new Range<double> {Begin = 10, End = 100, Value = 1},
					new Range<double> {Begin = 100, End = double.MaxValue, Value = 0.6}
				}
			});

			_mixingFactors.Add(new Range<Range<double>[]>
			{
				Begin = 60000,
				End = 70000,
				Value = new[]
				{
					new Range<double> {Begin = double.MinValue, End = 10, Value = 1},
					new Range<double> {Begin = 10, End = 100, Value = 1},
					new Range<double> {Begin = 100, End = double.MaxValue, Value = 0.7}
				}
			});

			_mixingFactors.Add(new Range<Range<double>[]>
			{
				Begin = 70000,
				End = 80000,
				Value = new[]
				{
					new Range<double> {Begin = double.MinValue, End = 10, Value = 1},
					new Range<double> {Begin = 10, End = 100, Value = 1},
					new Range<double> {Begin = 100, End = double.MaxValue, Value = 0.8}
				}
			});

			_mixingFactors.Add(new Range<Range<double>[]>
			{
				Begin = 80000,
				End = 90000,
				Value = new[]
				{
					new Range<double> {Begin = double.MinValue, End = 10, Value = 1},
					new Range<double> {Begin = 10, End = 100, Value = 1},
					new Range<double> {Begin = 100, End = double.MaxValue, Value = 0.9}
				}
			});

			_mixingFactors.Add(new Range<Range<double>[]>
			{
				Begin = 90000,
				End = double.MaxValue,
				Value = new[]
				{
					new Range<double> {Begin = double.MinValue, End = 10, Value = 1},
					new Range<double> {Begin = 10, End = 100, Value = 1},
					new Range<double> {Begin = 100, End = double.MaxValue, Value = 1}
				}
			});
		}

		#endregion

		#region Методы загрузки данных

		/// <summary>
		/// The target is cleared first, so file contents replace any existing entries. A duplicate
		/// name in the file throws ArgumentException, and a missing file throws because
		/// FileMode.Open does not create one.
		/// </summary>
		public void LoadRoughnessFactors(string fileName, Dictionary<string, double> roughnessFactors)
		{
			roughnessFactors.Clear();
			using (var file = File.Open(fileName, FileMode.Open))
			{
				var serializer = new XmlSerializer(typeof (RoughnessFactor[]));
				foreach (var roughnessFactor in (RoughnessFactor[]) serializer.Deserialize(file))
					roughnessFactors.Add(roughnessFactor.Name, roughnessFactor.Value);
			}
		}

		/// <summary>
		/// Returns the deserialized collection as is, without checking that the bands are ordered,
		/// contiguous or non-overlapping.
		/// </summary>
		public Collection<Range<Dictionary<double, double>>> LoadLongitudinalDispersionFactors(string fileName)
		{
			Collection<Range<Dictionary<double, double>>> factors;
			using (var file = File.Open(fileName, FileMode.Open))
			{
				var serializer =
					new XmlSerializer(typeof (Collection<Range<Dictionary<double, double>>>));
				factors = (Collection<Range<Dictionary<double, double>>>) serializer.Deserialize(file);
			}
			return factors;
		}


		/// <summary>
		/// Like LoadLongitudinalDispersionFactors, this returns the deserialized bands unchecked.
		/// Their order decides which band First picks when ranges overlap.
		/// </summary>
		public Collection<Range<Range<double>[]>> LoadMixingFactors(string fileName)
		{
			Collection<Range<Range<double>[]>> factors;
			using (var file = File.Open(fileName, FileMode.Open))
			{
				var serializer =
					new XmlSerializer(typeof (Collection<Range<Range<double>[]>>));
				factors = (Collection<Range<Range<double>[]>>) serializer.Deserialize(file);
			}
			return factors;
		}

		#endregion

		#region IFactorsProvider Members

		public double GetChannelLongitudinalDispersionFactorValue(double depth, double roughnessFactorValue)
		{
			// The depth band is chosen first, then the roughness value is looked up by exact key
			// within it.
			return _channelLongitudinalDispersionFactors.First(r => r.Begin < depth && r.End >= depth).Value[
				roughnessFactorValue];
		}

		public string[] GetChannelRoughnessFactorNames()
		{
			return _channelRoughnessFactors.Keys.ToArray();
		}

		public double GetIceLongitudinalDispersionFactorValue(double depth, double roughnessFactorValue)
		{
			return _iceLongitudinalDispersionFactors.First(r => r.Begin < depth && r.End >= depth).Value[roughnessFactorValue];
		}

		public string[] GetIceRoughnessFactorNames()
		{
			return _iceRoughnessFactors.Keys.ToArray();
		}

		public double GetMixingFactor(double distance, double rate)
		{
			// Both the outer distance match and the inner flow match use (Begin, End] and take the
			// first hit. A value below every inner band throws.
			return _mixingFactors.First(r => r.Begin < distance && r.End >= distance).Value.First(
				r => r.Begin < rate && r.End >= rate).Value;
		}

		public double GetRoughnessFactorValue(string name)
		{
			// The channel table is checked first, so a name present in both tables resolves to the
			// channel value. A name in neither table throws KeyNotFoundException.
			return _channelRoughnessFactors.ContainsKey(name) ? _channelRoughnessFactors[name] : _iceRoughnessFactors[name];
		}

		#endregion

		#region Nested type: Range

		/// <summary>
		/// A bound-value pair used by every table here. Matching is done by callers as Begin &lt; x
		/// ≤ End; the class itself enforces nothing about order or overlap.
		/// </summary>
		public class Range<T>
		{
			public double Begin { get; set; }
			public double End { get; set; }
			public T Value { get; set; }
		}

		#endregion

		#region Nested type: RoughnessFactor

		/// <summary>
		/// The element type read from a roughness XML file: Name becomes the dictionary key and
		/// Value the coefficient.
		/// </summary>
		public class RoughnessFactor
		{
			public string Name { get; set; }
			public double Value { get; set; }
		}

		#endregion
	}
}
