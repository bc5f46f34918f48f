/*
 * Hands out reusable objects from a stack of free instances and takes them back. The pool grows by
 * growSize when it runs dry, or by 1 if growSize is 0 or less. Allocate and Release never call
 * Reset, and Release pushes whatever it is given, so an item released twice is handed out twice.
 */
using System.Collections.Generic;

namespace MeldaVik.Core
{
    public class ObjectPool<T> where T : IReusable, new()
    {
        private readonly Stack<T> _free = new Stack<T>();
        private readonly int _growSize;

        public ObjectPool(int initialSize, int growSize)
        {
            _growSize = growSize;
            Grow(initialSize);
        }

        public T Allocate()
        {
            if (_free.Count == 0)
            {
                Grow(_growSize > 0 ? _growSize : 1);
            }
            return _free.Pop();
        }

        public void Release(T item)
        {
            _free.Push(item);
        }

        private void Grow(int count)
        {
            for (int i = 0; i < count; i++)
            {
                _free.Push(new T());
            }
        }
    }
}
