namespace Calranix.Pool
{
    /// <summary>
    /// An interface that all poolable objects must implement.
    /// </summary>
    public interface IPoolable
    {
        /// <summary>
        /// Whether or not this object is in a pool.
        /// </summary>
        /// <returns>True or false.</returns>
        bool InPool { get; set; }

        /// <summary>
        /// Whether or not this object was created by a pool.
        /// </summary>
        /// <returns>True or false.</returns>
        bool BelongsToPool { get; set; }
    }
}
