using System;
using System.Drawing;

namespace Cylevo.Sys.UI.Windows
{
	/// <summary>
	/// Панель одного "места" диалога ConnectionDialog (UserControl): кнопка места на панели
	/// инструментов и выбор строки соединения в нём.
	/// </summary>
	public interface IConnectionUserControl
	{
		/// <summary>
		/// Значок места на панели инструментов.
		/// </summary>
		Image Image { get; }

		/// <summary>
		/// Название места.
		/// </summary>
		string PlaceName { get; }

		/// <summary>
		/// Подсказка к месту.
		/// </summary>
		string Description { get; }

		/// <summary>
		/// Выбранная строка соединения.
		/// </summary>
		string ConnectionString { get; set; }

		/// <summary>
		/// Режим диалога: чтение или запись.
		/// </summary>
		ConnectionDialog.Mode Mode { set; }

		/// <summary>
		/// Проверяет выбор при нажатии "ОК"; ложь оставляет диалог открытым.
		/// </summary>
		bool Done(ConnectionDialog.Mode mode);

		/// <summary>
		/// Пользователь подтвердил выбор в самой панели (например, двойным щелчком по файлу).
		/// </summary>
		event EventHandler Accept;
	}

	/// <summary>
	/// Объект, у которого есть панель выбора соединения.
	/// </summary>
	public interface IConnectionUserControlOwner
	{
		IConnectionUserControl ConnectionUserControl { get; }
	}
}
