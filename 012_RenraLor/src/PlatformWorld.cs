/*
 * Keeps objects, terrain and a spatial grid, and advances them in fixed passes each step: focus
 * test and physics, then object and boundary collisions, then corrections, then PostUpdate.
 * Collision and boundary events are queued during a step and stay readable until the next Update
 * or ClearEvents returns them to their pools. Steps normally run on a background thread: the
 * caller sets UpdateSeconds, signals ThreadStart and waits on ThreadFinish. Force pulses and
 * gravitational forces last for one step only.
 */
using System.Collections.Generic;
using Calranix.Log;
using AllaLin;
using Calranix.Pool;
using Microsoft.Xna.Framework;

namespace RenraLor {
    public class PlatformWorld {
        private const float MaxUpdateTime = 0.1f; // 0.1 second equal to 10 slowest frames per second
        private const int DefaultLargeCellSize = 10;
        private const int DefaultSmallCellSize = 2;
        private const int FocusObjectCapacity = 50;
        private const int GravitationForceCapacity = 8;
        private const int ForcePulseCapacity = 5;
        
        private static Logger _Logger = new Logger("PlatformWorld");

        /// <summary>
        /// The Bound setter overwrites both fields and rebuilds the grid; the TempLockBound setter
        /// changes only the second and leaves the grid alone.
        /// </summary>
        private Bound _Bound;
        private Bound _TempLockBound;

        public float MinSpeed = 0.15f;
        public Vector2 Gravity = new Vector2(0.0f, -9.81f);

        private List<PlatformObject> _Objects = new List<PlatformObject>(1000);
        internal List<PlatformObject> Objects { get { return _Objects; } }

        private List<Terrain> _Terrain = new List<Terrain>();
        internal List<Terrain> Terrains { get { return _Terrain; } }

        private Queue<BoundaryEvent> _BoundaryEvents = new Queue<BoundaryEvent>();

        private Queue<CollisionEvent> _CollisionEvents = new Queue<CollisionEvent>();

        /// <summary>
        /// Maximum distances from FocusPosition on each axis; at the default 0 only objects exactly
        /// at the focus point, or marked AlwaysInFocus, are in focus.
        /// </summary>
        public float FocusWidth = 0f;
        public float FocusHeight = 0f;
        public Vector2 FocusPosition = Vector2.Zero;
        /// <summary>
        /// Rebuilt each Update; the collision, correction and PostUpdate passes walk only this
        /// list.
        /// </summary>
        private List<PlatformObject> _FocusObjects = new List<PlatformObject>(FocusObjectCapacity);
        /// <summary>
        /// Both force lists are emptied at the end of Update, so forces must be added before the
        /// step they should affect.
        /// </summary>
        internal List<ExternalForce> GravitationForces = new List<ExternalForce>(GravitationForceCapacity);
        internal List<ExternalForce> ForcePulses = new List<ExternalForce>(ForcePulseCapacity);

        internal Grid Grid;

        /// <summary>
        /// The worker thread loops in RunThread; ThreadStart releases one step and ThreadFinish
        /// reports that it is done.
        /// </summary>
        public System.Threading.Thread Thread;
        public System.Threading.AutoResetEvent ThreadStart;
        public System.Threading.AutoResetEvent ThreadFinish;

        /// <summary>
        /// Step length read by the worker thread; set it before signalling ThreadStart.
        /// </summary>
        public float UpdateSeconds = 0f;

        public int ObjectCount { get { return _Objects.Count; } }
        public int TerrainCount { get { return _Terrain.Count; } }
        public int CollisionEvents { get { return _CollisionEvents.Count; } }
        public int BoundaryEvents { get { return _BoundaryEvents.Count; } }

        public Bound Bound {
            get { return _Bound; }
            set {
                _Bound = _TempLockBound = value;
                RebuildGrid();
            }
        }

        public Bound TempLockBound {
            get { return _TempLockBound; }
            set {
                _TempLockBound = value;
            }
        }

        public int FocusObjects { get { return _FocusObjects.Count; } }

