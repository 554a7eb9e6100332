using System.Drawing;
using System.Runtime.Serialization;
using Cylevo.Diagnostics;
using Newtonsoft.Json.Linq;

namespace Cylevo.InterMap
{
    internal static class SerializationInfoExtensions
    {
        public static object GetObject(this SerializationInfo info,string name)
		{
			object result = info.GetValue(name, typeof(object));
			if (result is JObject obj)
			{
				string typeName = (string)obj["$type"];
				if (typeName != null)
				{
					System.Type type = System.Type.GetType(typeName);
					if (type != null)
						result = obj.ToObject(type);
				}
			}
			return result;
		}

        /// <summary>
        /// Возвращает значение поля с именем <paramref name="name"/> либо <paramref name="defaultValue"/>,
        /// если тип объекта не соответствует <typeparamref name="T"/> или отсутствует поле с данным именем.
        /// </summary>
        /// <exception cref="System.ArgumentException">Значение <paramref name="name"/> пустая строка или null.</exception>
        public static T TryGetValue<T>(this SerializationInfo serializationInfo, string name, T defaultValue)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new System.ArgumentException("Значение параметра name не должно быть пустым или null");
            }
            try
            {
                return (T)serializationInfo.GetValue(name,typeof(T));
            }
            catch (SerializationException)
            {
                return defaultValue;
            }
            catch (System.InvalidCastException)
            {
                return defaultValue;
            }
        }
        /// <summary>
        /// Возвращает значение поля с именем <paramref name="name"/> либо значение по умолчанию типа <typeparamref name="T"/>.
        /// </summary>
        public static T TryGetValue<T>(this SerializationInfo serializationInfo, string name)
        {
            return TryGetValue(serializationInfo, name, default(T));
        }

        /// <summary>
        /// Выполняет десериализацию содержимого <paramref name="serializationInfo"/> с учётом следующих исключительных ситуаций.
        /// <para/>
        /// <para>При отсутствии поля с заданным именем, не приводит возникновению ошибки, а регистрирует в журнале событие</para>
        /// <para>При несоответствии типов протоколирует предупреждение в журнале.</para>
        /// </summary>
        public static bool TryGetValue<T>(this SerializationInfo serializationInfo, string name, ref T field)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new System.ArgumentException("Значение параметра name не должно быть пустым или null");
            }
            try
            {
                bool fieldPresent = false;
                foreach (var current in serializationInfo)
                {
                    if (current.Name.Equals(name, System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        fieldPresent = true;
                        break;
                    }
                }
                if (!fieldPresent)
                {
                    Log.Warn("В сериализованном объекте отсутствует поле '{0}'", name);
                    return false;
                }
                field = (T)serializationInfo.GetValue(name, typeof(T));
                return (field != null);
            }
            catch (SerializationException exc)
            {
                exc.Ignore("Не удалось десериализовать поле '{0}'", name);
                return false;
            }
            catch (System.InvalidCastException exc)
            {
                if (typeof(T).IsEnum)
                {
                    try
                    {
                        field = (T)serializationInfo.GetValue(name, typeof(int));
                        return true;
                    }
                    catch (System.InvalidCastException)
                    {
                    }
                }
                else if (typeof(T) == typeof(Color))
                {
                    try
                    {
                        field = (T)(object)Color.FromArgb((int)serializationInfo.GetValue(name, typeof(int)));
                        return true;
                    }
                    catch (System.InvalidCastException)
                    { }
                }

                exc.LogWarning("Несоответствие типа поля '{0}' при десериализации (ожидается {1})", name, typeof(T).Name);
                return false;
            }
        }

    }
}
