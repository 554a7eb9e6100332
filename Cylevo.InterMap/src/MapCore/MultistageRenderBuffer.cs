using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.IO;
using System.Drawing.Imaging;

namespace Cylevo.InterMap.MapCore
{
	/// <summary>
	/// Многоэтапный отрисовщик с буфером
	/// </summary>
	public class MultistageRenderBuffer : IRenderBuffer, IDisposable
	{
		private const double INITIAL_SHOW_BUFFER_INTERVAL = 1000;
		
		/// <summary>
		/// Stage change flags are ints so Interlocked.Exchange can read and set them in one atomic
		/// step.
		/// </summary>
		private const int FALSE = 0;
		private const int TRUE = 1;

		/// <summary>
		/// Стадия отрисовки
		/// </summary>
		public class Stage
		{
			private MultistageRenderBuffer _MultistageRenderer;
			
			/// <summary>
			/// TRUE from construction, so a newly added stage is drawn on the first render.
			/// </summary>
			private int	_IsChanged;

			/// <summary>
			/// Создает экземпляр класса Stage
			/// </summary>
			/// <param name="name">имя стадии отрисовки (должно быть уникальным в пределах одного отрисовщика)</param>
			/// <param name="group">имя группы стадий (все стадии из одной группы отрисовываются в одном буфере)</param>
			public Stage(string name, string group)
			{
				if(name==null)
					throw new System.ArgumentNullException("name");
				if(name=="")
					throw new System.ArgumentException("Параметр name не должен быть пустой строкой","name");

				if(group==null)
					throw new System.ArgumentNullException("group");
				if(name=="")
					throw new System.ArgumentException("Параметр group не должен быть пустой строкой","group");
				
				Name  = name;
				Group = group;
				_IsChanged = TRUE;

				_MultistageRenderer = null;
			}

			/// <summary>
			/// Имя стадии отрисовки
			/// </summary>
			public string Name
			{
				get;
				private set;
			}

			/// <summary>
			/// Имя группы стадий.
			/// Все стадии из одной группы отрисовываются в одном буфере
			/// </summary>
			public string Group
			{
				get;
				private set;
			}

			/// <summary>
			/// Говорит отрисовщику о том, что данную стадию нужно отрисовывать. 
			/// Если стадия уже была помечена как измененная, то вызов этого метода ничего не делает.
			/// </summary>
			public void SetChanged()
			{
				// Exchange returns the old value, so only the first call after a reset notifies
				// the renderer; repeated calls do nothing.
				int wasChanged = Interlocked.Exchange(ref _IsChanged, TRUE);
				
				if(wasChanged==FALSE && _MultistageRenderer!=null)
					_MultistageRenderer._SetChanged();
			}

			internal bool _CheckIsChangedAndReset()
			{
				// Reads and clears the flag atomically, so a SetChanged from another thread comes
				// either before the read or after the reset and is never lost.
				int wasChanged = Interlocked.Exchange(ref _IsChanged, FALSE);

				return wasChanged==TRUE;
			}
			
			internal void _SetMultistageRenderer(MultistageRenderBuffer multistageRenderer)
			{
				if(multistageRenderer==null)
					throw new System.ArgumentNullException();

				// A stage belongs to one renderer only; adding it to a second one throws.
				if(_MultistageRenderer!=null)
					throw new System.Exception("Эта стадия уже добавлена в какой-то отрисовщик");

				_MultistageRenderer = multistageRenderer;
			}
			
		}


		/// <summary>
		/// Группа стадий
		/// </summary>
		private class Group
		{
			/// <summary>
			/// While _IsRemembered is set, _WasChanged holds the state taken at the group's first
			/// stage in the current render, and _IsChanged collects changes made during it.
			/// </summary>
			private bool _IsRemembered;

			private bool _IsChanged;

			private bool _WasChanged;

			/// <summary>
			/// Имя группы
			/// </summary>
			public string Name
			{
				get;
				private set;
			}
			
