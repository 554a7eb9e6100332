/*
 * Keeps a table of thermal-radiation intensities for people, keyed by a text description, and lets
 * callers list the names or fetch one entry. The constructor fills the table from the XML file
 * named in the settings if one is set, and otherwise from built-in defaults. Load and Save convert
 * between the dictionary and an array of Damage name/value pairs, so a file written by Save can be
 * read back by Load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Cylevo.CS3.Model.Fire;
using Cylevo.CS3.Provider.Fire.Damages.Xml.Properties;

namespace Cylevo.CS3.Provider.Fire.Damages.Xml
{
	public class PeopleDamageProvider : IPeopleDamageProvider
	{
		/// <summary>
		/// Keys are unique: Dictionary.Add throws on a repeated name, both for the defaults and in
		/// Load.
		/// </summary>
		private readonly Dictionary<string, PeopleDamage> _peopleDamages;

		public PeopleDamageProvider()
		{
			_peopleDamages = new Dictionary<string, PeopleDamage>();
			if (!String.IsNullOrEmpty(Settings.Default.PeopleDamagesFilePath))
				Load(Settings.Default.PeopleDamagesFilePath);
			else
				FillPeopleDamages();
		}

		private void FillPeopleDamages()
		{
			// Several descriptions share one intensity, for example three entries at 7; only the
			// names tell them apart.
			_peopleDamages.Add(@"Без негативных последствий в течение длительного времени", new PeopleDamage{IntensityThermalRadiationFire = 1.4});
			_peopleDamages.Add(@"Безопасно для человека в брезентовой одежде", new PeopleDamage { IntensityThermalRadiationFire = 4.2 });
			_peopleDamages.Add(@"Непереносимая боль через 20 - 30 с", new PeopleDamage { IntensityThermalRadiationFire = 7 });
			_peopleDamages.Add(@"Ожог 1 степени через 15 - 20 с", new PeopleDamage { IntensityThermalRadiationFire = 7 });
			_peopleDamages.Add(@"Ожог 2 степени через 30 - 40 с", new PeopleDamage { IntensityThermalRadiationFire = 7 });
			_peopleDamages.Add(@"Непереносимая боль через 3 - 5 с", new PeopleDamage { IntensityThermalRadiationFire = 10.5 });
			_peopleDamages.Add(@"Ожог 1 степени через 6 - 8 с", new PeopleDamage { IntensityThermalRadiationFire = 10.5 });
			_peopleDamages.Add(@"Ожог 2 степени через 12 - 16 с", new PeopleDamage { IntensityThermalRadiationFire = 10.5 });
		}

		public void Load(string fileName)
		{
			// Clearing first makes a loaded file replace the existing entries rather than merge
			// with them.
			_peopleDamages.Clear();
			using (var fs = File.Open(fileName, FileMode.Open, FileAccess.Read))
			using (var reader = XmlReader.Create(fs, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
			{
				var xs = new XmlSerializer(typeof(Damage[]));
				foreach (var damage in (Damage[])xs.Deserialize(reader))
					_peopleDamages.Add(damage.Name, damage.PeopleDamage);
			}
		}

		public void Save(string fileName)
		{
			// FileMode.Create overwrites an existing file.
			using (var fs = File.Open(fileName, FileMode.Create))
			{
				var xs = new XmlSerializer(typeof(Damage[]));
				xs.Serialize(fs, _peopleDamages.Select(kv => new Damage {Name = kv.Key, PeopleDamage = kv.Value}).ToArray());
			}
		}

		public string[] GetNames()
		{
			return _peopleDamages.Keys.ToArray();
		}

		public PeopleDamage GetPeopleDamage(string name)
		{
			// An unknown name throws KeyNotFoundException.
			return _peopleDamages[name];
		}

		/// <summary>
		/// XmlSerializer does not handle Dictionary, so each entry is written to the file in the
		/// form of this public pair with settable properties.
		/// </summary>
		public class Damage
		{
			public string Name { get; set; }

			public PeopleDamage PeopleDamage { get; set; }
		}
	}
}
