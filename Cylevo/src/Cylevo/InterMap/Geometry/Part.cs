using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace Cylevo.InterMap.Geometry {
  /// <summary>
  /// Represents a part of the <see cref="Primitive"/> object.
  /// </summary>
  public class Part : 
    IList<PointF>,
    IList<PointD>,
    ICloneable {
    /// <summary>
    /// The shared empty array serves every new empty part. It is never written, because any add
    /// grows the buffer first.
    /// </summary>
    private static readonly PointF[] NullPointsArray = new PointF[0];
    private const int MIN_CAPACITY = 2;
    /// <summary>
    /// Only the first _Count slots hold points. Slots from _Count to the end of the buffer are
    /// spare capacity.
    /// </summary>
    internal PointF[] _Points = NullPointsArray;
    internal int _Count = 0;
    private PartFlags _Flags = 0;

    /// <summary>
    /// This is the owning primitive, which is told to recompute its extent after changes. It is
    /// null for a part that has no owner, and then changes are not reported.
    /// </summary>
    internal Primitive _Primitive;

    /// <summary>
    /// Получает массив точек части.
    /// </summary>
    public PointF[] Points {
      get {
        if ((this._Flags & PartFlags.IsLocked) != 0) {
          throw new InvalidOperationException("Нельзя получать точки части примитива пока открыт прямой доступ к массиву точек.");
        }

        // Trimming here has the same purpose as in LockPoints: Length equals Count, and the array
        // is the live buffer. Spare capacity is dropped, so the next add reallocates.
        if (this._Points.Length != this._Count) {
          Array.Resize(ref this._Points, this._Count);
        }

        return this._Points;
      }
    }

    /// <summary>
    /// Получает количество точек части.
    /// </summary>
    public int Count {
      get { return this._Count; }
    }

    /// <summary>
    /// Создает экземпляр класса <see cref="Part"/> без точек.
    /// </summary>
    public Part() {
    }

    /// <summary>
    /// Создает экземпляр класса <see cref="Part"/> с одной точкой.
    /// </summary>
    /// <param name="x">X-координата точки.</param>
    /// <param name="y">Y-координата точки.</param>
    public Part(float x, float y) {
      this._Points = new PointF[1];
      this._Points[0] = new PointF(x, y);
      this._Count = 1;
    }

    /// <summary>
    /// Создает экземпляр класса <see cref="Part"/> с одной точкой.
    /// </summary>
    /// <param name="point">Точка части примитива.</param>
    public Part(PointF point) {
      this._Points = new PointF[1];
      this._Points[0] = point;
      this._Count = 1;
    }

    /// <summary>
    /// Создает экземпляр класса <see cref="Part"/> из массива точек.
    /// </summary>
    /// <param name="points">Массив точек.</param>
    public Part(PointF[] points) {
      // The given array is kept as the buffer without copying. Later changes to it by the caller
      // show up in this part.
      this._Points = points;
      this._Count = points.Length;
    }

    /// <summary>
    /// Получает массив точек части в режиме прямого доступа.
    /// </summary>
    /// <param name="mode">Режим доступа к точкам части.</param>
    /// <returns>Массив точек.</returns>
    /// <seealso cref="UnlockPoints"/>
    public PointF[] LockPoints(PartLockMode mode) {
      if ((this._Flags & PartFlags.IsLocked) != 0) {
        throw new InvalidOperationException("Прямой доступ к части примитива уже открыт.");
      }

      // Any mode without the WriteOnly bit takes a plain lock. UnlockPoints will then not
      // invalidate the extent, so changes made through the returned array during such a lock are
      // not reported to the primitive.
      if ((mode & PartLockMode.WriteOnly) == 0) {
        this._Flags |= PartFlags.IsLocked;
      } else {
        this._Flags |= PartFlags.IsLockedForWrite;
      }

      // The array is trimmed so that its Length equals Count, letting the caller use Length as the
      // point count. The live buffer is returned, not a copy, and writes go straight into the
      // part.
      if (this._Points.Length != this._Count) {
        Array.Resize(ref this._Points, this._Count);
      }

      return this._Points;
    }

    /// <summary>
    /// Закрывает прямой доступ к точкам части примитива.
    /// </summary>
    /// <seealso cref="LockPoints"/>
    public void UnlockPoints() {
      if ((this._Flags & PartFlags.IsLocked) == 0) {
        throw new InvalidOperationException("Прямой доступ к массиву точек не был открыт.");
      }

      // Only a write lock reports possible changes to the owning primitive. The equality test
      // needs both bits, so a plain lock never matches here.
      if ((this._Flags & PartFlags.IsLockedForWrite) == PartFlags.IsLockedForWrite) {
        if (this._Primitive != null) {
          this._Primitive.InvalidateExtent();
        }
      }

      this._Flags &= ~(PartFlags.IsLocked | PartFlags.IsLockedForWrite);
    }

    /// <summary>
    /// Добавляет точку в конец части.
    /// </summary>
    /// <param name="x">X-координата добавляемой точки.</param>
    /// <param name="y">Y-координата добавляемой точки.</param>
    /// <returns>Индекс добавленной точки.</returns>
    public int AddPoint(float x, float y) {
      if ((this._Flags & PartFlags.IsLocked) != 0) {
        throw new InvalidOperationException("Нельзя изменять точки части примитива пока открыт прямой доступ к массиву точек.");
      }

      if ((this._Count + 1) > this._Points.Length) {
        this._ExpandBuffer(this._Count + 1);
      }

      int index = this._Count;
      this._Count++;
      this._Points[index] = new PointF(x, y);

      if (this._Primitive != null) {
        this._Primitive.InvalidateExtent();
      }

      return index;
    }

    /// <summary>
    /// Добавляет точку в конец части.
    /// </summary>
    /// <param name="point">Добавляемая точка.</param>
    /// <returns>Индекс добавленной точки.</returns>
    public int AddPoint(PointF point) {
      if ((this._Flags & PartFlags.IsLocked) != 0) {
        throw new InvalidOperationException("Нельзя изменять точки части примитива пока открыт прямой доступ к массиву точек.");
      }

      if ((this._Count + 1) > this._Points.Length) {
        this._ExpandBuffer(this._Count + 1);
      }

      int index = this._Count;
      this._Count++;
      this._Points[index] = point;

      if (this._Primitive != null) {
        this._Primitive.InvalidateExtent();
      }

      return index;
    }

    /// <summary>
    /// Добавляет в конец части список точек.
    /// </summary>
    /// <param name="points">Список добавляемых точек.</param>
    public void AddPoints(IList points) {
      if ((this._Flags & PartFlags.IsLocked) != 0) {
        throw new InvalidOperationException("Нельзя изменять точки части примитива пока открыт прямой доступ к массиву точек.");
      }

      // The buffer is grown before CopyTo, because CopyTo needs room for all count items from
      // index onward.
      int count = points.Count;
      if ((this._Count + count) > this._Points.Length) {
        this._ExpandBuffer(this._Count + count);
      }

      int index = this._Count;
      points.CopyTo(this._Points, index);

      if (this._Primitive != null) {
        this._Primitive.InvalidateExtent();
      }

      // Count grows only after the copy. If CopyTo throws, for example on an element that is not a
      // PointF, the visible points stay unchanged.
      this._Count += count;
    }

    /// <summary>
    /// Удаляет точку по заданному индексу из части.
    /// </summary>
    /// <param name="index">Индекс удаляемой точки.</param>
    public void RemovePoint(int index) {
      if ((this._Flags & PartFlags.IsLocked) != 0) {
        throw new InvalidOperationException("Нельзя изменять точки части примитива пока открыт прямой доступ к массиву точек.");
      }

      if (index >= this._Count) {
        throw new ArgumentException("Параметр index должен быть меньше значения свойства Count.");
      }

      // Сдвигаем оставшиеся в массиве элементы
      if (index + 1 < this._Count) {
        // The tail after index moves left by one. Removing the last point needs no copy, since
        // shrinking Count is enough.
        Array.Copy(this._Points, index + 1, this._Points, index, this._Count - index - 1);
      }

      if (this._Primitive != null) {
        this._Primitive.InvalidateExtent();
      }

      this._Count--;
    }

    /// <summary>
    /// Удаляет точки начиная с заданного индекса из части.
    /// </summary>
    /// <param name="index">Индекс удаляемой точки.</param>
    /// <param name="count">Количество удаляемых точек.</param>
    public void RemovePoints(int index, int count) {
      if ((this._Flags & PartFlags.IsLocked) != 0) {
        throw new InvalidOperationException("Нельзя изменять точки части примитива пока открыт прямой доступ к массиву точек.");
      }

      if (index + count > this._Count) {
        throw new ArgumentException("Сумма index + count не должена превосходить значения свойства Count.");
      }

      // Сдвигаем оставшиеся в массиве элементы
      if (index + count < this._Count) {
        // The tail after the removed range moves left by count. For example, with Count 6, index 1
        // and count 2, points 3 to 5 move to 1 to 3, and Count becomes 4.
        Array.Copy(this._Points, index + count, this._Points, index, this._Count - index - count);
      }

      if (this._Primitive != null) {
        this._Primitive.InvalidateExtent();
      }

      this._Count -= count;
    }

    /// <summary>
    /// Вставляет точку в часть.
    /// </summary>
    /// <param name="index">Место вставки.</param>
    /// <param name="x">X-координата вставляемой точки.</param>
    /// <param name="y">Y-координата вставляемой точки.</param>
    public void InsertPoint(int index, float x, float y) {
      if ((this._Flags & PartFlags.IsLocked) != 0) {
        throw new InvalidOperationException("Нельзя изменять точки части примитива пока открыт прямой доступ к массиву точек.");
      }

      if (index > this._Count) {
        throw new ArgumentException("Параметр index не должен быть больше значения свойства Count.");
      }

      // Capacity must be ensured before the shift, because the shifted tail ends one slot past the
      // old Count.
      if ((this._Count + 1) > this._Points.Length) {
        this._ExpandBuffer(this._Count + 1);
      }

      if (this._Primitive != null) {
        this._Primitive.InvalidateExtent();
      }

      if (index < this._Count) {
        // The tail moves right by one, from index up to Count - 1. Array.Copy handles the
        // overlapping source and destination. Inserting at index == Count appends without a shift.
        Array.Copy(this._Points, index, this._Points, index + 1, this._Count - index);
      }

      this._Points[index] = new PointF(x, y);
      this._Count++;
    }

    /// <summary>
    /// Вставляет точку в часть.
    /// </summary>
    /// <param name="index">Место вставки.</param>
    /// <param name="point">Вставляемая точка.</param>
    public void InsertPoint(int index, PointF point) {
      if ((this._Flags & PartFlags.IsLocked) != 0) {
        throw new InvalidOperationException("Нельзя изменять точки части примитива пока открыт прямой доступ к массиву точек.");
      }

      if (index > this._Count) {
        throw new ArgumentException("Параметр index не должен быть больше значения свойства Count.");
      }

      if ((this._Count + 1) > this._Points.Length) {
        this._ExpandBuffer(this._Count + 1);
      }

      if (index < this._Count) {
        Array.Copy(this._Points, index, this._Points, index + 1, this._Count - index);
      }

      if (this._Primitive != null) {
        this._Primitive.InvalidateExtent();
      }

      this._Points[index] = point;
      this._Count++;
    }

    /// <summary>
    /// Вставляет в часть список точек.
    /// </summary>
    /// <param name="index">Место вставки.</param>
    /// <param name="points">Вставляемые точки.</param>
    public void InsertPoints(int index, IList points) {
      if ((this._Flags & PartFlags.IsLocked) != 0) {
        throw new InvalidOperationException("Нельзя изменять точки части примитива пока открыт прямой доступ к массиву точек.");
      }

      if (index > this._Count) {
        throw new ArgumentException("Параметр index не должен быть больше значения свойства Count.");
      }

      int count = points.Count;
      if ((this._Count + count) > this._Points.Length) {
        this._ExpandBuffer(this._Count + count);
      }

      if (index < this._Count) {
        // The tail moves right by count to open a gap that CopyTo then fills. For example, with
        // Count 4, index 1 and 3 new points, old points 1 to 3 move to 4 to 6.
        Array.Copy(this._Points, index, this._Points, index + count, this._Count - index);
      }

      if (this._Primitive != null) {
        this._Primitive.InvalidateExtent();
      }

      points.CopyTo(this._Points, index);
      this._Count += count;
    }

    /// <summary>
    /// Удаляет все точки части.
    /// </summary>
    public void Clear() {
      if ((this._Flags & PartFlags.IsLocked) != 0) {
        throw new InvalidOperationException("Нельзя изменять точки части примитива пока открыт прямой доступ к массиву точек.");
      }

      // Clearing an empty part does nothing and does not invalidate the extent. Clearing keeps the
      // buffer, so its capacity is reused.
      if (this._Count > 0) {
        this._Count = 0;
        if (this._Primitive != null) {
          this._Primitive.InvalidateExtent();
        }
      }
    }

    /// <summary>
    /// Меняет порядок следования точек на противоположный, сортируя точки в обратном порядке.
    /// </summary>
    public void Reverse() {
      if ((this._Flags & PartFlags.IsLocked) != 0) {
        throw new InvalidOperationException("Нельзя изменять точки части примитива пока открыт прямой доступ к массиву точек.");
      }

      // Only the first Count slots are reversed, so spare capacity past Count stays untouched.
      // Reversing reorders points without moving any of them, so the set of coordinates is
      // unchanged.
      Array.Reverse(this._Points, 0, this._Count);
    }

    /// <summary>
    /// Создает копию части примитива.
    /// </summary>
    /// <returns>Экземпляр <see cref="Part"/> с точно таким же массивом точек, что и текущая часть.</returns>
    public Part Clone() {
      if ((this._Flags & PartFlags.IsLocked) != 0) {
        throw new InvalidOperationException("Нельзя клонировать часть примитива пока открыт прямой доступ к массиву точек.");
      }

      // A new array of exactly Count points gives the clone its own buffer, so changes to either
      // part do not affect the other. The clone starts without an owning primitive and without a
      // lock.
      PointF[] points = new PointF[this._Count];
      Array.Copy(this._Points, points, this._Count);

      return new Part(points);
    }

    /// <summary>
    /// Задает новый массив точек и запоминает его.
    /// </summary>
    /// <param name="points">Новый массив точек части.</param>
    /// <remarks>Метод переназначает внутренний массив точек на указанный параметром.
    /// То есть после выполнения метода, исходный массив будет использован.</remarks>
    internal void SetPoints(PointF[] points) {
      // The array becomes the live buffer, and its whole length is taken as Count.
      this._Points = points;
      this._Count = points.Length;

      if (this._Primitive != null) {
        this._Primitive.InvalidateExtent();
      }
    }

    /// <summary>
    /// Копирует все точки части в указанный массив точек.
    /// </summary>
    /// <param name="array">Массив, в который копируются точки.</param>
    /// <param name="arrayIndex">Индекс в массиве назначения, с которого начинается копирование точек.</param>
    public void CopyTo(PointF[] array, int arrayIndex) {
      // Only the first Count points are copied. The destination must have room for Count items
      // from arrayIndex onward.
      Array.Copy(this._Points, 0, array, arrayIndex, this._Count);
    }

    /// <summary>
    /// Гарантирует, что часть способна содержать минимальное количество точек.
    /// </summary>
    /// <param name="capacity">Минимальное количество точек.</param>
    /// <remarks>Если часть содержит достаточное количество точек, в том числе, если она вообще не содержит ни одной точки
    /// и <paramref name="capacity"/> равен 0, метод ничего не делает. В противном случае метод выделяет достаточно памяти,
    /// чтобы точки поместились в буфер.</remarks>
    public void Reserve(int capacity) {
      // Growing never shrinks the buffer and never changes Count. Asking for a capacity at or
      // below the current length does nothing.
      if (capacity > this._Points.Length) {
        Array.Resize(ref this._Points, capacity);
      }
    }

    /// <summary>
    /// Called to describe the object.
    /// </summary>
    public override string ToString() {
      // ToString reports only Count and the lock state, and it works while the part is locked.
      if ((this._Flags & PartFlags.IsLocked) != 0)
        return String.Format("{{Count={0}, Locked}}", this._Count);

      return String.Format("{{Count={0}}}", this._Count);
    }
    
    /// <summary>
    /// Расширяет буфер точек.
    /// </summary>
    /// <param name="minCapacity">Минимальный размер нового буфера точек.</param>
    private void _ExpandBuffer(int minCapacity) {
      // Doubling keeps repeated adds at amortised constant cost. For example, with length 4 and 5
      // points needed, the new length is 8.
      int newCapacity = this._Points.Length * 2;

      // When doubling is not enough, the buffer grows to exactly the needed size, with a floor of
      // MIN_CAPACITY. For example, an empty buffer of length 0 needing 1 point doubles to 0, so 1
      // is used and then raised to 2. Adding 10 points to length 3 gives 13.
      if (newCapacity < minCapacity) {
        newCapacity = minCapacity;
        if (newCapacity < MIN_CAPACITY) {
          newCapacity = MIN_CAPACITY;
        }
      }

      Array.Resize(ref this._Points, newCapacity);
    }

    #region IList (PointF) implementation

    /// <summary>
    /// Accesses the item at the specified index.
    /// </summary>
    public PointF this[int index] {
      get {
        if ((this._Flags & PartFlags.IsLocked) != 0) {
          throw new Exception("Нельзя получать точки части примитива пока открыт прямой доступ к массиву точек.");
        }
        // Only the upper bound is checked here. The array indexer below still rejects negative
        // indexes, and because of the Count check, slots past Count are never exposed.
        if (index >= this._Count) {
          throw new ArgumentOutOfRangeException("index", index,
            "Значение параметра index должно быть не меньше 0 и меньше Count.");
        }

        return this._Points[index];
      }
      set {
        if ((this._Flags & PartFlags.IsLocked) != 0) {
          throw new InvalidOperationException("Нельзя изменять точки части примитива пока открыт прямой доступ к массиву точек.");
        }
        if (index >= this._Count) {
          throw new ArgumentOutOfRangeException("index", index,
            "Значение параметра index должно быть не меньше 0 и меньше Count.");
        }

        this._Points[index] = value;

        if (this._Primitive != null) {
          this._Primitive.InvalidateExtent();
        }
      }
    }

    int IList<PointF>.IndexOf(PointF item) {
      for (int i = 0; i < this._Count; i++) {
        // Points are matched by exact float equality of X and Y.
        if (this._Points[i] == item) {
          return i;
        }
      }
      return -1;
    }

    void IList<PointF>.Insert(int index, PointF item) {
      this.InsertPoint(index, item);
    }

    void IList<PointF>.RemoveAt(int index) {
      this.RemovePoint(index);
    }

    #endregion IList implementation

    #region ICollection (PointF) implementation

    void ICollection<PointF>.Add(PointF item) {
      this.AddPoint(item);
    }

    bool ICollection<PointF>.Contains(PointF item) {
      return ((IList<PointF>)this).IndexOf(item) != -1;
    }

    /// <summary>
    /// Gets a value indicating whether the collection is read-only.
    /// </summary>
    bool ICollection<PointF>.IsReadOnly {
      get {
        return false;
      }
    }

    bool ICollection<PointF>.Remove(PointF item) {
      int index = ((IList<PointF>)this).IndexOf(item);
      if (index == -1) {
        return false;
      } else {
        this.RemovePoint(index);
        return true;
      }
    }

    #endregion ICollection implementation

    #region IEnumerator (PointF) implementation

    public IEnumerator<PointF> GetEnumerator() {
      // The loop reads Count and the buffer on every step, so changes made while enumerating are
      // seen partway through rather than raising an error.
      for (int i = 0; i < this._Count; i++) {
        yield return this._Points[i];
      }
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
      return this.GetEnumerator();
    }

    #endregion IEnumerator implementation

    #region ICloneable implementation

    object ICloneable.Clone() {
      return this.Clone();
    }

    #endregion ICloneable implementation

    #region IList<PointD> Members

    int IList<PointD>.IndexOf(PointD point) {
      // The PointD members convert to PointF and reuse the PointF members, so they follow the same
      // lock checks and invalidation. The comparison is made after conversion to PointF.
      return ((IList<PointF>)this).IndexOf((PointF)point);
    }

    void IList<PointD>.Insert(int index, PointD point) {
      ((IList<PointF>)this).Insert(index, (PointF)point);
    }

    PointD IList<PointD>.this[int index] {
      get {
        return (PointD)this[index];
      }
      set {
        this[index] = (PointF)value;
      }
    }

    #endregion

    #region ICollection<PointD> Members

    void ICollection<PointD>.Add(PointD point) {
      this.AddPoint((PointF)point);
    }

    bool ICollection<PointD>.Contains(PointD point) {
      return ((ICollection<PointF>)this).Contains((PointF)point);
    }

    void ICollection<PointD>.CopyTo(PointD[] array, int arrayIndex) {
      for (int i = 0; i < this._Count; i++) {
        // Each point is converted to PointD on copy. The destination must hold Count items from
        // arrayIndex onward.
        array[arrayIndex + i] = (PointD)this._Points[i];
      }
    }

    void IList<PointD>.RemoveAt(int index) {
      ((IList<PointF>)this).RemoveAt(index);
    }

    bool ICollection<PointD>.Remove(PointD point) {
      return ((ICollection<PointF>)this).Remove((PointF)point);
    }

    #endregion

    #region IEnumerable<PointD> Members

    IEnumerator<PointD> IEnumerable<PointD>.GetEnumerator() {
      // Enumeration goes through the PointF enumerator, which reads the live buffer up to the
      // Count at each step.
      foreach (PointF p in this) {
        yield return (PointD)p;
      }
    }

    #endregion

    bool ICollection<PointD>.IsReadOnly {
      get { return false; }
    }

    [Flags]
    enum PartFlags {
      /// <summary>
      /// Each flag is a single bit. IsLockedForWrite also carries the IsLocked bit, so every "&amp;
      /// IsLocked" test in this class rejects both lock modes, while only a write lock passes the
      /// equality test in UnlockPoints.
      /// </summary>
      IsLocked = (1 << 2),
      /// <summary>
      /// Clearing IsLockedForWrite clears IsLocked as well, because the values share that bit.
      /// </summary>
      IsLockedForWrite = (1 << 3) | IsLocked
    }

    /// <summary>
    /// Always returns false.
    /// </summary>
    [Obsolete("Не использовать свойство Part.IsEditMode")]
    public bool IsEditMode {
      get { return false; }
    }

    /// <summary>
    /// Does nothing.
    /// </summary>
    [Obsolete("Не использовать методы BeginEdit()/EndEdit() при редактировании примитивов!")]
    public void BeginEdit() {
    }

    /// <summary>
    /// Does nothing.
    /// </summary>
    /// <param name="reserve">The capacity in points.</param>
    [Obsolete("Не использовать методы BeginEdit()/EndEdit() при редактировании примитивов!")]
    public void BeginEdit(int reserve) {
    }

    /// <summary>
    /// Does nothing.
    /// </summary>
    [Obsolete("Не использовать методы BeginEdit()/EndEdit() при редактировании примитивов!")]
    public void EndEdit() {
    }

  }

}