			/// <summary>
			/// Буфер группы
			/// </summary>
			public Bitmap Bitmap 
			{ 
				get;
				set;
			}
			
			public Group(string name)
			{
				Name = name;
				Bitmap = null;
				
				_IsChanged = true;
			}

			internal void _SetChanged()
			{
				_IsChanged = true;
			}

			internal bool _CheckIsChanged()
			{
				// Must not be called while a snapshot is held, because _IsChanged would then not
				// show the group's real state.
				if(_IsRemembered)
					throw new InvalidOperationException();

				return _IsChanged;
			}

			internal bool _CheckRememberAndResetChangedState()
			{
				// Only the first stage of a group in a render takes the snapshot; later stages of
				// the same group get the same answer.
				if(!_IsRemembered)
				{
					_WasChanged = _IsChanged;
					_IsChanged = false;
					_IsRemembered = true;
				}

				return _WasChanged;
			}

			/// <summary>
			/// A finished render drops the snapshot, keeping the changes cleared.
			/// </summary>
			internal void _ResetPrevChangedState()
			{
				_WasChanged = false;
				_IsRemembered = false;
			}
			
			/// <summary>
			/// An aborted render restores the snapshot, so the group is redrawn next time.
			/// </summary>
			internal void _RestoreChangedState()
			{
				_IsChanged = _IsChanged || _WasChanged;
				_WasChanged = false;
				_IsRemembered = false;
			}
		}


		/// <summary>
		/// Параметры события GraphicsCreated
		/// </summary>
		public class GraphicsCreatedEventArgs : EventArgs
		{
			private Graphics _Graphics;

			public GraphicsCreatedEventArgs(Graphics graphics)
			{
				_Graphics = graphics;
			}

			public Graphics Graphics
			{
				get {return _Graphics;}
			}
		}

		private object             _LockObject;
		private object             _BufferLockObject;
		private Size               _Size;
		private List<Stage>        _Stages;
		private Dictionary<string,int> _Table;
		private bool               _IsChanged;
		private bool               _IsRendering;
		private bool               _IsBufferLocked;
		private bool               _IsGraphicsLocked;
		private TimeSpan           _ShowBufferInterval;
		private DateTime           _NextShowTime;
		private List<Group>        _Groups;
		private int[]              _StageGroups;
		private int                _CurStage;
		private int                _CurGroup;
		private bool               _IsCurStageStarted;
		
		private bool               _IsCurStageValid;
		private bool               _IsNeedShow;
		private Graphics           _CurGraphics;
		private Color              _BackColor;
		private bool               _IsAborted;
		private Graphics           _Target;

		/// <summary>
		/// Размер отрисовщика
		/// </summary>
		public Size				BufferSize	{get {return _Size;}}

		/// <summary>
		/// Возвращает общее кол-во стадий, добавленных в данный отрисовщик
		/// </summary>
		public int				Count {get {return _Stages.Count;}}
		
		/// <summary>
		/// Интервал времени, между моментами показывания буфера.
		/// Если за этот интервал не происходило отрисовки, то буфер показан не будет.
		/// </summary>
		public TimeSpan			ShowBufferInterval
		{
			get {return _ShowBufferInterval;}
			set
			{
				lock(_LockObject)
				{
					if(_IsRendering)
						throw new Exception("Данное свойство нельзя изменять в режиме отрисовки");
					_ShowBufferInterval = value;
				}
			}
		}

		public Color BackColor
		{
			get { return _BackColor;}
			set
			{
                lock (_LockObject)
                {
                    if (_IsRendering)
                        throw new Exception("Данное свойство нельзя изменять в режиме отрисовки");
                    _BackColor = value;
                }
			}
		}

		/// <summary>
		/// Создает экземпляр класса MultistageRenderBuffer
		/// </summary>
		public MultistageRenderBuffer()
		{ 
			_LockObject = new object();
			_BufferLockObject = new object();
			_Stages = new List<Stage>();
			_Table = new Dictionary<string,int>();
			_IsChanged = false;
			_IsRendering = false;
			_IsBufferLocked = false;
			_IsGraphicsLocked = false;
			
			_Groups = new List<Group>();
			_BackColor = Color.White;
		}

