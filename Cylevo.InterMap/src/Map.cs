/*
 * Stores a map's coordinate system, tolerance, unit, extents, scales, thematic maps and addresser
 * info, and saves and restores them under matching keys in GetObjectData and the serialization
 * constructor. Most getters demand Read through SecurityManager. Each setter returns early when
 * the value is unchanged, and otherwise demands Edit, stores the value and raises a
 * property-changed notification. The first extent is the reference. Its bounds and coordinate
 * system build the cached permissible-region polygon, which is dropped whenever CoordSystem
 * changes. Extents are also combined into MaxExtent, which InMaxExtent and NormalizeToMaxExtent
 * use to test and clip other extents.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Cylevo.InterMap.Addresser;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Managers;
using Cylevo.InterMap.Resources;
using Cylevo.Sys;

namespace Cylevo.InterMap
{
	/// <summary>
	/// Represents map.
	/// </summary>
	[Serializable]
	public sealed class Map : ProtectedObject
	{
		/// <summary>
		/// The same key names the addresser info in serialized data and in its property-changed
		/// notification.
		/// </summary>
		const string KEY_ADDRESSER_INFO = "AddresserInfo";

		SpatialObject _coordSystem = SpatialObject.DefaultSpatialObject;
		MapAddresserInfo _addresserInfo;
		readonly Extents _extents;
		/// <summary>
		/// Cached permissible-region polygon; null means PermissibleRegion rebuilds it on the next
		/// read.
		/// </summary>
		Primitive _ext;
        readonly Scales _scales;
        readonly ThematicMaps _thematicMaps;
		float _tolerance;
        Unit _unit;

		#region serialization

		Map(SerializationInfo information, StreamingContext context) : base(information, context)
		{
            // Any exception below goes to ProjectManager.OnDeserializationError, so fields not yet
            // read keep their defaults.
            try
            {
                _tolerance = information.GetSingle("Tolerance");
                _unit = (Unit)information.GetValue("Unit", typeof(Unit));
                int code = information.GetInt32("ProjectionCode");
                // Only the numeric code is stored, so the coordinate system is rebuilt from it
                // here.
                _coordSystem = CoordinateSystem.FromCode(code);

                _extents = information.GetValue("Extents", typeof(Extents)) as Extents;
                // Restored extents and scales are linked back to this map as their parent.
                _extents.Parent = this;
                _scales = information.GetValue("Scales", typeof(Scales)) as Scales;
                _scales.Parent = this;
                _thematicMaps = information.GetValue("ThematicMaps", typeof(ThematicMaps)) as ThematicMaps;

                // Older data may lack addresser info; then a fresh one bound to this map is
                // created, otherwise the restored one has its back-reference reset.
                if (!information.TryGetValue(KEY_ADDRESSER_INFO, ref _addresserInfo))
                {
                    _addresserInfo = new MapAddresserInfo(this);
                }
                else
                {
                    _addresserInfo.Map = this;
                }
            }
            catch (Exception exc)
            {
                ProjectManager.OnDeserializationError(this, exc);
            }
		}

        /// <summary>
        /// Serializes this <see cref="Map"/> into SerializationInfo.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			info.AddValue("Tolerance", _tolerance);
			info.AddValue("Unit", _unit);
			// A missing coordinate system is written as code -1.
			int code = _coordSystem != null ? _coordSystem.Code : -1;
			info.AddValue("ProjectionCode", code);

			info.AddValue("Extents", _extents);
			info.AddValue("Scales", _scales);
			info.AddValue("ThematicMaps", _thematicMaps);
			info.AddValue(KEY_ADDRESSER_INFO, _addresserInfo);
		}

        #endregion

		/// <summary>
		/// Identifies layer that represents some addresser object.
		/// </summary>
		public enum AddresserObjectType
		{
			Undefined = 0,
			Region,
			Area,
			MO,
			Town,
			TownArea,
			Street
		}

		/// <summary>
		/// Initializes new instance of <see cref="Map"/>
		/// </summary>
		public Map()
		{
			// The flag stays set while the defaults below are built and is cleared only at the
			// end.
			IsConstructingOrCloning = true;

			Name = ObjectNames.STR_Map_Name;
			_tolerance = 0f;
			_unit = Unit.Meter;
			_coordSystem = SpatialObject.DefaultSpatialObject;
			_thematicMaps = new ThematicMaps { Parent = this };
			_scales = new Scales { Parent = this };
			_extents = new Extents { Parent = this };

			// Default reference extent: the whole world in code 4326, longitude -180..180 and
			// latitude -85..85.
			Extent ext1 = new Extent { CoordSystem = CoordinateSystem.FromCode(4326), XMin = -180, YMin = -85, XMax = 180, YMax = 85, Description = "Весь мир" };
			_extents.Add(ext1);
			// Two default scales, 10 and 1e9, so GetMaxScale and GetMinScale have results on a new
			// map.
			Scale scale1 = new Scale { Value = 10f };
			_scales.Add(scale1);
			Scale scale2 = new Scale { Value = 1e+9f };
			_scales.Add(scale2);

			_addresserInfo = new MapAddresserInfo(this);
			IsConstructingOrCloning = false;
		}

		private Primitive _TransformPermissibleRegion(Primitive source)
		{
			// Extent points are in the first extent's system; they are reprojected only when both
			// systems exist and their codes differ, otherwise the source is returned as is.
			SpatialObject dataSpatialObject = _extents[0].CoordSystem;
			if (_coordSystem != null &&
				dataSpatialObject != null &&
				_coordSystem.Code != dataSpatialObject.Code)
			{
				return source.Transform(GeoTransform.Construct(dataSpatialObject, _coordSystem));
			}
			return source;
		}

		/// <summary>
		/// Cloning of <see cref="Map"/> is not supported.
		/// </summary>
		/// <returns></returns>
		public override InterMapObject CreateClone()
		{
			// Always throws, so a Map cannot be duplicated through the clone path.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Gets <see cref="Project" /> that is owner project of this <see cref="Map" />.
		/// </summary>
		public override Project OwnerProject => Parent as Project;

        /// <summary>
		/// Gets and sets addresser information.
		/// </summary>
		public MapAddresserInfo AddresserInfo
		{
			get
			{
				SecurityManager.Demand(this, ActionType.Read);

				return _addresserInfo;
			}
			internal set
			{
				// The equality check comes before the Edit demand, so assigning an equal value
				// needs no edit right.
				if (MapAddresserInfo.AreEqual(_addresserInfo, value))
				{
					return;
				}

				SecurityManager.Demand(this, ActionType.Edit);
				_addresserInfo = value;
				// The new info gets its Map back-reference reset to this map.
				_addresserInfo.Map = this;
				OnPropertyChanged(KEY_ADDRESSER_INFO);
			}
		}

		/// <summary>
		/// Gets and sets <see cref="Map">Map's</see> <see cref="SpatialObject">coordinate system</see>.
		/// </summary>
		public SpatialObject CoordSystem
		{
			get
			{
				SecurityManager.Demand(this, ActionType.Read);

				return _coordSystem;
			}
			set
			{
				if (_coordSystem == value)
				{
					return;
				}

				SecurityManager.Demand(this, ActionType.Edit);
				_coordSystem = value;
				// Changing the system clears the geometry of every thematic layer's underlying
				// layer, so it is rebuilt in the new projection.
				foreach (ThematicMap thematicMap in _thematicMaps)
				{
					foreach (ThematicLayer thematicLayer in thematicMap.ThematicLayers)
					{
						thematicLayer.ObjectClass.Layer.Geometry.Clear(false);
					}
				}

				// Drops the cached region so PermissibleRegion rebuilds it in the new system.
				if (_ext != null)
				{
					_ext = null;
				}
				OnPropertyChanged("CoordSystem");
			}
		}

        /// <summary>
        /// Gets a <see cref="Map"/>'s extents.
        /// </summary>
        public Extents Extents
		{
			get
			{
				SecurityManager.Demand(this, ActionType.Read);

				return _extents;
			}
		}

        /// <summary>
        /// Gets a MaxExtent of this <see cref="Map"/>.
        /// </summary>
        public ExtentF MaxExtent
		{
			get
			{
				// Requires at least one extent. A degenerate first extent with no coordinate
				// system is overwritten in place with the world default.
				Extent extent0 = _extents[0];
				if (extent0.XMax == extent0.XMin && extent0.CoordSystem == null)
				{
					extent0.CoordSystem = CoordinateSystem.FromCode(4326);
					extent0.XMin = -180;
					extent0.YMin = -85;
					extent0.XMax = 180;
					extent0.YMax = 85;
				}

				// Reading CoordSystem through its getter applies the Read demand here too.
				GeoTransform geoTransform = GeoTransform.Construct(extent0.CoordSystem, CoordSystem);
				ExtentF ret = geoTransform.Transform(extent0.ToExtent());

				for (int i = 1; i < _extents.Count; i++)
				{
					geoTransform = GeoTransform.Construct(_extents[i].CoordSystem, CoordSystem);
					var ext = geoTransform.Transform(_extents[i].ToExtent());
					// Each further extent, reprojected into the map's system, replaces the running
					// result whenever ret.IsInside(ext) is true.
					if (ret.IsInside(ext))
					{
						ret = ext;
					}
				}
				return ret;
			}
		}

        /// <summary>
        /// Gets a <see cref="Map"/>'s region in which objects are allowed.
        /// </summary>
        public Primitive PermissibleRegion
		{
			get
			{
				SecurityManager.Demand(this, ActionType.Read);

				if (_ext == null)
				{
					// An empty polygon is cached when there are no extents, so later reads return
					// it without rebuilding.
					_ext = new Primitive(GeometryType.Polygon, 0);

					if (_extents.Count > 0)
					{
						Extent ext = _extents[0];
						Part part = new Part();
						// Corners in order (XMin,YMin), (XMin,YMax), (XMax,YMax), (XMax,YMin); the
						// world default gives (-180,-85), (-180,85), (180,85), (180,-85).
						part.AddPoint(ext.XMin, ext.YMin);
						part.AddPoint(ext.XMin, ext.YMax);
						part.AddPoint(ext.XMax, ext.YMax);
						part.AddPoint(ext.XMax, ext.YMin);
						_ext.AddPart(part);
						_ext = _TransformPermissibleRegion(_ext);
					}
				}
				return _ext;
			}
		}

		/// <summary>
		/// Gets <see cref="Map">Map's</see> <see cref="Scales">scales</see>.
		/// </summary>
		public Scales Scales
		{
			get
			{
				SecurityManager.Demand(this, ActionType.Read);

				return _scales;
			}
		}

		/// <summary>
		/// Gets <see cref="Map">Map's</see> <see cref="ThematicMaps">thematic maps</see>.
		/// </summary>
		public ThematicMaps ThematicMaps
		{
			get
			{
				SecurityManager.Demand(this, ActionType.Read);

				return _thematicMaps;
			}
		}

		/// <summary>
		/// Gets and sets a <see cref="Map">map's</see> tolerance.
		/// </summary>
		public float Tolerance
		{
			get
			{
				SecurityManager.Demand(this, ActionType.Read);

				return _tolerance;
			}
			internal set
			{
				// Unchanged values return before the Edit demand, as in the other setters.
				if (_tolerance == value)
				{
					return;
				}

				SecurityManager.Demand(this, ActionType.Edit);
				_tolerance = value;
				OnPropertyChanged("Tolerance");
			}
		}

        /// <summary>
        /// Gets and sets a <see cref="Map">map's</see> unit.
        /// </summary>
        public Unit Unit
		{
			get
			{
				SecurityManager.Demand(this, ActionType.Read);

				return _unit;
			}
			internal set
			{
				if (_unit == value)
				{
					return;
				}

				SecurityManager.Demand(this, ActionType.Edit);
				_unit = value;
				OnPropertyChanged("Unit");
			}
		}

		///<inheritdoc />
		protected override Bitmap CreatePreview(Size size)
		{
			return Images.Type_Map;
		}

		#region Protected members

		/// <summary>
		/// Gets children flat list.
		/// </summary>
		/// <returns></returns>
		internal override InterMapObject[] GetChildren()
		{
			// Builds the flat list in a fixed order: the base children, then each thematic map
			// followed by its descendants, then each extent, then each scale.
			List<InterMapObject> list = new List<InterMapObject>(base.GetChildren());
			foreach (ThematicMap thematicMap in _thematicMaps)
			{
				list.Add(thematicMap);
				list.AddRange(thematicMap.GetChildren());
			}
			foreach (Extent extent in _extents)
			{
				list.Add(extent);
				list.AddRange(extent.GetChildren());
			}
			foreach (Scale scale in _scales)
			{
				list.Add(scale);
				list.AddRange(scale.GetChildren());
			}
			return list.ToArray();
		}

        #endregion

		internal Scale GetMaxScale()
        {
            // Returns the scale with the smallest Value; for the defaults 10 and 1e9 it returns
            // 10. Ties keep the first found, and an empty collection gives null.
            Scale retScale = null;
            foreach (Scale scale in _scales)
            {
                if (retScale == null)
                {
                    retScale = scale;
                }

                if (retScale.Value > scale.Value)
                {
                    retScale = scale;
                }
            }
            return retScale;
        }

        internal Scale GetMinScale()
        {
            // Mirror of GetMaxScale: returns the largest Value, 1e9 for the defaults, or null when
            // empty.
            Scale retScale = null;
            foreach (Scale scale in _scales)
            {
                if (retScale == null)
                {
                    retScale = scale;
                }

                if (retScale.Value < scale.Value)
                {
                    retScale = scale;
                }
            }
            return retScale;
        }

        /// <summary>
        /// Gets a flat list of thematic layers that this <see cref="Map"/> contains.
        /// </summary>
        /// <returns></returns>
        public ThematicLayer[] GetAllThematicLayers()
        {
            // Layers come in thematic-map order, with each map's layers in their own order.
            List<ThematicLayer> res = new List<ThematicLayer>();
            foreach (ThematicMap thematicMap in _thematicMaps)
            {
                res.AddRange(thematicMap.ThematicLayers);
            }

            return res.ToArray();
        }

        /// <summary>
        /// Проверяет попадает ли экстент во внешний экстент.
        /// </summary>
        /// <param name="ext"></param>
        /// <returns></returns>
        public bool InMaxExtent(ExtentF ext)
		{
			ExtentF maxext = this.MaxExtent;
			// Returns false only when ext lies wholly on one side of MaxExtent, and an edge that
			// merely touches counts as outside. With max X -180..180, ext X 180..200 gives false.
			if (ext.XMin <= maxext.XMin && ext.XMax <= maxext.XMin)
			{
				return false;
			}
			if (ext.XMin >= maxext.XMax && ext.XMax >= maxext.XMax)
			{
				return false;
			}
			if (ext.YMin <= maxext.YMin && ext.YMax <= maxext.YMin)
			{
				return false;
			}
			if (ext.YMin >= maxext.YMax && ext.YMax >= maxext.YMax)
			{
				return false;
			}
			return true;
		}

        /// <summary>
        /// Приводит экстент к внешнему экстенту.
        /// </summary>
        /// <param name="ext"></param>
        /// <returns></returns>
        public bool NormalizeToMaxExtent(ref ExtentF ext)
		{
			ExtentF maxext = this.MaxExtent;
			// When there is no overlap, ext is left unchanged and false is returned.
			if (!this.InMaxExtent(ext))
			{
				return false;
			}
			// Each side is clipped separately; with max X -180..180, ext X -200..0 becomes
			// -180..0.
			if (ext.XMin < maxext.XMin)
			{
				ext.XMin = maxext.XMin;
			}
			if (ext.XMax > maxext.XMax)
			{
				ext.XMax = maxext.XMax;
			}
			if (ext.YMin < maxext.YMin)
			{
				ext.YMin = maxext.YMin;
			}
			if (ext.YMax > maxext.YMax)
			{
				ext.YMax = maxext.YMax;
			}
			return true;
		}
	}
}
