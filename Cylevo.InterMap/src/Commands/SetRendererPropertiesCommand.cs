namespace Cylevo.InterMap.Commands
{
	/// <summary>
	/// Базовая команда установки свойств отрисовщика с возможностью отмены.
	/// </summary>
	public class SetRendererPropertiesCommand : SetInterMapObjectPropertiesCommand
	{
		private Renderer renderer;

		/// <summary>
		/// Изменяемый отрисовщик.
		/// </summary>
		public Renderer Renderer
		{
			get { return renderer; }
			set
			{
				renderer = value;
				InterMapObject = value;
			}
		}
	}
}
