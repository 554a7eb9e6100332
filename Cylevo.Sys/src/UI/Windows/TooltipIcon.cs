namespace Cylevo.Sys.UI.Windows
{
	/// <summary>
	/// Значок в заголовке всплывающей подсказки.
	/// </summary>
	public enum TooltipIcon
	{
		None,
		Info,
		Warning,
		Error
	}

	/// <summary>
	/// Сторона подсказки, на которой находится стрелка.
	/// </summary>
	public enum ArrowSide
	{
		Top,
		Bottom
	}

	/// <summary>
	/// Положение стрелки вдоль стороны подсказки.
	/// </summary>
	public enum ArrowAlign
	{
		Left,
		Center,
		Right
	}

	/// <summary>
	/// Автоматический выбор положения стрелки, чтобы подсказка не выходила за экран.
	/// </summary>
	public enum AutoArrowAlign
	{
		None,
		Horizontal
	}

	/// <summary>
	/// Край элемента управления, на который указывает стрелка.
	/// </summary>
	public enum AlignOnParent
	{
		Bottom,
		Top
	}
}
