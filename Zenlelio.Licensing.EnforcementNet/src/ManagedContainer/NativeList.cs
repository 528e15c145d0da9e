/*
 * Read-only list over elements whose data lives in native memory. An item is created on its first
 * index access, then filled by copying a native struct through one shared ObjectBuffer. Subclasses
 * supply CreateElementAt and RequestElementData, which writes an element's struct into that
 * buffer. UpdateElement and UpdateList hold a lock so the shared buffer serves one update at a
 * time. UpdateList refreshes every element, creating any that haven't been read yet, and Count is
 * fixed at construction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.Licensing.EnforcementNet.ManagedContainer
{
    internal abstract class NativeList<TClass, TNative, TInterface>
        : IReadOnlyList<TInterface>
          where TClass : class, TInterface, IUpdateableNativeElement<TNative> where TInterface : class
    {
        /// <summary>
        /// Guards the shared native buffer. Monitor locks are reentrant, so UpdateList can hold it
        /// while the indexer's nested UpdateElement takes it again.
        /// </summary>
        private readonly object _Lock = new object();
        private readonly TClass[] _Elements;
        private readonly ObjectBuffer<TNative, TClass> _NativeBuffer;


        protected NativeList(int count)
        {
            Count = count;
            _Elements = new TClass[count];
            _NativeBuffer = new ObjectBuffer<TNative, TClass>(RequestElementData);
        }


        public int Count { get; }


        /// <summary>
        /// An index outside 0..Count-1 throws IndexOutOfRangeException from the array. A freshly
        /// created element is filled before it is stored and returned.
        /// </summary>
        public TInterface this[int index]
        {
            get
            {
                if (_Elements[index] == null)
                {
                    var element = CreateElementAt(index);
                    UpdateElement(element);

                    _Elements[index] = element;
                }

                return _Elements[index] ?? throw new NullReferenceException("Element not found");
            }
        }


        public IEnumerator<TInterface> GetEnumerator()
        {
            return new Enumerator(this);
        }


        /// <summary>
        /// Must write the native struct for the given element into the buffer, which is sized for
        /// TNative.
        /// </summary>
        protected abstract void RequestElementData(TClass context, IntPtr buffer);


        protected abstract TClass CreateElementAt(int index);


        protected void UpdateElement(TClass element)
        {
            lock (_Lock)
            {
                // PtrToStructure copies the struct, so each element receives a snapshot that later
                // buffer writes don't change.
                var elementStruct = _NativeBuffer.RequestData(element);

                element.Update(elementStruct);
            }
        }


        protected void UpdateList()
        {
            lock (_Lock)
            {
                // Enumerates through the indexer, so an element not yet created is made and filled
                // there and then filled a second time by this loop.
                foreach (var element in this.Cast<TClass>())
                {
                    UpdateElement(element);
                }
            }
        }


        IEnumerator IEnumerable.GetEnumerator()
        {
            return new Enumerator(this);
        }


        /// <summary>
        /// Reads through the list's indexer, so iterating creates and fills every element in index
        /// order.
        /// </summary>
        public sealed class Enumerator : IEnumerator<TInterface>
        {
            private readonly NativeList<TClass, TNative, TInterface> _NativeList;
            private int _CurrentIndex = -1;
            private TInterface? _Current;


            public Enumerator(NativeList<TClass, TNative, TInterface> parent)
            {
                _NativeList = parent;
            }


            /// <summary>
            /// Disposal only resets the position; the enumerator can be reused afterwards.
            /// </summary>
            public void Dispose()
            {
                Reset();
            }


            public TInterface Current
            {
                get
                {
                    // Current before the first MoveNext throws.
                    if (_CurrentIndex == -1)
                    {
                        throw new InvalidOperationException("Enumeration not started.");
                    }

                    // Current after the end throws.
                    if (_CurrentIndex >= _NativeList.Count)
                    {
                        throw new InvalidOperationException("Enumeration finished.");
                    }

                    if (_Current == null)
                    {
                        throw new InvalidOperationException("Collection modified.");
                    }

                    return _Current;
                }
            }


            object IEnumerator.Current => Current;


            public bool MoveNext()
            {
                // With Count 3, MoveNext yields indices 0, 1 and 2 and then returns false, leaving
                // the index at 2.
                bool result = _CurrentIndex + 1 < _NativeList.Count;
                if (result)
                {
                    _CurrentIndex++;
                    _Current = _NativeList[_CurrentIndex];
                }

                return result;
            }


            public void Reset()
            {
                _CurrentIndex = -1;
                _Current = null;
            }
        }
    }
}
