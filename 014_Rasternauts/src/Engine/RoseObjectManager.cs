namespace Rasternauts.Engine
{
    using System.Collections.Generic;

    // Manages many of the objects, projectiles and characters in aRe:Volution.
    internal class RoseObjectManager
    {
        /// <summary>
        /// Starting capacity of the object, token, NPC and projectile lists, which avoids regrowing
        /// them while a level fills up.
        /// </summary>
        private const int Capacity = 200; // Default capacity of many lists.
        internal RoseSpawnZoneHandler SpawnZoneHandler; // Handler of all spawn zones.

        private List<RoseTerrain> _Terrains = new List<RoseTerrain>(); // Manages the terrain.
        private List<RoseTilemap> _Tilemaps = new List<RoseTilemap>(); // Manages the backgrounds.
        private List<RoseObject> _Objects = new List<RoseObject>(Capacity); // Manages the Rose Objects that don't fit into any other category.
        private List<RoseObject> _Tokens = new List<RoseObject>(Capacity); // Manages the tokens.
        private List<RoseObject> _NPCs = new List<RoseObject>(Capacity); // Manages the NPCS.
        private List<RoseObject> _Projectiles = new List<RoseObject>(Capacity); // Manages the projectiles.
        private RoseFinalBoss _FinalBoss; // The final boss, if available.
        private RoseWorld _World; // World to add objects to.
        private bool _DestroyingEnemies; // Determines if or not enemies are being destroyed.

        // Provide access to the number of terrains owned.
        internal int Terrains
        {
            get { return _Terrains.Count; }
        }
        // Provide access to the number of tilemaps owned.
        internal int Tilemaps
        {
            get { return _Tilemaps.Count; }
        }
        // Provide access to the number of objects owned.
        internal int Objects
        {
            get { return _Objects.Count; }
        }
        // Provide access to the number of tokens owned.
        internal int Tokens
        {
            get { return _Tokens.Count; }
        }
        // Provide access to the number of npcs owned.
        internal int NPCs
        {
            get { return _NPCs.Count; }
        }
        // Provide access to the number of projectiles owned.
        internal int Projectiles
        {
            get { return _Projectiles.Count; }
        }
        // Provides access to world that this manager uses.
        internal RoseWorld World
        {
            get { return _World; }
        }

        // Constructor.
        internal RoseObjectManager(RoseWorld world)
        {
            _World = world;
        }

        // Clears all the objects
        internal void Clear()
        {
            _Terrains.Clear();
            _Tilemaps.Clear();
            ClearList(_Objects);
            ClearList(_Tokens);
            ClearList(_NPCs);
            ClearList(_Projectiles);
            // Terrains and tilemaps are not pooled, so their lists are cleared without returning
            // anything.
            _FinalBoss = null;
        }
        // Clears a list of RoseObjects.
        private void ClearList(List<RoseObject> list)
        {
            // Return all RoseObjects in each list as long as they don't belong to the engine.
            foreach (RoseObject obj in list)
                if (!obj.Loaded) obj.Return();
            // Loaded objects are left as they are; only pooled objects are handed back before the
            // list is emptied.
            list.Clear();
        }

        // Adds a terrain to the game, creating collisions to other terrains.
        internal void AddTerrain(RoseTerrain terrain)
        {
            _Terrains.Add(terrain);
            // Terrain builds its own collision into the world instead of being added as one
            // object.
            terrain.BuildWorld(_World);
        }
        // Adds a tilemap to the game.
        internal void AddTilemap(RoseTilemap tilemap)
        {
            _Tilemaps.Add(tilemap);
            _World.AddVisual(tilemap);
        }
        // Adds an object to the game.
        internal void AddObject(RoseObject obj)
        {
            if (obj != null)
            {
                _Objects.Add(obj);
                _World.AddObject(obj);
            }
        }
        // Adds a token to the game.
        internal void AddToken(RoseToken token)
        {
            if (token != null)
            {
                _Tokens.Add(token);
                _World.AddObject(token);
            }
        }
        // Adds an npc to the game.
        internal void AddNPC(RoseCharacter npc)
        {
            if (npc != null)
            {
                _NPCs.Add(npc);
                _World.AddObject(npc);
            }
        }
        // Adds a projectile to the game.
        internal void AddProjectile(RoseProjectile projectile)
        {
            if (projectile != null)
            {
                _Projectiles.Add(projectile);
                _World.AddObject(projectile);
            }
        }
        // Adds a final boss to the game. Null may be used to just clear it.
        internal void AddFinalBoss(RoseFinalBoss boss)
        {
            // Any earlier boss is only dropped from this field; this method does not remove it
            // from the world.
            _FinalBoss = boss;
            if (boss != null)
                boss.AddToWorld(_World);
        }

        // Sets the Final Boss's Battle state. 0 corressponds to invisible, 1 is dormant and 2 is the battle.
        internal void SetFinalBossState(RoseEngine engine, int state)
        {
            // The int is cast straight to BossState with no range check, so callers must pass 0, 1
            // or 2.
            if (_FinalBoss != null)
                _FinalBoss.SetState(engine, (RoseFinalBoss.BossState)state);
        }

        // Removes all active enemies from the battlefield with a bang.
        // Used when Shira dies or the level ends.
        internal void DestroyAllEnemies(RoseEngine engine)
        {
            // Only continue if the enemies are not already being destroyed.
            if (!_DestroyingEnemies)
            {
                // SetDefeated below can lead back here, since converting to tokens or shattering
                // may trigger a defeat path; the flag makes a nested call return at once.
                _DestroyingEnemies = true; // Prevents infinite loops.
                // Destroy all NPCs, but don't use RoseCharacter.Destroy() because we don't need the grey ball renderer crap (at least not yet).
                foreach (RoseObject obj in _NPCs)
                {
                    // Bipeds should destroy themselves when Shira dies.
                    if (!(obj is RoseBiped))
                    {
                        ((RoseCharacter)obj).SetDefeated(engine, CharacterDefeated.Shatter | CharacterDefeated.ConvertToToken);
                        // Removed from the world here and returned to the pool if not Loaded; it
                        // is dropped from the list below.
                        _World.RemoveObject(obj);
                        if (!obj.Loaded) obj.Return();
                    }
                }
                // Bipeds are skipped above and stay in _NPCs, so the manager keeps updating them
                // while they remain in the world.
                _NPCs.RemoveAll(npc => !(npc is RoseBiped));
                // Prevent projectiles from damaging anyone.
                for (int index = 0; index < _Projectiles.Count; index++)
                    ((RoseProjectile)_Projectiles[index]).DestroyNonPlayer(engine);
                _DestroyingEnemies = false; // Completed process.
            }
        }

        // Updates the game objects.
        internal void Update(int time, RoseEngine engine)
        {
            // ---Process---
            // (1) Many items get updated identically, including terrain, tokens, npcs and projectiles.
            // (2) Then we have to checkn the SpawnZoneHandler, which uses Shira's location.

            // Update attack timers.
            RoseVectornaut.UpdateAttackTimers(time);

            // Update terrain.
            foreach (RoseTerrain terrain in _Terrains)
                terrain.Update(time, engine);

            // Update objects (cull if inactive).
            UpdateList(_Objects, time, engine);
            // Update NPCs (cull if inactive).
            UpdateList(_NPCs, time, engine);
            // Update projectiles (cull if inactive).
            UpdateList(_Projectiles, time, engine);
            // Update tokens (cull if inactive).
            UpdateList(_Tokens, time, engine);

            // Update spawn zone handler.
            if (engine.InProgress)
                SpawnZoneHandler.Update(time, engine);

            // Update the final boss
            if (_FinalBoss != null)
                _FinalBoss.Update(time, engine);
        }
        // Updates a list of objects and culls them if required (doesn't return them to the pool though).
        internal void UpdateList(List<RoseObject> list, int time, RoseEngine engine)
        {
            // The index only advances when nothing is removed, because RemoveAt shifts the next
            // item into the current slot.
            for (int index = 0; index < list.Count; )
            {
                list[index].Update(time, engine);
                list[index].FinalUpdate(time, engine);
                if (!list[index].Active)
                {
                    // Removed from the world first, before it may be returned to the pool and
                    // reused.
                    _World.RemoveObject(list[index]);
                    // If it's not a RoseObject owned by the engine, return it to the pool.
                    if (!list[index].Loaded) list[index].Return();
                    // Loaded objects belong to the engine and are only dropped from the list, not
                    // pooled, so they can be reused on a reset.
                    list.RemoveAt(index);
                }
                else index++;
            }
        }

        // Updates the tilemaps current detail level.
        internal void UpdateTilemapDetail(BackgroundDetail detail)
        {
            // Hide or show tilemaps based on detail levels.
            foreach (RoseTilemap tilemap in _Tilemaps)
                tilemap.Hidden = (int)tilemap._RequiredDetail < (int)detail;
        }
    }
}
