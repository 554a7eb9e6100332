/*
 * Defines four sealed Symbol kinds: polygons, polylines, points, and a composite that sends each
 * map object to one of several sub-symbols. Each simple kind fixes its GeometryType and lazily
 * builds one shared static Default holding a single renderer. Drawing follows a BeginDraw, Draw
 * per object, EndDraw cycle. LineSymbol uses that cycle to defer objects and draw them renderer by
 * renderer, while MultiSymbol starts each sub-symbol on first use and finishes only those it used.
 * MultiSymbol keeps a sub-symbol index in a named semantic field of each map object and falls back
 * to default indices when the field is absent.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Helpers;
using Cylevo.InterMap.Managers;
using Cylevo.InterMap.Resources;

namespace Cylevo.InterMap
{
	[Serializable]
	public sealed class FillSymbol : Symbol
	{
		/// <summary>
		/// Built on first read and reused afterwards, so every caller, including MultiSymbol
		/// defaults, shares and sees changes to the same instance.
		/// </summary>
		public static FillSymbol Default => _DefaultSymbol ?? (_DefaultSymbol = _CreateDefaultSymbol());

		static FillSymbol _DefaultSymbol;
		static FillSymbol _CreateDefaultSymbol()
		{
			// The initializer runs after the constructor, so this Name replaces the localized name
			// the constructor set.
			var symbol = new FillSymbol
			{
				Name = "DefaultVirtualFillSymbol"
			};
			var renderer = new Renderer_Fill()
			{
				BrushColor = Color.Gray,
				PenColor = Color.Black,
				PenWidth = 1,
			};
			symbol.Renderers.Add(renderer);
			return symbol;
		}


		/// <summary>
		/// Инициализирует новый экземпляр класса.
		/// </summary>
		public FillSymbol()
		{
			IsConstructingOrCloning = true;
			// Localized name taken from the resources; the static Default symbols overwrite it
			// with their own names.
			Name = ObjectNames.STR_Symbol_Fill_Name;
			IsConstructingOrCloning = false;
		}


		#region Serialization/deserialization

		/// <summary>
		/// Serialization constructor; all state is restored by the base constructor.
		/// </summary>
		private FillSymbol(SerializationInfo information, StreamingContext context) : base(information, context)
		{
		}

		#endregion

		#region Renderer

		/// <summary>
		/// Возвращает тип геометрии для геометрических примитивов, к которым можно применять этот рендерер.
		/// </summary>
		public override GeometryType GeometryType => GeometryType.GeometryPolygon;

		#endregion
	}


	[Serializable]
	public sealed class LineSymbol : Symbol
	{
		static LineSymbol _DefaultSymbol;
		/// <summary>
		/// Throws if a default already exists; the Default getter only calls this while the field
		/// is null.
		/// </summary>
		static void _InitDefaultSymbol()
		{
			if (_DefaultSymbol != null)
				throw new Exception();
			
			var renderer = new Renderer_Line
			{
				PenColor = Color.Black,
				PenWidth = 1,
			};

			_DefaultSymbol = new LineSymbol
			{
				Name = "DefaultVirtualLineSymbol",
			};
			_DefaultSymbol.Renderers.Add(renderer);
		}

		/// <summary>
		/// Символ по умолчанию.
		/// </summary>
		public static LineSymbol Default
		{
			get
			{
				if (_DefaultSymbol == null)
					_InitDefaultSymbol();
				return _DefaultSymbol;
			}
		}

		/// <summary>
		/// Objects deferred during one draw cycle, filled by Draw and consumed by EndDraw.
		/// </summary>
		readonly List<MapObject> _list = new List<MapObject>();

		#region Constructors and destructor

		/// <summary>
		/// Инициализирует новый экземпляр класса.
		/// </summary>
		public LineSymbol()
		{
			IsConstructingOrCloning = true;
			Name = ObjectNames.STR_Symbol_Line_Name;
			IsConstructingOrCloning = false;
		}

		#endregion

		#region Serialization/deserialization

		LineSymbol(SerializationInfo information, StreamingContext context)
			: base(information, context)
		{
		}

		#endregion

		#region Renderer

		/// <summary>
		/// Возвращает тип геометрии для геометрических примитивов, к которым можно применять этот рендерер.
		/// </summary>
		public override GeometryType GeometryType => GeometryType.GeometryPolyline;

		public override void BeginDraw(ThematicLayer thematicLayer, RenderContext renderContext)
		{
			// Clearing first drops any objects left over from an earlier cycle before the base
			// starts the new one.
			_list.Clear();
			base.BeginDraw(thematicLayer, renderContext);
		}

		public override void Draw(MapObject mapObject, DrawMode drawMode)
		{
			// Deferral applies only in Standard mode with more than one renderer and IsDrawByLayer
			// set. Any other case is drawn at once by the base.
			if (drawMode == DrawMode.Standard && Renderers.Count > 1 && IsDrawByLayer)
			{
				_list.Add(mapObject);
				return;
			}
			base.Draw(mapObject, drawMode);
		}

		/// <summary>
		/// With two renderers R1, R2 and objects o1, o2, o3 the order is R1 on o1, o2, o3, then R2
		/// on o1, o2, o3. All of R2's output therefore lies over all of R1's rather than
		/// alternating per object.
		/// </summary>
		public override void EndDraw()
		{
			if (_list.Count > 0 && IsDrawByLayer)
			{
				foreach (var renderer in Renderers)
					if (renderer.Enabled)
						foreach (var mapObject in _list)
							renderer.Draw(mapObject, DrawMode.Standard);
			}
			// The list is emptied in every case before the base finishes the cycle.
			_list.Clear();
			base.EndDraw();
		}

		#endregion
	}


	[Serializable]
	public sealed class MultiSymbol : Symbol
	{
		/// <summary>
		/// Field name used when none is given or when the deserialized name is null or empty.
		/// </summary>
		const string DEFAULT_SYMBOL_FIELD_NAME = "MULTISYMBOL";

		#region Constructors and destructor

		/// <summary>
		/// Инициализирует новый экземпляр класса.
		/// </summary>
		public MultiSymbol(GeometryType geometryType = GeometryType.GeometryUnknown)
		{
			IsConstructingOrCloning = true;
			_GeometryType = geometryType;
			Name = ObjectNames.STR_Symbol_Point_Name;

			_SubSymbols = new List<Symbol>();
			_UsedSubSymbols = new List<int>();
			_SymbolFieldName = DEFAULT_SYMBOL_FIELD_NAME;
			_IsApplied = false;

			// Must run after the lists are created, because it appends the default symbols to
			// _SubSymbols.
			_SetDefaultSymbol();
			IsConstructingOrCloning = false;
		}

		static MultiSymbol _DefaultPointMultiSymbol;
		/// <summary>
		/// Each of these four shared composites is created on first read with its own geometry
		/// type.
		/// </summary>
		public static MultiSymbol DefaultPointMultiSymbol
		{
			get
			{
				if (_DefaultPointMultiSymbol == null)
					_DefaultPointMultiSymbol = new MultiSymbol(GeometryType.GeometryPoint);
				return _DefaultPointMultiSymbol;
			}
		}

		static MultiSymbol _DefaultLineMultiSymbol;
		public static MultiSymbol DefaultLineMultiSymbol
		{
			get
			{
				if (_DefaultLineMultiSymbol == null)
					_DefaultLineMultiSymbol = new MultiSymbol(GeometryType.GeometryPolyline);
				return _DefaultLineMultiSymbol;
			}
		}

		static MultiSymbol _DefaultFillMultiSymbol;
		public static MultiSymbol DefaultFillMultiSymbol
		{
			get
			{
				if (_DefaultFillMultiSymbol == null)
					_DefaultFillMultiSymbol = new MultiSymbol(GeometryType.GeometryPolygon);
				return _DefaultFillMultiSymbol;
			}
		}

		static MultiSymbol _DefaultMultiSymbol;
		public static MultiSymbol DefaultMultiSymbol
		{
			get
			{
				if (_DefaultMultiSymbol == null)
					_DefaultMultiSymbol = new MultiSymbol(GeometryType.GeometryUnknown);
				return _DefaultMultiSymbol;
			}
		}

		#endregion

		#region Serialization/deserialization

		/// <summary>
		/// Maps each registered sub-symbol object to its position in _SubSymbols. Being a field
		/// initializer, it also exists in the serialization constructor.
		/// </summary>
		Dictionary<Symbol, int> _SubSymbolsTable = new Dictionary<Symbol, int>();

		MultiSymbol(SerializationInfo information, StreamingContext context)
			: base(information, context)
		{
			_SubSymbols = new List<Symbol>();
			_UsedSubSymbols = new List<int>();

			// Only the geometry type and field name are read here. The sub-symbol list is rebuilt
			// by _SetDefaultSymbol, so it starts with just the default entries.
			try
			{
				var value = information.GetValue("GeometryType", typeof(GeometryType));
				_GeometryType = (GeometryType)value;
				_SymbolFieldName = information.GetString("SymbolFieldName");
			}
			catch (Exception ex)
			{
                // A failed read is reported and construction continues; an unread field name is
                // replaced by the default below.
                ProjectManager.OnDeserializationError(this, ex);
			}

			if (string.IsNullOrEmpty(_SymbolFieldName))
				_SymbolFieldName = DEFAULT_SYMBOL_FIELD_NAME;

			_SetDefaultSymbol();
		}

		/// <summary>
		/// Выбирает символ по умолчанию по типу геометрии и регистрирует его индекс.
		/// </summary>
		void _SetDefaultSymbol()
		{
			// On a fresh mixed-type instance the point, line and fill defaults get indices 0, 1
			// and 2. The fill default also becomes DefaultSymbol, so _DefaultSymbolIndex is found
			// as 2. A fixed type registers a single entry at index 0.
			if (_GeometryType == GeometryType.GeometryPoint)
				_DefaultSymbol = PointSymbol.Default;
			else if (_GeometryType == GeometryType.GeometryPolyline)
				_DefaultSymbol = LineSymbol.Default;
			else if (_GeometryType == GeometryType.GeometryPolygon)
				_DefaultSymbol = FillSymbol.Default;
			else
			{
				_DefaultPointSymbolIndex = _GetSymbolIndex(PointSymbol.Default);
				_DefaultLineSymbolIndex = _GetSymbolIndex(LineSymbol.Default);
				_DefaultFillSymbolIndex = _GetSymbolIndex(FillSymbol.Default);
				_DefaultSymbol = FillSymbol.Default;
			}

			_DefaultSymbolIndex = _GetSymbolIndex(_DefaultSymbol);
		}


		/// <summary>
		/// Returns the existing index, or appends the symbol. With list [P, L, F], a new symbol S
		/// gets 3, and asking again returns 3.
		/// </summary>
		int _GetSymbolIndex(Symbol symbol)
		{
			int index;
			if (!_SubSymbolsTable.TryGetValue(symbol, out index))
			{
				index = _SubSymbols.Count;
				_SubSymbols.Add(symbol);
				_SubSymbolsTable.Add(symbol, index);
			}
			return index;
		}

		/// <summary>
		/// The index stored in the object's semantic field wins. Without it, a mixed-type composite
		/// picks by the object's own geometry and throws for any other geometry type, while a fixed
		/// type uses _DefaultSymbolIndex. A stored value outside the list makes the indexing in
		/// Draw or CreatePreview throw.
		/// </summary>
		int _GetSymbolIndex(MapObject mapObject)
		{
			int index;
			if (!mapObject.Semantics.TryGetValue(_SymbolFieldName, out index))
			{
				if (_GeometryType == GeometryType.GeometryUnknown ||
					_GeometryType == GeometryType.GeometryGroup)
				{
					if (mapObject.Geometry.GeometryType == GeometryType.GeometryPoint)
						index = _DefaultPointSymbolIndex;
					else if (mapObject.Geometry.GeometryType == GeometryType.GeometryPolyline)
						index = _DefaultLineSymbolIndex;
					else if (mapObject.Geometry.GeometryType == GeometryType.GeometryPolygon)
						index = _DefaultFillSymbolIndex;
					else
						throw new Exception();
				}
				else
					index = _DefaultSymbolIndex;
			}
			return index;
		}

		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Writes the same two keys that the serialization constructor reads back.
			base.GetObjectData(info, context);
			info.AddValue("GeometryType", _GeometryType);
			info.AddValue("SymbolFieldName", _SymbolFieldName);
		}

		#endregion

		#region Cloning

		/// <summary>
		/// Создает копию экземпляра класса.
		/// </summary>
		/// <returns>Новый экземпляр класса, идентичный оригиналу по значениям свойств и полей.</returns>
		public override InterMapObject CreateClone()
		{
			// The clone registers its own defaults in the constructor; CopyPropertiesFrom then
			// replaces them.
			var cloneInstance = new MultiSymbol(GeometryType);
			try
			{
				cloneInstance.IsConstructingOrCloning = true;
				cloneInstance.CopyPropertiesFrom(this);
				return cloneInstance;
			}
			finally
			{
				cloneInstance.IsConstructingOrCloning = false;
			}
		}

		/// <summary>
		/// Копирует свойства и поля другого экземпляра в этот экземпляр.
		/// </summary>
		/// <param name="source">Экземпляр-источник значений свойств и полей.</param>
		protected override void CopyPropertiesFrom(InterMapObject source)
		{
			// Sub-symbols are cloned one by one into the same positions, so indices already stored
			// in map objects select the matching clone. A source default that is not in the list
			// is cloned separately. The geometry type comes from the constructor used by
			// CreateClone.
			base.CopyPropertiesFrom(source);
			if (source is MultiSymbol src)
			{
				_SymbolFieldName = src._SymbolFieldName;
				_SubSymbols.Clear();
				_SubSymbolsTable.Clear();
				_DefaultSymbol = null;
				for (var i = 0; i < src._SubSymbols.Count; i++)
				{
					var subSymbol = src._SubSymbols[i];
					var symbolClone = (Symbol)subSymbol.CreateClone();
					_SubSymbols.Add(symbolClone);
					_SubSymbolsTable[symbolClone] = i;
					if (ReferenceEquals(src.DefaultSymbol, subSymbol))
						_DefaultSymbol = symbolClone;
				}
				if (_DefaultSymbol == null)
					_DefaultSymbol = (Symbol)src.DefaultSymbol?.CreateClone();
				_DefaultSymbolIndex = src._DefaultSymbolIndex;
				_DefaultPointSymbolIndex = src._DefaultPointSymbolIndex;
				_DefaultLineSymbolIndex = src._DefaultLineSymbolIndex;
				_DefaultFillSymbolIndex = src._DefaultFillSymbolIndex;
			}
		}

		#endregion

		/// <summary>
		/// Устанавливает для заданного объекта карты его внутренний символ для примера.
		/// </summary>
		/// <param name="mapObject">Объект карты.</param>
		/// <param name="symbol">Символ.</param>
		public void SetMapObjectSymbol(MapObject mapObject, Symbol symbol)
		{
			// A mixed-type composite only requires the symbol to match the object. A fixed type
			// requires both the object and the symbol to have the composite's own type.
			if (_GeometryType == GeometryType.GeometryUnknown ||
				_GeometryType == GeometryType.GeometryGroup)
			{
				if (mapObject.Geometry.GeometryType != symbol.GeometryType)
					throw new Exception("Заданный символ не соответсвует типу геометрии объекта карты.");
			}
			else
			{
				if (mapObject.Geometry.GeometryType != _GeometryType)
					throw new Exception("Данный мультисимвол не совместим с типом геометрии заданного объекта карты.");

				if (symbol.GeometryType != _GeometryType)
					throw new Exception("Символ symbol не совместим с типом геометрии заданного объекта карты.");
			}

			// The symbol is registered if new, its index is written into the object's field, and
			// SymbolFieldName is frozen.
			var index = _GetSymbolIndex(symbol);
			mapObject[_SymbolFieldName] = index;
			_IsApplied = true;
		}

		/// <summary>
		/// Создает превью в указанным размером и для указанного режима рисования.
		/// </summary>
		/// <param name="imageSize">Размер превью.</param>
		/// <param name="drawMode">Режим рисования.</param>
		/// <param name="broken">Имитирует разорванную линию.</param>
		public override Bitmap CreatePreview(Size imageSize, DrawMode drawMode, bool broken, MapObject sampleMapObject)
		{
			// Previews with the same sub-symbol that Draw would choose for the sample; a null
			// sample gives null.
			if (sampleMapObject == null)
				return null;
			var index = _GetSymbolIndex(sampleMapObject);
			var symbol = _SubSymbols[index];
			if (symbol == null)
				return null;
			return symbol.CreatePreview(imageSize, drawMode, broken, sampleMapObject);
		}

		#region Renderer

		public override GeometryType GeometryType => _GeometryType;

		#region SymbolFieldName

		string _SymbolFieldName;
		/// <summary>
		/// Получает и задает имя поля, в котором хранится информации об используемом символе.
		/// </summary>
		public string SymbolFieldName
		{
			get => _SymbolFieldName;
			// Setting the same value does nothing. After SetMapObjectSymbol has run, a change
			// throws, since objects already hold indices under the old name. Null or empty names
			// throw.
			set
			{
				if (_SymbolFieldName == value)
					return;
				if (_IsApplied)
					throw new Exception("Имя поля мультисимвола нельзя менять после того, как для некоторых объектов был выполнен метод SetMapObjectSymbol()");
				if (string.IsNullOrEmpty(value))
					throw new ArgumentException();
				_SymbolFieldName = value;
			}
		}
		#endregion

		Symbol _DefaultSymbol;
		public Symbol DefaultSymbol
		{
			get => _DefaultSymbol;

			// The new symbol is registered, so _DefaultSymbolIndex points at it. A mixed-type
			// composite picks by per-geometry indices, so there the default only affects
			// CreatePreviewMapObject.
			set
			{
				if (value == _DefaultSymbol)
					return;
				_DefaultSymbol = value;
				_DefaultSymbolIndex = _GetSymbolIndex(_DefaultSymbol);
			}
		}

		GeometryType _GeometryType;

		bool _IsApplied;
		List<Symbol> _SubSymbols;
		/// <summary>
		/// Indices whose sub-symbol was started in the current cycle, in first-use order.
		/// </summary>
		List<int> _UsedSubSymbols;
		bool _IsDrawing;
		/// <summary>
		/// Per-index flags marking which sub-symbols have had BeginDraw called in the current
		/// cycle.
		/// </summary>
		bool[] _SubSymbolsInitialized;
		/// <summary>
		/// Arguments kept from BeginDraw and passed later to each sub-symbol on its first use.
		/// </summary>
		BeginDrawArgs _BeginDrawArgs;

		int _DefaultSymbolIndex;
		int _DefaultPointSymbolIndex;
		int _DefaultLineSymbolIndex;
		int _DefaultFillSymbolIndex;

		struct BeginDrawArgs
		{
			public ThematicLayer ThematicLayer;
			public RenderContext RenderContext;
		}


		public override void BeginDraw(ThematicLayer thematicLayer, RenderContext renderContext)
		{
			// A nested BeginDraw throws; no sub-symbol is started here.
			if (_IsDrawing)
				throw new Exception();

			_IsDrawing = true;

			// When reallocated because the count changed, the array starts with every flag false.
			if (_SubSymbolsInitialized == null ||
				_SubSymbolsInitialized.Length != _SubSymbolsTable.Count)
			{
				_SubSymbolsInitialized = new bool[_SubSymbolsTable.Count];
			}

			_BeginDrawArgs.ThematicLayer = thematicLayer;
			_BeginDrawArgs.RenderContext = renderContext;

			_UsedSubSymbols.Clear();
		}

		public override void EndDraw()
		{
			// EndDraw without BeginDraw throws.
			if (!_IsDrawing)
				throw new Exception();

			// Only sub-symbols actually used are finished, in first-use order. Their flags are
			// reset so the array can be reused next cycle.
			foreach (var index in _UsedSubSymbols)
			{
				if (!_SubSymbolsInitialized[index])
					throw new Exception();

				_SubSymbols[index].EndDraw();
				_SubSymbolsInitialized[index] = false;
			}
			_UsedSubSymbols.Clear();

			_IsDrawing = false;

			_BeginDrawArgs.ThematicLayer = null;
			_BeginDrawArgs.RenderContext = null;
		}

		/// <summary>
		/// For objects with indices 2, 0, 2 the sequence is: start sub-symbol 2, draw; start
		/// sub-symbol 0, draw; draw with 2. _UsedSubSymbols ends as [2, 0]. An index beyond the
		/// flag array, such as a symbol registered after BeginDraw, throws.
		/// </summary>
		public override void Draw(MapObject mapObject, DrawMode drawMode)
		{
			if (!_IsDrawing)
				throw new Exception();

			var index = _GetSymbolIndex(mapObject);
			var subSymbol = _SubSymbols[index];

			if (!_SubSymbolsInitialized[index])
			{
				subSymbol.BeginDraw(_BeginDrawArgs.ThematicLayer, _BeginDrawArgs.RenderContext);
				_SubSymbolsInitialized[index] = true;
				_UsedSubSymbols.Add(index);
			}
			subSymbol.Draw(mapObject, drawMode);
		}

		protected override MapObject CreatePreviewMapObject(int w, int h, bool broken, MapObject sampleMapObject)
		{
			GeometryType geometryType;
			// A mixed-type composite takes the sample's geometry type, or else the default
			// symbol's.
			if (GeometryType == GeometryType.GeometryUnknown ||
				GeometryType == GeometryType.GeometryGroup)
			{
				if (sampleMapObject != null && sampleMapObject.Geometry != null)
					geometryType = sampleMapObject.Geometry.GeometryType;
				else
					geometryType = DefaultSymbol.GeometryType;
			}
			else
				geometryType = GeometryType;

			return Renderer.CreatePreviewMapObject(w, h, broken, geometryType, sampleMapObject);
		}

		#endregion
	}





	[Serializable]
	public sealed class PointSymbol : Symbol
	{
		static PointSymbol _DefaultSymbol;
		static void _InitDefaultSymbol()
		{
			if (_DefaultSymbol != null)
				throw new Exception();
			
			// The default renders a single character from a TrueType font in black.
			var renderer = new Renderer_Point_TrueTypeSymbol
			{
				CharNumber = (byte)'·',
				FontFamilyName = "Symbol",
				FontSize = 16.5f,
				FillColor = Color.Black,
			};

			_DefaultSymbol = new PointSymbol
			{
				Name = "DefaultPointSymbol"
			};
			_DefaultSymbol.Renderers.Add(renderer);
		}

		public static PointSymbol Default
		{
			get
			{
				if (_DefaultSymbol == null)
					_InitDefaultSymbol();
				return _DefaultSymbol;
			}
		}

		public PointSymbol()
		{
			IsConstructingOrCloning = true;
			Name = ObjectNames.STR_Symbol_Point_Name;
			IsConstructingOrCloning = false;
		}


		#region Serialization/deserialization
		private PointSymbol(SerializationInfo information, StreamingContext context)
			: base(information, context)
		{
		}
		#endregion

		#region Bitmap

		/// <summary>
		/// Draws one object into a bitmap sized to its bounds. The passed object's geometry is
		/// replaced and not restored.
		/// </summary>
		public Bitmap CreateBitmap(MapObject mapObject, DrawMode drawMode, ThematicLayer thematicLayer)
		{
			var mo = mapObject;

			var size = GetBounds(mo);
			// Bounds are rounded outward plus one pixel. For example, left 2.3 and right 7.6
			// become 2 and 9, giving width 7.
			size = RectangleF.FromLTRB(
				    (float)Math.Floor(size.Left),
				    (float)Math.Floor(size.Top),
				    (float)Math.Ceiling(size.Right) + 1,
				    (float)Math.Ceiling(size.Bottom) + 1);

			// Returns null before any bitmap is created when either side is under one pixel.
			if (size.Width < 1 || size.Height < 1)
				return null;

			// Shifting the point by minus the rounded top-left puts the symbol's bounds at the
			// bitmap origin.
			mapObject.Geometry = PrimitiveFactory.Point(-size.Left, -size.Top);
			
			var bitmap = new Bitmap((int)size.Width, (int)size.Height);
			using (var g = Graphics.FromImage(bitmap))
			{
				GraphicsHelper.TuneGraphics(g, drawMode);
				// EndDraw sits in the finally block, so the cycle is closed even if BeginDraw or
				// Draw throws.
				try
				{
					var context = new RenderContext(g, Color.Gray, null, null);
					BeginDraw(thematicLayer, context);
					Draw(mo, drawMode);
				}
				finally
				{
					EndDraw();
				}
			}
			return bitmap;
		}

		public override GeometryType GeometryType => GeometryType.GeometryPoint;
		#endregion
	}
}
