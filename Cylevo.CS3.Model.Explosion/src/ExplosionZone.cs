/*
 * A serializable blast zone holding radius, overpressure, wave impulse and group, whose setters
 * raise change notifications. Zones order by radius alone, and ToString gives a one-line summary.
 */
using System;
using System.Runtime.Serialization;
using Cylevo.CS3.Model.Common;

namespace Cylevo.CS3.Model.Explosion
{
	[DataContract]
	public class ExplosionZone : Zone, IComparable<ExplosionZone>
	{
		private double _radius;
		private double _overpressure;
		private double _waveImpulse;

		[DataMember]
		public double Radius
		{
			get { return _radius; }
			set
			{
				_radius = value;
				OnPropertyChanged("Radius");
			}
		}
		[DataMember]
		public double Overpressure
		{
			get { return _overpressure; }
			set
			{
				_overpressure = value;
				OnPropertyChanged("Overpressure");
			}
		}
		[DataMember]
		public double WaveImpulse
		{
			get { return _waveImpulse; }
			set
			{
				_waveImpulse = value;
				OnPropertyChanged("WaveImpulse");
			}
		}
		/// <summary>
		/// Group is serialized but, unlike the other properties, raises no change notification.
		/// </summary>
		[DataMember]
		public string Group { get; set; }

		/// <summary>
		/// Only Radius is compared, so zones with equal radii rank as equal whatever their other
		/// values.
		/// </summary>
		public int CompareTo(ExplosionZone other)
		{
			if (Radius < other.Radius)
			{
				return -1;
			}
			if (Radius > other.Radius)
			{
				return 1;
			}
			return 0;
		}

		public override string ToString()
		{
			// Non-empty Comments replace the generated summary entirely.
			if (!String.IsNullOrEmpty(Comments))
				return Comments;
			if (IsEmpty)
			{
				return String.Format("{{{0}; Empty}}", Title);
			}
			// Overpressure is divided by 1000 for display, so 28000 prints as "dP=28 kPa".
			return String.Format("{{{0}; R = {1:0.00} m; dP={2:0} kPa; I={3:0} Pa*sec}}", Title, Radius, Overpressure/1000, WaveImpulse);
		}
	}
}
