using System.Collections.Generic;

namespace Calranix.Pool
{
    /// <summary>
    /// The non-generic class is an abstract base class. Generic classes wrapping Pool<T> are
    /// used to create instances of pools. The only reason for the non-generic base class is to
    /// keep track of collectible pools (see `CollectAll()`).
    /// 
    /// The constructor for `Pool<T>`:
    /// 
    /// `Pool(int capacity, bool maxLimit, bool createNow = true, bool collectible = true)`: `createNow`
    ///     will cause `capacity` pool entries to be created up-front. The pool can not contain more than
    ///     `capacity` entries (unless `maxLimit` is false), which is advised for known usages.
    /// 
    /// Once you have a pool object, most of the time you'll interact with it by calling `Get()` and `Return()`. It's
    /// important that you don't call `Return()` on objects that didn't come from the pool (no checks are performed).
    /// There is an additional method for resetting the pool to the original "new" state: `ReturnAll()`. You'll most
    /// likely need to use this when implementing a level reset.
    /// </summary>
    public abstract class Pool
    {
        /// <summary>
        /// Number of pools that have been marked as collectible.
        /// </summary>
        public int CollectiblePools
        {
            get
            {
                // The list is static and shared by every pool, so even a read of its count takes
                // the same lock the constructor and CollectAll use.
                System.Threading.Monitor.Enter(_Collectible);

                int count = _Collectible.Count;

                System.Threading.Monitor.Exit(_Collectible);

                return count;
            }
        }

        /// <summary>
        /// Abstract method required by implementing non-generic pools.
        /// Implementation of this method should make all objects from `_Objects`
        /// available and reset themselves.
        /// </summary>
        public abstract void ReturnAll();

        /// <summary>
        /// Constructor for non-generic class. Will also add the pool to
        /// an internal list of pools marked as collectible.
        /// </summary>
        internal Pool(bool collectible)
        {
            if (collectible)
            {
                // Registration happens in the base constructor, before the derived constructor
                // runs, so a pool whose constructor then throws on capacity stays in the list.
                System.Threading.Monitor.Enter(_Collectible);
                _Collectible.Add(this);
                System.Threading.Monitor.Exit(_Collectible);
            }
        }

        /// <summary>
        /// Make all objects in all collectible pools available and
        /// reset them.
        /// </summary>
        public static void CollectAll()
        {
            // The lock is held across every ReturnAll call, so a pool constructed during
            // collection waits until all pools are reset.
            System.Threading.Monitor.Enter(_Collectible);
            try
            {
                foreach (var p in _Collectible)
                {
                    p.ReturnAll();
                }
            }
            finally
            {
                // Exit is in a finally block, so an exception from any ReturnAll still releases
                // the lock.
                System.Threading.Monitor.Exit(_Collectible);
            }
        }

        /// <summary>
        /// Pools are never removed from this list, so every collectible pool stays referenced and
        /// reset by CollectAll for the life of the process.
        /// </summary>
        protected internal static List<Pool> _Collectible = new List<Pool>();
    }
}
