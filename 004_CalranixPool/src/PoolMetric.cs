namespace Calranix.Pool
{
    /// <summary>
    /// Metrics for a given pool.
    /// </summary>
    public struct PoolMetric
    {
        /// <summary>
        /// Total number of objects created by the pool.
        /// </summary>
        public int Created;

        /// <summary>
        /// Number of objects available in the pool.
        /// </summary>
        public int Available;

        /// <summary>
        /// Number of objects in use.
        /// </summary>
        public int Active
        {
            // Created counts every object the pool made, so a snapshot of 10 created and 3
            // available reports 7 in use.
            get { return Created - Available; }
        }

        /// <summary>
        /// Both values are copied at the moment of the call and do not follow later changes to the
        /// pool.
        /// </summary>
        public PoolMetric(int created, int available)
        {
            Created = created;
            Available = available;
        }
    }
}
