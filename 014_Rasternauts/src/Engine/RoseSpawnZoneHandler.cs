/*
 * Holds a list of spawn zones and forwards per-frame updates and resets to each zone in list
 * order. Load replaces the whole list with zones read from a stream: an int count, then that many
 * zones.
 */
using System.Collections.Generic;

using Calranix.BMaxStream;

namespace Rasternauts.Engine
{
    class RoseSpawnZoneHandler
    {
        private List<RoseSpawnZone> _Zones;

        internal RoseSpawnZoneHandler()
        {
            _Zones = new List<RoseSpawnZone>();
        }

        internal void AddZone(RoseSpawnZone zone)
        {
            _Zones.Add(zone);
        }

        internal void Update(int time, RoseEngine engine)
        {
            for (int i = 0; i < _Zones.Count; i++)
            {
                _Zones[i].Update(time, engine);
            }
        }

        internal void Reset()
        {
            for (int i = 0; i < _Zones.Count; i++)
            {
                _Zones[i].Reset();
            }
        }

        internal void Load(BMaxStream stream)
        {
            // Clearing first means that loading twice keeps no zones from the earlier load.
            _Zones.Clear();
            int zones = stream.ReadInt();
            for (int z = 0; z < zones; z++)
            {
                AddZone(RoseSpawnZone.Load(stream));
            }
        }
    }
}
