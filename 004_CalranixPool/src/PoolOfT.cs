using System;
using System.Collections.Generic;

namespace Calranix.Pool
{
    /// <summary>
    /// Pool implementation. See documentation on `Pool` for usage overview.
    /// </summary>
    public class Pool<T> : Pool where T : IPoolable, new()
    {
        /// <summary>
        /// Number of objects available in the pool.
        /// </summary>
        public int Available { get { return _Available.Count; } }

        /// <summary>
        /// Total number of objects created by the pool.
        /// </summary>
        public int Created { get { return _Objects.Count; } }

        /// <summary>
        /// Create a pool creating objects by calling `T`'s original constructor.
        /// </summary>
        /// <param name="capacity">
        /// Number of entries for the pool. If `maxLimit` is true, this sets the maximum
        /// number of objects created by the pool.
        /// </param>
        /// <param name="maxLimit">
        /// If this is true then we can not create more than `capacity` number of objects and
        /// `Get()` returns the default value if the pool is depleted.
        /// </param>
        /// <param name="createNow">
        /// If true then `capacity` entries will be immediately created.
        /// </param>
        /// <param name="collectible">
        /// If true this pool will participate in a call to `CollectAll()` which
        /// resets the pool back to its initial state.
        /// </param>
        public Pool(int capacity, bool maxLimit, bool createNow = true, bool collectible = true) : base(collectible)
        {
            // A new pool rejects returns until the first successful Get, since nothing can be out
            // yet.
            _RejectReturns = true;

            if (capacity <= 0)
            {
                throw new ArgumentOutOfRangeException("Pool must contain at least one item");
            }

            _Available = new Stack<T>(capacity);
            _Objects = new List<T>(capacity);

            if (maxLimit)
            {
                // Left at zero when maxLimit is false, and zero is what Get treats as no limit.
                _MaxObjects = capacity;
            }

            if (createNow)
            {
                // With createNow false the stacks only get their initial size and objects are made
                // lazily by Get.
                for (var ii = 0; ii < capacity; ++ii)
                {
                    var o = Create();
                    _Available.Push(o);
                }
            }
        }

        /// <summary>
        /// Get an object from the pool. May be `null` if the pool is empty.
        /// </summary>
        public T Get()
        {
            T o = default(T);

            if (Available > 0)
            {
                o = _Available.Pop();

                // Any successful Get re-enables returns that ReturnAll switched off.
                _RejectReturns = false;
            }

            else if (_MaxObjects == 0 || Created < _MaxObjects)
            {
                o = Create();

                _RejectReturns = false;
            }

            if (o != null)
            {
                o.InPool = false;
            }

            return o;
        }

        /// <summary>
        /// Return an object to the available pool.
        /// Will do nothing if the object was not created by a pool.
        /// </summary>
        public void Return(T obj)
        {
            if (obj == null) return;
            // Ignoring objects already marked in the pool stops a double Return from pushing the
            // same object twice.
            if (obj.InPool) return;
            // Objects handed out before ReturnAll are already back on the stack, so their late
            // returns are dropped until the next Get.
            if (_RejectReturns) return;
            // Objects made with new T() outside the pool keep the flag false and are ignored;
            // objects from another pool of the same type are not told apart.
            if (!obj.BelongsToPool) return;

            _Available.Push(obj);
            obj.InPool = true;
        }

        #region Pool implementation

        /// <summary>
        /// Implementation of `ReturnAll` in our abstract base class.
        /// </summary>
        public override void ReturnAll()
        {
            // Clearing first and pushing every created object rebuilds the stack so each object
            // appears exactly once.
            _Available.Clear();

            foreach (var o in _Objects)
            {
                _Available.Push(o);
                o.InPool = true;
            }

            _RejectReturns = true;
        }

        #endregion

        #region Private

        /// <summary>
        /// Create a new object and add it to the internal list of objects.
        /// </summary>
        private T Create()
        {
            var o = new T();

            // Every object is recorded here, so ReturnAll can reclaim it even if it is never
            // returned.
            _Objects.Add(o);

            o.InPool = true;
            o.BelongsToPool = true;

            return o;
        }

        private int _MaxObjects;
        private bool _RejectReturns;
        private Stack<T> _Available;
        private List<T> _Objects;

        #endregion

        #region Metrics

        public PoolMetric GetMetrics()
        {
            return new PoolMetric(_Objects.Count, _Available.Count);
        }

        #endregion
    }
}
