using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Windows.Forms;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Managers;
using Cylevo.InterMap.Resources;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Represents collection of objects with identical attribute structure (class of objects).
    /// </summary>
    [Serializable]
    public sealed class ObjectClass : ProtectedObject
	{
		string filter;
		bool selectable;
		bool searchMember;
		Symbol symbol;
		private EventHandler interMapObject_NeedDraw;

        #region serialization

		ObjectClass(SerializationInfo information, StreamingContext context) : base(information, context)
		{
			try
			{
				filter = information.GetString("Filter");
				selectable = information.GetBoolean("Selectable");
				searchMember = information.GetBoolean("SearchMember");

				symbol = information.GetValue("Symbol", typeof(Symbol)) as Symbol;
			}
			catch (Exception exc)
			{
				ProjectManager.OnDeserializationError(this, exc);
			}
			// The handler is subscribed after the try block, so it is attached even when reading
			// the fields fails.
			interMapObject_NeedDraw = new EventHandler(InterMapObject_NeedDraw);
			NeedDraw += interMapObject_NeedDraw;
		}

        /// <summary>
        /// Serializes this <see cref="ObjectClass"/> into SerializationInfo.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			info.AddValue("Filter", filter);
			info.AddValue("Selectable", selectable);
			info.AddValue("SearchMember", searchMember);
			info.AddValue("Symbol", symbol);
		}

        #endregion

        /// <summary>
        /// Initializes new instance of <see cref="ObjectClass"/>
        /// </summary>
        public ObjectClass()
		{
			IsConstructingOrCloning = true;

			Name = ObjectNames.STR_ObjectClass_Name;
			filter = String.Empty;
			selectable = true;
			searchMember = false;

			interMapObject_NeedDraw = new EventHandler(InterMapObject_NeedDraw);
			NeedDraw += interMapObject_NeedDraw;
			IsConstructingOrCloning = false;
		}
		
		///<inheritdoc/>
		~ObjectClass()
		{
			// The finalizer removes the handler that both constructors attach.
			NeedDraw -= interMapObject_NeedDraw;
		}

		/// <summary>
		/// Gets <see cref="Project"/> that contains this <see cref="ObjectClass"/>.
		/// </summary>
		public override Project OwnerProject => Layer?.OwnerProject;

		/// <summary>
		/// Gets <see cref="Layer"/> that this <see cref="ObjectClass"/> belongs to.
		/// </summary>
		public Layer Layer => Parent == null ? null : Parent as Layer ?? Parent.Parent as Layer;

        /// <summary>
		/// Gets and sets String used to prtition data in this <see cref="ObjectClass"/>.
		/// </summary>
		public string Filter
		{
			get
			{
				SecurityManager.Demand(this, ActionType.Read);

				return filter;
			}
			internal set
			{
                // The value is normalized first and then applied to a cloned table's RowFilter, so
                // a clause the data view cannot parse raises ArgumentException before anything is
                // stored.
                var newValue = SqlDatabaseManager.FormatWhereClause(value);

				if (Layer != null && Layer.DataTable != null && Layer.LayerType != LayerType.Virtual)
				{
                    try
				    {
				        using (var dt = Layer.DataTable.Clone())
				        {
				            dt.DefaultView.RowFilter = newValue;
				        }
				    }
				    catch (Exception exc)
				    {
				        throw new ArgumentException(exc.Message);
				    }
				}

				// The normalized value is compared, so a value that formats to the current filter
				// needs no Edit right and raises no event.
				if (filter != newValue)
				{
					SecurityManager.Demand(this, ActionType.Edit);
					filter = newValue;
					OnPropertyChanged("Filter");
				}
			}
		}

        /// <summary>
        /// Gets a <see cref="ThematicLayer"/> that use this <see cref="ObjectClass"/> in any map of the owner project.
        /// </summary>
        public ThematicLayer[] ThematicLayers
		{
			get
			{
				SecurityManager.Demand(this, ActionType.Read);

                if (OwnerProject == null)
                {
                    return new ThematicLayer[0];
                }

                var res = new List<ThematicLayer>();
				// Every map of the owner project is scanned; with no owner project the result is
				// an empty array.
				foreach (Map map in OwnerProject.Maps)
				{
					foreach (ThematicMap thematicMap in map.ThematicMaps)
					{
						foreach (ThematicLayer thematicLayer in thematicMap.ThematicLayers)
						{
							if (thematicLayer.ObjectClass != this)
							{
								continue;
							}
							res.Add(thematicLayer);
						}
					}
				}

				return res.ToArray();
			}
		}

        /// <summary>
        /// Gets and sets flag that specify is <see cref="MapObject"/> from this <see cref="ObjectClass"/> is selectable.
        /// </summary>
        public bool Selectable
		{
			get
			{
				SecurityManager.Demand(this, ActionType.Read);

				return selectable;
			}
			internal set
			{
				if (selectable == value)
				{
					return;
				}

				SecurityManager.Demand(this, ActionType.Edit);
				selectable = value;
				OnPropertyChanged("Selectable");
			}
		}

		public bool SearchMember
		{
			get
			{
				SecurityManager.Demand(this, ActionType.Read);

				return searchMember;
			}
			internal set
			{
				if (searchMember == value)
				{
					return;
				}

				SecurityManager.Demand(this, ActionType.Edit);
				searchMember = value;
				OnPropertyChanged("SearchMember");
			}
		}

        /// <summary>
        /// Gets and sets <see cref="Symbol"/> - the default symbol used to render <see cref="MapObject">mapobjects</see> from this <see cref="ObjectClass"/> if another <see cref="Symbol"/> is not specified.
        /// </summary>
        public Symbol Symbol
		{
			get
			{
				SecurityManager.Demand(this, ActionType.Read);

				return symbol;
			}
			set
			{
				if (symbol == value)
				{
					return;
				}

				SecurityManager.Demand(this, ActionType.Edit);
				symbol = value;
				// Changing the symbol reports, as a warning, each text renderer field that is
				// missing from the layer's data table; the symbol is still assigned.
				CheckSymbol();
				OnPropertyChanged("Symbol");
			}
		}

	    internal void CheckSymbol()
	    {
	        var checks = Symbol?.Renderers?.OfType<Renderer_Text>().Where(r => r != null && Renderer.IsDataColumn(r.Value)).Select(r => new {SymbolName = r.Symbol.Name, RendererName = r.Name, ColumnName = Renderer.GetColumnName(r.Value)}).ToList();
	        if (checks == null)
	        {
	            return;
	        }

	        foreach (var check in checks)
	        {
	            // With no layer or no data table nothing can be checked and no warning is given.
	            if (Layer?.DataTable != null && !Layer.DataTable.Columns.Contains(check.ColumnName))
	            {
	                var message = $"В классе объектов '{Layer.Storage.Name}\\{Layer.Name}\\{Name}' используется символ '{check.SymbolName}' c полем '{check.ColumnName}', которого нет в источнике!";
	                MessageManager.AddMessage("Поле не найдено", message, MessageBoxIcon.Warning);
	                Trace.TraceWarning(message);
	            }
	        }
	    }

		///<inheritdoc/>
		protected override Bitmap CreatePreview(Size size)
        {
            return CreateBitmapForTreeView(symbol, size);
        }

        #region Protected members

        /// <summary>
        /// Copies the properties of the specified object to this <see cref="ObjectClass"/>.
        /// </summary>
        /// <param name="source"></param>
        protected override void CopyPropertiesFrom(InterMapObject source)
        {
            base.CopyPropertiesFrom(source);
            ObjectClass sourceObj = source as ObjectClass;
            filter = sourceObj.filter;
            selectable = sourceObj.selectable;
            searchMember = sourceObj.searchMember;
            // The symbol is deep-cloned so the copy does not share a symbol with its source.
            symbol = sourceObj.symbol?.CreateClone() as Symbol;
        }

        #endregion

        /// <summary>
        /// Determines whether <paramref name="mapObject"/> is member of this <see cref="ObjectClass"/>.
        /// </summary>
        /// <param name="mapObject"></param>
        /// <returns>True if mapObject is instance of this object class, otherwise - false.</returns>
        public bool ContainsMapObject(MapObject mapObject)
        {
            if (mapObject.Layer == null ||
                Layer == null)
            {
                return false;
            }

            if (mapObject.Layer != Layer)
            {
                return false;
            }

            // Layer membership alone decides only when the filter is blank.
            if (Filter.Trim() == String.Empty)
            {
                return true;
            }

	        throw new NotImplementedException();
        }

		private void InterMapObject_NeedDraw(object sender, EventArgs e)
		{
			// Only a NeedDraw event sent by the current symbol is passed on as this class's own
			// redraw.
			if (sender is Symbol && sender == symbol)
			{
				OnNeedDraw();
			}
		}
	}
}
