using Cylevo.InterMap.BaseRenderers;
using Cylevo.InterMap.Commands;

namespace Cylevo.InterMap.UI
{
	/// <summary>
	/// Редактор свойств отрисовщика Renderer_Fill.
	/// </summary>
	public class Renderer_Fill_UC : RendererEditorControl
	{
		protected override SetRendererPropertiesCommand CreateCommand(Renderer renderer)
		{
			return new SetRenderer_FillPropertiesCommand { Renderer = (Renderer_Fill)renderer };
		}
	}

	/// <summary>
	/// Редактор свойств отрисовщика Renderer_Fill_GridRasters.
	/// </summary>
	public class Renderer_Fill_GridRasters_UC : RendererEditorControl
	{
		protected override SetRendererPropertiesCommand CreateCommand(Renderer renderer)
		{
			return new SetRenderer_Fill_GridRastersPropertiesCommand { Renderer = (Renderer_Fill_GridRasters)renderer };
		}
	}

	/// <summary>
	/// Редактор свойств отрисовщика Renderer_Line.
	/// </summary>
	public class Renderer_Line_UC : RendererEditorControl
	{
		protected override SetRendererPropertiesCommand CreateCommand(Renderer renderer)
		{
			return new SetRenderer_LinePropertiesCommand { Renderer = (Renderer_Line)renderer };
		}
	}

	/// <summary>
	/// Редактор свойств отрисовщика Renderer_Line_DynamicSymbol.
	/// </summary>
	public class Renderer_Line_DynamicSymbol_UC : RendererEditorControl
	{
		protected override SetRendererPropertiesCommand CreateCommand(Renderer renderer)
		{
			return new SetRenderer_Line_DynamicSymbolPropertiesCommand { Renderer = (Renderer_Line_DynamicSymbol)renderer };
		}
	}

	/// <summary>
	/// Редактор свойств отрисовщика Renderer_Line_DynamicText.
	/// </summary>
	public class Renderer_Line_DynamicText_UC : RendererEditorControl
	{
		protected override SetRendererPropertiesCommand CreateCommand(Renderer renderer)
		{
			return new SetRenderer_Line_DynamicTextPropertiesCommand { Renderer = (Renderer_Line_DynamicText)renderer };
		}
	}

	/// <summary>
	/// Редактор свойств отрисовщика Renderer_Point_DynamicText.
	/// </summary>
	public class Renderer_Point_DynamicText_UC : RendererEditorControl
	{
		protected override SetRendererPropertiesCommand CreateCommand(Renderer renderer)
		{
			return new SetRenderer_Point_DynamicTextPropertiesCommand { Renderer = (Renderer_Point_DynamicText)renderer };
		}
	}

	/// <summary>
	/// Редактор свойств отрисовщика Renderer_Point_StaticText.
	/// </summary>
	public class Renderer_Point_StaticText_UC : RendererEditorControl
	{
		protected override SetRendererPropertiesCommand CreateCommand(Renderer renderer)
		{
			return new SetRenderer_Point_StaticTextPropertiesCommand { Renderer = (Renderer_Point_StaticText)renderer };
		}
	}

	/// <summary>
	/// Редактор свойств отрисовщика Renderer_Point_TrueTypeSymbol.
	/// </summary>
	public class Renderer_Point_TrueTypeSymbol_UC : RendererEditorControl
	{
		protected override SetRendererPropertiesCommand CreateCommand(Renderer renderer)
		{
			return new SetRenderer_Point_TrueTypeSymbolPropertiesCommand { Renderer = (Renderer_Point_TrueTypeSymbol)renderer };
		}
	}

	/// <summary>
	/// Редактор свойств отрисовщика Renderer_Fill_DynamicText.
	/// </summary>
	public class Renderer_Fill_DynamicText_UC : RendererEditorControl
	{
	}

	/// <summary>
	/// Редактор свойств отрисовщика Renderer_Fraction.
	/// </summary>
	public class Renderer_Fraction_UC : RendererEditorControl
	{
	}

	/// <summary>
	/// Редактор свойств отрисовщика Renderer_Grid.
	/// </summary>
	public class Renderer_Grid_UC : RendererEditorControl
	{
	}

	/// <summary>
	/// Редактор свойств отрисовщика RendererPointRelatedAnno.
	/// </summary>
	public class RendererPointRelatedAnno_UC : RendererEditorControl
	{
	}

	/// <summary>
	/// Редактор свойств отрисовщика Renderer_Point_Image (и Renderer_Point_DynamicImage).
	/// </summary>
	public class Renderer_Point_Image_UC : RendererEditorControl
	{
		protected override SetRendererPropertiesCommand CreateCommand(Renderer renderer)
		{
			Renderer_Point_DynamicImage dynamicImage = renderer as Renderer_Point_DynamicImage;
			if (dynamicImage != null)
				return new SetRenderer_Point_DynamicImagePropertiesCommand { Renderer = dynamicImage };
			return base.CreateCommand(renderer);
		}
	}
}