        // Create universe with maximum size
        public PlatformWorld(float x, float y, float width, float height, int largeCell = DefaultLargeCellSize, int smallCell = DefaultSmallCellSize) {
            // The worker thread starts at once but blocks until ThreadStart is signalled.
            _Bound = new Bound(x, y, width, height);
            Grid = new Grid(largeCell, smallCell, _Bound);
            ThreadStart = new System.Threading.AutoResetEvent(false);
            ThreadFinish = new System.Threading.AutoResetEvent(false);
            StartOnNewThread();
        }

        public PlatformWorld(int largeCell = DefaultLargeCellSize, int smallCell = DefaultSmallCellSize)
            : this(0f, 0f, 0f, 0f, largeCell, smallCell) {
        }

        // Clear everything
        public void Clear() {
            // Pooled events are returned through ClearEvents rather than simply dropped.
            ClearObjects();
            ClearTerrain();
            ClearEvents();
            ForcePulses.Clear();
        }

        // Add object to world
        public void AddObject(PlatformObject obj) {
            if (obj != null) {
                _Objects.Add(obj);
                if (obj.UseGrid) Grid.Add(obj);
            }
        }

        // Remove object from world
        public void RemoveObject(PlatformObject obj) {
            _Objects.Remove(obj);
            Grid.Remove(obj);
        }

        // Clear objects
        public void ClearObjects() {
            _Objects.Clear();
            Grid.Clear();
        }

        public List<PlatformObject> GetNearbyObjects(Vector2 position, int layer, float distance) {
            // The distance becomes a square extent on both axes; only objects added with UseGrid
            // can be found.
            return Grid.GetNearObjects(position, layer, new Vector2(distance));
        }

        // Add terrain to world
        public void AddTerrain(Terrain terrain) {
            _Terrain.Add(terrain);
        }

        // Remove terrain from world
        public void RemoveTerrain(Terrain terrain) {
            _Terrain.Remove(terrain);
        }

        // Clear terrain
        public void ClearTerrain() {
            _Terrain.Clear();
        }

        // Update world one step
        public void Update(float seconds) {
            // A stall of 0.25 s advances physics by only 0.1 s.
            if (seconds > MaxUpdateTime) seconds = MaxUpdateTime;

            // Events from the previous step are returned to their pools here, so they must be
            // drained before the next step.
            ClearEvents();

            _FocusObjects.Clear();

            // Velocity change per step: with 0.1 s and the default gravity this is (0, -0.981).
            Vector2 acceleration = Vector2.Multiply(Gravity, seconds);

            foreach (PlatformObject platformObject in _Objects) {
                // Hidden objects skip even the focus test, so they never join the focus list.
                if (!platformObject.Hidden) {
                    platformObject.PrepareUpdate(this, FocusPosition, FocusWidth, FocusHeight);

                    if (platformObject.InFocus) {
                        _FocusObjects.Add(platformObject);

                        MovingPlatformObject movingPlatformObject = platformObject as MovingPlatformObject;
                        if (movingPlatformObject != null) {
                            movingPlatformObject.UpdatePhysics(this, seconds, acceleration);

                            // Re-gridding right after integration lets the collision pass below
                            // query the new positions.
                            if (platformObject.UseGrid) Grid.Refresh(platformObject);
                        }
                    }
                }
            }


            // Counts only moving focus objects, in list order: the first gets 0, the next 1, and
            // so on.
            int collisionOrder = 0;
            foreach (PlatformObject platformObject in _FocusObjects) {
                MovingPlatformObject movingPlatformObject = platformObject as MovingPlatformObject;

                if (movingPlatformObject != null) {
                    movingPlatformObject.ObjectCollision(this, collisionOrder);
                    // Each object resolves object collisions before boundary collisions.
                    movingPlatformObject.BoundaryCollision(this);

                    collisionOrder++;
                }
            }


            // BoundingLine areas are recomputed with a zero offset before corrections are applied.
            foreach (PlatformObject platformObject in _FocusObjects) {
                if (platformObject.BoundingArea is BoundingLine) ((BoundingLine)platformObject.BoundingArea).CalculateLine(Vector2.Zero);

                MovingPlatformObject movingPlatformObject = platformObject as MovingPlatformObject;
                if (movingPlatformObject != null) {
                    movingPlatformObject.ApplyFix();

                    // A NaN velocity is reset to zero so it doesn't carry into later steps.
                    if (movingPlatformObject.Velocity.IsNaN()) {
                        movingPlatformObject.Velocity = Vector2.Zero;
                    }

                    movingPlatformObject.TestWorldBoundaries(this);
                }
            }

            foreach (PlatformObject platformObject in _FocusObjects) {
                platformObject.PostUpdate(seconds);
            }

            // Pulses and gravitational forces last for this step only.
            ForcePulses.Clear();
            GravitationForces.Clear();
        }

