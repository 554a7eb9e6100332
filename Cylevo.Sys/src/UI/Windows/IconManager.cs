using System.Collections;
using System.Drawing;

namespace Cylevo.Sys.UI.Windows
{
	/// <summary>
	/// Соответствие значений ячеек значкам, которые показывает DataGridIconColumn.
	/// </summary>
	public class IconManager
	{
		private static readonly IconManager defaultManager = new IconManager();
		private readonly Hashtable images = new Hashtable();

		/// <summary>
		/// Общий экземпляр, которым пользуются столбцы без собственного IconManager.
		/// </summary>
		public static IconManager Default
		{
			get
			{
				return defaultManager;
			}
		}

		/// <summary>
		/// Значок для значения; null, если для значения (или для null и DBNull) значок не задан.
		/// </summary>
		public Image this[object key]
		{
			get
			{
				if (key == null)
				{
					return null;
				}
				return images[key] as Image;
			}
			set
			{
				images[key] = value;
			}
		}
	}
}
