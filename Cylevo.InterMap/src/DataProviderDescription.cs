/*
 * Describes a data provider by display name, type name and assembly name and creates provider
 * instances from that description through reflection. All constructors end in a TypeDescription
 * stored in the inherited typeDescription field. CreateDataProvider resolves the type from it,
 * builds an instance through the parameterless constructor and, when data is given, restores the
 * instance's state from those bytes.
 */
using System;
using System.Diagnostics;
using Cylevo.InterMap.Helpers;
using Cylevo.InterMap.Managers;

namespace Cylevo.InterMap
{
	public class DataProviderDescription : ProviderDescription
	{
		public DataProviderDescription(string name, string typeFullName, string assemblyFullName)
		{
			typeDescription = new TypeDescription(name, typeFullName, assemblyFullName);
		}

		public DataProviderDescription(string name, Type type)
			: this(name, type.FullName, type.Assembly.FullName)
		{
		}

		public DataProviderDescription(Type type)
			: this(TypesHelper.GetDisplayNameAttribute(type), type.FullName, type.Assembly.FullName)
		{
		}

		public bool InternalProvider { get; set; }

		public virtual IDataProvider CreateDataProvider(byte[] data)
		{
			Trace.WriteLine("Создаем провайдер данных '" + Name + "'...");
			var providerType = typeDescription.Type;
			if (providerType != null)
			{
				try
				{
					var provider = (IDataProvider)Activator.CreateInstance(providerType);
					if (data != null)
						provider.Deserialize(data);
					if (provider == null)
						Trace.TraceWarning("Не удалось создать экземпляр провайдера '" + providerType.AssemblyQualifiedName + "'! Данные на его основе не смогут отображаться!");
					return provider;
				}
				catch (System.Reflection.TargetInvocationException tex)
				{
					// A constructor failure arrives wrapped: an inner UnauthorizedAccessException,
					// matched by exact type, is rethrown, and any other inner error is logged and
					// yields null.
					Trace.TraceError(tex.InnerException?.Message);
					if (tex.InnerException?.GetType() == typeof (UnauthorizedAccessException))
						throw tex.InnerException;
					return null;
				}
			}
			throw new Exception("Не удалось разрешить тип провайдера '" + TypeFullName + "'");
		}

		public IDataProvider CreateDataProvider()
		{
			return CreateDataProvider(null);
		}
	}
}
