using Cylevo.InterMap.Geometry;
using MapInfo = Cylevo.InterMap.MifMid;
using Cylevo.InterMap.Resources;

namespace Cylevo.InterMap.MifMid
{
	/// <summary>
	/// Specifies the properties of a text label used in Table Files.
	/// </summary>
	internal class MILabelObject
	{
		#region Fields
		/// <summary>
		/// Geo object id <para>Use observe of group LabelObjects attribute objectId</para>
		/// </summary>
		public int ObjectId;

		/// <summary>
		/// Alias of table which contains geo object. 
		/// Use observe of group LabelObjects attribute tableAlias
		/// </summary>
		public string TableAlias;

		/// <summary>
		/// Visible of label. 
		/// Use observe of group LabelObjects attribute visible
		/// </summary>
		public bool IsVisible;

		/// <summary>The position of the label in paper units: in, mm, cm, or pt.</summary>
		public MapInfo.MIPointF Anchor;

		/// <summary>The text of the label.</summary>
		public string Text;

		/// <summary>The position of the label with respect to the anchor point.</summary>
		public PositionOrientation Position;

		/// <summary>The font with which the text label is shown.</summary>
		public MapInfo.MIFont Font;

		/// <summary>The pen that shows the location and the position of the label in the table.</summary>
		public MapInfo.MIPen Pen;

		/// <summary>The options for the styling of the lines drawn between labels and labeled objects.</summary>
		public LabelLineType Line;

		/// <summary>The counterclockwise angle of rotation of the text label. The default is 0.</summary>
		public double Angle;

		/// <summary>
		/// Defines the location of the label with respect to the object being labeled. 
		/// The default offset is 2 points.
		/// </summary>
		public int Offset;

		/// <summary>
		/// Start coordinates of the label line representing the label's 
		/// connection to the object being labeled. These are used only 
		/// if the LineType is set to Simple. The coordinates are expressed 
		/// in the units of the table in which the objects reside.
		/// </summary>
		public MapInfo.MIPointF Callout;
		#endregion
	}
}
