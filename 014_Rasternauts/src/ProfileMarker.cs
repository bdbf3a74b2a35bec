/*
 * Times a scoped block: the constructor starts the given profiler and Dispose stops it, fitting a
 * using statement.
 */
using System;

namespace Rasternauts
{
    internal struct ProfileMarker : IDisposable
    {
        private Profiler _Profiler;

        public ProfileMarker(Profiler profiler)
        {
            _Profiler = profiler;
            _Profiler.Start();
        }

        public void Dispose()
        {
            _Profiler.Stop();
        }
    }
}