		/// <summary>
		/// Сохраняет значение True в поле _IsChanged
		/// </summary>
		private void _SetChanged()
		{
			_IsChanged = true;
		}

		/// <summary>
		/// Освобождает все ресурсы, распределенные под буферы
		/// </summary>
		private void _ClearGroups()
		{
			for(int i=0;i<_Groups.Count;i++)
			{
				if(_Groups[i].Bitmap!=null)
				{
					BitmapPool.FreeBitmap(_Groups[i].Bitmap);
					_Groups[i].Bitmap = null;
				}
			}
			_Groups.Clear();
		}

		/// <summary>
		/// Инициализирует группы, в зависимости от типов стадий, добавленных в данный отрисовщик
		/// </summary>
		private void _InitGroups()
		{
			// Groups follow stage order. For stage groups A, A, B, A this gives groups A, B, A and
			// _StageGroups 0, 0, 1, 2; a name that comes back after another one starts a new
			// group.
			int curGroup = -1;
			_StageGroups = new int[_Stages.Count];
			
			for(int i=0;i<_Stages.Count;i++)
			{
				string newGroupName = _Stages[i].Group;
				bool isNewGroup = false;
				
				if(curGroup==-1)
				{
					isNewGroup = true;
				}
				else if(newGroupName!=_Groups[curGroup].Name)
				{
					isNewGroup = true;
				}

				if(isNewGroup)
				{
					_Groups.Add(new Group(newGroupName));
					curGroup += 1;
				}

				_StageGroups[i] = curGroup;
			}

			// With no stages one empty-named group still exists, so _Groups is never empty after
			// init.
			if(curGroup == -1)
			{
				_Groups.Add(new Group(""));
			}
		}

		private void _ResetPrevGroupsChangeState()
		{
			for(int i=0;i<_Groups.Count;i++)
			{
				_Groups[i]._ResetPrevChangedState();
			}
		}

		private void _RestoreGroupsChangedState()
		{
			for(int i=0;i<_Groups.Count;i++)
			{
				_Groups[i]._RestoreChangedState();
			}
		}

		/// <summary>
		/// Проверяет какие именно группы были изменены 
		/// (группа признается изменной, если хоть одна 
		/// из ее стадий была помечена как измененная), 
		/// а также сбрасывает состояние "стадия была изменена" у каждой стадии
		/// </summary>
		private void _CheckChangedGroups()
		{
			// Every stage flag is read and reset here, so changes made during this render count
			// toward the next one.
			for(int i=0;i<_StageGroups.Length;i++)
			{
				if(_Stages[i]._CheckIsChangedAndReset())
				{
					int groupIndex = _StageGroups[i];
					_Groups[groupIndex]._SetChanged();
				}
			}

			// Once a group is changed, every later group is also marked and has its bitmap freed,
			// because each buffer is composited from the one before it.
			bool needRedraw = false;
			for(int i=0;i<_Groups.Count;i++)
			{
				if(_Groups[i]._CheckIsChanged())
					needRedraw = true;

				if(needRedraw)
				{
					_Groups[i]._SetChanged();
					if(_Groups[i].Bitmap!=null)
					{
						BitmapPool.FreeBitmap(_Groups[i].Bitmap);
						_Groups[i].Bitmap=null;
					}
				}
			}
		}

