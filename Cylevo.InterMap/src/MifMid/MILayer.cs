using System;
using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap.MifMid
{
	/// <summary>
	/// Specifies attributes for a displayed layer and its tables.
	/// </summary>
	internal class MILayer
	{
		/// <summary>Identifier of layer<para>Use observe of group Layers attribute layerId</para></summary>
		public string LayerId;

		/// <summary>Name of widget which processes the mif/mid file<para>Use observe of group Layers attribute activator</para></summary>
		public FileActivator Activator;

		/// <summary>Edit of layer<para>Use observe of group Layers attribute editable</para></summary>
		public bool IsEditable;

		/// <summary>Select of layer<para>Use observe of group Layers attribute selectable</para></summary>
		public bool IsSelectable;

		/// <summary>Minimum and maximum boundaries of the layer<para>Use observes of group Layers attribute minZoom and maxZoom</para>
		/// <para><see cref="ZoomRange"/></para></summary>
		public ZoomRange ZoomRange;

		/// <summary>
		/// Public layer flag with no summary of its own; no code shown here reads it.
		/// </summary>
		public bool IsArrows;

		public bool IsCentroids;

		/// <summary>Default zoom range<para>Use observe of group Layers attribute default</para><para><see cref="ZoomRange"/></para></summary>
		public bool IsDefaultZoomRange;

		/// <summary>Node of layer<para>Use observe of group Layers attribute node</para></summary>
		public bool IsNodes;

		/// <summary>
		/// Label definition and default style in which to apply labels on the table<para>Look to 2.1.1</para>
		/// <para><see cref="MILabel"/></para>
		/// </summary>
		public MILabel Label;

		/// <summary>
		/// Display option<para>Look to 2.1.2</para><para><see cref="DisplayLayer"/></para>
		/// </summary>
		public DisplayLayer Display;

		/// <summary>
		/// Line, Pen, Brush, Symbol and Font are layer styles; any of them may be null when the
		/// layer does not set one.
		/// </summary>
		public MIPen Line;

		public MIPen Pen;

		public MIBrush Brush;

		public MISymbol Symbol;

		public MIFont Font;
	}
}