        // Call only after everything else has been updated
        public void UpdateFocusObjectOwners() {
            // Uses the focus list from the last Update; owners that were collected or don't
            // implement IPhysicsUpdateable are skipped.
            foreach (PlatformObject platformObject in _FocusObjects) {
                MovingPlatformObject movingPlatformObject = platformObject as MovingPlatformObject;

                if (movingPlatformObject != null) {
                    IPhysicsUpdateable updatable = movingPlatformObject.Owner.Target as IPhysicsUpdateable;
                    if (updatable != null) updatable.UpdatePhysics();
                }
            }
        }

        private void RebuildGrid() {
            // The grid takes the new bound, and every UseGrid object is then added again.
            Grid.Clear();
            Grid.SetBound(_Bound);

            foreach (PlatformObject platformObject in _Objects) {
                if (platformObject.UseGrid) Grid.Add(platformObject);
            }
        }

        public void AddForcePulse(Vector2 position, float force, float distance) {
            ForcePulses.Add(new ExternalForce(position, force, distance));
        }

        public void AddGravitationalForce(Vector2 position, float acceleration, float distance) {
            GravitationForces.Add(new ExternalForce(position, acceleration, distance));
        }

        public void ClearEvents() {
            // Events go back to their pools before the queues are emptied.
            foreach (BoundaryEvent e in _BoundaryEvents) e.Return();
            foreach (CollisionEvent e in _CollisionEvents) e.Return();
            _BoundaryEvents.Clear();
            _CollisionEvents.Clear();
        }

        internal void AddCollisionEvent(CollisionEvent collisionEvent) {
            _CollisionEvents.Enqueue(collisionEvent);
        }

        public CollisionEvent NextCollisionEvent() {
            // Queue.Dequeue throws InvalidOperationException when empty, so check CollisionEvents
            // first.
            return _CollisionEvents.Dequeue();
        }

        internal void AddBoundaryEvent(BoundaryEvent boundaryEvent) {
            _BoundaryEvents.Enqueue(boundaryEvent);
        }

        public BoundaryEvent NextBoundaryEvent() {
            // Throws when empty; check BoundaryEvents first.
            return _BoundaryEvents.Dequeue();
        }

        public void StartOnNewThread() {
            System.Threading.ThreadStart starter = new System.Threading.ThreadStart(RunThread);

            Thread = new System.Threading.Thread(starter);
            // A background thread doesn't keep the process alive.
            Thread.IsBackground = true;
            Thread.Start();
        }

        private void RunThread() {
            while (true) {
                ThreadStart.WaitOne();
                // The barrier lets the step see fields such as UpdateSeconds written before the
                // signal.
                System.Threading.Thread.MemoryBarrier();
                try {
                    Update(this.UpdateSeconds);
                } catch (System.Exception exception) {
                    // The exception is logged rather than rethrown, so the loop keeps running and
                    // ThreadFinish is still set for a waiting caller.
                    _Logger.Error(string.Format("Unhandled Exception: {0}", exception));
                }
                // The results of the step become visible before ThreadFinish is signalled.
                System.Threading.Thread.MemoryBarrier();
                ThreadFinish.Set();
            }
        }

        public static PoolMetric GetCellPoolMetrics() {
            return GridCell.GetPoolMetrics();
        }
    }
}
