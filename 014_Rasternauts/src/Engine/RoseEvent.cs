/*
 * Carries a pooled event made of an id and two integer values, drawn from one static pool shared
 * by every instance and sized by PoolSize. Get fills a pooled instance before handing it out.
 * Callers give it back with Return once done, and GetPoolMetrics reports on that same pool.
 */
using Calranix.Pool;

namespace Rasternauts.Engine
{
    internal class RoseEvent : IPoolable
    {
        private const int PoolSize = 10;
        internal RoseEventId Id
        {
            get
            {
                return this._Id;
            }
        }

        internal int Var1
        {
            get
            {
                return this._Var1;
            }
        }

        internal int Var2
        {
            get
            {
                return this._Var2;
            }
        }

        private static Pool<RoseEvent> _Pool = new Pool<RoseEvent>(PoolSize, true, true, true);
        private RoseEventId _Id;
        private int _Var1;
        private int _Var2;
        public bool InPool { get; set; }
        public bool BelongsToPool { get; set; }

        public RoseEvent()
        {
            this._Id = RoseEventId.Fade;
            this._Var1 = 0;
            this._Var2 = 0;
        }

        public static RoseEvent Get(RoseEventId id, int var1, int var2)
        {
            // The pool may yield null; the fields are then left untouched and null is passed on to
            // the caller.
            RoseEvent ret = _Pool.Get();
            if (ret != null)
            {
                ret._Id = id;
                ret._Var1 = var1;
                ret._Var2 = var2;
            }
            return ret;
        }

        public void Return()
        {
            _Pool.Return(this);
        }

        public static PoolMetric GetPoolMetrics()
        {
            return _Pool.GetMetrics();
        }
    }
}
