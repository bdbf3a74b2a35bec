/*
 * Keeps the scripts that are currently running and advances each one once per Update. Scripts that
 * finish or are cancelled are reset and then dropped, so they can be added again later.
 */
using System.Collections.Generic;

namespace Rasternauts.Engine
{
    internal class RoseScriptManager
    {
        private List<RoseScript> _Scripts = new List<RoseScript>();

        internal int Scripts
        {
            get { return _Scripts.Count; }
        }

        public RoseScriptManager()
        {
        }

        internal void Add(RoseScript script)
        {
            // Null is ignored. An added script has Cancelled cleared so that an earlier cancel
            // does not drop it on the next Update.
            if (script != null)
            {
                _Scripts.Add(script);
                script.Cancelled = false;
            }
        }

        internal void Clear()
        {
            foreach (var script in _Scripts)
            {
                script.Cancel();
            }

            _Scripts.Clear();
        }

        internal void Update(int time, RoseEngine engine)
        {
            int index = 0;
            while (index < Scripts)
            {
                _Scripts[index].Execute(time, engine);
                // The count is checked again because the list can shrink during Execute. On
                // removal the index stays put, since the next script shifts into this slot.
                if (index < Scripts)
                {
                    if (_Scripts[index].Finished || _Scripts[index].Cancelled)
                    {
                        _Scripts[index].Reset();
                        _Scripts.RemoveAt(index);
                    }
                    else
                    {
                        ++index;
                    }
                }
            }
        }
    }
}
