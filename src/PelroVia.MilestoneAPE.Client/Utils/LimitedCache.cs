/*
 * Bounded cache: a dictionary holds the values and a linked list holds the keys in insertion
 * order, both guarded by the lock on m_Values. A store past capacity drops the key at the head of
 * the list. A missed read asks RequestObjectEvent and, when the answer is not null, keeps it
 * through the setter.
 */
using System;
using System.Collections.Generic;

namespace PelroVia.MilestoneAPE.Client.Utils
{
    /// <summary>
    /// Keeps at most capacity values, dropping the oldest first; a value not held is asked for by RequestObjectEvent.
    /// </summary>
    public class LimitedCache<TKey, TValue> where TValue : class
    {
        /// <summary>
        /// Capacity is not checked. With 0 or less, each stored value is evicted at once, so every
        /// read falls through to the handler.
        /// </summary>
        private readonly int m_Capacity;
        private readonly Dictionary<TKey, TValue> m_Values = new Dictionary<TKey, TValue>();
        /// <summary>
        /// Reads never move a key in this list, so eviction drops the oldest stored key, not the
        /// least recently read one.
        /// </summary>
        private readonly LinkedList<TKey> m_Order = new LinkedList<TKey>();

        public LimitedCache(int capacity)
        {
            m_Capacity = capacity;
        }

        public event Func<object, TKey, TValue> RequestObjectEvent;

        public TValue this[TKey key]
        {
            get
            {
                lock (m_Values)
                {
                    TValue value;
                    if (m_Values.TryGetValue(key, out value))
                    {
                        return value;
                    }
                }

                // The handler is called outside the lock, so two threads missing the same key may
                // both call it, and the later store wins.
                TValue requested = RequestObjectEvent?.Invoke(this, key);
                if (requested != null)
                {
                    this[key] = requested;
                }

                return requested;
            }
            set
            {
                lock (m_Values)
                {
                    // Removing the key first lets a store replace it and move it to the back, and
                    // lets null simply delete it. For example, with capacity 2, storing a, b and
                    // then c evicts a.
                    if (m_Values.Remove(key))
                    {
                        m_Order.Remove(key);
                    }

                    if (value == null)
                    {
                        return;
                    }

                    m_Values.Add(key, value);
                    m_Order.AddLast(key);
                    if (m_Order.Count > m_Capacity)
                    {
                        m_Values.Remove(m_Order.First.Value);
                        m_Order.RemoveFirst();
                    }
                }
            }
        }
    }
}
