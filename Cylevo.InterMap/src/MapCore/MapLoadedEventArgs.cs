using System;

namespace Cylevo.InterMap.MapCore
{
	/// <summary>
	/// Содержит информацию о событии MapLoaded
	/// </summary>
	public class MapLoadedEventArgs : EventArgs
	{
		/// <summary>
		/// Holds the byte count and any error from loading the map; an error may be null.
		/// </summary>
		private int m_iLoadedBytes;
		private Exception m_Exception;

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="loadedBytes">Загруженно байт</param>
		/// <param name="exception">Ошибка</param>
		public MapLoadedEventArgs(int loadedBytes, Exception exception)
		{
			m_iLoadedBytes = loadedBytes;
			m_Exception = exception;
		}

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="loadedBytes"></param>
		public MapLoadedEventArgs(int loadedBytes)
			: this(loadedBytes, null)
		{
		}

		/// <summary>
		/// Загруженно байт
		/// </summary>
		public int LoadedBytes
		{
			get { return m_iLoadedBytes; }
		}

		/// <summary>
		/// Ошибка
		/// </summary>
		public Exception Exception
		{
			get { return m_Exception; }
		}
	}

	/// <summary>
	/// Информация о событии Paint карты
	/// </summary>
	public class MapPaintEventArgs : EventArgs
	{
		/// <summary>
		/// Обновляется ли карта полностью
		/// </summary>
		public bool IsIntermediate { get; private set; }

		/// <summary>
		/// Изменен ли стандартный режим отображения
		/// </summary>
		public bool IsStandartChanged { get; private set; }

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="isIntermediate">Обновляется ли карта полностью</param>
		/// <param name="isStandartChanged">Изменен ли стандартный режим отображения</param>
		public MapPaintEventArgs(bool isIntermediate, bool isStandartChanged)
		{
			// The property setters are private, so these values cannot change after construction.
			IsIntermediate = isIntermediate;
			IsStandartChanged = isStandartChanged;
		}
	}
}
