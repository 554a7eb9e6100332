/*
 * Base resource holding a ResourceType, with a virtual amount-display hook for subclasses and a
 * shallow memberwise clone.
 */
using System;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Model.Operations
{
	[KnownType(typeof(ResourceAmount))]
	[KnownType(typeof(ResourceRange))]
	public class Resource : ICloneable
	{
		public ResourceType Type { get; set; }

		public object AmountDisplay { get { return GetAmountDisplay(); } }

		#region Methods

		public T Clone<T>(T obj)
		{
			return (T)MemberwiseClone();
		}

		public virtual string GetAmountDisplay()
		{
			return null;
		}

		#endregion

		#region ICloneable Members

		/// <summary>
		/// The copy is shallow, so the clone shares the same Type object as the source.
		/// </summary>
		object ICloneable.Clone()
		{
			return Clone(this);
		}

		#endregion
	}

	
}
