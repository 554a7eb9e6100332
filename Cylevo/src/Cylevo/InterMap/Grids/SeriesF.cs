using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Cylevo.InterMap.Grids {
  /// <summary>
  /// Одномерный, последовательный, равномерно дискретизированный ряд значений.
  /// Данный класс не является потокобезопасным.
  /// </summary>
  public class SeriesF
    : IList<float>,
      ICloneable
  {
    private float[] _Data;

    /// <summary>
    /// Creates a zeroed series on the same grid, with the same position units as the source. The
    /// value units and name come only from the arguments.
    /// </summary>
    public static SeriesF CreateCompatible(SeriesF sourceSeries, string valueUnits = null, string name = null) {
      return new SeriesF(sourceSeries.Count, sourceSeries.Start, sourceSeries.Step) {
        PositionUnits = sourceSeries.PositionUnits,
        ValueUnits = valueUnits,
        Name = name
      };
    }

    /// <summary>
    /// Создаёт пустую дискретизированную последовательность значений, способную
    /// вместить все координаты интервала.
    /// </summary>
    /// <param name="interval">Интервал, полностью укладывающийся во все значения дискретизации</param>
    /// <param name="step">Шаг дискретизации</param>
    /// <exception cref="ArgumentException">Пустой интервал или бесконечная или отрицательная длина</exception>
    public static SeriesF FromInterval(IntervalD interval, double step = 1d) {
      if (interval.IsEmpty) {
        throw new ArgumentException("Задан пустой интервал");
      }
      if (!interval.IsFinite) {
        throw new ArgumentException("Требуется задать конечный интервал");
      }
      if (step <= 0d || double.IsNaN(step) || double.IsPositiveInfinity(step)) {
        throw new ArgumentException("Шаг дискретизации должен быть положительным и конечным");
      }
      // Both ends are snapped to whole multiples of the step, so the grid always lies on k*step.
      // Example: interval 0.3..2.7 with step 0.5 gives start=0 and end=6, that is 7 points from
      // 0 to 3.
      var invStep = 1d / step;
      var start = (long) Math.Floor(interval.Start * invStep);
      var end = (long) Math.Ceiling(interval.End * invStep);
      // Measured in long so that a huge interval is caught by the check below instead of
      // overflowing int.
      var endIndex = end - start;
      if (endIndex >= int.MaxValue) {
        throw new ArgumentException("Слишком большой интервал (или маленький шаг) дискретизации");
      }
      // The point count includes both ends, hence +1. The start is rebuilt as index*step, so it
      // can lie before interval.Start by less than one step.
      return new SeriesF((int) (endIndex + 1), start * step, step);
    }

    public static SeriesF FromFunc(double start, double end, double step, Func<double, double> func) {
      return FromFunc(new IntervalD(start, end), step, func);
    }

    public static SeriesF FromFunc(IntervalD interval, double step, Func<double, double> func) {
      var res = FromInterval(interval, step);
      for (var i = 0; i < res.Count; i++) {
        res[i] = (float) func(res.GetPosition(i));
      }
      return res;
    }

    /// <summary>
    /// Координата первого значения в последовательности.
    /// </summary>
    public double Start { get; set; }

    private double _Step = 1d;

    /// <summary>
    /// Шаг дискретизации.
    /// </summary>
    public double Step {
      get => _Step;
      set {
        // The check is skipped when the value is unchanged, which keeps _InvStep as it is.
        // Negative steps are allowed here, unlike in FromInterval.
        if (value == _Step) {
          return;
        }
        if (value == 0d) {
          throw new ArgumentException();
        }
        if (double.IsNaN(value) || double.IsInfinity(value)) {
          throw new ArgumentException();
        }
        _Step = value;
        // Cached so that index lookups multiply instead of divide. It must always be updated
        // together with _Step.
        _InvStep = 1d / value;
      }
    }

    private double _InvStep = 1d;

    /// <summary>
    /// Величина, обратная величине шага дискретизации.
    /// </summary>
    public double InvStep { get => _InvStep; }

    /// <summary>
    /// Координата последнего значения в последовательности.
    /// </summary>
    public double End {
      // For an empty array this gives Start - Step, which lies before Start.
      get => Start + Step * (_Data.Length - 1);
    }

    /// <summary>
    /// Интервал дискретизации.
    /// </summary>
    public IntervalD Interval {
      get => new IntervalD(Start, End);
    }

    public int Count {
      get => _Data.Length;
    }

    /// <summary>
    /// Дискретизованные значения.
    /// </summary>
    public float[] Data {
      get => _Data;
    }

    public string Name { get; set; }

    public string ValueUnits { get; set; }

    public string PositionUnits { get; set; }

    /// <summary>
    /// Создаёт пустую дискретизированную последовательность значений. 
    /// </summary>
    /// <param name="size">Размер последовательности</param>
    /// <param name="start">Координата, с которой должна начинаться дискретизация</param>
    /// <param name="step">Шаг дискретизации</param>
    /// <exception cref="ArgumentException">Неправильный шаг</exception>
    public SeriesF(int size, double start = 0d, double step = 1d)
        : this(new float[size], start, step) {
    }

    /// <summary>
    /// Создаёт дискретизированную последовательность значений на основе массива. 
    /// </summary>
    /// <param name="data">Заполняемые данными</param>
    /// <param name="start">Координата, с которой должна начинаться дискретизация</param>
    /// <param name="step">Шаг дискретизации</param>
    /// <exception cref="ArgumentException">Неправильный шаг</exception>
    public SeriesF(float[] data, double start = 0d, double step = 1d) {
      if (data == null) {
        throw new ArgumentNullException(nameof(data));
      }
      if (step == 0d) {
        throw new ArgumentException("Параметр step не должен быть равен 0");
      }
      if (double.IsNaN(step) || double.IsInfinity(step)) {
        throw new ArgumentException("Параметр step должен быть конечным");
      }
      if (double.IsNaN(start) || double.IsInfinity(start)) {
        throw new ArgumentException("Параметр start должен быть конечным");
      }
      // The array is stored, not copied. Outside writes to it show up in the series, and Data
      // exposes the same array.
      _Data = data;
      Start = start;
      Step = step;
    }

    /// <exception cref="IndexOutOfRangeException">Некорректный индекс</exception>
    public float this[int index] {
      get {
        return _Data[index];
      }
      set {
        _Data[index] = value;
      }
    }

    /// <summary>
    /// Возвращает ближайшее доступное дискретизованное значение.
    /// </summary>
    /// <exception cref="ArgumentOutOfRangeException">Координата слишком далека от дискретизации</exception>
    public float GetNearest(double x) {
      double indexD = (x - Start) * _InvStep;
      // Accepts coordinates up to half a step outside the grid on either side. Example: Start=0,
      // Step=1, 4 points gives an accepted range of -0.5..3.5.
      if (indexD < -0.5 || indexD > _Data.Length - 0.5) {
        throw new ArgumentOutOfRangeException(nameof(x), FormattableString.Invariant($"Координата ({x}) выходит за границы дискретизации ({Interval}) более чем на половину шага"));
      }
      // Math.Round rounds halves to even, and the boundary values can round to -1 or Length. The
      // catch below clamps those cases to the first or last point.
      var index = (int) Math.Round(indexD);
      try {
        return _Data[index];
      } catch (IndexOutOfRangeException) {
        if (index < 0) {
          return _Data[0];
        }
        if (index >= _Data.Length) {
          return _Data[_Data.Length - 1];
        }
        throw;
      }
    }

    /// <inheritdoc cref="GetNearest"/>
    /// <returns>Null, если координата слишком далека от дискретизации</returns>
    public float? TryGetNearest(double x) {
      double indexD = (x-Start) * _InvStep;
      if (indexD < -0.5 || indexD > _Data.Length - 0.5) {
        return null;
      }
      var index = (int) Math.Round(indexD);
      try {
        return _Data[index];
      } catch (IndexOutOfRangeException) {
        if (index < 0) {
          return _Data[0];
        }
        if (index >= _Data.Length) {
          return _Data[_Data.Length - 1];
        }
        // Any other index error here reports "no value" instead of rethrowing.
        return null;
      }
    }

    /// <summary>
    /// Возвращает значение серии, линейно интерполированное к указанной точке.
    /// </summary>
    /// <exception cref="ArgumentOutOfRangeException">Координата выходит за диапазон серии</exception>
    public float GetLinear(double x) {
      double indexD = (x - Start) * _InvStep;
      // EPS lets a coordinate that overshoots the last point by floating-point error still count
      // as inside. An empty series makes this bound negative, so every x is rejected.
      if (indexD < 0d || indexD > _Data.Length - 1 + EPS) {
        throw new ArgumentOutOfRangeException(nameof(x), FormattableString.Invariant($"Координата ({x}) выходит за границы дискретизации ({Interval})"));
      }
      var index = (int) Math.Floor(indexD);
      var relPos = indexD - index;
      // The last point, or a point within EPS past it, has no right neighbour, so its stored value
      // is returned unchanged.
      if (index == _Data.Length - 1) {
        return _Data[_Data.Length - 1];
      }
      var v1 = _Data[index];
      var v2 = _Data[index + 1];
      // Example: v1=2, v2=6, relPos=0.25 gives 3.
      return (float) (v1 + relPos * (v2 - v1));
    }

    /// <inheritdoc cref="GetLinear"/>
    /// <returns>null, если значение вне интервала дискретизации</returns>
    public float? TryGetLinear(double x) {
      double indexD = (x - Start) * _InvStep;
      if (indexD < 0d || indexD > _Data.Length - 1 + EPS) {
        return null;
      }
      var index = (int) Math.Floor(indexD);
      var relPos = indexD - index;
      if (index == _Data.Length - 1) {
        return _Data[_Data.Length - 1];
      }
      var v1 = _Data[index];
      var v2 = _Data[index + 1];
      return (float) (v1 + relPos * (v2 - v1));
    }

    /// <summary>
    /// Координата точки дискретизации, индекс которой указан.
    /// </summary>
    public double GetPosition(int index) {
      return Start + index * Step;
    }

    public int GetNearestIndex(double x) {
      // No range check is made. The result can be negative or at least Count, and the caller must
      // validate it.
      return (int) Math.Round((x - Start) * _InvStep);
    }

    /// <summary>
    /// Перечислить все элементы дискретизированной последовательности.
    /// </summary>
    public IEnumerator<float> GetEnumerator() {
      foreach (var item in _Data) {
        yield return item;
      }
    }

    /// <summary>
    /// Копирует часть данных из последовательности в выходной массив.
    /// </summary>
    /// <param name="array">Куда копируются данные</param>
    /// <param name="start">Отсчёт по индексам с этого значения</param>
    /// <param name="size">Кол-во копируемых значений</param>
    /// <exception cref="ArgumentException">Слишком маленький выходной массив</exception>
    public void CopySegmentTo(float[] array, int start, int size) {
      Array.Copy(_Data, start, array, 0, size);
    }

    /// <summary>
    /// Возвращает истину, если другая дискретная последовательность точками дискретизации
    /// совпадает с этой.
    /// </summary>
    /// <param name="other">Другая последовательность</param>
    /// <param name="relativeTolerance">Допустимая погрешность совпадения (может быть 0)</param>
    public bool IsCompatibleWith(SeriesF other, double relativeTolerance = 1e-6d) {
      // The tolerance scales with the mean step. Example: steps 1 and 1 with the default tolerance
      // give 1e-6 absolute. A relative tolerance of 0 never matches, because the comparison is
      // strict.
      var tolerance = (Step + other.Step) * 0.5 * relativeTolerance;
      return Count == other.Count
      && Math.Abs(Start - other.Start) < tolerance
      && Math.Abs(End - other.End) < tolerance;
    }

    /// <summary>
    /// Атомарная установка максимума: если значение в серии меньше переданного, то устанавливает его.
    /// Полученный максимум возвращается. Данный метод является потокобезопасным.
    /// </summary>
    /// <param name="index">Индекс</param>
    /// <param name="value">Новое потенциальное максимальное значение</param>
    /// <returns>Итоговое максимальное значение</returns>
    /// <exception cref="IndexOutOfRangeException">Некорректный индекс</exception>
    public float InterlockedSetMax(int index, float value) {
      // Lock-free compare-and-swap loop: re-read the slot, stop once the stored value already
      // wins, and retry only when another thread changed the slot between the read and the
      // exchange. If the stored value is NaN, the >= test is false, so NaN is replaced by any
      // value.
      float origValue;
      do {
        origValue = _Data[index];
        if (origValue >= value) {
          return origValue;
        }
      } while (Interlocked.CompareExchange(ref _Data[index], value, origValue) != origValue);
      return value;
    }

    /// <summary>
    /// Атомарная установка минимума: если значение в серии больше переданного, то устанавливает его.
    /// Полученный минимум возвращается. Данный метод является потокобезопасным.
    /// </summary>
    /// <param name="index">Индекс</param>
    /// <param name="value">Новое потенциальное минимальное значение</param>
    /// <returns>Итоговое минимальное значение</returns>
    /// <exception cref="IndexOutOfRangeException">Некорректный индекс</exception>
    public float InterlockedSetMin(int index, float value) {
      // Mirror of InterlockedSetMax. Stops as soon as the stored value is already less than or
      // equal to the argument. A NaN in the slot is always replaced.
      float origValue;
      do {
        origValue = _Data[index];
        if (origValue <= value) {
          return origValue;
        }
      } while (Interlocked.CompareExchange(ref _Data[index], value, origValue) != origValue);
      return value;
    }

    /// <summary>
    /// Атомарное прибавление к значению в серии указанного. Полученное значение возвращается.
    /// Данный метод является потокобезопасным.
    /// </summary>
    /// <param name="index">Индекс</param>
    /// <returns>Итоговое значение</returns>
    /// <exception cref="IndexOutOfRangeException">Некорректный индекс</exception>
    public float InterlockedAdd(int index, float value) {
      // The sum is recomputed from a fresh read on every retry, so concurrent additions are never
      // lost. The returned value is the one this call actually stored.
      float newValue,
            origValue;
      do {
        origValue = _Data[index];
        newValue = origValue + value;
      } while (!_SameValue(Interlocked.CompareExchange(ref _Data[index], newValue, origValue), origValue));
      return newValue;
    }

    /// <summary>
    /// Атомарное перемножение значения серии с указанным. Полученное значение возвращается.
    /// Данный метод является потокобезопасным.
    /// </summary>
    /// <param name="index">Индекс</param>
    /// <returns>Итоговое значение</returns>
    /// <exception cref="IndexOutOfRangeException">Некорректный индекс</exception>
    public float InterlockedMul(int index, float value) {
      float newValue,
            origValue;
      // Same retry pattern as InterlockedAdd. The product is rebuilt from the value read on this
      // attempt, never from a stale one.
      do {
        origValue = _Data[index];
        newValue = origValue * value;
      } while (!_SameValue(Interlocked.CompareExchange(ref _Data[index], newValue, origValue), origValue));
      return newValue;
    }

    private static bool _SameValue(float a, float b) {
      return a == b || (float.IsNaN(a) && float.IsNaN(b));
    }

    public override string ToString() {
      // Shows only the first sample, to keep the text short for long series.
      var res = String.IsNullOrEmpty(Name) ? "" : Name+"; ";
      if (String.IsNullOrWhiteSpace(PositionUnits)) {
        res += FormattableString.Invariant($"{Start}..{End}; Step={Step}; Count={Count}");
      } else {
        res += FormattableString.Invariant($"{Start}..{End} {PositionUnits}; Step={Step} {PositionUnits}; Count={Count}");
      }

      if (_Data.Length == 0) {
        res += ": []";
      } else if (String.IsNullOrWhiteSpace(ValueUnits)) {
        res += FormattableString.Invariant($": [{_Data[0]}, ...");
      } else {
        res += FormattableString.Invariant($": [{_Data[0]} {ValueUnits}, ...");
      }
      return res;
    }

#pragma warning disable RCS1079 // Throwing of new NotImplementedException.
    void ICollection<float>.Add(float item) {
      throw new NotSupportedException();
    }

    void ICollection<float>.Clear() {
      throw new NotSupportedException();
    }

    bool ICollection<float>.Contains(float item) {
      return _Data.Contains(item);
    }

    public void CopyTo(float[] array, int arrayIndex) {
      _Data.CopyTo(array, arrayIndex);
    }

    bool ICollection<float>.Remove(float item) {
      throw new NotSupportedException();
    }

    IEnumerator IEnumerable.GetEnumerator() {
      return _Data.GetEnumerator();
    }

    int IList<float>.IndexOf(float item) {
      return Array.IndexOf(_Data, item);
    }

    /// <summary>
    /// The length is fixed by the array, so operations that change the size are rejected, while
    /// writes by index are still allowed.
    /// </summary>
    void IList<float>.Insert(int index, float item) {
      throw new NotSupportedException();
    }

    void IList<float>.RemoveAt(int index) {
      throw new NotSupportedException();
    }

    bool ICollection<float>.IsReadOnly => false;

    private const double EPS = 0.000001;
#pragma warning restore RCS1079 // Throwing of new NotImplementedException.

    public SeriesF Clone()
    {
      // MemberwiseClone shares the array, so the array is cloned separately to make the copy's
      // samples independent. The strings are shared.
      var res = (SeriesF)MemberwiseClone();
      res._Data = (float[])_Data.Clone();
      return res;
    }

    object ICloneable.Clone() { return Clone(); }
  }
}
