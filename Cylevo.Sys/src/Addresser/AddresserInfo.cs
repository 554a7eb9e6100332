/*
 * Holds a set of addressing values (facade type, connection string, classifier, semantic number,
 * object name and a list of child classifiers) that can be copied, compared and serialized. New
 * instances start from SetDefault, or copy another instance through SetValue, which builds its own
 * list so the two instances do not share child entries. AreEqual checks the scalar values first
 * and then the child lists. The ISerializable pair stores each value under a fixed name, and on
 * reading falls back to a default for any entry it cannot get.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Cylevo.Sys.Addresser
{
	[Serializable]
	public class AddresserInfo : ISerializable
	{
		protected   FacadeType _facadeType;
		protected   String _connectionString;
		protected   ClassifierType _classifierID;
		protected   int _semanticID;
		protected   String _objectName;
		/// <summary>
		/// Child classifiers; compared by AreEqual as a collection whose order does not matter.
		/// </summary>
		protected   List<ClassifierType> _field;
		
		public AddresserInfo() 
		{ 
			SetDefault();
		}

		public AddresserInfo(AddresserInfo info)
		{
			SetValue(info);
		}

		/// <summary>
		/// Passing null resets to defaults rather than leaving the old values in place.
		/// </summary>
		public void SetValue(AddresserInfo info)
		{
			if(info != null) 
			{
				this._classifierID = info._classifierID;
				this._connectionString = info._connectionString;
				this._facadeType = info._facadeType;
				this._semanticID = info._semanticID;
				this._objectName = info._objectName;
				// A new list is built so later edits to either instance's children do not show in
				// the other.
				this._field	= new List<ClassifierType>(info._field);
			} 
			else
			{
				SetDefault();
			}
		}

		public void SetDefault()
		{
			_connectionString = "";
			// -1 is the value both SetDefault and deserialization use when no semantic number is
			// set.
			_semanticID = -1;
			_objectName = "";
			_field = new List<ClassifierType>();
			_field.Clear();
			_classifierID = ClassifierType.None;
			_facadeType = FacadeType.None;
		}

		/// <summary>
		/// Returns the live list with no copy, so callers that add or remove entries change this
		/// instance and its AreEqual result.
		/// </summary>
		public List<ClassifierType> ChildField
		{
			get { return _field; }
		}

		public FacadeType FacadeType
		{
			get { return _facadeType; }
			set { this._facadeType = value; }
		}

		public String ConnectionString
		{
			get { return _connectionString; }
			set { this._connectionString = value; }
		}

		public ClassifierType ClassifierID
		{
			get { return _classifierID; }
			set { this._classifierID = value; }
		}

		public int SemanticID
		{
			get { return _semanticID; }
			set { this._semanticID = value; }
		}
		public String ObjectName
		{
			get { return _objectName; }
			set { this._objectName = value; }
		}

		/// <summary>
		/// Two nulls count as equal, and one null against an instance counts as unequal; both cases
		/// go through CompareObject.
		/// </summary>
		public static bool AreEqual(AddresserInfo info1, AddresserInfo info2)
		{
			if(info1 != null && info2 != null)
			{
				if(info1.ConnectionString != info2.ConnectionString)
				{
					return false;
				}
				if(info1.SemanticID != info2.SemanticID)
				{
					return false;
				}
				if(info1.ClassifierID != info2.ClassifierID)
				{
					return false;
				}
				if(info1.ObjectName != info2.ObjectName)
				{
					return false;
				}
				if(info1.FacadeType != info2.FacadeType)
				{
					return false;
				}

				bool isEqual = true;
				List<ClassifierType> field1;
				List<ClassifierType> field2;
				field1 = info1._field;
				field2 = info2._field;
				// After the counts match, each child of the first list must appear somewhere in
				// the second, so order is ignored: [A, B] and [B, A] are equal.
				if(field1.Count != field2.Count)
				{
					return false;
				}
				foreach(ClassifierType childField1 in field1)
				{
					if(!field2.Contains(childField1))
					{
						isEqual = false;
						break;
					}
				}
				return isEqual;
			} 
			else
			{
				return CompareObject(info1, info2);
			}
		}

		/// <summary>
		/// Reached only when at least one argument is null, so it returns true just when both are.
		/// </summary>
		protected static bool CompareObject(object obj1, object obj2)
		{
			if(obj1 == null && obj2 == null)
			{
				return true;
			}
			return false;
		}

	/* ISerializable */
		////////////////////////////////////////////////////////////////////
		// The following factors are used in serializing the parameter.
		private	const	string	facadeTypeSerializationName =	"facadeType";
		private	const	string	connectionStringSerializationName =	"connectionString";
		private	const	string	classifierIDSerializationName =	"classifierID";
		private	const	string	semanticIDSerializationName =	"semanticID";
		private	const	string	objectNameSerializationName =	"objectName";
		private	const	string	fieldSerializationName =	"field";

		/// <summary>
		/// The constructor of this class for serialization.
		/// </summary>
		public AddresserInfo( SerializationInfo info, StreamingContext context )
		{
			// Each value is read in its own try block, so one missing or mistyped entry falls back
			// alone and the others still load. The facade fallback is Local, unlike the None that
			// SetDefault uses.
			try 
			{
				_facadeType = (FacadeType)info.GetValue( facadeTypeSerializationName,	typeof(FacadeType) );
			} 
			catch(SerializationException) 
			{
				_facadeType = FacadeType.Local;
			} 
			catch(InvalidCastException) 
			{
				_facadeType = FacadeType.Local;
			} 
			try 
			{
				_classifierID = (ClassifierType)info.GetValue( classifierIDSerializationName,	typeof(ClassifierType) );
			} 
			catch(SerializationException) 
			{
				_classifierID = ClassifierType.None;
			} 
			catch(InvalidCastException) 
			{
				_classifierID = ClassifierType.None;
			} 
			try 
			{
				_objectName = info.GetString( objectNameSerializationName );
			} 
			catch(SerializationException) 
			{
				_objectName = "";
			} 
			catch(InvalidCastException) 
			{
				_objectName = "";
			} 
			try 
			{
				_semanticID = info.GetInt32( semanticIDSerializationName );
			} 
			catch(SerializationException) 
			{
				_semanticID = -1;
			} 
			catch(InvalidCastException) 
			{
				_semanticID = -1;
			} 
			try
			{
				_connectionString = info.GetString( connectionStringSerializationName );
			} 
			catch(SerializationException) 
			{
				_connectionString = "";
			} 
			catch(InvalidCastException) 
			{
				_connectionString = "";
			} 
			try
			{
				// Without this entry the list falls back to empty, never null, so the copy
				// constructor and AreEqual can still use it.
				_field = (List<ClassifierType>)info.GetValue( fieldSerializationName,	typeof(List<ClassifierType>) );
			} 
			catch(SerializationException) 
			{
				_field = new List<ClassifierType>();
				_field.Clear();
			} 
			catch(InvalidCastException) 
			{
				_field = new List<ClassifierType>();
				_field.Clear();
			} 
		}

		/// <summary>
		/// Writes under the same names the serialization constructor reads. Since values are looked
		/// up by name, their order here does not matter.
		/// </summary>
		public virtual void GetObjectData( SerializationInfo info, StreamingContext context )
		{
			info.AddValue( facadeTypeSerializationName,	this._facadeType, typeof(FacadeType) );
			info.AddValue( classifierIDSerializationName,	this._classifierID,	typeof(ClassifierType) );
			info.AddValue( objectNameSerializationName,		this._objectName );
			info.AddValue( semanticIDSerializationName,		this._semanticID );
			info.AddValue( connectionStringSerializationName,	this._connectionString );
			info.AddValue( fieldSerializationName,		this._field, typeof(List<ClassifierType>) );
		}
	}
}
