/*
 * List<T> that raises OnAddEvent for items passed to its own Add and AddRange. Both are hidden
 * with new rather than overridden, so calls through a List<T> or IList<T> reference, Insert and
 * similar members raise nothing. Add raises before the item is stored, while AddRange raises after
 * all items are stored.
 */
using System;
using System.Collections.Generic;

namespace Zalrirel
{
    [Serializable]
    public class ListWithEvents<T> : List<T>
    {
        public class ListAddEventArgs : EventArgs
        {
            public T Item { get; set; }
            public ListAddEventArgs(T item)
            {
                Item = item;
            }
        }

        private EventHandler<ListAddEventArgs> onAdd;

        public event EventHandler<ListAddEventArgs> OnAddEvent
        {
            add { onAdd += value; }
            remove { onAdd -= value; }
        }

        public ListWithEvents()
        {
        }

        /// <summary>
        /// Goes through Add for each item, but no outside handler can be attached yet, so only an
        /// OnAdd override in a subclass would see these items.
        /// </summary>
        public ListWithEvents(IEnumerable<T> collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }
            foreach (T item in collection)
            {
                Add(item);
            }
        }

        protected virtual void OnAdd(T item)
        {
            if (onAdd != null)
                onAdd(this, new ListAddEventArgs(item));
        }

        public new void Add(T item)
        {
            OnAdd(item);
            base.Add(item);
        }

        public new void AddRange(IEnumerable<T> collection)
        {
            // The collection is enumerated twice: once here and again to raise one event per item.
            base.AddRange(collection);

            foreach (var item in collection)
            {
                OnAdd(item);
            }
        }

    }//endclass

    public static class ListWithEventsExtensions
    {
        public static ListWithEvents<T> ToListWithEvents<T>(this IEnumerable<T> source)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            return new ListWithEvents<T>(source);
        }
    }
}
