using System;

namespace Cylevo.InterMap.Helpers
{
    /// <summary>
    /// Держатель объекта, знающий, владеет ли он объектом (и должен ли его освобождать).
    /// </summary>
    public class ObjectHolder<T> : IDisposable where T : class
    {
        /// <summary>
        /// Создаёт держатель; isOwner — освобождать ли объект.
        /// </summary>
        public ObjectHolder(T obj, bool isOwner)
        {
            Object = obj;
            IsOwner = isOwner;
        }

        /// <summary>
        /// Создаёт держатель объекта, полученного из исходного: объект освобождается, только если
        /// это не сам исходный объект.
        /// </summary>
        public ObjectHolder(T obj, T source)
            : this(obj, !ReferenceEquals(obj, source))
        {
        }

        /// <summary>Удерживаемый объект.</summary>
        public T Object { get; private set; }

        /// <summary>Освобождать ли объект.</summary>
        public bool IsOwner { get; private set; }

        /// <summary>
        /// Освобождает объект, если держатель им владеет.
        /// </summary>
        public void Dispose()
        {
            if (IsOwner)
                (Object as IDisposable)?.Dispose();
        }

        public static implicit operator T(ObjectHolder<T> holder)
        {
            return holder?.Object;
        }
    }

    /// <summary>
    /// Освобождение объектов держателей.
    /// </summary>
    public static class ObjectHolder
    {
        /// <summary>
        /// Освобождает объект держателя, если держатель им владеет. Допускает null.
        /// </summary>
        public static void SafeDispose<T>(ObjectHolder<T> holder) where T : class
        {
            if (holder != null)
                holder.Dispose();
        }
    }
}
