/*
 * Keeps an ordered list of ThematicLayer objects together with a boolean mask that has one flag
 * per PlacerColor, stored at offset PlacerColor minus MinColorValue, so the mask shows which
 * colours at least one listed layer uses. Add and Insert set a colour's flag before storing the
 * layer, while Remove, RemoveAt and DeleteColor clear it only when no remaining layer shares that
 * colour. Clear resets both the list and the mask. Most changes raise the isChanged flag, which
 * AcceptChanges resets. Serialization stores only the layers, and RecalcPlacerElements rebuilds
 * the whole mask from the current list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Cylevo.InterMap.Resources;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Implements the non-generic IList over an inner List&lt;ThematicLayer&gt;; through
    /// ISerializable, the layers alone form the serialized state, not the mask or the change flag.
    /// </summary>
    [Serializable]
    public sealed class PlacerElements : ISerializable, IList
    {
        #region Fields

        /// <summary>
        /// Valid mask offsets run from 0 to MaxNumberOfColors - 1. Because DefaultMaskSize is the
        /// same size, any allocated mask already covers every valid offset, so the calls made here
        /// allocate the array only once.
        /// </summary>
        private const int DefaultMaskSize = 0x10000; // 65536
        private const int MaxNumberOfColors = 0x10000; // 65536
        /// <summary>
        /// Subtracted from PlacerColor to get the mask offset: a colour equal to MinColorValue + 5
        /// maps to flag 5, and a colour below MinColorValue gives a negative offset and is
        /// rejected.
        /// </summary>
        private const int MinColorValue = -16777216;

        /// <summary>
        /// Equals MaxNumberOfColors - 1, the largest valid mask offset.
        /// </summary>
        internal const int ColorBitsMask = 0xFFFF;

        private List<ThematicLayer> placerElements;
        /// <summary>
        /// Stays null until first needed; it is allocated through Add, Insert, RecalcPlacerElements
        /// or the MaskArray getter.
        /// </summary>
        private bool[] colorsMask;

        private bool isChanged;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Chains to the public constructor so the list exists and isChanged is true, then reads
        /// every entry back as a layer in enumeration order; the mask is left unallocated here.
        /// </summary>
        private PlacerElements(SerializationInfo information, StreamingContext context)
            : this()
        {
            var enumerator = information.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var entry = enumerator.Current;
                placerElements.Add((ThematicLayer)entry.Value);
            }
        }


        public PlacerElements()
        {
            placerElements = new List<ThematicLayer>();
            OnChanged();
        }

        #endregion Constructors

        #region Methods

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            var entryIndex = 0;
            foreach (var layer in placerElements)
            {
                // Each layer is stored under its position in the list as the entry name. SerializationInfo
                // rejects a name that is already present, so these names must differ.
                info.AddValue((entryIndex++).ToString(), layer);
            }
        }


        /// <summary>
        /// Only resets the flag; the list and the mask are untouched.
        /// </summary>
        public void AcceptChanges()
        {
            isChanged = false;
        }

        public void Clear()
        {
            // The existing mask array is zeroed and kept rather than dropped, so an array obtained
            // earlier from MaskArray also shows the cleared flags.
            if (colorsMask != null)
                Array.Clear(colorsMask, 0, colorsMask.Length);
            placerElements.Clear();
            OnChanged();
        }

        /// <summary>
        /// Returns the inner list's enumerator, so changing the collection during enumeration makes
        /// that enumerator throw InvalidOperationException.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return placerElements.GetEnumerator();
        }

        public void DeleteColor(ThematicLayer thematicLayer)
        {
            placerElements.Remove(thematicLayer);

            var colorValue = thematicLayer.PlacerColor;

            // An offset outside 0..65535 throws ArgumentOutOfRangeException, with the layer
            // formatted into the message.
            if (colorValue - MinColorValue < 0 || colorValue - MinColorValue >= MaxNumberOfColors)
            {
                var message = string.Format(Exceptions.Str_PlacerElements_WrongColorIndex, thematicLayer);
                throw new ArgumentOutOfRangeException(message);
            }

            // проверить, не встречается ли где еще такой цвет - если да, оставляем позицию в маске включенной
            foreach (var layer in placerElements)
                if (layer.PlacerColor == colorValue)
                    return;

            var maskOffset = colorValue - MinColorValue;
            // With a mask that was never allocated there is nothing to clear.
            if (colorsMask != null && maskOffset < colorsMask.Length)
                colorsMask[maskOffset] = false;

            OnChanged();
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// Same test as Count == 0.
        /// </summary>
        public bool isEmpty => placerElements.Count == 0;

        #endregion Properties

        #region Internal methods

        /// <summary>
        /// Пересчитывает маску цветов, используя список объектов
        /// </summary>
        internal void RecalcPlacerElements()
        {
            // Clears in place; any allocation happens further down.
            if (colorsMask != null)
            {
                for (var i = 0; i < colorsMask.Length; i++)
                    colorsMask[i] = false;
            }

            // определяем размер маски
            var capacity = 0;
            // The first pass validates every colour before any flag is set and tracks the highest
            // offset, so a bad colour throws with the mask cleared but not refilled.
            foreach (var layer in placerElements)
            {
                var colorValue = layer.PlacerColor;

                if (colorValue - MinColorValue < 0 || colorValue - MinColorValue >= MaxNumberOfColors)
                {
                    var message = string.Format(Exceptions.Str_PlacerElements_WrongColorIndex, layer);
                    throw new ArgumentOutOfRangeException(message);
                }

                var bit = colorValue - MinColorValue;
                if (bit > capacity)
                    capacity = bit;
            }

            // Requests the highest offset + 1 slots: offsets 3 and 10 give capacity 10 and a
            // request for 11, which still yields a 65536-flag array because of DefaultMaskSize; an
            // empty list requests 1.
            _EnsureColorMaskCapacity(capacity + 1);

            // помечаем соответствующие элементы
            foreach (var layer in placerElements)
            {
                // Duplicate colours just set the same flag again; this method does not touch
                // isChanged.
                var maskOffset = layer.PlacerColor - MinColorValue;
                colorsMask[maskOffset] = true;
            }
        }

        /// <summary>
        /// Отмечает флагом изменённости
        /// </summary>
        internal void OnChanged()
        {
            isChanged = true;
        }

        #endregion Internal methods

        #region Private methods

        /// <summary>
        /// When the mask is missing or shorter than minCapacity, allocates a new zeroed array of at
        /// least DefaultMaskSize; existing flags are dropped, not copied.
        /// </summary>
        private void _EnsureColorMaskCapacity(int minCapacity)
        {
            if (colorsMask != null && colorsMask.Length >= minCapacity)
                return;

            colorsMask = new bool[System.Math.Max(DefaultMaskSize, minCapacity)];
        }

        #endregion Private methods

        #region Indexers

        /// <summary>
        /// Typed read-only indexer; an out-of-range index throws from List&lt;T&gt;.
        /// </summary>
        public ThematicLayer this[int index] => placerElements[index];

        #endregion Indexers

        #region Properties

        public bool IsChanged => isChanged;

        public int Count => placerElements.Count;

        /// <summary>
        /// Returns the internal array itself, not a copy, so a caller's writes change the mask
        /// directly. A mask that was never allocated is created at full size on first read.
        /// </summary>
        public bool[] MaskArray
        {
            get
            {
                if (colorsMask == null)
                    _EnsureColorMaskCapacity(MaxNumberOfColors);
                return colorsMask;
            }
        }

        /// <summary>
        /// Built with unchecked because the literal exceeds int.MaxValue.
        /// </summary>
        public static Color ClearColor => Color.FromArgb(unchecked((int)0xFF00FFFF));

        #endregion Properties

        #region Private methods

        /// <summary>
        /// Validates the colour, grows the mask if needed and sets the colour's flag. Add and
        /// Insert call this before touching the list, so a rejected colour leaves the list
        /// unchanged.
        /// </summary>
        private void _MaskThematicLayerAsNonintersecting(ThematicLayer thematicLayer)
        {
            var colorValue = thematicLayer.PlacerColor;

            if (colorValue < MinColorValue || colorValue - MinColorValue >= MaxNumberOfColors)
                throw new ArgumentOutOfRangeException("Цвет объекта в маске расстановщика аннотаций вышел за допустимые пределы");

            var bit = colorValue - MinColorValue;
            _EnsureColorMaskCapacity(bit + 1);
            colorsMask[bit] = true;

            OnChanged();
        }

        /// <summary>
        /// Clears the colour's flag without checking other layers; Remove and RemoveAt check for
        /// shared colours before calling it.
        /// </summary>
        private void _RemoveThematicLayerFromMask(ThematicLayer thematicLayer)
        {
            var colorValue = thematicLayer.PlacerColor;

            if (colorValue - MinColorValue < 0 || colorValue - MinColorValue >= MaxNumberOfColors)
            {
                var message = string.Format(Exceptions.Str_PlacerElements_WrongColorIndex, thematicLayer);
                throw new ArgumentOutOfRangeException(message);
            }

            var maskOffset = colorValue - MinColorValue;
            if (colorsMask != null && maskOffset < colorsMask.Length)
                colorsMask[maskOffset] = false;

            OnChanged();
        }

        #endregion Private methods
        #region IList Members

        /// <summary>
        /// Добавляет объект в список расстановщика аннотаций
        /// </summary>
        public int Add(object value)
        {
            var thematicLayer = value as ThematicLayer;

            // The new layer goes to the end, so its index is the count before adding.
            var result = placerElements.Count;
            _MaskThematicLayerAsNonintersecting(thematicLayer);

            placerElements.Add(thematicLayer);

            return result;
        }

        /// <summary>
        /// Проверяет, есть ли в аннотации указанный объект
        /// </summary>
        public bool Contains(object value)
        {
            var thematicLayer = value as ThematicLayer;
            // Non-layer values, including null, are reported as absent instead of throwing.
            if (thematicLayer == null)
                return false;

            return placerElements.Contains(thematicLayer);
        }

        /// <summary>
        /// Возвращает индекс указанного объекта
        /// </summary>
        public int IndexOf(object value)
        {
            var thematicLayer = value as ThematicLayer;
            if (thematicLayer == null)
                return -1;

            return placerElements.IndexOf(thematicLayer);
        }

        /// <summary>
        /// Вставляет объект в указанную позицию
        /// </summary>
        public void Insert(int index, object value)
        {
            // Uses a direct cast, so a value of another type throws InvalidCastException before
            // the mask or the list changes.
            var thematicLayer = (ThematicLayer)value;

            _MaskThematicLayerAsNonintersecting(thematicLayer);

            placerElements.Insert(index, thematicLayer);
        }

        /// <summary>
        /// Возвращает или задает элемент по указанному индексу
        /// </summary>
        object IList.this[int index]
        {
            get => placerElements[index];
            set => placerElements[index] = (ThematicLayer)value;
        }

        /// <summary>
        /// Возвращает или задает, указывает ли IList,
        /// имеет ли коллекция фиксированный размер.
        /// </summary>
        bool IList.IsFixedSize => false;

        /// <summary>
        /// Возвращает или задает, указывает ли IList,
        /// является ли коллекция, доступной только для чтения.
        /// </summary>
        bool IList.IsReadOnly => false;

        /// <summary>
        /// Удаляет указанный объект
        /// </summary>
        public void Remove(object value)
        {
            var thematicLayer = value as ThematicLayer;
            placerElements.Remove(thematicLayer);

            // As in DeleteColor, the mask flag stays set while another layer still uses the same
            // colour.
            if (thematicLayer != null && placerElements.Exists(l => l.PlacerColor == thematicLayer.PlacerColor))
                OnChanged();
            else
                _RemoveThematicLayerFromMask(value as ThematicLayer);
        }

        /// <summary>
        /// Удаляет объект по указанному индексу
        /// </summary>
        public void RemoveAt(int index)
        {
            // For a bad index the list indexer throws ArgumentOutOfRangeException before anything
            // changes. The layer is read first because its colour is still needed after removal.
            var thematicLayer = placerElements[index];
            placerElements.RemoveAt(index);

            // If the colour is shared, the flag stays set and only isChanged is raised.
            if (placerElements.Exists(l => l.PlacerColor == thematicLayer.PlacerColor))
                OnChanged();
            else
                _RemoveThematicLayerFromMask(thematicLayer);
        }

        #endregion IList Members

        #region ICollection Members

        /// <summary>
        /// Копирует коллекцию PlacerElements в одномерный массив
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            // Only a ThematicLayer[] is accepted; other array types fail the cast.
            placerElements.CopyTo((ThematicLayer[])array, index);
        }

        /// <summary>
        /// Возвращает или задает, указывает ли ICollection,
        /// является ли коллекция синхронизируемой.
        /// </summary>
        public bool IsSynchronized => false;

        /// <summary>
        /// Возвращает или задает, указывает ли объект, для которого производится
        /// синхронизация доступа, характерный для объекта ICollection.
        /// </summary>
        public object SyncRoot => placerElements;

        #endregion ICollection Members
    }
}