		/// <summary>
		/// Начинает отрисовку стадии
		/// </summary>
		private void _StartCurStage()
		{
			// Searches forward from the current group, since stages are rendered in order and
			// groups never go back.
			Stage stage   = _Stages[_CurStage];
			int   prevGroup = _CurGroup;
			
			// Ищем группу, соответствующую данной стадии
			
			if(_CurGroup!=_StageGroups[_CurStage])
				_CurGroup = _StageGroups[_CurStage];
			while(_CurGroup<_Groups.Count)
			{
				if(_Groups[_CurGroup].Name == stage.Group)
					break;
				_CurGroup++;
			}
			if(_CurGroup>=_Groups.Count)
				throw new Exception();
			
			// A new group gets a new bitmap seeded from the previous group's picture. With an
			// overridden target everything draws straight into it and no bitmaps are made.
			if(prevGroup != _CurGroup && _Target==null)
			{
				// Создаем новый буфер
				Bitmap newBuffer = BitmapPool.AllocateBitmap(_Size.Width,_Size.Height);

				if(_CurGraphics!=null)
				{
					_CurGraphics.Dispose();
					_CurGraphics = null;
				}

				// Начинаем рисовать новый буфер
				_CurGraphics = System.Drawing.Graphics.FromImage(newBuffer);
				
				GraphicsCreated?.Invoke(this,new GraphicsCreatedEventArgs(_CurGraphics));
				// Если есть старая группа, то копируем ее в буфер
				if(prevGroup==-1)
				{
					// Копируем предыдущие буфера в новый
					int i=_CurGroup-1;
					for(;i>=0;i--)
					{
						if(_Groups[i].Bitmap!=null)
						{
                            // With a translucent background the new buffer is cleared first, since
                            // GDI+ DrawImage blends onto what is already there.
                            if (_BackColor.A < 255)
                            {
                                _CurGraphics.Clear(_BackColor);
                            }

							Bitmap oldBuffer = _Groups[i].Bitmap;
							
							_CurGraphics.DrawImage(oldBuffer,0,0);
							
							break;
						}
					}

					// Закрашиваем буфер цветом фона, если предыдущих буферов не было
					if(i<0)
					{
                        _CurGraphics.Clear(_BackColor);
					}
				}
				else
				{
                    if (_BackColor.A < 255)
                    {
                        _CurGraphics.Clear(_BackColor);
                    }

					Bitmap oldBuffer = _Groups[prevGroup].Bitmap;
					
					_CurGraphics.DrawImage(oldBuffer,0,0);
				}
				
				// Присоединяем новый буфер к группе
				_Groups[_CurGroup].Bitmap = newBuffer;
			}
			// Records the group this stage actually drew into.
			_StageGroups[_CurStage] = _CurGroup;

			_IsCurStageStarted = true;
		}

		/// <summary>
		/// Освобождает все ресурсы, распределенные под буферы
		/// </summary>
		private void _ClearBitmaps()
		{
			// Unlike _ClearGroups, this keeps the group list, disposes the bitmaps and empties the
			// pool, as used after a size change.
			_CurGroup = -1;
			for(int i=0;i<_Groups.Count;i++)
			{
				if(_Groups[i].Bitmap!=null)
				{
					_Groups[i].Bitmap.Dispose();
					_Groups[i].Bitmap = null;
				}
			}
			BitmapPool.Clear();
		}

		/// <summary>
		/// Добавляет стадию рисования.
		/// В данной версии отрисовщика стадии должны добавляться в том порядке, как они будут отрисовываться
		/// </summary>
		/// <param name="stage">Стадия для добавления</param>
		public void AddStage(Stage stage)
		{
			lock(_LockObject)
			{
				if(_IsRendering)
					throw new Exception("Данный метод нельзя использовать в режиме отрисовки");
			
				if(_Table.ContainsKey(stage.Name))
					throw new ArgumentException("Стадия отрисовки с таким именем уже добавлена","stage");
			
				int stageIndex = _Stages.Count;
				
				_Stages.Add(stage);
				_Table.Add(stage.Name,stageIndex);
				
				stage._SetMultistageRenderer(this);
				
				// Adding a stage changes the grouping, so groups are rebuilt at the next
				// BeginRender.
				_ClearGroups();
			}
		}

