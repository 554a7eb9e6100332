/*
 * Builds the raster image of one thematic map in a staged render buffer and answers point and
 * rectangle hit-tests against the map. Render drives _DrawMap through four buffer stages in a
 * fixed order: standard layers, selection highlight, virtual layers, then custom draw procedures.
 * Only stages marked changed are redrawn; render flags mark them, and so do the Changed events of
 * the selection, hidden-object set, view transform, custom stages and update manager. One Placer
 * collects label placement across the standard and virtual stages and is snapshotted between them.
 * _State guards the mutators, and AbortRender switches it so the drawing loops stop at the next
 * layer.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Geometry.Raster;
using Cylevo.InterMap.Helpers;
using Cylevo.InterMap.Managers;
using Cylevo.InterMap.MapCore;
using Cylevo.InterMap.Resources;

using Cylevo.InterMap.CustomDraw;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Класс MapRenderer обеспечивает сборку и отрисовку всех элементов одной тематической карты.
    /// </summary>
    public class MapRenderer : IDisposable
    {
        #region  **Declarations**

        #region Constants
        /// <summary>
        /// Half-size, in pixels, of the square that _SelectByPoint converts to world units with
        /// PixelToWorld and sends as the data query around a click. If one pixel covers 2 world
        /// units, the query square reaches 100 units on each side of the clicked point.
        /// </summary>
        private const int SELECT_DRAW_RADIUS = 50;

        #endregion

        #region Variables
        //  Attributes
        private Size _ViewSize;

        //Buffers
        private MultistageRenderBuffer _MultistageRenderBuffer;

        /// <summary>
        /// Scratch bitmap for click hit-tests. It is created lazily at the view size, recreated
        /// whenever the view size differs, cleared before each selection and disposed in Dispose.
        /// </summary>
        private Bitmap _SelectionBitmap;

        //Other
        private bool _IsEnableDrawExceptions;
        /// <summary>
        /// Owns the world-to-pixel mapping used by every drawing and selection path. It shares
        /// _LockObject with this renderer, and its TransformChanged event marks all stages for
        /// redraw.
        /// </summary>
        private ViewTransform _ViewTransform;
        private int _SelectRadius;
        /// <summary>
        /// Set of selected objects whose Changed event is wired to _ActiveSelection_Changed. The
        /// ActiveSelection setter swaps it and moves the subscription to the new set.
        /// </summary>
        private MapObjectsSet _ActiveSelection;
        /// <summary>
        /// Objects listed here are skipped by _DrawThematicLayer even when their own IsHidden is
        /// false. A change to the set redraws the standard stage.
        /// </summary>
        private MapObjectsSet _HiddenObjects;

        /// <summary>
        /// Delegate bound to the parameterless Render(). BeginRender and EndRender use it for
        /// asynchronous invocation.
        /// </summary>
        private AsyncRender _RenderMethod;

        /// <summary>
        /// Map being drawn. When it is null, Render only clears the buffer and raises MapPaint.
        /// </summary>
        private ThematicMap _ThematicMap;
        /// <summary>
        /// Label-placement surface shared by all symbols through RenderContext. SetViewSize
        /// replaces it on every size change and re-subscribes _Placer_Used.
        /// </summary>
        private Placer _Placer;
        /// <summary>
        /// Placer snapshot taken during the first placer use of a virtual stage that follows a
        /// standard redraw. A later virtual-only pass restores it, and _DrawMap discards it when
        /// the virtual stage never touched the placer.
        /// </summary>
        private PlacerState _PlacerStateBeforeVirtualStage;
        /// <summary>
        /// True only while _DrawVirtualLayers runs, so that _Placer_Used ignores placer use coming
        /// from standard layers.
        /// </summary>
        private bool _IsDrawingVirtualLayers;
        /// <summary>
        /// Records whether any virtual layer used the placer during the current virtual stage. It
        /// ensures the snapshot in _Placer_Used is handled only once per pass.
        /// </summary>
        private bool _IsPlacerUsedInVirtualLayers;
        /// <summary>
        /// Set at the start of every Render(RenderFlags) from the DisableProgressNotification flag.
        /// _OnActionStart, _OnActionProgress and _IncrementProgress return early while it is false.
        /// </summary>
        private bool _IsNotifyProgress;
        private int _Timeout;
        private Cylevo.Sys.Security.License _License;
        /// <summary>
        /// Lifecycle flag: Ready between passes, Rendering inside Render(RenderFlags), and
        /// AbortRendering after AbortRender is called during a pass. Mutating properties and
        /// selection calls throw unless it is Ready.
        /// </summary>
        private State _State = State.Ready;

        /// <summary>
        /// Raised by _RequireUpdate and by an aborted pass, and cleared when Render(RenderFlags)
        /// starts. The IsUpdateRequired property exposes it.
        /// </summary>
        private bool _IsUpdateRequired = false;
        /// <summary>
        /// Tracks whether the standard or virtual content of the current ThematicMap was modified.
        /// Its UpdateRequired event feeds _RequireUpdate, and Render reads and resets its flags.
        /// </summary>
        private MapUpdateManager _MapUpdateManager;

        /// <summary>
        /// Lock shared with _ViewTransform. Render(RenderFlags) holds LockFix on it for the whole
        /// pass and releases it in the finally block.
        /// </summary>
        private Synchronization.ReaderWriterFixerLock _LockObject;

        /// <summary>
        /// Loader used by _DrawMap for standard layers. Its progress callbacks are routed into this
        /// renderer's progress events, and AbortRender aborts it while a pass is rendering.
        /// </summary>
        private LayerDataLoader _LayerDataLoader = new Cylevo.InterMap.MapCore.LayerDataLoader();

        /// <summary>
        /// Hands out the IAsyncResult returned by AbortRender. It is completed at once when no pass
        /// is running, or from the finally block of Render(RenderFlags) once an aborted pass
        /// unwinds.
        /// </summary>
        private Synchronization.CompletionSynchronizer _AbortCompletionSynchronizer = new Synchronization.CompletionSynchronizer();

        /// <summary>
        /// Separate loader used only by RenderForWeb. It returns loaded geometry per layer name
        /// through LoadedObjects, and RenderForWeb clears its cache after each call.
        /// </summary>
        NewLayerDataLoader _newLayerDataLoader = new NewLayerDataLoader();

        /// <summary>
        /// Коллекция процедур пользовательской отрисовки.
        /// </summary>
        private CustomDrawStages _CustomDrawStages;

        ///<summary>
        /// Делегат обработчика события изменения HiddenObjects.
        /// </summary>
        private EventHandler _HiddenObjects_Changed_Delegate;

        ///<summary>
        /// Делегат обработчика события изменения ActiveSelection.
        /// </summary>
        private EventHandler _ActiveSelection_Changed_Delegate;

        ///<summary>
        /// Флаг, указывающий на необходимость высококачественной перерисовки выделения.
        /// </summary>
        private bool _IsUpdateHighlightHighRequired;

        ///<summary>
        /// Битмап с высококачественным рендерингом выделения.
        /// Рисуется на промежуточный битмап, со сглаживанием и отдельным алгоритмом удаления наложений.
        /// </summary>
        private Bitmap _HightlightHighBitmap;


        /// <summary>
        /// Была ли обновлена стандартная группа стадий.
        /// </summary>
        private bool _IsStandartUpdated;
        #endregion

        #region Events
        ///<summary>
        /// Событие завершения формирования отрисовочного слоя
        /// </summary>
        internal EventHandler<MapLoadedEventArgs> MapLoaded;

        ///<summary>
        /// Событие обновления отрисовочного слоя
        /// </summary>
        public event EventHandler<MapPaintEventArgs> MapPaint;

        internal EventHandler SelectionChangedHandler;

        internal EventHandler ViewChangedHandler;

        /// <summary>
        /// Возникает, когда выбрана частично устаревшая отрисовка, то есть не все слои загружены.
        /// </summary>
        public event EventHandler NeedDraw;
        #endregion

        #region Static

        /// <summary>
        /// Возникает при продвижении длительной операции.
        /// </summary>
        public static event EventHandler<Cylevo.Sys.ProgressEventArgs> ActionProgress;

        /// <summary>
        /// Возникает при окончании длительной операции.
        /// </summary>
        public static event EventHandler ActionFinish;

        /// <summary>
        /// Возникает при начале длительной операции.
        /// </summary>
        public static event EventHandler ActionStart;

        #endregion

        /// <summary>
        /// Progress record shared by the start, progress and finish helpers. It is created in
        /// _OnActionStart, mutated in place as work advances and set to null in _OnActionFinish;
        /// null means no operation is in progress.
        /// </summary>
        private Sys.ProgressEventArgs _ProgressEventArgs;
        #endregion

        #region Delegates
        /// <summary>
        /// Signature matching the parameterless Render(), so BeginRender can invoke it
        /// asynchronously.
        /// </summary>
        private delegate
        void AsyncRender();
        #endregion

        #region Enums
        /// <summary>
        /// Bit flags meant to be combined. For example, UpdateStandart | ShowIntermediate is 0x9
        /// and redraws standard layers while showing partial results; UpdateAll (0x7) is the union
        /// of the three update bits.
        /// </summary>
        [Flags]
        ///<summary>
        /// Перечисление, определяющие режимы формирования отрисовочного слоя при вызове Render.
        /// </summary>
        public enum RenderFlags
        {
            ///<summary>Нет при вызове Render вообще не происходит перерисовка.
            ///Полезно, когда нужно перерисовать все слои, но только для получения битмапа.
            ///Можно сочетать только с UpdateHighlight.</summary>
            None = 0,

            /// <summary>
            /// Обновлять картинку для стандартных слоев.
            /// </summary>
            UpdateStandart = 0x1,

            /// <summary>
            /// Обновлять картинку для виртуальных слоев.
            /// </summary>
            UpdateVirtual = 0x2,

            /// <summary>
            /// Обновлять картинку для выделений.
            /// </summary>
            UpdateHighlight = 0x4,

            /// <summary>
            /// Копировать картинку со всех слоев
            /// </summary>
            UpdateAll = 0x7,

            /// <summary>
            /// Показывать промежуточные результаты. Слои будут отрисованы поетапно, с показом промежуточных результатов.
            /// </summary>
            ShowIntermediate = 0x8,

            /// <summary>
            /// Не загружать данные из источника данных.
            /// </summary>
            SkipLoadData = 0x10,

            /// <summary>
            /// Отключить уведомление о прогрессе.
            /// </summary>
            DisableProgressNotification = 0x20
        };

        /// <summary>
        /// Values start at 1, so a default-initialised State is not Ready; the field initialiser
        /// sets Ready explicitly.
        /// </summary>
        enum State
        {
            Ready = 1,
            Rendering,
            AbortRendering
        }
        #endregion


        #region Constructors
        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        public MapRenderer()
            : this(1, 1)
        {
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="width">Ширина выходного изображения</param>
        /// <param name="height">высота выходного изображения</param>
        public MapRenderer(int width, int height)
        {
            // The lock is created first because it is handed to the ViewTransform further down.
            _LockObject = new Synchronization.ReaderWriterFixerLock();

            _IsEnableDrawExceptions = true;
            _Timeout = 60000;
            _SelectRadius = 1;

            // The handlers are stored in fields so the ActiveSelection and HiddenObjects setters
            // can unsubscribe exactly the same delegate instances from the old sets.
            _ActiveSelection_Changed_Delegate = new EventHandler(_ActiveSelection_Changed);
            _HiddenObjects_Changed_Delegate = new EventHandler(_HiddenObjects_Changed);

            _ActiveSelection = new MapObjectsSet();
            _ActiveSelection.Changed += _ActiveSelection_Changed_Delegate;
            _HiddenObjects = new MapObjectsSet();
            _HiddenObjects.Changed += _HiddenObjects_Changed_Delegate;

            // Bound to the parameterless Render, which picks flags from the update manager.
            _RenderMethod = new AsyncRender(Render);

            _MultistageRenderBuffer = new MultistageRenderBuffer();
            // Interval used by the buffer when intermediate results are shown during a pass, so
            // TryShowBuffer in the drawing loops can decline to present each layer.
            _MultistageRenderBuffer.ShowBufferInterval = TimeSpan.FromSeconds(0.3);
            _MultistageRenderBuffer.BackColor = System.Drawing.Color.White;
            // Every Graphics the buffer creates is passed through GraphicsHelper.TuneGraphics
            // before drawing.
            _MultistageRenderBuffer.GraphicsCreated += new EventHandler<MultistageRenderBuffer.GraphicsCreatedEventArgs>(_MultistageRenderer_GraphicsCreated);

            // Stage order here must match the order of the NextStage calls in _DrawMap: Standart,
            // Highlight, Virtual, Custom. The second argument puts Standart in its own group and
            // the other three in "Dynamic".
            _MultistageRenderBuffer.AddStage("Standart", "Standart");
            _MultistageRenderBuffer.AddStage("Highlight", "Dynamic");
            _MultistageRenderBuffer.AddStage("Virtual", "Dynamic");
            _MultistageRenderBuffer.AddStage("Custom", "Dynamic");

            _ViewTransform = new ViewTransform();
            _ViewTransform.LockObject = _LockObject;
            // Flips the vertical axis. _DrawSelectedBoxes relies on this when it treats the YMax
            // corners of an extent as the top of the on-screen box.
            _ViewTransform.SetVerticalFlip(true);
            _ViewTransform.TransformChanged += new EventHandler(_ViewTransform_TransformChanged);

            // _ViewSize starts at 0×0, so this first call always passes the same-size check and
            // creates the Placer and buffer size. It must come after _ViewTransform and the buffer
            // exist, because it configures both.
            SetViewSize(width, height);

            _CustomDrawStages = new CustomDrawStages();
            _CustomDrawStages.Changed += new EventHandler(_CustomDrawStages_Changed);
            _CustomDrawStages.UpdateRequired += new EventHandler<UpdateRequiredEventArgs>(_CustomDrawStages_UpdateRequired);

            _MapUpdateManager = new MapUpdateManager();
            _MapUpdateManager.UpdateRequired += new EventHandler(_MapUpdateManager_UpdateRequired);

            // The loader reports through the same helpers the renderer uses, so its progress is
            // counted inside the current ActionStart/ActionFinish bracket.
            _LayerDataLoader.ActionProgressHandler = _OnActionProgress;
            _LayerDataLoader.ProgressIncrementedHandler = _IncrementProgress;
        }
        #endregion
        
        #region Methods
        /// <summary>
        /// Central "something changed" path. isUpdateAll marks every buffer stage changed and
        /// requests a high-quality highlight only when something is selected; needRedraw
        /// additionally raises NeedDraw so a host can schedule Render. View-transform changes pass
        /// needRedraw=false and only mark state.
        /// </summary>
        private void _RequireUpdate(bool isUpdateAll = false, bool needRedraw = true)
        {
            _IsUpdateRequired = true;

            if (isUpdateAll)
            {
                _MultistageRenderBuffer.SetChangedOnAllStages();
                _IsUpdateHighlightHighRequired = _ActiveSelection.Count > 0;
            }

            if (needRedraw && NeedDraw != null)
                NeedDraw(this, EventArgs.Empty);
        }

        /// <summary>
        /// Рисует один слой карты
        /// </summary>
        /// <param name="thematicLayer">слой карты</param>
        /// <param name="symbol">символ, соответствующий объекту карты</param>
        /// <param name="graphics">графический объект</param>
        private void _DrawThematicLayer(ThematicLayer thematicLayer, Symbol symbol, Graphics graphics, bool isDrawToPlacer, MapObjectsSet selectedObjects)
        {
            // Delegates to the collection-based overload with the layer's own Geometry, which is
            // the source that _DrawMap and _DrawVirtualLayers use. RenderForWeb calls the other
            // overload with collections returned by the new loader.
            _DrawThematicLayer(thematicLayer, graphics, thematicLayer.ObjectClass.Layer.Geometry, isDrawToPlacer, selectedObjects);
        }

        private void _DrawThematicLayer(ThematicLayer thematicLayer, Graphics graphics, GeometryCollection mapObjectsCollection, bool isDrawToPlacer, MapObjectsSet selectedObjects)
        {
            // Placer output needs a Placer. SetViewSize creates one during construction, so this
            // holds for any constructed renderer.
            if (isDrawToPlacer && _Placer == null)
                throw new Exception();

            string filter;

            // Combines the object-class filter with the layer's additional filter. With Filter
            // "A=1" and AdditionalFilter "B=2" the query uses "A=1 AND (B=2)"; when either is
            // empty, the other is used alone, and both empty gives an empty filter.
            if (string.IsNullOrEmpty(thematicLayer.ObjectClass.Filter))
            {
                filter = thematicLayer.AdditionalFilter;
            }
            else
            {
                if (string.IsNullOrEmpty(thematicLayer.AdditionalFilter))
                {
                    filter = thematicLayer.ObjectClass.Filter;
                }
                else
                {
                    filter = thematicLayer.ObjectClass.Filter + " AND (" + thematicLayer.AdditionalFilter + ")";
                }
            }

            ExtentF worldRect = (ExtentF)_ViewTransform.WorldRect;

            // An extent with coordinate-system code 0 takes the map's code. It stays 0 if the
            // thematic map, its Map or its CoordSystem is null.
            if (worldRect.CoordinateSystemCode == 0)
                worldRect.CoordinateSystemCode = thematicLayer.ThematicMap?.Map?.CoordSystem?.Code ?? 0;

            // The query rectangle is the view extent scaled by 1 +
            // LoadLayerDataExtentInflationFactor. A factor of 0.25 queries a rectangle 1.25 times
            // the view, so objects just outside the edges are still drawn.
            ExtentF loadRect = ExtentF.Scale(worldRect, 1.0f + (float)LoadLayerDataExtentInflationFactor);

            MapObject[] mapObjects;
            mapObjects = mapObjectsCollection.GetObjects(loadRect, filter);
            
            // Returning before BeginDraw means empty layers never create a symbol clone or open a
            // draw bracket.
            if (mapObjects.Length == 0)
                return;

            if (!string.IsNullOrEmpty(thematicLayer.DrawOrderCriteria))
                _SortByDrawOrderCriteria(mapObjects, thematicLayer.DrawOrderCriteria);

            // An empty background colour is passed, and the shared Placer goes into the context so
            // symbols can place labels in it.
            RenderContext renderContext = new RenderContext(graphics, Color.Empty, _Placer, _ViewTransform);

            // Drawing uses a disposable clone of the layer's symbol. The BeginDraw state lives on
            // the copy, and the clone is disposed when the layer is done; EndDraw sits in finally
            // so it runs even when the loop throws.
            using (Symbol clonedSymbol = (Symbol)thematicLayer.ObjectClass.Symbol.CreateClone())
            {
                clonedSymbol.BeginDraw(thematicLayer, renderContext);

                try
                {
                    for (int i = 0; i < mapObjects.Length; i++)
                    {
                        MapObject mapObject = mapObjects[i];

                        // An object is skipped if it is flagged hidden, appears in the renderer's
                        // HiddenObjects set, or is marked Deleted.
                        if (!mapObject.IsHidden && !_HiddenObjects.Contains(mapObject) && mapObject.State != MapObjectState.Deleted)
                        {
                            try
                            {
                                // Each object is drawn normally. It is drawn again into the placer
                                // mask when this layer reserves label space, and again as a
                                // highlight when it is in selectedObjects. Standard layers pass
                                // null there; virtual layers pass the active selection.
                                clonedSymbol.Draw(mapObject, DrawMode.Standard);

                                if (isDrawToPlacer)
                                    clonedSymbol.Draw(mapObject, DrawMode.PlacerMask);

                                if (selectedObjects != null && selectedObjects.Contains(mapObject))
                                    clonedSymbol.Draw(mapObject, DrawMode.Highlight);
                            }
                            catch (Exception err)
                            {
                                // Walks to the innermost exception before tracing. A failing
                                // object is only traced and does not stop the rest of the layer,
                                // and it is not added to the map-level drawExceptions list.
                                for (; err.InnerException != null; err = err.InnerException) { }
                                Trace.TraceError("При отрисовке объекта (id={0}) слоя '{1}' произошла ошибка: {2} {3} {4}", mapObject.Id, thematicLayer.ObjectClass.Layer, err.Message, Environment.NewLine, err.StackTrace);
                            }
                        }
                    }
                }
                finally
                {
                    clonedSymbol.EndDraw();
                }
            }
        }

        /// <summary>
        /// Sorts the objects in place by one semantic field. Objects missing the field go after all
        /// others in ascending order.
        /// </summary>
        private void _SortByDrawOrderCriteria(MapObject[] objects, string drawOrderCriteria)
        {
            // Zero or one object needs no ordering.
            if (objects.Length < 2)
                return;

            string fieldName;
            bool desc;

            // The suffix match is case-sensitive and needs exactly one space. "Height DESC" sorts
            // by Height descending, whereas "Height desc" treats the whole string as the field
            // name, ascending.
            if (drawOrderCriteria.EndsWith(" ASC"))
            {
                fieldName = drawOrderCriteria.Substring(0, drawOrderCriteria.Length - " ASC".Length);
                desc = false;
            }
            else if (drawOrderCriteria.EndsWith(" DESC"))
            {
                fieldName = drawOrderCriteria.Substring(0, drawOrderCriteria.Length - " DESC".Length);
                desc = true;
            }
            else
            {
                fieldName = drawOrderCriteria;
                desc = false;
            }

            Array.Sort(objects,
                (l, r) =>
                {
                    // TryGetValue returns null for missing values, and those rank last. Non-null
                    // pairs go through Comparer.Default, which throws ArgumentException if neither
                    // value implements IComparable.
                    object le = l.Semantics.TryGetValue(fieldName);
                    object re = r.Semantics.TryGetValue(fieldName);
                    if (le == null && re == null)
                        return 0;
                    if (le == null)
                        return 1;
                    if (re == null)
                        return -1;
                    return Comparer.Default.Compare(le, re);
                });

            // Descending order reverses the ascending result, so objects without the field end up
            // first. Array.Sort is not stable, so objects with equal keys have no guaranteed
            // relative order in either direction.
            if (desc)
                Array.Reverse(objects);
        }

        /// <summary>
        /// Refreshes the cached anti-aliased highlight bitmap. It returns true only when a new
        /// image was rendered into _HightlightHighBitmap; _DrawMap and Render then blit that image
        /// instead of the fast highlight.
        /// </summary>
        private bool _UpdateHightlightHigh()
        {
            // The request is cleared up front and re-raised only on abort, so a completed call
            // does not retrigger the second highlight pass in Render.
            _IsUpdateHighlightHighRequired = false;

            if (_ActiveSelection.Count == 0)
                return false;

            // On abort, the highlight stage and the high-quality request are re-armed so the next
            // pass retries.
            if (_State == State.AbortRendering)
            {
                _MultistageRenderBuffer["Highlight"].SetChanged();
                _IsUpdateHighlightHighRequired = true;
                return false;
            }

            ExtentF currentViewExtent = (ExtentF)_ViewTransform.WorldRect;

            //В пределах видимости есть хотя бы один объект?
            bool inViewPort = false;
            // Objects with no geometry are collected and removed only after the foreach, so the
            // selection is not modified while it is being enumerated. The scan stops at the first
            // object on screen, so only objects visited before it are checked for a missing
            // geometry.
            List<MapObject> toRemove = new List<MapObject>();
            foreach (MapObject mapObject in _ActiveSelection)
            {
                if (mapObject.Geometry == null) // Если его нет, то удаляем из колекции
                {
                    toRemove.Add(mapObject);
                }
                else
                {
                    //Если объект виден полностью или частично
                    if (mapObject.Geometry.Extent.IntersectsWith(currentViewExtent))
                    {
                        inViewPort = true;
                        break;
                    }
                }
            }

            foreach (MapObject mapObject in toRemove)
                _ActiveSelection.Remove(mapObject);

            //Выбранные объекты не вывелись в область просмотра
            if (!inViewPort)
            {
                // With nothing selected on screen, the cached image is cleared rather than freed,
                // so a stale highlight is never blitted.
                if (_HightlightHighBitmap != null)
                {
                    using (Graphics gr = Graphics.FromImage(_HightlightHighBitmap))
                    {
                        gr.Clear(Color.Empty);
                    }
                }

                return false;
            }

            // The bitmap comes from BitmapPool and must match the view size exactly, which
            // _RenderHightlight_HighQuality enforces. After a resize it is returned to the pool
            // and a new one is allocated.
            if (_HightlightHighBitmap != null && _HightlightHighBitmap.Size != _ViewSize)
            {
                BitmapPool.FreeBitmap(_HightlightHighBitmap);
                _HightlightHighBitmap = null;
            }

            if (_HightlightHighBitmap == null)
            {
                _HightlightHighBitmap = BitmapPool.AllocateBitmap(_ViewSize.Width, _ViewSize.Height);
            }

            // Renders directly into the cached bitmap. If that render is aborted part-way, the
            // request flag is raised again below.
            _RenderHightlight_HighQuality(_HightlightHighBitmap,_ActiveSelection);

            if (_State == State.AbortRendering)
            {
                _IsUpdateHighlightHighRequired = true;
            }
            
            return true;
        }

        /// <summary>
        /// Draws every enabled, readable, in-scale layer whose storage layer is Virtual into the
        /// current buffer stage. Highlights of selected objects are drawn inline because the active
        /// selection is passed down. Per-layer failures are logged and appended to drawExceptions
        /// so the remaining layers still draw.
        /// </summary>
        private void _DrawVirtualLayers(bool isShowIntermediate, bool isStandartChanged, List<ThematicLayer> placerElementsList, ElementDrawExceptions drawExceptions)
        {
            double currentScale = _ViewTransform.Scale;

            for (int i = 0; i < _ThematicMap.ThematicLayers.Count; i++)
            {
                // Abort leaves the Virtual stage marked changed, so the next Render draws it
                // again.
                if (_State == State.AbortRendering)
                {
                    _MultistageRenderBuffer["Virtual"].SetChanged();
                    return;
                }

                ThematicLayer thematicLayer = _ThematicMap.ThematicLayers[i];
                LayerType layerType = thematicLayer.ObjectClass.Layer.LayerType;

                if (layerType == LayerType.Virtual)
                {
                    bool isDrawToPlacer = placerElementsList.Contains(thematicLayer);

                    _OnActionProgress(String.Format(Messages.Str_MapBuilder_Action_Drawing, thematicLayer));

                    // Layers without read permission are skipped silently and do not advance the
                    // progress count.
                    if (SecurityManager.HasPermission(thematicLayer, ActionType.Read))
                    {
                        // Locks the thematic layer object for the duration of its drawing,
                        // serialising with other code that locks the same layer.
                        lock (thematicLayer)
                        {
                            try
                            {
                                // MaxScale is the lower bound and MinScale the exclusive upper
                                // bound of the visible scale range. With MaxScale 1000, MinScale
                                // 50000 and a current scale of 20000 the layer draws; at exactly
                                // 50000 it does not.
                                if (thematicLayer.MaxScale.Value <= currentScale && thematicLayer.MinScale.Value > currentScale && thematicLayer.Enabled)
                                {
                                    Graphics graphics = _MultistageRenderBuffer.LockGraphics();
                                    try
                                    {
                                        // Placements made between BeginVirtual and EndVirtual go
                                        // to the virtual part of the placer cache. The finally
                                        // block closes the bracket and returns the Graphics even
                                        // if drawing throws.
                                        _Placer.PlacerCache.BeginVirtual();

                                        _DrawThematicLayer(thematicLayer, thematicLayer.ObjectClass.Symbol, graphics, isDrawToPlacer, _ActiveSelection);
                                    }
                                    finally
                                    {
                                        _Placer.PlacerCache.EndVirtual();

                                        _MultistageRenderBuffer.UnlockGraphics(ref graphics);
                                    }

                                    // With intermediate display on, each finished layer may be
                                    // shown, and MapPaint is raised as an intermediate frame when
                                    // the buffer was actually presented.
                                    if (isShowIntermediate)
                                        if (_MultistageRenderBuffer.TryShowBuffer())
                                            OnMapPaint(true, isStandartChanged);
                                }
                            }
                            catch (Exception err)
                            {
                                // The error records which layer failed; the collected list is
                                // reported to MessageManager at the end of _DrawMap.
                                ElementDrawError elementDrawError = new ElementDrawError(thematicLayer, err);
                                Cylevo.Diagnostics.Log.Error(err,
                                    "При отрисовки тематического слоя '{0}' возникла ошибка",
                                    thematicLayer.Name);
                                drawExceptions.Add(elementDrawError);
                            }
                        }
                        _IncrementProgress(1);
                    }
                }
            }
        }

        /// <summary>
        /// One drawing pass over all four buffer stages. Each NextStage call returns true only for
        /// a stage that needs redrawing, and only those stages execute. Standard layers are
        /// optionally loaded from the data source, drawn in map order and used to refresh the
        /// high-quality highlight. Per-layer errors are gathered and reported after the buffer is
        /// closed.
        /// </summary>
        private void _DrawMap(bool isLoadData, bool isShowIntermediate)
        {
            ElementDrawExceptions drawExceptions = new ElementDrawExceptions();
            LoadDataAsyncResult loadDataAsyncResult = null;

            // The expected total is three units per thematic layer. Only readable standard and
            // virtual layers add one unit each, so the count can finish below the total.
            _OnActionStart(_ThematicMap.ThematicLayers.Count * 3);
            
            // The buffer background follows the map's BackColor on every pass.
            _MultistageRenderBuffer.BackColor = _ThematicMap.BackColor;
            _MultistageRenderBuffer.BeginRender();

            try
            {
                double currentScale = _ViewTransform.Scale;

                List<ThematicLayer> placerElementsList = new List<ThematicLayer>();

                // Builds the distinct set of enabled layers that any thematic layer lists as
                // placer objects. Only layers in this set write their shapes into the placer mask,
                // to reserve space against labels.
                for (int i = 0; i < _ThematicMap.ThematicLayers.Count; i++)
                {
                    ThematicLayer thematicLayer = _ThematicMap.ThematicLayers[i];

                    for (int j = 0; j < thematicLayer.PlacerObjects.Length; j++)
                    {
                        ThematicLayer placerObject = _ThematicMap.ThematicLayers[i].PlacerObjects[j];

                        if (placerObject.Enabled)
                        {
                            bool isInListYet = placerElementsList.Any(t => t == placerObject);
                            if (!isInListYet)
                                placerElementsList.Add(placerObject);
                        }
                    }
                }

                // Setting _IsStandartUpdated tells MapPaint listeners and _Placer_Used that the
                // standard picture and the placer were rebuilt in this pass.
                if (_MultistageRenderBuffer.NextStage("Standart"))
                {
                    _IsStandartUpdated = true;

                    if (isLoadData)
                    {
                        // A negative inflation factor would shrink the load extent below the view,
                        // so it is rejected before any loading starts.
                        if (LoadLayerDataExtentInflationFactor < 0.0)
                            throw new Exception(
                                string.Format("Свойство LoadLayerDataExtentInflationFactor принимает недопустимое значение {0}", LoadLayerDataExtentInflationFactor));

                        _LayerDataLoader.LoadLayerDataExtentInflationFactor = LoadLayerDataExtentInflationFactor;

                        bool isAsyncCall = !IsDisableLoadDataAsync;

                        // Extra parameters for data providers: the output size in pixels and the
                        // un-inflated view extent.
                        Dictionary<string, object>
                            customValues = new Dictionary<string, object>
                            {
                                { "WidthInPixels", ViewSize.Width },
                                { "HeightInPixels", ViewSize.Height },
                                { "OriginalExtent", (ExtentF)_ViewTransform.WorldRect }
                            };

                        // With asynchronous loading, drawing overlaps loading and each layer waits
                        // only for its own data below. The synchronous call returns after all
                        // layers are loaded.
                        if (isAsyncCall)
                        {
                            loadDataAsyncResult = _LayerDataLoader.LoadDataAsync(_ThematicMap.ThematicLayers, _ThematicMap,
                                (ExtentF) _ViewTransform.WorldRect, currentScale, true, customValues);
                        }
                        else
                        {
                            _LayerDataLoader.LoadData(_ThematicMap.ThematicLayers, _ThematicMap,
                                (ExtentF) _ViewTransform.WorldRect, currentScale, true, customValues);
                        }
                    }

                    // The placer is cleared before the first standard layer because the standard
                    // stage rebuilds all label placement from scratch.
                    _Placer.Clear();

                    for (int i = 0; i < _ThematicMap.ThematicLayers.Count; i++)
                    {
                        if (_State == State.AbortRendering)
                        {
                            _MultistageRenderBuffer["Standart"].SetChanged();
                            break;
                        }

                        ThematicLayer thematicLayer = _ThematicMap.ThematicLayers[i];

                        // Virtual layers are left to the Virtual stage. A layer draws here only if
                        // its storage layer, its object class and the thematic layer itself are
                        // all enabled.
                        if (thematicLayer.ObjectClass.Layer.Enabled && thematicLayer.ObjectClass.Enabled && thematicLayer.ObjectClass.Layer.LayerType != LayerType.Virtual)
                        {
                            bool isDrawToPlacer = placerElementsList.Contains(thematicLayer);
                            // Dynamic-annotation layers never write to the placer mask, even when
                            // another layer lists them as placer objects.
                            if (thematicLayer.ObjectClass.Symbol.IsDynamicAnno)
                                isDrawToPlacer = false;

                            _OnActionProgress(String.Format(Messages.Str_MapBuilder_Action_Drawing, thematicLayer));

                            if (SecurityManager.HasPermission(thematicLayer, ActionType.Read))
                            {
                                lock (thematicLayer)
                                {
                                    try
                                    {
                                        if (thematicLayer.MaxScale.Value <= currentScale && thematicLayer.MinScale.Value > currentScale && thematicLayer.Enabled)
                                        {
                                            Graphics graphics = _MultistageRenderBuffer.LockGraphics();

                                            // Blocks until this layer's data has arrived from the
                                            // asynchronous load. Layers later in the order may
                                            // still be loading while this one draws.
                                            if (loadDataAsyncResult != null)
                                                _LayerDataLoader.WaitUntilsThematicLayerDataLoaded(thematicLayer);

                                            try
                                            {
                                                _DrawThematicLayer(thematicLayer, thematicLayer.ObjectClass.Symbol, graphics, isDrawToPlacer, null);
                                            }
                                            finally
                                            {
                                                _MultistageRenderBuffer.UnlockGraphics(ref graphics);
                                            }

                                            if (isShowIntermediate)
                                                if (_MultistageRenderBuffer.TryShowBuffer())
                                                    OnMapPaint(true, _IsStandartUpdated);
                                        }
                                        
                                    }
                                    catch (Exception err)
                                    {
                                        Cylevo.Diagnostics.Log.Error(err,
                                            "При отрисовке тематического слоя '{0}' возникла ошибка",
                                            thematicLayer.Name);
                                        ElementDrawError elementDrawError = new ElementDrawError(thematicLayer, err);
                                        drawExceptions.Add(elementDrawError);
                                    }
                                }
                                _IncrementProgress(1);
                            }
                        }
                    }

                    // Refreshing the high-quality highlight here ties it to standard redraws,
                    // because masks in that image depend on the standard layers now on screen.
                    _UpdateHightlightHigh();

                    // The stage does not end until the whole asynchronous load has finished,
                    // including layers that were skipped for drawing.
                    if (loadDataAsyncResult != null && !loadDataAsyncResult.IsCompleted)
                        loadDataAsyncResult.AsyncWaitHandle.WaitOne();
                }

                if (_MultistageRenderBuffer.NextStage("Highlight"))
                {
                    if (_ActiveSelection.Count > 0)
                    {
                        // While a high-quality image is pending or was aborted, the quick
                        // per-object highlight is drawn instead. Otherwise the cached anti-aliased
                        // bitmap is copied at the top-left of the stage.
                        if (_IsUpdateHighlightHighRequired)
                        {
                            _RenderHighlight_Fast(_ActiveSelection);
                        }
                        else if (_HightlightHighBitmap != null)
                        {
                            Graphics graphics = _MultistageRenderBuffer.LockGraphics();
                            graphics.DrawImage(_HightlightHighBitmap, 0, 0);
                            _MultistageRenderBuffer.UnlockGraphics(ref graphics);
                        }

                        // Boxes are drawn after the highlight, on top of it, for selected objects
                        // whose own layer does not show them at this scale.
                        _DrawSelectedBoxes(_ActiveSelection);
                    }
                }

                // The flags are raised and lowered around the virtual drawing so _Placer_Used can
                // tell virtual placer use from standard use.
                if (_MultistageRenderBuffer.NextStage("Virtual"))
                {
                    try
                    {
                        _IsDrawingVirtualLayers = true;
                        _IsPlacerUsedInVirtualLayers = false;

                        _DrawVirtualLayers(isShowIntermediate, _IsStandartUpdated, placerElementsList, drawExceptions);
                    }
                    finally
                    {
                        _IsDrawingVirtualLayers = false;
                    }

                    // If no virtual layer used the placer, the snapshot is no longer needed and is
                    // disposed. The next standard redraw produces a fresh one when needed.
                    if (!_IsPlacerUsedInVirtualLayers && _PlacerStateBeforeVirtualStage != null)
                    {
                        _PlacerStateBeforeVirtualStage.Dispose();
                        _PlacerStateBeforeVirtualStage = null;
                    }
                }

                // The Custom stage runs only when at least one custom draw procedure exists.
                if (_MultistageRenderBuffer.NextStage("Custom") && _CustomDrawStages.Count > 0)
                {
                    using (var context = new MultistageCustomDrawContext(_MultistageRenderBuffer, _ViewTransform, _ThematicMap, _ViewSize))
                    {
                        // The count is read once, so stages added during drawing are not visited
                        // in this loop.
                        for (int i = 0, count = _CustomDrawStages.Count; i < count; i++)
                        {
                            if (_State == State.AbortRendering)
                            {
                                _MultistageRenderBuffer["Custom"].SetChanged();
                                break;
                            }

                            CustomDrawStage item = _CustomDrawStages[i];

                            if (item.IsVisible)
                                item.Draw(context);

                            // The update request is reset even for invisible stages, so hidden
                            // stages do not keep requesting redraws.
                            item.ResetUpdateRequired();
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // On an unexpected failure, a final non-intermediate MapPaint is raised and the
                // error is traced and queued for the user before being rethrown to the Render
                // caller.
                OnMapPaint(false, _IsStandartUpdated);
                Trace.TraceWarning(err.Message);
                Managers.MessageManager.AddMessage(err);
                throw;
            }
            finally
            {
                // An abort tells the buffer to discard the partial pass before EndRender closes
                // it. ActionFinish always fires, even after an exception.
                if (_State == State.AbortRendering)
                    _MultistageRenderBuffer.AbortRender();

				_MultistageRenderBuffer.EndRender();

                _OnActionFinish();
            }

            // Loader failures from the asynchronous path are reported only after the buffer is
            // closed, together with per-layer drawing errors if DrawExceptions is enabled.
            if (loadDataAsyncResult != null && loadDataAsyncResult.Exception != null)
                Managers.MessageManager.AddMessage(loadDataAsyncResult.Exception);

            if (_IsEnableDrawExceptions && drawExceptions.Count > 0)
                foreach (ElementDrawError err in drawExceptions)
                    Managers.MessageManager.AddMessage(err.Exception);
        }

        /// <summary>
        /// Возвращает изображение для использования в web-клиенте.
        /// </summary>
        public Bitmap RenderForWeb()
        {
            // Renders only the standard stage into a new bitmap of the buffer's size and returns
            // it; the caller owns and must dispose it. It uses the separate web loader and its
            // per-layer collections, does not change _State, and per-layer failures are logged but
            // not collected.
            lock (this)
            {
                Bitmap bitmap = new Bitmap(_MultistageRenderBuffer.BufferSize.Width, _MultistageRenderBuffer.BufferSize.Height);
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    GraphicsHelper.TuneGraphics(graphics);
                    // Redirects the buffer to the bitmap's Graphics for this call; the finally
                    // block removes the override.
                    _MultistageRenderBuffer.OverrideTarget(graphics);
                    _MultistageRenderBuffer.BackColor = _ThematicMap.BackColor;
                    _MultistageRenderBuffer.BeginRender();

                    _newLayerDataLoader.LoadLayerDataExtentInflationFactor = LoadLayerDataExtentInflationFactor;

                    try
                    {

                        double currentScale = _ViewTransform.Scale;

                        List<ThematicLayer> placerElementsList = new List<ThematicLayer>();

                        for (int i = 0; i < _ThematicMap.ThematicLayers.Count; i++)
                        {
                            ThematicLayer thematicLayer = _ThematicMap.ThematicLayers[i];

                            for (int j = 0; j < thematicLayer.PlacerObjects.Length; j++)
                            {
                                ThematicLayer placerObject = _ThematicMap.ThematicLayers[i].PlacerObjects[j];

                                if (placerObject.Enabled)
                                {
                                    bool isInListYet = placerElementsList.Any(t => t == placerObject);
                                    if (!isInListYet)
                                        placerElementsList.Add(placerObject);
                                }
                            }
                        }

                        if (_MultistageRenderBuffer.NextStage("Standart"))
                        {
                            //Если система координат экстента не задана, берём её из карты
                            ExtentF worldRect = (ExtentF)_ViewTransform.WorldRect;
                            // An extent with coordinate-system code 0 takes the map's code. The
                            // same extent is used both for loading and as OriginalExtent for
                            // providers.
                            if (worldRect.CoordinateSystemCode == 0)
                                worldRect.CoordinateSystemCode = this.ThematicMap.Map?.CoordSystem?.Code ?? 0;

                            var customValues = new System.Collections.Generic.Dictionary<string, object>
                        {
                            { "WidthInPixels", ViewSize.Width },
                            { "HeightInPixels", ViewSize.Height },
                            { "OriginalExtent", worldRect }
                        };

                            // The placer is cleared so labels from earlier passes do not block
                            // placement in this image.
                            _Placer.Clear();

                            List<ThematicLayer> thematicLayersToRender = new List<ThematicLayer>();

                            for (int i = 0; i < _ThematicMap.ThematicLayers.Count; i++)
                            {
                                ThematicLayer thematicLayer = _ThematicMap.ThematicLayers[i];

                                // Layers are filtered before loading: only enabled, non-virtual,
                                // in-scale layers are requested. With MaxScale 1000 and MinScale
                                // 50000 a scale of 20000 qualifies.
                                if (thematicLayer.ObjectClass.Layer.Enabled && thematicLayer.ObjectClass.Enabled && thematicLayer.ObjectClass.Layer.LayerType != LayerType.Virtual && thematicLayer.MaxScale.Value <= currentScale && thematicLayer.MinScale.Value > currentScale && thematicLayer.Enabled)
                                    thematicLayersToRender.Add(thematicLayer);
                            }

                            // Loading runs asynchronously with no cancellation; the loop below
                            // waits on each layer in turn.
                            var result = _newLayerDataLoader.LoadDataAsync(thematicLayersToRender, worldRect, null, default(CancellationToken));

                            foreach (ThematicLayer thematicLayer in thematicLayersToRender)
                            {
                                bool isDrawToPlacer = placerElementsList.Contains(thematicLayer);
                                if (thematicLayer.ObjectClass.Symbol.IsDynamicAnno)
                                    isDrawToPlacer = false;

                                lock (thematicLayer)
                                {
                                    try
                                    {
                                        Graphics layerGraphics = _MultistageRenderBuffer.LockGraphics();

                                        try
                                        {
                                            _newLayerDataLoader.WaitUntilsThematicLayerDataLoaded(thematicLayer);

                                            // A layer that produced no entry in LoadedObjects is
                                            // skipped without drawing.
                                            if (_newLayerDataLoader.LoadedObjects.ContainsKey(thematicLayer.ObjectClass.Layer.Name))
                                            {
                                                var geometryCollection = _newLayerDataLoader.LoadedObjects[thematicLayer.ObjectClass.Layer.Name];
                                                _DrawThematicLayer(thematicLayer, layerGraphics, geometryCollection, isDrawToPlacer, null);
                                            }
                                        }
                                        finally
                                        {
                                            _MultistageRenderBuffer.UnlockGraphics(ref layerGraphics);
                                        }
                                    }
                                    catch (Exception err)
                                    {
                                        Cylevo.Diagnostics.Log.Error(err,
                                            "При отрисовке тематического слоя '{0}' возникла ошибка",
                                            thematicLayer.Name);
                                    }
                                }
                            }

                            // The loader cache is cleared after each call, so the next web render
                            // reloads from the data source.
                            _newLayerDataLoader.ClearCache();
                        }
                    }
                    catch (Exception err)
                    {
                        Trace.TraceWarning(err.Message);
                        throw;
                    }
                    finally
                    {
                        if (_State == State.AbortRendering)
                            _MultistageRenderBuffer.AbortRender();

                        _MultistageRenderBuffer.EndRender();
                        _MultistageRenderBuffer.OverrideTarget(null);
                    }
                }

                return bitmap;
            }

        }

        /// <summary>
        /// Opens and closes a render pass with no stage drawn. Render uses it when no thematic map
        /// is set.
        /// </summary>
        private void _ClearBuffer()
        {
            _MultistageRenderBuffer.BeginRender();
            _MultistageRenderBuffer.EndRender();
        }

        /// <summary>
        /// Draws a dashed frame with corner brackets, in pixel coordinates, around each selected
        /// object whose layer belongs to this map but that is not visible under the current scale
        /// and thematic settings, so the selection is still marked.
        /// </summary>
        private void _DrawSelectedBoxes(MapObjectsSet selection)
        {
            Graphics graphics = _MultistageRenderBuffer.LockGraphics();
            try
            {
                // The transform is reset so the box coordinates below are pure pixels, and
                // restored afterwards because the buffer's Graphics is shared.
                Matrix oldTransform = graphics.Transform;

                graphics.ResetTransform();

                float arrowSize = 5;
                float minBoundBoxSize = 10;
                // Two pens in the map's highlight colour: a 3-pixel solid pen for the corner
                // brackets and a 1-pixel pen with a dash pattern of 4.5 on and 4.5 off for the
                // frame.
                using (Pen brush = new Pen(_ThematicMap.HighlightColor, 3f))
                using (Pen oBrush = new Pen(_ThematicMap.HighlightColor, 1f))
                {
                    oBrush.DashPattern = new float[] { 4.5f, 4.5f };

                    foreach (MapObject mapObject in selection)
                    {
                        Layer layer = mapObject.Layer;
                        if (layer != null)
                        {
                            bool isObjectVisible = layer.IsObjectVisible(mapObject, _ThematicMap, _ViewTransform.Scale);
                            // Objects that their layer already shows are not boxed, and neither
                            // are objects of layers absent from this map.
                            if (!isObjectVisible && layer.IsInThematicMap(_ThematicMap))
                            {
                                PointF[] points = new PointF[4];
                                // Corners in pixel space, assuming the vertical flip: 0 is
                                // top-left (XMin,YMax), 1 is bottom-left, 2 is bottom-right and 3
                                // is top-right.
                                points[0] = _ViewTransform.WorldToPixel(new PointF(mapObject.Geometry.Extent.XMin, mapObject.Geometry.Extent.YMax));
                                points[1] = _ViewTransform.WorldToPixel(new PointF(mapObject.Geometry.Extent.XMin, mapObject.Geometry.Extent.YMin));
                                points[2] = _ViewTransform.WorldToPixel(new PointF(mapObject.Geometry.Extent.XMax, mapObject.Geometry.Extent.YMin));
                                points[3] = _ViewTransform.WorldToPixel(new PointF(mapObject.Geometry.Extent.XMax, mapObject.Geometry.Extent.YMax));

                                float dx = points[2].X - points[0].X;
                                float dy = points[2].Y - points[0].Y;

                                // Boxes narrower than 10 pixels grow equally on both sides. A
                                // 4-pixel-wide object gives d = 3, so left X moves 3 left and
                                // right X moves 3 right, making it 10 wide.
                                if (dx < minBoundBoxSize)
                                {
                                    float d = (minBoundBoxSize - dx) / 2;
                                    points[0].X = points[0].X - d;
                                    points[1].X = points[1].X - d;
                                    points[2].X = points[2].X + d;
                                    points[3].X = points[3].X + d;
                                }
                                // The same growth applied vertically: the top corners (0 and 3)
                                // move up by d and the bottom corners (1 and 2) move down.
                                if (dy < minBoundBoxSize)
                                {
                                    float d = (minBoundBoxSize - dy) / 2;
                                    points[0].Y = points[0].Y - d;
                                    points[1].Y = points[1].Y + d;
                                    points[2].Y = points[2].Y + d;
                                    points[3].Y = points[3].Y - d;
                                }

                                graphics.DrawRectangle(oBrush, points[0].X, points[0].Y, points[2].X - points[0].X, points[2].Y - points[0].Y);

                                PointF[] lines = new PointF[3];

                                // Each corner gets an L-shaped bracket with 5-pixel arms pointing
                                // into the box, drawn as a three-point polyline through the
                                // corner.
                                lines[0] = new PointF(points[0].X, points[0].Y + arrowSize);
                                lines[1] = new PointF(points[0].X, points[0].Y);
                                lines[2] = new PointF(points[0].X + arrowSize, points[0].Y);
                                graphics.DrawLines(brush, lines);

                                lines[0] = new PointF(points[1].X + arrowSize, points[1].Y);
                                lines[1] = new PointF(points[1].X, points[1].Y);
                                lines[2] = new PointF(points[1].X, points[1].Y - arrowSize);
                                graphics.DrawLines(brush, lines);

                                lines[0] = new PointF(points[2].X, points[2].Y - arrowSize);
                                lines[1] = new PointF(points[2].X, points[2].Y);
                                lines[2] = new PointF(points[2].X - arrowSize, points[2].Y);
                                graphics.DrawLines(brush, lines);

                                lines[0] = new PointF(points[3].X, points[3].Y + arrowSize);
                                lines[1] = new PointF(points[3].X, points[3].Y);
                                lines[2] = new PointF(points[3].X - arrowSize, points[3].Y);
                                graphics.DrawLines(brush, lines);
                            }
                        }
                    }
                }
                graphics.Transform = oldTransform;
            }
            finally
            {
                _MultistageRenderBuffer.UnlockGraphics(ref graphics);
            }
        }

        /// <summary>
        /// Draws the selection quickly by drawing each selected object in Highlight mode with its
        /// layer's own symbol, without anti-aliasing or masking of overlapping objects. Used while
        /// the high-quality image is pending.
        /// </summary>
        private void _RenderHighlight_Fast(MapObjectsSet selection)
        {
            if (selection.Count == 0)
                return;

            foreach (MapObject mapObject in selection)
            {
                if (mapObject.Geometry != null)
                {
                    Layer layer = mapObject.Layer;
                    // Virtual layers and storages backed by IAdvanceDataProvider are excluded, as
                    // are objects with no geometry.
                    if (layer != null && layer.LayerType != LayerType.Virtual
                        && !(layer.Storage.DataProvider is IAdvanceDataProvider))
                    {
                        // Each thematic layer that shows the object at this scale and is enabled
                        // gets its own BeginDraw/Draw/EndDraw bracket. The buffer Graphics is
                        // locked and returned around each one.
                        ThematicLayer[] thematicLayers = layer.GetThematicLayersForObject(mapObject, _ThematicMap, _ViewTransform.Scale, true);
                        foreach (ThematicLayer thematicLayer in thematicLayers)
                        {
                            if (thematicLayer.Enabled)
                            {
                                Symbol symbol = thematicLayer.ObjectClass.Symbol;

                                Graphics graphics = _MultistageRenderBuffer.LockGraphics();

                                RenderContext renderContext = new RenderContext(graphics, Color.Empty, _Placer, _ViewTransform);

                                try
                                {
                                    symbol.BeginDraw(thematicLayer, renderContext);
                                    symbol.Draw(mapObject, DrawMode.Highlight);
                                }
                                finally
                                {
                                    symbol.EndDraw();
                                    _MultistageRenderBuffer.UnlockGraphics(ref graphics);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Renders an anti-aliased highlight image in which objects drawn above a selected object
        /// mask its highlight. The result is then converted by _PostprocessHighlilghtMask into a
        /// magenta overlay with transparency.
        /// </summary>
        private void _RenderHightlight_HighQuality(Bitmap outBitmap,MapObjectsSet selection)
        {
            //use only for Selection rendering
            if (outBitmap.Size != _ViewSize)
                throw new Exception();

            // Collects the distinct thematic layers that show any selected object at the current
            // scale; only these can start the highlight sequence below.
            HashSet<ThematicLayer> thematicLayers = new HashSet<ThematicLayer>();
            double currentScale = _ViewTransform.Scale;

            foreach (MapObject mapObject in selection)
            {
                Layer layer = mapObject.Layer;
                if (layer != null)
                {
                    ICollection<ThematicLayer> currentLayers = layer.GetThematicLayersForObject(mapObject, _ThematicMap, 
                        _ViewTransform.Scale, true);
                    foreach (ThematicLayer thematicLayer in currentLayers)
                    {
                        if (!thematicLayers.Contains(thematicLayer))
                            thematicLayers.Add(thematicLayer);
                    }
                }
            }

            bool nowReachSelectedLayer = false;
            // Drawing uses two colours: red for the background and blue as the highlight colour.
            // The post-processing pass reads the blue byte as coverage, so red gives zero and full
            // blue gives full coverage.
            Color bgColor = Color.Red;
            List<MapObject> objectsToDraw = new List<MapObject>();

            using (Graphics gr = Graphics.FromImage(outBitmap))
            {
                RenderContext renderContext = new RenderContext(gr, bgColor, _Placer, _ViewTransform);
                renderContext.SetHighlightColor(Color.Blue);

                // The bitmap starts entirely red, so every untouched pixel ends transparent after
                // post-processing.
                gr.Clear(bgColor);
                gr.SmoothingMode = SmoothingMode.AntiAlias;

                foreach (ThematicLayer thematicLayer in ThematicMap.ThematicLayers)
                {
                    //Если была попытка отменить формирование выделения,
                    //то устанавливаем флаг, чтобы при последующей итерации процесс был запущен заново.
                    if (_State == State.AbortRendering)
                    {
                        _MultistageRenderBuffer["Highlight"].SetChanged();
                        break;
                    }

                    if (!thematicLayer.Enabled)
                        continue;

                    // The local minScale holds MaxScale.Value and maxScale holds MinScale.Value,
                    // the lower and upper ends of the visible range. A layer whose lower end is
                    // not strictly below its upper end throws.
                    double minScale = thematicLayer.MaxScale.Value;
                    double maxScale = thematicLayer.MinScale.Value;
                    if (minScale >= maxScale)
                        throw new Exception();

                    bool isDynamicAnno = thematicLayer.ObjectClass.Symbol.IsDynamicAnno;

                    if (!nowReachSelectedLayer)
                    {
                        //Ключевая особенность механизма объединения слоев,
                        //программируем перерисовку выделения только начиная с первого слоя, содержащего
                        //выделение.
                        if (!thematicLayers.Contains(thematicLayer))
                            continue;
                        // From this layer on, every later layer is processed, including layers
                        // without selected objects, because their shapes can cover the highlight
                        // of selected objects below them.
                        nowReachSelectedLayer = true;
                    }

                    Layer layer = thematicLayer.ObjectClass.Layer;
                    if (layer.LayerType == LayerType.Virtual)
                        continue;

                    MapObject[] mapObjects;

                    // In range means the scale lies between the two bounds inclusively, so a scale
                    // equal to MinScale counts here although the standard drawing loop excludes
                    // it. In range, every object of the layer on screen is fetched with the
                    // object-class filter.
                    if (currentScale >= minScale && currentScale <= maxScale)
                    {
                        mapObjects = layer.Geometry.GetObjects((ExtentF)ViewTransform.WorldRect, thematicLayer.ObjectClass.Filter);
                    }
                    else
                    {
                        // Out-of-range layers are used only when they contain selected objects,
                        // and then only those selected objects of this layer that intersect the
                        // view.
                        if (!thematicLayers.Contains(thematicLayer))
                            continue;

                        //Слой вне масштаба: берём только выделенные объекты этого слоя, попавшие в экран.
                        List<MapObject> selectedInView = new List<MapObject>();
                        foreach (MapObject mapObject in selection)
                        {
                            if (mapObject.Layer == layer)
                            {
                                bool intersect = _ViewTransform.WorldRect.IntersectsWith((ExtentD)mapObject.Geometry.Extent);
                                if (intersect)
                                    selectedInView.Add(mapObject);
                            }
                        }
                        mapObjects = selectedInView.ToArray();
                    }

                    Symbol symbol = thematicLayer.ObjectClass.Symbol;

                    try
                    {
                        symbol.BeginDraw(thematicLayer, renderContext);
                        objectsToDraw.Clear();

                        foreach (MapObject mapObject in mapObjects)
                        {
                            if (_State == State.AbortRendering)
                            {
                                _MultistageRenderBuffer["Highlight"].SetChanged();
                                break;
                            }
                            // Selected objects are held back and highlighted after all masks of
                            // this layer, so objects of the same layer never cover them. Selected
                            // objects on dynamic-annotation layers are not highlighted and are
                            // instead masked when the layer is in range.
                            if (selection.Contains(mapObject) && !isDynamicAnno)
                                objectsToDraw.Add(mapObject);
                            else if (currentScale >= minScale && currentScale <= maxScale)
                                symbol.Draw(mapObject, DrawMode.MaskSmoothed);
                        }

                        foreach (MapObject mapObject in objectsToDraw)
                        {
                            symbol.Draw(mapObject, DrawMode.Highlight);
                        }
                    }
                    finally
                    {
                        symbol.EndDraw();
                    }
                }
            }

            // Converts the red/blue drawing into a magenta highlight with per-pixel alpha.
            _PostprocessHighlilghtMask(outBitmap, Color.Magenta);
        }

        /// <summary>
        /// Rewrites every pixel in place, using its lowest byte (the blue channel of a 32bpp ARGB
        /// pixel) as coverage. Zero becomes fully transparent, 255 becomes the highlight colour,
        /// and values in between become the highlight RGB with proportionally scaled alpha.
        /// </summary>
        private unsafe void _PostprocessHighlilghtMask(Bitmap bitmap, Color hightlightColor)
        {
            Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            BitmapData bitmapData = bitmap.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            // Stride is in bytes; dividing by 4 gives the row pitch in 32-bit pixels for the
            // pointer arithmetic.
            int stride = bitmapData.Stride / 4;
            uint* data = (uint*)bitmapData.Scan0;
            int width = bitmapData.Width;
            int height = bitmapData.Height;

            uint hlCU = (uint)hightlightColor.ToArgb();
            int hlA = hightlightColor.A;
            int hlR = hightlightColor.R;
            int hlG = hightlightColor.G;
            int hlB = hightlightColor.B;
            int hlRGB = hightlightColor.ToArgb() & 0x00FFFFFF;
            for (int y = 0; y < height; y++)
            {
                uint* line = data + y * stride;
                for (int x = 0; x < width; x++)
                {
                    uint c = line[x];
                    // Worked value for Magenta (alpha 255): a blue byte of 128 gives alpha (255 ×
                    // 128) >> 8 = 127, so the pixel becomes 0x7FFF00FF. The red background, whose
                    // blue byte is 0, becomes 0.
                    int a = (int)c & 0x000000FF;
                    if (a == 0x00000000)
                        c = 0x00000000;
                    else if (a == 0x000000FF)
                        c = hlCU;
                    else
                        c = (uint)((hlA * a) >> 8 << 24 | hlRGB);
                    line[x] = c;
                }
            }

            bitmap.UnlockBits(bitmapData);
        }

        /// <summary>
        /// Отправляет сообщение о начале длительной операции.
        /// </summary>
        private void _OnActionStart(int fullCount, string description = null)
        {
            if (!_IsNotifyProgress)
                return;

            // Starts a new progress record with the given total and a count of 0. ActionStart
            // fires only when progress notification is enabled for this pass.
            _ProgressEventArgs = new Sys.ProgressEventArgs(fullCount, 0, description ?? String.Empty);
            if(ActionStart != null)
                ActionStart(this, EventArgs.Empty);
        }

        /// <summary>
        /// Отправляет сообщение о событии в расширении длительной операции. Например, начинается чтение очередного слоя из базы данных.
        /// </summary>
        private void _OnActionProgress(string description)
        {
            if (_ProgressEventArgs == null)
                return;
            if (!_IsNotifyProgress)
                return;

            _ProgressEventArgs.Description = description;
            
            if (ActionProgress != null)
            {
                ActionProgress(this, _ProgressEventArgs);
                // A subscriber can set Cancel on the shared args to abort the current render
                // through AbortRender.
                if (_ProgressEventArgs.Cancel)
                    AbortRender();
            }
        }

        /// <summary>
        /// Отправляет сообщение о событии обработки одного объекта из длительной операции. Например, один объект из очередного слоя обработан.
        /// </summary>
        private void _IncrementProgress(int increment = 1)
        {
            if (_ProgressEventArgs == null)
                return;
            if (!_IsNotifyProgress)
                return;
            // Zero increments neither change the count nor raise an event.
            if (increment == 0)
                return;

            _ProgressEventArgs.Count += increment;

            if (ActionProgress != null)
            {
                ActionProgress(this, _ProgressEventArgs);
                if (_ProgressEventArgs.Cancel)
                    AbortRender();
            }
        }

        /// <summary>
        /// Отправляет сообщение о конце длительной операции.
        /// </summary>
        private void _OnActionFinish()
        {
            // ActionFinish fires whether or not progress notification was enabled, and clearing
            // the record stops any later progress calls until the next start.
            _ProgressEventArgs = null;
            if (ActionFinish != null)
                ActionFinish(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns true if any non-zero pixel lies within a disc of radius rad around (cx,cy). Only
        /// the disc's bounding square, clipped to the bitmap, is locked and scanned.
        /// </summary>
        private unsafe bool _CheckPixelsInCircle(Bitmap bitmap, int cx, int cy, int rad)
        {
            // The square spans 2·rad+1 pixels on each side. For cx = 1, cy = 1, rad = 2 it starts
            // at (−1,−1) and is clipped to (0,0,4,4), so the centre inside the locked area is
            // (1,1).
            Rectangle rect = new Rectangle(cx - rad, cy - rad, rad + 1 + rad, rad + 1 + rad);
            rect.Intersect(new Rectangle(0, 0, bitmap.Width, bitmap.Height));
            BitmapData bitmapData = bitmap.LockBits(rect,ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

            try
            {
                int* data = (int*)bitmapData.Scan0;
                int stride = bitmapData.Stride / 4;
                int centerX = cx - rect.X;
                int centerY = cy - rect.Y;

                // A pixel counts when (x−cx)²+(y−cy)² ≤ rad². With rad = 2 the corners of the 5×5
                // square are excluded, and the first hit returns immediately.
                for (int y = 0; y < rect.Height; y++)
                    for (int x = 0; x < rect.Width; x++)
                        if ((((x - centerX) * (x - centerX)) + ((y - centerY) * (y - centerY)) <= (rad * rad)) && (data[y * stride + x] != 0))
                            return true;

                return false;
            }
            finally
            {
                bitmap.UnlockBits(bitmapData);
            }
        }

        /// <summary>
        /// Hit-tests a pixel against layers from the last in the array to the first. For each
        /// candidate object it draws the object's mask into the scratch bitmap, clipped to a small
        /// square, and tests the pixels around the click. Storages with IAdvanceDataProvider are
        /// queried directly instead, and everything they return is accepted.
        /// </summary>
        private ThematicObject[] _SelectByPoint(Point point, ThematicLayer[] thematicLayers,double radius, bool isMultiselect, bool selectAlways = false)
        {
            // The effective pixel radius is at least 1 and otherwise the requested radius rounded
            // up: 0.5 gives 1 and 2.3 gives 3.
            int selectRadius = 1;

            if (radius > selectRadius)
                selectRadius = (int)Math.Ceiling(radius);

            // The scratch bitmap is reused across calls and recreated only when its size no longer
            // matches the view.
            if (_SelectionBitmap != null)
            {
                if (_SelectionBitmap.Width != _ViewSize.Width || _SelectionBitmap.Height != _ViewSize.Height)
                {
                    _SelectionBitmap.Dispose();
                    _SelectionBitmap = null;
                }
            }
            if (_SelectionBitmap == null)
                _SelectionBitmap = new Bitmap(_ViewSize.Width,_ViewSize.Height);

            List<ThematicObject> objects = new List<ThematicObject>();

            // The clicked pixel and the 50-pixel query half-size are converted to world units. The
            // query square is built from them per layer below.
            PointF worldPoint = _ViewTransform.PixelToWorld(point);
            float magnitude = (float)_ViewTransform.PixelToWorld(SELECT_DRAW_RADIUS);

            using (Graphics graphics = Graphics.FromImage(_SelectionBitmap))
            {
                graphics.Clear(Color.Empty);

                // Masks are clipped to the (2r+1)-pixel square around the click, so each object's
                // drawing only touches the area that is tested.
                Rectangle nearestBoundBox = new Rectangle(point.X - selectRadius, point.Y - selectRadius, selectRadius + 1 + selectRadius, selectRadius + 1 + selectRadius);
                graphics.SetClip(nearestBoundBox);

                // Anti-aliasing is turned off so mask pixels are exactly drawn or empty.
                graphics.SmoothingMode = SmoothingMode.None; //Для оптимизации не должно быть сглаживания
                graphics.InterpolationMode = InterpolationMode.NearestNeighbor;

                RenderContext renderContext = new RenderContext(graphics, Color.White, _Placer, _ViewTransform);

                // !НАЧАЛО BYMASK!
                for (int i = thematicLayers.Length - 1; i >= 0; i--)
                {
                    // The layer array is walked from its end, so layers later in the array are
                    // hit-tested first.
                    ThematicLayer thematicLayer = thematicLayers[i];

                    // selectAlways also includes disabled thematic layers, but never layers whose
                    // object class, storage layer or storage is disabled.
                    if (!selectAlways && !thematicLayer.Enabled)
                        continue;

                    if (!thematicLayer.ObjectClass.Enabled || !thematicLayer.ObjectClass.Layer.Enabled || !thematicLayer.ObjectClass.Layer.Storage.Enabled)
                        continue;

                    // MinScale below MaxScale throws. A layer is eligible when MaxScale ≤ scale ≤
                    // MinScale, both ends inclusive.
                    if (thematicLayer.MinScale.Value < thematicLayer.MaxScale.Value)
                        throw new Exception();
                    if (_ViewTransform.Scale > thematicLayer.MinScale.Value)
                        continue;
                    if (_ViewTransform.Scale < thematicLayer.MaxScale.Value)
                        continue;

                    Symbol symbol = thematicLayer.ObjectClass.Symbol;
                    Layer layer = thematicLayer.ObjectClass.Layer;
                    // Layers whose symbol renderers all carry the annotation or dynamic-annotation
                    // attribute are not hit-tested. A symbol with no renderers satisfies All and
                    // is skipped as well.
                    if (symbol.Renderers.Cast<Renderer>().All(renderer => renderer.GetType().GetCustomAttribute(typeof(DynamicAnnoAttribute), false) != null || renderer.GetType().GetCustomAttribute(typeof(AnnoAttribute), false) != null))
                        continue;

                    //Система координат области запроса берётся из карты
                    ExtentF queryExtent = new ExtentF(worldPoint.X - magnitude, worldPoint.Y - magnitude, worldPoint.X + magnitude, worldPoint.Y + magnitude, 0);
                    // The query square takes the map's coordinate system, or 0 if the chain is
                    // broken; r2 below is the whole view and limits candidates to objects on
                    // screen.
                    queryExtent.CoordinateSystemCode = thematicLayer.ThematicMap?.Map?.CoordSystem?.Code ?? 0;

                    ExtentF r1 = queryExtent;

                    ExtentF r2 = (ExtentF)_ViewTransform.WorldRect;

                    // Storages with IAdvanceDataProvider answer the selection themselves. The
                    // query square is reprojected when the map and source coordinate systems
                    // differ, and the click position is sent in customValues.
                    IAdvanceDataProvider provider1 = layer.Storage.DataProvider as IAdvanceDataProvider;
                    if (provider1 != null)
                    {
                        ExtentF r1Proj;
                        if (thematicLayer.ThematicMap.Map.CoordSystem != null && layer.Source.CoordSystem != null && thematicLayer.ThematicMap.Map.CoordSystem.Code != layer.Source.CoordSystem.Code)
                        {
                            var trans1 = GeoTransform.Construct(thematicLayer.ThematicMap.Map.CoordSystem, layer.Source.CoordSystem);
                            r1Proj = GeoTransformExtensions.Transform(trans1, r1);
                        }
                        else
                        {
                            r1Proj = r1;
                        }

                        var customValues = new System.Collections.Generic.Dictionary<string, object>
                        {
                            { "WidthInPixels", _ViewSize.Width },
                            { "HeightInPixels", _ViewSize.Height },
                            { "OriginalExtent",r2 },
                            { "layer",thematicLayer.ObjectClass.Layer },
                            { "SelectPointInPixels", point}
                        };

                        GeometryCollection mapObjectCollection = new GeometryCollection();
                        ICacheInfo cacheInfo = null;
                        provider1.GetObjects(mapObjectCollection, thematicLayer.ObjectClass.Layer.Source,
                            r1Proj, ref cacheInfo, thematicLayer.ObjectClass.Layer.Filter, customValues);
                        // Every returned object is accepted without a pixel test. In single-select
                        // mode, the first non-empty result ends the whole search.
                        objects.AddRange(mapObjectCollection.Cast<MapObject>().Select(o => new ThematicObject(o, thematicLayer)).ToArray());
                        if ((objects.Count > 0) && (!isMultiselect))
                            return objects.ToArray();

                        continue;
                    }

                    //Если загрузка из кеша включена и данные для обрабатываемого региона мира не загружены,
                    //то загружаем данные заново.
                    bool isNeedToUpdate;
                    // Data is reloaded when the layer has no cache info or caching is off.
                    // Otherwise the cache decides, using the query square reprojected into the
                    // source coordinate system.
                    if (layer.CacheInfo == null || !layer.Caching)
                    {
                        isNeedToUpdate = true;
                    }
                    else
                    {
                        ExtentF r1Proj;
                        if (thematicLayer.ThematicMap.Map.CoordSystem != null && layer.Source.CoordSystem != null && thematicLayer.ThematicMap.Map.CoordSystem.Code != layer.Source.CoordSystem.Code)
                        {
                            var trans1 = GeoTransform.Construct(thematicLayer.ThematicMap.Map.CoordSystem, layer.Source.CoordSystem);
                            r1Proj = GeoTransformExtensions.Transform(trans1, r1);
                        }
                        else
                        {
                            r1Proj = r1;
                        }
                        isNeedToUpdate = layer.CacheInfo.IsNeedToLoad(r1Proj.XMin, r1Proj.YMin, r1Proj.XMax, r1Proj.YMax, layer.Source.CoordSystem);
                    }
                    if (isNeedToUpdate)
                        layer.LoadData(thematicLayer.ThematicMap.Map.CoordSystem, r1, layer.Filter);

                    MapObject[] mapObjects = new MapObject[0];
                    // Any failure while fetching leaves the array empty, so the layer is skipped.
                    try
                    {
                        mapObjects = layer.Geometry.GetObjects(r1, thematicLayer.ObjectClass.Filter);
                    }
                    catch
                    {
                    }

                    if (mapObjects.Length == 0)
                        continue;

                    // Sorting by the draw order, then walking the array backwards, tests the
                    // object drawn last, and therefore on top, first.
                    if (!string.IsNullOrEmpty(thematicLayer.DrawOrderCriteria))
                        _SortByDrawOrderCriteria(mapObjects, thematicLayer.DrawOrderCriteria);

                    bool isStarted = false;

                    try
                    {
                        for (int j = mapObjects.Length - 1; j >= 0; j--)
                        {
                            MapObject mapObject = mapObjects[j];

                            // Objects whose extent lies outside the view, and hidden objects, are
                            // not tested.
                            bool intersecting = mapObject.Geometry.Extent.IntersectsWith(r2);

                            if (!intersecting)
                                continue;

                            if (mapObject.IsHidden)
                                continue;

                            // BeginDraw is deferred until the first object actually drawn, and the
                            // finally block calls EndDraw only in that case.
                            if (!isStarted)
                            {
                                isStarted = true;
                                symbol.BeginDraw(thematicLayer, renderContext);
                            }

                            // The mask accumulates in the scratch bitmap until a hit. A miss
                            // leaves no pixels inside the tested disc, so the next object's test
                            // is unaffected.
                            symbol.Draw(mapObject, DrawMode.Mask);

                            bool linearSelection = selectRadius == 0;
                            
                            bool accord;
                            if (linearSelection)
                            {
                                accord = _SelectionBitmap.GetPixel(point.X, point.Y).A > 0;
                            }
                            else
                            {
                                accord = _CheckPixelsInCircle(_SelectionBitmap, point.X, point.Y, selectRadius);
                            }

                            if (accord)
                            {
                                // A hit on a selectable layer, or any layer with selectAlways, is
                                // collected; in single-select mode it is returned at once.
                                if (thematicLayer.ObjectClass.Selectable | selectAlways)
                                {
                                    ThematicObject thematicObject = new ThematicObject(mapObject, thematicLayer);

                                    objects.Add(thematicObject);

                                    if (!isMultiselect)
                                        return objects.ToArray();
                                }
                                else
                                {
                                    // A hit on a non-selectable layer stops the search and returns
                                    // only what was already collected, so such an object shields
                                    // everything beneath it.
                                    return objects.ToArray();
                                }

                                // The scratch bitmap is cleared after a hit so the next object is
                                // tested only against its own mask.
                                graphics.Clear(Color.Empty);
                            }
                        }
                    }
                    finally
                    {
                        if (isStarted)
                        {
                            symbol.EndDraw();
                        }
                    }
                }
                // !!KOHEЦ BYMASK!!!
            }
            return objects.ToArray();
        }

        /// <summary>
        /// Выделяет объекты на отображаемой карте по заданному прямоугольнику
        /// </summary>
        /// <param name="rect">прямоугольник в пикселах, соответствующий выделяемой области</param>
        /// <param name="thematicLayers">тематические слои, по которым ведется выделение</param>
        /// <param name="overlayType">тип выделения</param>
        private MapObject[] _SelectByRectangle(Rectangle rect, ThematicLayer[] thematicLayers, OverlayType overlayType)
        {
            // A set is used so an object reached through several thematic layers appears only
            // once. The order of the result is the set's enumeration order.
            HashSet<MapObject> mapObjectsHashSet = new HashSet<MapObject>();

            //transform rect to ExtentF
            ExtentF bounds = (ExtentF)_ViewTransform.PixelToWorld(rect);

            foreach (ThematicLayer thematicLayer in thematicLayers)
            {
                if (!thematicLayer.Enabled)
                    continue;

                // Layers use the same scale rule as point selection: a misordered range throws,
                // and a layer counts only when MaxScale ≤ scale ≤ MinScale.
                if (thematicLayer.MinScale.Value < thematicLayer.MaxScale.Value)
                    throw new Exception();
                if (_ViewTransform.Scale > thematicLayer.MinScale.Value)
                    continue;
                if (_ViewTransform.Scale < thematicLayer.MaxScale.Value)
                    continue;

                Layer layer = thematicLayer.ObjectClass.Layer;

                MapObject[] mapObjects = layer.Geometry.GetObjects(bounds, thematicLayer.ObjectClass.Filter);

                if (mapObjects.Length == 0)
                    continue;

                // Contains keeps objects whose extent lies inside the selection bounds, judged on
                // the extent alone.
                if (overlayType == OverlayType.Contains)
                {
                    for (int i = 0; i < mapObjects.Length; i++)
                    {
                        MapObject mapObject = mapObjects[i];
                        bool isInside = mapObject.Geometry.Extent.IsInside(bounds);
                        if (isInside)
                            if (!mapObjectsHashSet.Contains(mapObject))
                                mapObjectsHashSet.Add(mapObject);
                    }
                }
                else if (overlayType == OverlayType.Intersects)
                {
                    // Intersects first applies the cheap extent test, then skips duplicates and
                    // hidden objects, and finally requires the exact geometry to intersect the
                    // bounds.
                    for (int i = 0; i < mapObjects.Length; i++)
                    {
                        MapObject mapObject = mapObjects[i];
                        bool intersects = mapObject.Geometry.Extent.IntersectsWith(bounds);
                        if (intersects)
                            if (!mapObjectsHashSet.Contains(mapObject))
                                if (!mapObject.IsHidden)
                                    if (mapObject.Geometry.IntersectsWith(bounds))
                                        mapObjectsHashSet.Add(mapObject);
                    }
                }
                else
                    throw new Exception();
            }
            MapObject[] result = new MapObject[mapObjectsHashSet.Count];
            mapObjectsHashSet.CopyTo(result);

            return result;
        }

        /// <summary>
		/// Обработчик события изменения задания на отображение.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void PropertyChanged(object sender, EventArgs e)
		{
            // Maps a changed model object to a redraw decision. A collection sender is replaced by
            // its parent, then a full update is requested if the change concerns a storage, layer,
            // object class or thematic layer used by this map, the map itself, or its Map.
            if (sender is InterMapObject)
            {
                InterMapObject o = sender as InterMapObject;
                if (o is InterMapCollection)
                    o = o.Parent;
                if (_ThematicMap != null)
                {
                    if (o is Storage)
                    {
                        foreach (ThematicLayer thematicLayer in _ThematicMap.ThematicLayers)
                            if (thematicLayer.ObjectClass.Layer.Storage.Equals(o))
                            {
                                _RequireUpdate(true, true);
                                break;
                            }
                    }
                    if (o is Layer)
                    {
                        foreach (ThematicLayer thematicLayer in _ThematicMap.ThematicLayers)
                            if (thematicLayer.ObjectClass.Layer.Equals(o))
                            {
                                _RequireUpdate(true, true);
                                break;
                            }
                    }
                    if (o is ObjectClass)
                    {
                        foreach (ThematicLayer thematicLayer in _ThematicMap.ThematicLayers)
                            if (thematicLayer.ObjectClass.Equals(o))
                            {
                                _RequireUpdate(true, true);
                                break;
                            }
                    }
                    if (o is ThematicLayer)
                    {
                        foreach (ThematicLayer thematicLayer in _ThematicMap.ThematicLayers)
                            if (thematicLayer.Equals(o))
                            {
                                _RequireUpdate(true, true);
                                break;
                            }
                    }
                    if (o is ThematicMap && _ThematicMap.Equals(o))
                    {
                        _RequireUpdate(true, true);
                    }
                    if ((o is Map) && (o as Map).Equals(_ThematicMap.Map))
                    {
                        _RequireUpdate(true, true);
                    }

                    // A project change only raises the flag, without marking stages or raising
                    // NeedDraw.
                    if (o is Project)
                    {
                        _IsUpdateRequired = true;
                    }

                    // A thematic map that no longer belongs to any project is detached from this
                    // renderer.
                    if (_ThematicMap.OwnerProject == null)
                        this.ThematicMap = null;
                }
            }
        }

        /// <summary>
        /// Обработчик события GraphicsCreated MultistageRenderBuffer
        /// </summary>
        private void _MultistageRenderer_GraphicsCreated(object sender, MultistageRenderBuffer.GraphicsCreatedEventArgs e)
        {
            GraphicsHelper.TuneGraphics(e.Graphics);
        }

        /// <summary>
        /// Обработчик события UpdateRequired MapUpdateManager
        /// </summary>
        private void _MapUpdateManager_UpdateRequired(object sender, EventArgs e)
        {
            // Content changes reported by the update manager request a redraw. The modified flags
            // they set decide in Render which stages are marked.
            _RequireUpdate(false, true);
        }

        /// <summary>
        /// Обработчик события UpdateRequired CustomDrawStages
        /// </summary>
        private void _CustomDrawStages_UpdateRequired(object sender, UpdateRequiredEventArgs e)
        {
            // A custom stage asking for an update redraws only the Custom stage.
            _MultistageRenderBuffer["Custom"].SetChanged();
            _RequireUpdate(false, true);
        }
        
        /// <summary>
        /// Обработчик события TransformChanged ViewTransform
        /// </summary>
        private void _ViewTransform_TransformChanged(object sender, EventArgs e)
        {
            // Any pan or zoom marks every stage changed but does not raise NeedDraw; the host
            // decides when to render.
            _RequireUpdate(true, false);
        }

        /// <summary>
        /// Обработчик события Changed CustomDrawStages.
        /// </summary>
        private void _CustomDrawStages_Changed(object sender, EventArgs e)
        {
            _MultistageRenderBuffer["Custom"].SetChanged();
            _RequireUpdate(false, true);
        }

        /// <summary>
        /// Обработчик события Changed ActiveSelection
        /// </summary>
        private void _ActiveSelection_Changed(object sender, EventArgs e)
        {
            // A non-empty selection needs a new high-quality image; an empty one only needs the
            // Highlight stage cleared and redrawn.
            if (_ActiveSelection.Count > 0)
                _IsUpdateHighlightHighRequired = true;
            _MultistageRenderBuffer["Highlight"].SetChanged();
            _RequireUpdate(false, true);
        }

        /// <summary>
        /// Обработчик события Changed HiddenObjects
        /// </summary>
        private void _HiddenObjects_Changed(object sender, EventArgs e)
        {
            // Hidden objects are filtered in standard drawing, so a change redraws the standard
            // stage.
            _MultistageRenderBuffer["Standart"].SetChanged();
            _RequireUpdate(false, true);
        }

        /// <summary>
        /// Обработчик события Used Placer
        /// </summary>
        private void _Placer_Used(object sender, EventArgs e)
        {
            // Reacts only to the first placer use in each virtual stage.
            if (!_IsDrawingVirtualLayers)
                return;

            if (_IsPlacerUsedInVirtualLayers)
                return;

            _IsPlacerUsedInVirtualLayers = true;

            // After a standard redraw, the placer holds only standard placements, which are
            // snapshotted (replacing any older snapshot) before virtual layers add theirs.
            if (_IsStandartUpdated)
            {
                if (_PlacerStateBeforeVirtualStage != null)
                {
                    _PlacerStateBeforeVirtualStage.Dispose();
                    _PlacerStateBeforeVirtualStage = null;
                }

                _PlacerStateBeforeVirtualStage = _Placer.SaveState();
            }
            else
            {
                // Without a standard redraw, the placer is returned to the snapshot taken after
                // the last standard pass and its virtual cache is cleared, so virtual layers are
                // placed again from that point.
                if (_PlacerStateBeforeVirtualStage != null)
                    _Placer.RestoreState(_PlacerStateBeforeVirtualStage);
                _Placer.PlacerCache.ClearVirtual();
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Выбирает объекты из активной тематические карты через прямоугольное окно по позиции на экране.
        /// Возвращает массив объектов
        /// </summary>
        /// <param name="point">позиция на экране</param>
        /// <param name="thematicLayers">тематические слои, по которым вести выборку</param>
        /// <param name="radius">радиус</param>
        public ThematicObject[] SelectByPoint(Point point, ThematicLayer[] thematicLayers, double radius, bool selectAlways = false)
        {
            // The point must lie inside the view and the radius must be non-negative. The call
            // throws while a render is in progress and always runs in single-select mode.
            if (point.X < 0 || point.Y < 0 || point.X >= _ViewSize.Width || point.Y >= _ViewSize.Height)
                throw new ArgumentOutOfRangeException("point");
            if (thematicLayers == null)
                throw new ArgumentNullException("thematicLayers");
            if (radius < 0)
                throw new ArgumentOutOfRangeException("radius");

            lock (this)
            {
                if (_State != State.Ready)
                    throw new Exception();

                return _SelectByPoint(point, thematicLayers, radius, false, selectAlways);
            }
        }

        /// <summary>
        /// Returns the first hit of a single-select point search, or null when nothing is hit.
        /// Unlike SelectByPoint it never uses selectAlways.
        /// </summary>
        public ThematicObject SelectByPointFirst(Point point, ThematicLayer[] thematicLayers, double radius)
        {
            if (point.X < 0 || point.Y < 0 || point.X >= _ViewSize.Width || point.Y >= _ViewSize.Height)
                throw new ArgumentOutOfRangeException("point");
            if (thematicLayers == null)
                throw new ArgumentNullException("thematicLayers");
            if (radius < 0)
                throw new ArgumentOutOfRangeException("radius");

            lock (this)
            {
                if (_State != State.Ready)
                    throw new Exception();

                ThematicObject[] objects = _SelectByPoint(point, thematicLayers, radius, false);

                if (objects.Length == 0)
                    return null;
                else
                    return objects[0];
            }
        }

        /// <summary>
        /// Выбирает объекты из текущей карты через прямоугольное окно по двум позициям на экране.
        /// Возвращает массив объектов
        /// </summary>
        /// <param name="rect">прямоугольник выделения</param>
        /// <param name="thematicLayers">тематические слои, по которым выбирать</param>
        /// <param name="overlayType">тип выделения</param>
        public MapObject[] SelectByRectangle(Rectangle rect, ThematicLayer[] thematicLayers, OverlayType overlayType)
        {
            // The rectangle is clipped to the view before use; one lying fully outside becomes
            // empty.
            Rectangle VisibleRect = new Rectangle(0, 0, _ViewSize.Width, _ViewSize.Height);
            rect = Rectangle.Intersect(rect, VisibleRect);

            if (thematicLayers == null)
                throw new ArgumentNullException("thematicLayers");

            if (overlayType != OverlayType.Intersects && overlayType != OverlayType.Contains)
                throw new ArgumentException("overlayType");

            // Runs under the renderer lock, so it waits for a render in progress but does not
            // check _State.
            lock (this)
                return _SelectByRectangle(rect, thematicLayers, overlayType);

        }

        /// <summary>
        /// Отменяет процесс формирования карты.
        /// </summary>
        /// <returns>Объект, реализующий интерфейс IAsyncResult, который можно использовать для получения информации, о том, завершен ли процесс отмены (см. IAsyncResult.IsCompleted и AsyncWaitHandle).</returns>
        public IAsyncResult AbortRender()
        {
            // Takes no lock, so another thread can call it while Render holds the lock. During a
            // render it aborts data loading and switches _State; the drawing loops stop at their
            // next check.
            if (_State == State.Rendering)
                _LayerDataLoader.Abort();

            IAsyncResult completionAsyncResult = _AbortCompletionSynchronizer.GetCompletionAsyncResult();

            // With nothing rendering, the returned result completes at once. Otherwise
            // Render(RenderFlags) completes it in its finally block.
            if (_State == State.Ready)
            {
                _AbortCompletionSynchronizer.SetCompleted();
            }
            else
            {
                _State = State.AbortRendering;
            }

            return completionAsyncResult;
        }

        /// <summary>
        /// Выполняет формирование отрисовочного слоя с использованием выбранного режима.
        /// </summary>
        /// <param name="renderFlags">Флаги, определяющие режим формирования отрисовочного слоя.</param>
        public void Render(RenderFlags renderFlags)
        {
            // Runs one synchronous pass under the renderer lock. It throws if a pass is already
            // running on this object, marks stages from the flags and the update manager, draws,
            // and optionally runs a second pass that adds the high-quality highlight.
            lock (this)
            {
                _LockObject.LockFix();

                if (_State != State.Ready)
                    throw new Exception();

                _IsUpdateRequired = false;

                _State = State.Rendering;

                try
                {
                    // A stage is redrawn when its flag is set or the update manager reports its
                    // content modified. Highlight depends only on its flag and on earlier
                    // SetChanged calls.
                    if ((renderFlags & RenderFlags.UpdateStandart) != 0 || _MapUpdateManager.IsStandartModified)
                        _MultistageRenderBuffer["Standart"].SetChanged();

                    if ((renderFlags & RenderFlags.UpdateVirtual) != 0 || _MapUpdateManager.IsVirtualModified)
                        _MultistageRenderBuffer["Virtual"].SetChanged();

                    if ((renderFlags & RenderFlags.UpdateHighlight) != 0)
                        _MultistageRenderBuffer["Highlight"].SetChanged();

                    bool isShowIntermediate = (renderFlags & RenderFlags.ShowIntermediate) != 0;
                    // SkipLoadData turns off loading from the data source, and
                    // DisableProgressNotification turns off progress events, for this pass only.
                    bool isLoadData = (renderFlags & RenderFlags.SkipLoadData) == 0;
                    _IsNotifyProgress = (renderFlags & RenderFlags.DisableProgressNotification) == 0;

                    // The modified flags are consumed here, so the next pass does not redraw the
                    // same change again.
                    _MapUpdateManager.ResetModified();

                    if (_ThematicMap != null)
                    {
                        _IsStandartUpdated = false;
                        _DrawMap(isLoadData, isShowIntermediate);

                        //Если в процесе отрисовки выяснилось, что требуется перерисовка высококачественного выделения
                        if (_IsUpdateHighlightHighRequired && _State != State.AbortRendering)
                        {
                            // When the first pass left the high-quality highlight pending, the
                            // current frame is shown first. The image is then rendered and only
                            // the Highlight stage is redrawn, without loading data or intermediate
                            // display.
                            OnMapPaint(false, _IsStandartUpdated);

                            if (_UpdateHightlightHigh())
                            {
                                _MultistageRenderBuffer["Highlight"].SetChanged();
                                _DrawMap(false, false);
                            }
                        }

                        if (_State != State.AbortRendering)
                            OnMapPaint(false, _IsStandartUpdated);
                    }
                    else
                    {
                        _ClearBuffer();
                        OnMapPaint(false, false);
                    }
                }
                finally
                {
                    // An aborted pass leaves the renderer asking for an update and completes the
                    // abort result. The state returns to Ready and the fix lock is released even
                    // on exceptions.
                    if (_State == State.AbortRendering)
                    {
                        _IsUpdateRequired = true;
                        _AbortCompletionSynchronizer.SetCompleted();
                    }

                    _State = State.Ready;

                    _LockObject.UnlockFix();
                }
            }
        }

        /// <summary>
        /// Производит визуализацию карты.
        /// </summary>
        public void Render()
        {
            // Renders a map with intermediate display and redraws only the stages the update
            // manager reports modified; with no map it clears the buffer. The modified flags are
            // turned into render flags before being reset, so Render(RenderFlags) still sees them.
            lock (this)
            {
                if (_ThematicMap == null)
                {
                    Render(RenderFlags.UpdateAll);
                }
                else
                {
                    RenderFlags renderFlags = RenderFlags.ShowIntermediate;

                    if (_MapUpdateManager.IsStandartModified)
                        renderFlags |= RenderFlags.UpdateStandart;

                    if (_MapUpdateManager.IsVirtualModified)
                        renderFlags |= RenderFlags.UpdateVirtual;
                    _MapUpdateManager.ResetModified();
                    Render(renderFlags);
                }
            }
        }

        /// <summary>
        /// Запускает асинхронный процесс визуализации карты.
        /// </summary>
        /// <param name="cb">Задает объект класса, в котором реализована функция EndPaint, вызываемая при окончании процесса визуализации.</param>
        /// <returns>Объект, реализующий интерфейс IAsyncResult, который можно использовать для получения информации, о том, завершен ли процесс визуализации (см. IAsyncResult.IsCompleted и AsyncWaitHandle).</returns>
        public IAsyncResult BeginRender(AsyncCallback cb)
        {
            // Runs the parameterless Render on a thread-pool thread through asynchronous delegate
            // invocation. EndRender must be called with the returned result and rethrows any
            // exception from the pass.
            return _RenderMethod.BeginInvoke(cb, this);
        }

        /// <summary>
        /// Завершает асинхронный процесс визуализации карты.
        /// </summary>
        /// <param name="ar">Объект, реализующий интерфейс IAsyncResult, полученный в результате вызова BeginPaint.</param>
        public void EndRender(IAsyncResult ar)
        {
            _RenderMethod.EndInvoke(ar);
        }

        /// <summary>
        /// Изменяет размер отображаемой области в пикселах.
        /// </summary>
        /// <param name="width">Ширина отображаемой области в пикселах.</param>
        /// <param name="height">Высота отображаемой области в пикселах.</param>
        public void SetViewSize(int width, int height)
        {
            // Throws while rendering and is a no-op when the size is unchanged. Otherwise it
            // validates both dimensions, then resizes the transform's view, the buffer and the
            // placer.
            lock (this)
            {
                if (_State != State.Ready)
                    throw new Exception();

                if (width == _ViewSize.Width && height == _ViewSize.Height)
                    return;

                if (width < 1)
                    throw new ArgumentOutOfRangeException("width");

                if (height < 1)
                    throw new ArgumentOutOfRangeException("height");

                _ViewSize = new Size(width, height);
                _ViewTransform.SetViewRect(new ExtentD(0, 0, _ViewSize.Width, _ViewSize.Height, 0));
                _MultistageRenderBuffer.SetBufferSize(_ViewSize);

                // The placer is rebuilt at the new size, so all label placement is lost until the
                // next standard pass.
                if (_Placer != null)
                    _Placer.Dispose();

                _Placer = new Placer(_ViewSize.Width, _ViewSize.Height);
                _Placer.Used += new EventHandler(_Placer_Used);
            }
        }

        /// <summary>
        /// Создает и возвращает битовый образ (Bitmap) с изображением карты
        /// </summary>
        /// <returns></returns>
        public Bitmap RenderToBitmap()
        {
            // Performs a full pass into a new bitmap of the buffer's size and returns it to the
            // caller. The buffer target is restored afterwards, and the bitmap is disposed if
            // rendering throws.
            lock (this)
            {
                Bitmap bitmap = new Bitmap(_MultistageRenderBuffer.BufferSize.Width, _MultistageRenderBuffer.BufferSize.Height);
                try
                {
                    using(Graphics graphics = Graphics.FromImage(bitmap))
                    {
                        GraphicsHelper.TuneGraphics(graphics);
                        _MultistageRenderBuffer.OverrideTarget(graphics);                
                        try
                        {
                            Render(RenderFlags.UpdateAll);
                        }
                        finally
                        {
                            _MultistageRenderBuffer.OverrideTarget(null);
                        }
                    }
                }
                catch
                {
                    bitmap.Dispose();
                    throw;
                }
                return bitmap;
            }
        }

        /// <summary>
        /// Создает и возвращает битовый образ (Bitmap) с отображением маски выбранных и невыделенных объектов
        /// </summary>
        /// <returns></returns>

		public virtual Bitmap RenderMaskToBitmap()
		{
            // Builds a bitmap in which each visible object of every enabled, in-scale layer is
            // drawn as a flat mask in the colour GetMaskColor returns. The caller owns the result.
            lock (this)
            {
                Bitmap bitmap = new Bitmap(ViewSize.Width, ViewSize.Height);

                List<ThematicObject> objects = new List<ThematicObject>();

                // The view extent is used both as the data query and to skip objects lying wholly
                // off screen.
                ExtentF r2 = ViewTransform.WorldRect.ToExtent();

                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.Empty);
                    graphics.SmoothingMode = SmoothingMode.None;
                    graphics.InterpolationMode = InterpolationMode.NearestNeighbor;

                    RenderContext renderContext = new RenderContext(graphics, Color.White, _Placer, _ViewTransform);

                    // !НАЧАЛО BYMASK!
                    foreach (ThematicLayer thematicLayer in ThematicMap.ThematicLayers)
                    {
                        if (!thematicLayer.Enabled)
                            continue;

                        if (thematicLayer.MinScale.Value < thematicLayer.MaxScale.Value)
                            throw new Exception();
                        if (_ViewTransform.Scale > thematicLayer.MinScale.Value)
                            continue;
                        if (_ViewTransform.Scale < thematicLayer.MaxScale.Value)
                            continue;

                        Symbol symbol = thematicLayer.ObjectClass.Symbol;
                        Layer layer = thematicLayer.ObjectClass.Layer;
                        
                        MapObject[] mapObjects = layer.Geometry.GetObjects(r2, thematicLayer.ObjectClass.Filter);

                        if (mapObjects.Length == 0)
                            continue;

                        if (!string.IsNullOrEmpty(thematicLayer.DrawOrderCriteria))
                            _SortByDrawOrderCriteria(mapObjects, thematicLayer.DrawOrderCriteria);

                        bool isStarted = false;

                        try
                        {
                            // Objects are drawn in ascending draw order, so later objects cover
                            // earlier ones in the mask.
                            for (int j = 0; j < mapObjects.Length; j++)
                            {
                                MapObject mapObject = mapObjects[j];
                                
                                Color color;
                                
                                bool intersecting = mapObject.Geometry.Extent.IntersectsWith(r2);

                                if (!intersecting)
                                    continue;
                                
                                if (mapObject.IsHidden)
                                    continue;

                                if (!isStarted)
                                {
                                    isStarted = true;
                                    symbol.BeginDraw(thematicLayer, renderContext);
                                }

                                // The colour is chosen per object and set on the context before
                                // each Draw, so subclasses can encode layer or object identity.
                                color = GetMaskColor(thematicLayer, mapObject);
                                
                                renderContext.SetMaskColor(color);
                                symbol.Draw(mapObject, DrawMode.Mask);
                            }
                        }
                        finally
                        {
                            if (isStarted)
                            {
                                symbol.EndDraw();
                            }
                        }
                    }
                    return bitmap;
                }
            }
        }

        /// <summary>
        /// Создает и запоминает метафайл с изображением карты
        /// </summary>
        /// <param name="path">Путь к метфайлу</param>
        public void RenderToMetafile(string path)
        {
            // Creates or overwrites the file at path, then writes the metafile into it.
            using (Stream stream = File.Create(path))
                RenderToMetafile(stream);
        }

        /// <summary>
        /// Сохраняет в Stream метафайл с изображением карты
        /// Изображение сохраняется в WMF формате
        /// </summary>
        /// <param name="stream">Поток для записи метафайла</param>
        public void RenderToMetafile(Stream stream)
        {
            // A 1×1 bitmap supplies the device context the Metafile constructor requires; its
            // handle is released in finally.
            using (Bitmap bitmap = new Bitmap(1,1))
            using (Graphics tempGraphics = Graphics.FromImage(bitmap))
            {
                //Контекст устройства нужен только для вызова конструктора записи метафайла
                IntPtr hdc = tempGraphics.GetHdc();
                try
                {
                    lock (this)
                    {                        
                        Rectangle clipRect = new Rectangle(0, 0, ViewSize.Width, ViewSize.Height);
                        // The metafile frame is the view size in pixels, and drawing is clipped to
                        // it. A full render pass is recorded through the overridden buffer target.
                        using (Metafile metafile = new Metafile(stream,hdc,clipRect, MetafileFrameUnit.Pixel))
                        using (Graphics graphics = Graphics.FromImage(metafile))
                        {
                            graphics.SetClip(clipRect);
                            _MultistageRenderBuffer.OverrideTarget(graphics);
                            try
                            {
                                Render(RenderFlags.UpdateAll);
                            }
                            finally
                            {
                                _MultistageRenderBuffer.OverrideTarget(null);
                            }
                        }
                    }
                }
                finally
                {
                    tempGraphics.ReleaseHdc(hdc);
                }
            }
        }

        /// <summary>
        /// Вывод тематической карты на требуемый графический контекст.
        /// </summary>
        /// <param name="graphics">
        /// Графический контекст для отрисовки.
        /// </param>
        public void RenderToPrinter(Graphics graphics)
        {
            // Runs a full pass straight onto the caller's Graphics and then restores the buffer's
            // own target.
            lock (this)
            {
                _MultistageRenderBuffer.OverrideTarget(graphics);
                try
                {
                    Render(RenderFlags.UpdateAll);
                }
                finally
                {
                    _MultistageRenderBuffer.OverrideTarget(null);
                }
            }
        }

        /// <summary>
        /// Raised for intermediate frames during drawing and for final frames. isStandartChanged
        /// tells listeners whether the standard layers were redrawn in this pass.
        /// </summary>
        protected void OnMapPaint(bool isIntermediate, bool isStandartChanged)
        {
            if (MapPaint != null)
                MapPaint(this, new MapPaintEventArgs(isIntermediate, isStandartChanged));
        }
        #endregion
		#region Protected methods
		/// <summary>
		/// Возвращает цвет расцветки MapRenderer'а для переданного объекта. 
		/// </summary>
		/// <param name="mapObject">Объект, для которого необходимо задать цвет</param>
		/// <returns>Цвет расцветки MapRenderer'а для переданного объекта.</returns>
		protected virtual Color GetMaskColor(ThematicLayer thematicLayer, MapObject mapObject)
		{
			// Если не перегружать этот метод, то цвет для расцветки будет всегда принимать Color.Red
			return Color.Red;
		}
        #endregion

		#region Properties
        /// <summary>
        /// Ширина и высота формируемого отрисовочного слоя
        /// </summary>
        public Size ViewSize
        {
            get
            {
                return _ViewSize;
            }
        }

        public bool IsRendering
        {
            // True both while rendering and while an abort is unwinding.
            get
            {
                return _State != State.Ready;
            }
        }

        public bool IsUpdateRequired
        {
            get
            {
                return _IsUpdateRequired;
            }
        }

        public bool IsStandartModified
        {
            get
            {
                return _MapUpdateManager.IsStandartModified;
            }
        }

        public ThematicMap ThematicMap
        {
            get
            {
                return _ThematicMap;
            }
            set
            {
                lock (this)
                {
                    // Assigning the same instance does nothing. A different map, including null,
                    // throws while rendering and otherwise marks everything for redraw and is
                    // passed to the update manager.
                    if(object.ReferenceEquals(value,_ThematicMap))
                        return;

                    if (_State != State.Ready)
                        throw new Exception();

                    _ThematicMap = value;

                    _RequireUpdate(true, true);

                    _MapUpdateManager.ThematicMap = _ThematicMap;
                }
            }
        }

        public bool DrawExceptions
        {
            get
            {
                return _IsEnableDrawExceptions;
            }
            set
            {
                lock (this)
                {
                    if (_State != State.Ready)
                        throw new Exception();
                    _IsEnableDrawExceptions = value;
                }
            }
        }

        public ViewTransform ViewTransform
        {
            get
            {
                return _ViewTransform;
            }
        }

        public int SelectRadius
        {
            get
            {
                return _SelectRadius;
            }
            set
            {
                lock (this)
                {
                    if (_State != State.Ready)
                        throw new Exception();
                    _SelectRadius = value;
                }
            }
        }

        public MapObjectsSet ActiveSelection
        {
            get
            {
                return _ActiveSelection;
            }
            set
            {
                lock (this)
                {
                    if (_State != State.Ready)
                        throw new Exception();

                    if (_ActiveSelection == value)
                        return;

                    // The outgoing set gets itself back as SyncRoot and the incoming set uses this
                    // renderer. The handler is moved to the new set and invoked once, so the
                    // highlight is redrawn for the new contents.
                    if (_ActiveSelection != null)
                        _ActiveSelection.SyncRoot = _ActiveSelection;

                    if (value == null)
                        throw new ArgumentNullException();

                    _ActiveSelection.Changed -= _ActiveSelection_Changed_Delegate;
                    _ActiveSelection = value;
                    if (_ActiveSelection != null)
                        _ActiveSelection.SyncRoot = this;
                    _ActiveSelection.Changed += _ActiveSelection_Changed_Delegate;
                    _ActiveSelection_Changed(this, EventArgs.Empty);
                }
            }
        }

        [Obsolete]
        public MapObjectsSet HiddenObjects
        {
            get
            {
                return _HiddenObjects;
            }
            set
            {
                lock (this)
                {
                    if (_State != State.Ready)
                        throw new Exception();

                    if (_HiddenObjects == value)
                        return;

                    // A null value throws before any subscription is moved; a new set forces a
                    // standard redraw through the change handler.
                    if (value == null)
                        throw new ArgumentNullException();

                    _HiddenObjects.Changed -= _HiddenObjects_Changed_Delegate;
                    _HiddenObjects = value;
                    _HiddenObjects.Changed += _HiddenObjects_Changed_Delegate;
                    _HiddenObjects_Changed(this, EventArgs.Empty);
                }
            }
        }

        public int Timeout
        {
            get
            {
                return _Timeout;
            }
            set
            {
                lock (this)
                {
                    if (_State != State.Ready)
                        throw new Exception();
                    _Timeout = value;
                }
            }
        }

        /// <summary>
        /// Exposes the staged buffer through its IRenderBuffer interface.
        /// </summary>
        public IRenderBuffer Buffer
        {
            get
            {
                return _MultistageRenderBuffer;
            }
        }

        public CustomDrawStages CustomDrawStages
        {
            get
            {
                return _CustomDrawStages;
            }
        }

        /// <summary>
        /// Возвращает или задает коэффициент расширения области данных, загружаемых из БД (например, для слоёв со структурой Map).
        /// </summary>
        public double LoadLayerDataExtentInflationFactor { get; set; }

        /// <summary>
        /// Возвращает или задает отказ от асинхронной загрузки данных из БД (например, для слоёв со структурой Map).
        /// </summary>
        public bool IsDisableLoadDataAsync { get; set; }

        #endregion

        #region IDisposable Members
        /// <summary>
        /// Releases the buffer, the placer and both cached bitmaps. The renderer must not be used
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            if (_License != null)
                _License.Dispose();

            _MultistageRenderBuffer.Dispose();

            if (_Placer != null)
                _Placer.Dispose();

            if (_HightlightHighBitmap != null)
                _HightlightHighBitmap.Dispose();

            if (_SelectionBitmap != null)
                _SelectionBitmap.Dispose();
        }
        #endregion

        #region Sub-classes

        /// <summary>
		/// Класс исключений отрисовки элементов карты
		/// </summary>
		public class ElementDrawExceptions : Exception, System.Collections.IEnumerable
		{
            /// <summary> 
            /// Массив ошибок при отрисоке элементов карты
            /// </summary>
			private List<ElementDrawError> m_Errors;
            /// <summary>
            /// конструктор
            /// </summary>
			public ElementDrawExceptions()
                : base()
			{
				m_Errors = new List<ElementDrawError>();
			}
            /// <summary>
            /// Добавляет ошибку к списку
            /// </summary>
            /// <param name="error"></param>
			public void Add(ElementDrawError error)
			{
				m_Errors.Add(error);
			}
			#region Расширенные свойства класса

            /// <summary>
            /// Сообщение об ошибке
            /// </summary>
            public override string Message
            {
                get
                {
                    // The message lists every failed layer through ToString, one entry per error.
                    string message = String.Format("При рисовании возникли ошибки в следующих тематических элементах: {0}",
                        Environment.NewLine + ToString());
                    return message;
                }
            }

            public override string ToString()
            {
                // Each entry holds the layer name, then indented lines with the exception message
                // and its stack trace.
                string result = string.Empty;
                foreach (ElementDrawError err in m_Errors)
                    result += err.ThematicLayer.Name + ":" + Environment.NewLine + "   Exception: " + err.Exception.Message + Environment.NewLine + "   Stack trace: " + err.Exception.StackTrace + Environment.NewLine;

                return result;
            }

            /// <summary>
            /// Текущее кол-во ошибок
            /// </summary>
			public int Count
			{
				get
				{
					return m_Errors.Count;
				}
			}
            /// <summary>
            /// Получение ошибки
            /// </summary>
            /// <param name="index"></param>
            /// <returns></returns>
			public ElementDrawError this[int index]
			{
				get
				{
					return m_Errors[index];
				}
			}
			#endregion
			#region  Члены интерфейса IEnumerable

			/// <summary>
			/// Возвращает перечислитель для элементов, проиндексированных от нуля до индекса последнего элемента в коллекции.
			/// </summary>
			/// <returns></returns>
			public IEnumerator GetEnumerator()
			{
				// Enumerates the ElementDrawError entries in the order they were added.
				return m_Errors.GetEnumerator();
			}
			#endregion
		}

		/// <summary>
		/// Класс ошибки при отрисовке одного элемента карты
		/// </summary>
		public class ElementDrawError
		{
            /// <summary>
            /// Слой, вызвавший ошибку
            /// </summary>
			private ThematicLayer thematicLayer;
            /// <summary>
            /// Ошибка
            /// </summary>
			private Exception exception;
            /// <summary>
            /// Конструктор
            /// </summary>
            /// <param name="thematicLayer">слой, вызвавший ошибку</param>
            /// <param name="exception">ошибка</param>
			public ElementDrawError(ThematicLayer thematicLayer, Exception exception)
			{
				// Pairs the failed thematic layer with its exception so the report can name the
				// layer.
				this.thematicLayer = thematicLayer;
				this.exception = exception;
			}
            /// <summary>
            /// Ошибка
            /// </summary>
			public Exception Exception
			{
				get
				{
					return exception;
				}
			}
            /// <summary>
            /// Слой, вызвавший ошибку
            /// </summary>
			public ThematicLayer ThematicLayer
			{
				get
				{
					return thematicLayer;
				}
			}
		}



        #endregion
    }
}
