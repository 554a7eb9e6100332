using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Cylevo.InterMap.MapCore
{
	/// <summary>
	/// Служит для отслеживания изменений 
	/// </summary>
	internal class MapUpdateManager
	{
		private ThematicMap              _ThematicMap;
		private List<Layer>              _Layers;
		private EventHandler             _LayerModifiedHandler;
		private EventHandler             _ObjectClassChangedHandler;
		private CollectionChangeEventHandler	_ThematicLayersChangedHandler;
		private Dictionary<Guid, int>    _LayersTable;
		private Dictionary<Guid, Layer>  _OldLayers;
		private bool	_IsUpdateRequired;
		private bool	_IsVirtualModified;
		private bool	_IsStandartModified;

		public MapUpdateManager()
		{
			_ThematicMap = null;
			
			_Layers      = new List<Layer>();
			_LayersTable = new Dictionary<Guid,int>();
			_OldLayers   = new Dictionary<Guid, Layer>();

			_LayerModifiedHandler  = new EventHandler(_LayerModified);
			_ThematicLayersChangedHandler = new CollectionChangeEventHandler(_ThematicLayersChanged);
			_ObjectClassChangedHandler = new EventHandler(_ObjectClassChanged);
		}

		/// <summary>
		/// Пересчитывает слои тематической карты (удаляет лишние слои, 
		/// добавляет новые) и проверяет все слои на предмет изменения
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Correctness", "CA1817:DoNotCallPropertiesOrMethodsOnCollectionsInsideLoops")]
		private void _UpdateLayers()
		{
			// Handlers come off every tracked layer before the list is rebuilt, so a layer that
			// leaves the map stops reporting and a layer that stays is not subscribed twice.
			for(int i=0;i<_Layers.Count;i++)
			{
				Layer layer = _Layers[i];
				layer.Modified -= _LayerModifiedHandler;
			}

			// Keeps the previous set keyed by Id so layers added or removed since the last rebuild
			// can be found.
			_OldLayers.Clear();
			for(int i=0;i<_Layers.Count;i++)
			{
				Layer layer = _Layers[i];
				_OldLayers.Add(layer.Id,layer);
			}

			_Layers.Clear();
			_LayersTable.Clear();

			// With no map, every old layer is unsubscribed and the tracked set stays empty.
			if(_ThematicMap==null)
				return;

			for(int i=0;i<_ThematicMap.ThematicLayers.Count;i++)
			{
				ThematicLayer thematicLayer = _ThematicMap.ThematicLayers[i];
				Layer layer = thematicLayer.ObjectClass.Layer;

				// Several thematic layers can share one Layer; it is tracked and subscribed only
				// once, and _LayersTable maps its Id to its index in _Layers.
				if(!_LayersTable.ContainsKey(layer.Id))
				{
					int index = _Layers.Count;
					
					_Layers.Add(layer);
					_LayersTable.Add(layer.Id,index);

					layer.Modified += _LayerModifiedHandler;
				}
			}

			// A layer that is new since the last rebuild marks its group as modified.
			foreach(Layer layer in _Layers)
			{
				if(!_OldLayers.ContainsKey(layer.Id))
				{
					if(layer.LayerType==LayerType.Standart)
						_IsStandartModified = true;
					else if(layer.LayerType==LayerType.Virtual)
						_IsVirtualModified = true;
				}
			}

			// A layer that is gone since the last rebuild also marks its group as modified,
			// because its content must disappear from the picture.
			foreach(Layer layer in _OldLayers.Values)
			{
				if(!_LayersTable.ContainsKey(layer.Id))
				{
					if(layer.LayerType==LayerType.Standart)
						_IsStandartModified = true;
					else if(layer.LayerType==LayerType.Virtual)
						_IsVirtualModified = true;
				}
			}

			_OldLayers.Clear();

			// A rebuild that neither adds nor removes a layer raises no update request.
			if(_IsStandartModified || _IsVirtualModified)
				_RequireUpdate();
		}

		/// <summary>
		/// Raises UpdateRequired at most once until ResetModified clears the flag, so a burst of
		/// changes gives one redraw request.
		/// </summary>
		private void _RequireUpdate()
		{
			if(_IsUpdateRequired)
				return;
			
			_IsUpdateRequired = true;

			if(UpdateRequired!=null)
				UpdateRequired(this,EventArgs.Empty);
		}

		/// <summary>
		/// Сбрасывает текущее состояние об изменениях (вызывается внутри _BeginRender)
		/// </summary>
		public void ResetModified()
		{
			// The group flags are cleared together with the request flag; a change after this call
			// starts a new batch.
			_IsStandartModified = false;
			_IsVirtualModified  = false;
			_IsUpdateRequired   = false;
		}

		/// <summary>
		/// Содержит информацию о тематической карте, за которой ведется наблюдение
		/// </summary>
		public ThematicMap ThematicMap
		{
			get {return _ThematicMap;}
			set
			{
				// Reassigning the same map neither resubscribes nor rebuilds the layer set.
				if(_ThematicMap==value)
					return;
				
 				// Handlers come off the old map's collection before the field changes, so the old
 				// map no longer triggers rebuilds.
 				if(_ThematicMap!=null)
				{
					_ThematicMap.ThematicLayers.CollectionChanged -= _ThematicLayersChangedHandler;
					
					ThematicMap.ThematicLayers.ItemPropertyChanged -= _ThematicLayerPropertyChanged;
				}
				
				_ThematicMap = value;
				
				if(_ThematicMap!=null)
				{
					_ThematicMap.ThematicLayers.CollectionChanged += _ThematicLayersChangedHandler;
					
					ThematicMap.ThematicLayers.ItemPropertyChanged += _ThematicLayerPropertyChanged;
				}
				
				// Runs on every change of the map, including to null, so old layers get
				// unsubscribed and counted as removed.
				_UpdateLayers();
									
			}
		}
		
		/// <summary>
		/// Показывает, отличается ли состояние данных от состояния, на момент последнего вызова ResetModified() 
		/// (то есть от того, как оно изменялось с момента последнего срабатывания события UpdateRequired)
		/// </summary>
		public bool IsUpdateRequired
		{
			get {return _IsUpdateRequired;}
		}

		/// <summary>
		/// Возвращает true, если от момента инициализации или последнего срабатывания 
		/// события UpdateRequired были изменения в группе обычных слоев
		/// </summary>
		public bool IsStandartModified
		{
			get {return _IsStandartModified;}
		}
		/// <summary>
		/// Возвращает true, если от момента инициализации или последнего срабатывания 
		/// события UpdateRequired были изменения в группе виртуальных слоев
		/// </summary>
		public bool IsVirtualModified
		{
			get {return _IsVirtualModified;}
		}

		private void _LayerModified(object sender, EventArgs e)
		{
			// Sender must be a Layer, since only Layer.Modified is subscribed to this handler.
			Layer layer = (Layer)sender;

			if(layer.LayerType==LayerType.Standart)
				_IsStandartModified = true;
			else if(layer.LayerType==LayerType.Virtual)
				_IsVirtualModified = true;
			
			_RequireUpdate();
		}

		private void _ThematicLayersChanged(object sender, EventArgs e)
		{
			_UpdateLayers();
		}

		private void _ObjectClassChanged(object sender, EventArgs e)
		{
			_UpdateLayers();
		}

		/// <summary>
		/// Обработчик события InterMapObject.NeedDraw
		/// </summary>
		private void InterMapObject_NeedDraw(object sender, EventArgs e)
		{
			_RequireUpdate();
		}


		private void _ThematicLayerPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			// Only a change of Enabled marks a group; other property changes are ignored.
			if(args.PropertyName=="Enabled")
			{
				var layer = (ThematicLayer)sender;
				
				Layer l = layer.ObjectClass.Layer;
				
				// Unlike the other checks, any type that is not Virtual counts as Standart here.
				if(l.LayerType==LayerType.Virtual)
					_IsVirtualModified = true;
				else
					_IsStandartModified = true;
				
				_RequireUpdate();
			}
		}

		/// <summary>
		/// Событие, сигнализирующее о наличие текущей тематической карты 
		/// обновлений, в связи с которыми требуется произвести перерисовку
		/// </summary>
		public event EventHandler UpdateRequired;
	}
}