		/// <summary>
		/// Создает стадию и добавляет ее в данный отрисовщик
		/// В данной версии отрисовщика стадии должны добавляться в том порядке, как они будут отрисовываться
		/// </summary>
		/// <returns>Созданная стадия</returns>
		public Stage AddStage(string stageName,string group)
		{
			Stage retStage = new Stage(stageName,group);

			AddStage(retStage);

			return retStage;
		}
		/// <summary>
		/// Начинает отрисовку
		/// </summary>
		public void BeginRender()
		{
			// The lock on _LockObject is held from here until EndRender; rendering must begin and
			// end on the same thread.
			Monitor.Enter(_LockObject);

			if(_IsRendering)
			{
				Monitor.Exit(_LockObject);
				throw new Exception("Повторный вызов BeginRender() без EndRender()");
			}

			_NextShowTime = DateTime.Now+_ShowBufferInterval;
			
			_IsRendering = true;

			_IsAborted = false;
			
			_CurGraphics = null;
			
			_CurStage = -1;
			
			_CurGroup = -1;
			
			_IsCurStageValid = false;

			_IsNeedShow = true;

			// Groups are built lazily, only after AddStage has cleared them.
			if(_Groups.Count==0)
				_InitGroups();
			
			_CheckChangedGroups();
		}

		/// <summary>
		/// Заканчивает отрисовку
		/// </summary>
		public void EndRender()
		{
			if(Monitor.TryEnter(_LockObject))
			{
				if(!_IsRendering)
				{
					Monitor.Exit(_LockObject);
					throw new Exception("Метод EndRender() был вызван не в режиме отрисовки");
				}

				// On abort the changes taken by this render are put back so the next render
				// redraws those groups.
				if(_IsAborted)
					_RestoreGroupsChangedState();
				else
					_ResetPrevGroupsChangeState();

				_IsRendering = false;
				BitmapPool.Clear();
				
				if(_CurGraphics!=null)
				{
					if(_CurGraphics != _Target)
						_CurGraphics.Dispose();
					_CurGraphics = null;
				}

				// When nothing was drawn, the last group with a bitmap becomes current, so
				// LockBuffer can still show the last complete picture.
				if(_CurGroup==-1)
				{
					for(int i=_Groups.Count-1;i>=0;i--)
					{
						if(_Groups[i].Bitmap != null)
						{
							_CurGroup = i;
							break;
						}
					}
				}
				
				// Two exits: one for the TryEnter above and one for the Enter kept since
				// BeginRender.
				Monitor.Exit(_LockObject);
				Monitor.Exit(_LockObject);
			}
			else
			{
				throw new Exception("Метод EndRender() был вызван не в режиме отрисовки (или из другого потока)");
			}
		}

		public void AbortRender()
		{
			_IsAborted = true;
		}

		/// <summary>
		/// Переходит к новой стадии отрисовки с заданным именем
		/// </summary>
		public bool NextStage(string stageName)
		{
			int stageIndex = _Table[stageName];
			
			Stage stage = _Stages[stageIndex];
			
			return NextStage(stage);
		}

		/// <summary>
		/// Переходит к новой стадии
		/// </summary>
		public bool NextStage(Stage stage)
		{
			// TryEnter succeeds only on the rendering thread, because BeginRender keeps the lock;
			// other threads get an exception.
			if(Monitor.TryEnter(_LockObject))
			{
				if(!_IsRendering)
				{
					Monitor.Exit(_LockObject);
					throw new Exception("Метод NextStage() был вызванне в режиме отрисовки");
				}
				
				try
				{
					// Stages may be skipped but never revisited: the search only moves forward
					// from the last stage.
					_CurStage++;
					while(_CurStage < _Stages.Count)
					{
						bool isEqual = _Stages[_CurStage]==stage;
						
						if(isEqual)
							break;

						_CurStage++;
					}
				
					if(_CurStage >= _Stages.Count)
					{
						if(_Stages.Contains(stage))
							throw new ArgumentException("Неправильный порядок стадий отрисовки");
						else
							throw new ArgumentException("такой стадия нет в данном отрисовщике");
					}
					
					_IsCurStageStarted = false;
					
					Group curStage = _Groups[_StageGroups[_CurStage]];
					
					// Returns false when the stage's group is unchanged; the caller must then not
					// draw, and LockGraphics would throw.
					if(curStage._CheckRememberAndResetChangedState())
					{
						_IsCurStageValid = true;
						return true;
					}
					else
					{
						_IsCurStageValid = false;
						return false;
					}
				}
				finally
				{
					Monitor.Exit(_LockObject);
				}
			}
			else
			{
				throw new Exception("Метод NextStage() был вызван не в режиме отрисовки (или из другого потока)");
			}
		}

