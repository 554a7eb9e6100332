/*
 * Defines the base of a map symbol built from an ordered set of renderers: drawing, previews,
 * bounds, child listing and used-symbol lists all pass to the renderers in order, mostly skipping
 * disabled ones. A redraw raised by one of its own renderers is passed on as the symbol's own
 * redraw, through a handler subscribed in each constructor and removed on disposal. Drawing a map
 * expects BeginDraw, then Draw for each object, then EndDraw. Renderers are serialized with the
 * symbol, re-parented after load, and cloned when properties are copied from another symbol.
 */
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Helpers;
using Cylevo.InterMap.Internal;
using Cylevo.InterMap.Resources;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Cylevo.InterMap
{
	/// <summary>
	/// Внемодельный класс, представляющий символ условного знака.
	/// </summary>
	[Serializable]
	public abstract class Symbol : InterMapObject, IDisposable
    {
        /// <summary>
        /// Owned renderer collection whose parent is this symbol; it is set in every constructor
        /// and replaced by a clone in CopyPropertiesFrom.
        /// </summary>
        private Renderers _Renderers;
        /// <summary>
        /// Kept in a field so the same delegate instance can be removed from NeedDraw on release.
        /// </summary>
        private EventHandler interMapObject_NeedDraw;
        private bool _isDrawByLayer = true;

        /// <summary>
        /// Passed to Renderer.CreatePreviewMapObject to choose the kind of sample object drawn in
        /// previews.
        /// </summary>
        public abstract GeometryType GeometryType { get; }

        #region Static methods

        /// <summary>
        /// Находит классы объектов, которые используют заданный символ
        /// </summary>
        /// <param name="symbol">Символ</param>
        public static ObjectClass[] FindSymbolUsing(Symbol symbol)
		{
			// Scans every store, layer and object class of the symbol's project and matches by
			// reference; the symbol must have an owner project.
			List<ObjectClass> list = new List<ObjectClass>();
			foreach (Storage storage in symbol.OwnerProject.Storages)
			{
				foreach (Layer layer in storage.Layers)
				{
					foreach (ObjectClass objectClass in layer.ObjectClasses)
						if (objectClass.Symbol == symbol)
							list.Add(objectClass);
				}
			}
			return list.ToArray();
		}
        #endregion Static methods

        #region Constructors

        protected Symbol()
        {
            IsConstructingOrCloning = true;
            Name = ObjectNames.STR_Symbol_Name;
            // The new collection gets this symbol as its owner.
            _Renderers = new Renderers(this);

            interMapObject_NeedDraw = new EventHandler(InterMapObject_NeedDraw);
            NeedDraw += interMapObject_NeedDraw;
            IsConstructingOrCloning = false;
        }

		protected Symbol(SerializationInfo information, StreamingContext context)
			: base(information, context)
		{
			try
			{
				IsConstructingOrCloning = true;
                // Renderers must be present; if the value is missing or not a Renderers, the error
                // goes to the deserialization error handler.
                object val = information.GetObject("Renderers");
                _Renderers = val as Renderers;
                _Renderers.Parent = this;
                // Uses true when the stored value is missing. Setting the property also raises a
                // redraw request.
                IsDrawByLayer = information.TryGetValue("IsDrawByLayer", true);
                IsConstructingOrCloning = false;
            }
            catch (Exception e)
            {
                Managers.ProjectManager.OnDeserializationError(this, e);
            }
            // Subscribed outside the try block, so even a symbol that failed to load passes on its
            // renderers' redraw requests.
            interMapObject_NeedDraw = new EventHandler(InterMapObject_NeedDraw);
            NeedDraw += interMapObject_NeedDraw;
        }

        ~Symbol()
        {
            ReleaseUnmanagedResources();
        }

        /// <summary>
        /// Detaches the redraw handler and disposes each renderer, if the collection exists.
        /// </summary>
        private void ReleaseUnmanagedResources()
        {
            NeedDraw -= interMapObject_NeedDraw;
            if (_Renderers != null)
            foreach (Renderer renderer in Renderers)
            {
                renderer.Dispose();
            }
        }

        private void InterMapObject_NeedDraw(object sender, EventArgs e)
        {
            // Only requests from this symbol's own renderers are passed on; other senders, such as
            // the symbol itself, are ignored.
            Renderer renderer = sender as Renderer;
            if (renderer != null && renderer.Symbol == this)
                OnNeedDraw();
        }
        #endregion Constructors


        #region Public methods

        /// <summary>
        /// Finds other symbols in the project with a renderer that has a public property typed as
        /// Symbol pointing to this symbol. A symbol is listed once for each such property, so
        /// duplicates can occur.
        /// </summary>
        public Symbol[] FindSymbolUsing()
        {
            List<Symbol> list = new List<Symbol>();

            foreach (Symbol sym in OwnerProject.Symbols)
            {
                if (sym == this)
                    continue;

                foreach (Renderer renderer in sym.Renderers)
                {
                    foreach (PropertyInfo pi in renderer.GetType().GetProperties())
                    {
                        if (typeof(Symbol).IsAssignableFrom(pi.PropertyType))
                        {
                            // The getter is called by reflection, so any public Symbol-typed
                            // property counts, whatever it is used for.
                            Symbol s = pi.GetValue(renderer, new object[] { }) as Symbol;

                            if (s == this)
                                list.Add(sym);
                        }
                    }
                }
            }

            return list.ToArray();
        }

        public override void OnPaste(InterMapCollection collection)
		{
			base.OnPaste(collection);
			// The collection is notified first with no target collection, then each renderer with
			// the pasted collection.
			_Renderers.OnPaste(null);
			foreach (Renderer renderer in _Renderers)
				renderer.OnPaste(collection);
		}

		/// <summary>
		/// Возвращает информацию, необходимую для сериализации этой коллекции объектов.
		/// </summary>
		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Renderers", _Renderers);
            info.AddValue("IsDrawByLayer", IsDrawByLayer);
        }

		public bool InPath(string path)
		{
			// Compares the folder path ignoring case by lowering both strings.
			return path.ToLower() == this.Folder.ToLower();
		}

		public virtual Bitmap CreatePreview(Size imageSize, DrawMode drawMode, bool broken, MapObject sampleMapObject = null)
		{
			// With a border width of zero, the drawing area equals the requested size and the
			// final copy below is drawn at offset zero.
			int borderWidth = 0;
			int width = imageSize.Width - 4 * borderWidth;
			int height = imageSize.Height - 4 * borderWidth;
			Bitmap image = null;
            // Security checks are turned off while the preview is drawn, and the saved flag is
            // restored in finally even after a failure.
            bool _isSec = Managers.SecurityManager.SecurityOff;
            
            try
            {
                Managers.SecurityManager.SecurityOff = true;
				Placer placer = new Placer(width, height);
                ThematicLayer thematicLayer = new ThematicLayer();
                MapObject mapObject = CreatePreviewMapObject(width, height, broken, sampleMapObject);
                image = new Bitmap(width, height);
                using (Graphics gr = Graphics.FromImage(image))
                {
                    GraphicsHelper.TuneGraphics(gr, drawMode);

                    // Пробный пересчет координат
                    IViewTransform viewTransform = new TrivialViewTransform(width, height);

                    // Each enabled renderer draws into its own bitmap, laid over the previous ones
                    // in collection order, so later renderers appear on top.
                    foreach (Renderer renderer in Renderers)
                    {
                        if (renderer.Enabled)
                            using (Bitmap image2 = renderer.CreatePreview(width, height, drawMode, mapObject, thematicLayer, placer, viewTransform))
                                gr.DrawImage(image2, 0, 0);
                    }
                }
            }
			catch (Exception ex)
            {
                ex.LogWarning(string.Format(Exceptions.Str_Symbol_PreviewError, FullName));
                Managers.MessageManager.AddMessage(string.Format(Exceptions.Str_Symbol_PreviewError, FullName), ex.Message, System.Windows.Forms.MessageBoxIcon.Error);
                // On failure the preview becomes a blank image with the system error icon centred;
                // a 64x64 image and a 32x32 icon put it at (16,16).
                image = new Bitmap(width, height);

				using (Graphics graphics = Graphics.FromImage(image))
				using (Bitmap bitmap = SystemIcons.Error.ToBitmap())
					graphics.DrawImage(bitmap, (width - bitmap.Width) / 2, (height - bitmap.Height) / 2);
            }
            finally
            {
                Managers.SecurityManager.SecurityOff = _isSec;
            }

            // The result always has the requested size; the working image is disposed after being
            // copied.
            Bitmap result = new Bitmap(imageSize.Width, imageSize.Height);
			using (Graphics gr = Graphics.FromImage(result))
				gr.DrawImage(image, 2 * borderWidth, 2 * borderWidth);
            image.Dispose();
			return result;
		}

		/// <summary>
		/// Prepares each enabled renderer for a drawing pass; pairs with EndDraw.
		/// </summary>
		public virtual void BeginDraw(ThematicLayer thematicLayer, RenderContext renderContext)
		{
			foreach (Renderer renderer in Renderers)
            {
                if (renderer.Enabled)
                    renderer.BeginDraw(thematicLayer, renderContext);
            }
        }

		public virtual void EndDraw()
		{
			foreach (Renderer renderer in Renderers)
				if (renderer.Enabled)
					renderer.EndDraw();
        }

        /// <summary>
        /// Draws one map object with each enabled renderer in collection order.
        /// </summary>
        public virtual void Draw(MapObject mapObject, DrawMode drawMode)
		{
			foreach (Renderer renderer in Renderers)
				if (renderer.Enabled)
					renderer.Draw(mapObject, drawMode);
        }
        #endregion Public methods

        #region Properties

        public Renderers Renderers
		{
			get { return _Renderers; }
		}

		public override Project OwnerProject
		{
			get
            {
                return Parent == null ? null : Parent as Project;
			}
		}

        /// <summary>
        /// True if any renderer's own class, not a base class, carries DynamicAnnoAttribute.
        /// </summary>
        public bool IsDynamicAnno
        {
            get
            {
                foreach (Renderer renderer in _Renderers)
                {
                    var attrs = renderer.GetType().GetCustomAttributes(typeof(DynamicAnnoAttribute), false);
                    if (attrs.Length > 0)
                        return true;
                }

                return false;
            }
        }

        public virtual string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                base.Name = value;
            }
        }

        /// <summary>
        /// Every assignment raises a redraw request, even when the value does not change.
        /// </summary>
        public bool IsDrawByLayer
        {

            get
            {
                return _isDrawByLayer;
            }


            set
            {
                _isDrawByLayer = value;
                OnNeedDraw();
            }
        }
        #endregion Properties

        #region Protected methods

        /// <summary>
        /// The base version builds a standard sample object for the symbol's geometry type, or
        /// takes the given sample into account.
        /// </summary>
        protected virtual MapObject CreatePreviewMapObject(int w, int h, bool broken, MapObject sampleMapObject)
		{
            return Renderer.CreatePreviewMapObject(w, h, broken, this.GeometryType, sampleMapObject);
		}

        protected override void CopyPropertiesFrom(InterMapObject source)
		{
			base.CopyPropertiesFrom(source);
			Symbol symbol = source as Symbol;
			if (symbol != null)
			{
				// The copy gets its own cloned renderers, each re-parented to this symbol with
				// change notifications suspended so the move raises no property change.
				_Renderers = symbol._Renderers.CreateClone() as Renderers;
				foreach (Renderer renderer in _Renderers)
				{
					renderer.SupressPropertyChanged();
					renderer.Parent = this;
					renderer.ResumePropertyChanged();
				}
                _isDrawByLayer = symbol.IsDrawByLayer;
            }
		}
        #endregion Protected methods

        #region Protected members overrides

        /// <summary>
        /// The default preview has no sample object and no broken state.
        /// </summary>
        protected override Bitmap CreatePreview(Size size)
		{
            return CreatePreview(size, DrawMode.Preview, false, null);
        }
        #endregion Protected members overrides


        #region Общие для объектов, моделей и символов

        public Bitmap CreatePreview(Size size, MapObject sampleMapObject, DrawMode drawMode = DrawMode.Preview)
        {
            return CreatePreview(size, drawMode, false, sampleMapObject);
        }

        /// <summary>
        /// Lists only renderers, each followed by its own descendants; no base children are added.
        /// </summary>
        internal override InterMapObject[] GetChildren()
		{
			List<InterMapObject> items = new List<InterMapObject>();
			foreach (Renderer renderer in Renderers)
			{
				items.Add(renderer);
				items.AddRange(renderer.GetChildren());
			}
			return items.ToArray();
		}

        internal System.Drawing.RectangleF GetBounds(MapObject mapObject)
        {
            RectangleF result = RectangleF.Empty;
            foreach (Renderer renderer in Renderers)
            {
                if (renderer.Enabled)
                {
                    RectangleF bounds = renderer.GetBounds(mapObject);
                    // Empty bounds are skipped. The first non-empty bounds start the union,
                    // so bounds (5,5,10,10) alone give (5,5,10,10).
                    if (bounds.Width > 0 && bounds.Height > 0)
                    {
                        if (result.IsEmpty)
                            result = bounds;
                        // Union of the current result and the new bounds: (0,0,10,10) and then
                        // (5,5,10,10) give left 0, top 0, right 15, bottom 15, that is
                        // (0,0,15,15).
                        float l = Math.Min(bounds.Left, result.Left);
                        float t = Math.Min(bounds.Top, result.Top);
                        float r = Math.Max(bounds.Right, result.Right);
                        float b = Math.Max(bounds.Bottom, result.Bottom);
                        result = new RectangleF(l, t, r - l, b - t);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Joins the symbols used by every renderer, enabled or not, without removing duplicates.
        /// </summary>
        internal virtual Symbol[] UsedSymbols
        {
            get
            {
                List<Symbol> list = new List<Symbol>();
                foreach (Renderer renderer in Renderers)
                    list.AddRange(renderer.UsedSymbols);
                return list.ToArray();
            }
        }
        #endregion Общие для объектов, моделей и символов


        #region IDisposable Members

        #region Free resources

        public virtual void Dispose()
        {
            ReleaseUnmanagedResources();
            // Resources are already released here, so the finalizer is skipped.
            GC.SuppressFinalize(this);
        }
        #endregion Free resources
        #endregion IDisposable Members
    }
}
