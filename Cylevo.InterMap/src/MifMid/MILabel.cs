using Cylevo.InterMap.Geometry;
using MapInfo = Cylevo.InterMap.MifMid;
using System.Collections.Generic;
using Cylevo.InterMap.Resources;

namespace Cylevo.InterMap.MifMid
{
	/// <summary>
	/// Specifies the names of label fields and the default text label style 
	/// for the layer referenced by a Table Definition (MifMid) File.
	/// </summary>
	internal class MILabel
	{
		#region Properties

		/// <summary>The options for the styling of the lines drawn between labels and labeled objects.</summary>
		public LabelLineType Line;

		/// <summary>The position of the label with respect to the anchor point.</summary>
		public PositionOrientation Position;

		/// <summary>The font with which the text label is shown.</summary>
		public MapInfo.MIFont Font;

		/// <summary>The pen that shows the location and the position of the label in the table.</summary>
		public MapInfo.MIPen Pen;

		/// <summary>The name of the label fields or expression for the label fields.</summary>
		public List<string> LabelExpression;

		/// <summary>
		/// If set to yes, the labeling engine may omit some labels during rendering. 
		/// If set to no, all labels are displayed up to the point where there are 
		/// 2048 overlapping labels at one location.
		/// </summary>
		public bool IsParallel;

		/// <summary>The zoom range at which labels are shown.</summary>
		public ZoomRange Visibility;

		/// <summary>
		/// If set to yes, all objects receive a label if self explanatory 
		/// information is available for labeling. If set to no, MapInfo labels 
		/// a subset of the geometric primitives based on an internal algorithm.
		/// </summary>
		public bool IsAuto;

		/// <summary>
		/// If set to yes, multiple labels are shown for each geographic object in the table.
		/// </summary>
		public bool IsOverlap;

		/// <summary>
		/// If set to yes, labels that contain the same text will be shown no closer than one inch apart.
		/// </summary>
		public bool IsDuplicates;

		/// <summary>If true, the maximum number of label objects per layer will be limited to MaxLabelsPerLayer.</summary>
		public bool IsMaxLabelsPerLayer;

		/// <summary>Specifies the maximum number of label objects to be displayed.</summary>
		public int MaxLabelsPerLayer;

		/// <summary>
		/// Defines the location of the label with respect to the object being labeled. 
		/// The default offset is 2 points.
		/// </summary>
		public int Offset;

		/// <summary>
		/// If true indicates that this Label defines the styling of the labels on 
		/// the map to which the table defined by this MIF/MID file belongs. 
		/// Only one label definition per table can be a default label definition.
		/// </summary>
		public bool IsDefault;

		/// <summary>The source for the labels defined in this class instance.</summary>
		public List<MILabelObject> Objects;
		#endregion

		#region Constructors
		/// <summary>
		/// Both lists start empty, so callers can add expressions and label objects without null
		/// checks.
		/// </summary>
		public MILabel()
		{
			LabelExpression = new List<string>();
			Objects = new List<MILabelObject>();
		}
		#endregion
	}
}