		/// <summary>
		/// Возвращает Graphics для отрисовки.
		/// Выполните все операции, требующие Graphics, быстро и освободите 
		/// графикс методом UnlockGraphics.
		/// </summary>
		/// <returns>Возвращает буфер для API GDI+</returns>
		public Graphics LockGraphics()
		{
			bool isLockedRenderer = false;
			bool isLockedBuffer = false;
			
			try
			{
				// Проверяем входные условия
				if(Monitor.TryEnter(_LockObject))
				{
					isLockedRenderer = true;
					if(!_IsRendering)
					{
						throw new Exception("Метод должен выполняться в режиме отрисовки");
					}
				}
				else
				{
					throw new Exception("Отрисовка не выполняется (или выполняется из другого потока)");
				}
				
				// Блокируем буфер

				Monitor.Enter(_BufferLockObject);
				
				if(_IsBufferLocked)
				{
					Monitor.Exit(_BufferLockObject);
					throw new Exception("Буфер заблокирован");
				}
				
				if(_IsGraphicsLocked)
				{
					Monitor.Exit(_BufferLockObject);
					throw new Exception("Графикс уже заблокирован");
				}
				
				
				isLockedBuffer = true;
				if(!_IsCurStageValid)
					throw new Exception("Текущую стадию отрисовывать не нужно");
				

				// Начинаем рисовать текущую группу, если еще не начали

				if(!_IsCurStageStarted)
					_StartCurStage();

				_IsGraphicsLocked = true;


				_IsNeedShow = true;

				// Создаем Graphics по буферу, если нужно

				if(_CurGraphics==null)
				{
					if(_Target==null)
					{
                        if (_CurGroup == -1)
                        {
                            throw new Exception();
                        }
                        
						Bitmap bitmap = _Groups[_CurGroup].Bitmap;
						
						if(bitmap==null)
						{
							throw new Exception();
						}
						
						_CurGraphics = System.Drawing.Graphics.FromImage(bitmap);
						
					   GraphicsCreated?.Invoke(this,new GraphicsCreatedEventArgs(_CurGraphics));
					}
					else
					{
						_CurGraphics = _Target;
					}
				}
				
				isLockedBuffer = false;
				return _CurGraphics;
			}
			finally
			{
				if(isLockedBuffer)
				{
					_IsGraphicsLocked = false;
					Monitor.Exit(_BufferLockObject);
				}
				if(isLockedRenderer)
					Monitor.Exit(_LockObject);
			}
		}


		public event EventHandler<GraphicsCreatedEventArgs> GraphicsCreated;

		/// <summary>
		/// Разблокирует Graphics, возвращенный из метода LockGraphics.
		/// Должен быть обязательно вызван после тех операций, после которых уже не будет нужен Graphics.
		/// <see cref="LockGraphics"/>
		/// </summary>
		public void UnlockGraphics(ref Graphics graphics)
		{
			if(Monitor.TryEnter(_BufferLockObject))
			{
				if(!_IsGraphicsLocked)
				{
					Monitor.Exit(_BufferLockObject);
					throw new Exception("Графикс не был заблокирован");
				}
				
				// Compared before graphics is set to null; the lock is released even when the
				// wrong Graphics was passed.
				bool ok = (graphics==_CurGraphics);

				_IsGraphicsLocked = false;
				graphics = null;
				Monitor.Exit(_BufferLockObject);
				// Two exits: one for the TryEnter above and one for the Enter kept since
				// LockGraphics.
				Monitor.Exit(_BufferLockObject);
				
				if(!ok)
					throw new Exception("В метод UnlockGraphics() передан не тот графикс.");
			}
			else
			{
				throw new Exception("Графикс не заблокирован (или заблокирован из другого потока)");
			}
		}

		/// <summary>
		/// Пытается перейти в асинхронный режим.
		/// Если успешно, то возвращает буфер, а иначе возвращает null
		/// [Для внутреннего использования]
		/// </summary>
		public Bitmap TryLockBuffer()
		{
			// Returns null rather than waiting when the render thread holds the buffer lock.
			if(!Monitor.TryEnter(_BufferLockObject))
				return null;
			
			if(_IsBufferLocked)
			{
				Monitor.Exit(_BufferLockObject);
				throw new InvalidOperationException("Буфер уже заблокирован");
			}
			
			
			if(_Target!=null)
			{
				Monitor.Exit(_BufferLockObject);
				throw new InvalidOperationException();
			}
			
			if(_CurGroup==-1)
			{
				Monitor.Exit(_BufferLockObject);
				return null;
			}
			
			_IsBufferLocked = true;

			
			// Закрываем графикс.
			
			if(_CurGraphics!=null)
			{
				_CurGraphics.Dispose();
				_CurGraphics = null;
			}
			
			Bitmap bitmap = _Groups[_CurGroup].Bitmap;

			if(bitmap==null)
			{
				_IsBufferLocked = false;
				Monitor.Exit(_BufferLockObject);
				throw new Exception();
			}
			
			return bitmap;
		}

		/// <summary>
		/// Возвращает буфер для работы с API.
		/// Закрывает текущий графикс и блокирует буфер.
		/// После того, как все операция по работе с буфером закончены, 
		/// нужно вызвать метод UnlockBuffer().
		/// <see cref="UnlockBuffer"/>
		/// </summary>
		/// <returns>Возвращает буфер для API рисования</returns>
		public Bitmap LockBuffer()
		{
			Monitor.Enter(_BufferLockObject);
			if(_IsBufferLocked)
			{
				Monitor.Exit(_BufferLockObject);
				throw new InvalidOperationException("Буфер уже заблокирован");
			}

			if(_Target!=null)
			{
				Monitor.Exit(_BufferLockObject);
				throw new InvalidOperationException();
			}

			_IsBufferLocked = true;

			// Закрываем графикс.
			if(_CurGroup == -1)
				return null;

			if(_CurGraphics!=null)
			{
				_CurGraphics.Dispose();
				_CurGraphics = null;
			}

			Bitmap retVal = _Groups[_CurGroup].Bitmap;
			if(retVal==null)
				throw new Exception();
			
			return retVal;
		}

		/// <summary>
		/// Освобождает буфер, разрешая нарисовщику управлять им.
		/// Метод следует вызвать после того, как все операция с буфером закончены и после этого 
		/// уже не понадобится этот буфер.
		/// <see cref="LockBuffer"/>
		/// </summary>
		public void UnlockBuffer(ref Bitmap buffer)
		{
			if(Monitor.TryEnter(_BufferLockObject))
			{
				if(!_IsBufferLocked)
				{
					Monitor.Exit(_BufferLockObject);
					throw new Exception("Буфер не был заблокирован");
				}

				Bitmap curBitmap = null;

				if(_CurGroup!=-1)
					curBitmap = _Groups[_CurGroup].Bitmap;
				bool ok = (buffer==curBitmap);
				
				_IsBufferLocked = false;
				buffer = null;
				
				Monitor.Exit(_BufferLockObject);
				// Two exits: one for the TryEnter above and one for the lock kept since LockBuffer
				// or TryLockBuffer.
				Monitor.Exit(_BufferLockObject);

				if(!ok)
					throw new Exception("В метод UnlockBuffer() передан не тот буфер.");
			}
			else
			{
				throw new Exception("Буфер не был заблокирован в текущем потоке");
			}
		}

		/// <summary>
		/// Устанавливает размер рабочего буфера
		/// </summary>
		/// <param name="bufferSize">Новый размер буфера</param>
		public void SetBufferSize(Size bufferSize)
		{
			if(bufferSize.Width<1 || bufferSize.Width<1)
				throw new ArgumentOutOfRangeException("bufferSize");

			lock(_LockObject)
			{
				if(_IsRendering)
					throw new System.Exception("Данный метод нельзя использовать в режиме отрисовки");

				if(bufferSize==_Size)
					return;
				
				_Size = bufferSize;

				// A new size makes every bitmap unusable, so all are freed and every stage is
				// marked for redraw.
				_ClearBitmaps();
				SetChangedOnAllStages();
			}

		}


		/// <summary>
		/// Помечает все стадии в отрисовщике, как измененные. 
		/// Это приведет к полной перерисовки всех стадий при следующем обновлении.
		/// </summary>
		public void SetChangedOnAllStages()
		{
			lock(_LockObject)
			{
				if(_IsRendering)
					throw new System.Exception("Данный метод нельзя использовать в режиме отрисовки");

				for(int i=0;i<_Stages.Count;i++)
				{
					_Stages[i].SetChanged();
				}

				_IsChanged = true;
			}
		}

		/// <summary>
		/// Пытается асинхронно показать буфер, если интервал между двумя последовательными 
		/// показываниями истек и процесс отрисовки еще не закочен.
		/// </summary>
		/// <returns>Возвращает true, если буфер нужно показывать</returns>
		public bool TryShowBuffer()
		{
			lock(_LockObject)
			{
				if(!_IsRendering)
				{
					// Outside rendering the buffer is reported once after each render, then not
					// again until something is drawn.
					if(_IsNeedShow)
					{
						_IsNeedShow = false;
						return true;
					}
					return false;
				}

				if(_IsGraphicsLocked)
					throw new Exception("Данный метод нельзя вызывать при заблокированном графиксе");

				DateTime currTime = DateTime.Now;
				
				// During rendering partial results are shown at most once per ShowBufferInterval
				// and only if something was drawn since the last show.
				if(currTime<_NextShowTime)
					return false;

				if(!_IsNeedShow)
					return false;

				_IsNeedShow = false;

				_NextShowTime = currTime+_ShowBufferInterval;

				return true;
			}
		}

		/// <summary>
		/// Освобождает все ресурсы, занятые отрисовщиком
		/// </summary>
		public void Dispose() 
		{
			lock(_LockObject)
			{
				_ClearBitmaps();
			}
		}

		public void OverrideTarget(Graphics target)
		{
			// The target can only change between renders; while it is set, no group bitmaps are
			// created and LockBuffer throws.
			if(_IsRendering)
				throw new Exception();
			_Target = target;
		}

		// тестовый метод - сохраняет все группы в файлы png

		public void DebugSaveBuffers()
		{
			foreach(Group group in _Groups)
			{
				string fileName = group.Name+".png";
				Bitmap buffer = group.Bitmap;
				if(buffer==null)
				{
					File.Delete(fileName);
					continue;
				}
				buffer.Save(fileName,ImageFormat.Png);
			}
		}

		/// <summary>
		/// Возвращает стадию по индексу.
		/// </summary>
		/// <param name="stageIndex">Индекс стадии</param>
		/// <returns>Объект стадии</returns>
		public Stage this[int stageIndex]
		{
			get
			{
				return _Stages[stageIndex];
			}
		}

		/// <summary>
		/// Возвращает стадию по имени
		/// </summary>
		/// <param name="stageName">Имя стадии</param>
		/// <returns>Объект стадии</returns>
		public Stage this[string stageName]
		{
			get
			{
				int index = _Table[stageName];
				
				return _Stages[index];
			}
		}
	}
}
