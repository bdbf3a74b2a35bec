/*
 * Moves platform objects each frame and resolves their contact with terrain, other objects and the
 * world edge. PrepareUpdate snapshots the position and clears PopState. UpdatePhysics then replays
 * any carrier's last movement, adds gravitation fields, force pulses and gravity to Velocity, and
 * Move walks the object along Velocity in sub-steps, popping it out of terrain at each step.
 * ObjectCollision and BoundaryCollision do not move the object themselves: they gather corrections
 * through SetFix, which take effect only when ApplyFix runs. A collision that pushes one object
 * straight up makes the other its carrier for the next UpdatePhysics, and results go to the world
 * as pooled events.
 */
namespace RenraLor
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using AllaLin;
    using Calranix.Pool;
    using Calranix.Log;

    public class MovingPlatformObject : PlatformObject
    {
        #region "Fields"

        /// <summary>
        /// Compared with a squared distance, so a field whose centre lies within 0.5 units of the
        /// bound centre (0.5 squared is 0.25) exerts no pull at all.
        /// </summary>
        protected const float GravitationThreshold = 0.25f;
        protected const float CeilingSlideThreshold = 0.52f;
        /// <summary>
        /// Fraction of the bound height used by LiquidTerrainCollision: a surface lying no further
        /// than this share of the height past Bound.Y counts as Partial, a deeper one as Bottom.
        /// </summary>
        protected const float LiquidPartialSubmerge = 0.7f;
        protected const float LiquidGravity = 0.25f;
        /// <summary>
        /// Multiplies force.DistanceSquared, so the full-power zone ends at about 0.57 of the pulse
        /// range (the square root of 0.33).
        /// </summary>
        protected const float MaxForcePulseDistance = 0.33f; // this distance will produce full power...
        /// <summary>
        /// Beyond the full-power zone the proportion starts at this value and falls linearly with
        /// squared distance to zero at the range edge, so power drops from 1 to 0.5 at the zone
        /// boundary.
        /// </summary>
        protected const float WeakForceProportion = 0.5f; // ...proportional force afterwards
        /// <summary>
        /// Limit on the summed gravitation an object on a floor withstands: more than 9 sideways in
        /// either direction, or an upward pull taking Y below -9, releases the floor.
        /// </summary>
        protected const float MaxFloorGripGravity = 9f;
        protected const float NoGravityUpwardThreshold = -2f; // Gravity will pop carrier off if velocity.y greater than this
        protected const float NoGravityDownwardThreshold = 0f; // Gravity will pop carrier off if velocity.y less than this

        /// <summary>
        /// Units per unit of timeElapsed; Move scales it by the elapsed time, and MoveCarried
        /// briefly replaces it with the carrier's travel rate.
        /// </summary>
        public Vector2 Velocity;
        /// <summary>
        /// Includes any carried movement, since _InitialPosition is taken before MoveCarried;
        /// objects carried by this one replay this value in their next UpdatePhysics.
        /// </summary>
        public Vector2 Moved; // = NewPosition - Position, ie amount moved during update

        public bool UseGravity = true;
        /// <summary>
        /// Captured stops world gravity being added in UpdatePhysics; JustCaptured and Unaffected
        /// still receive it.
        /// </summary>
        public GravitationState GravState = GravitationState.Unaffected;
        /// <summary>
        /// Zero or less skips gravitation fields and force pulses entirely; a positive value
        /// divides each pulse's force, so heavier objects are pushed less.
        /// </summary>
        public float Mass = 0;

        /// <summary>
        /// Flags choosing which world edges BoundaryCollision clamps against; UseTempLockArea swaps
        /// world.Bound for world.TempLockBound in both boundary methods.
        /// </summary>
        public PlatformBoundary WorldBoundary = PlatformBoundary.None;

        /// <summary>
        /// Sides this object was pushed from during the current frame; PrepareUpdate clears it, Pop
        /// and SetPopState add to it, and ObjectCollision reads Up to decide which object takes a
        /// fix.
        /// </summary>
        public PopState PopState = PopState.None;
        /// <summary>
        /// A locked object is never given a fix by ObjectCollision: an unlocked moving partner
        /// takes it, and if the partner is locked or static the overlap is only reported.
        /// </summary>
        public bool PopLock = false;
        /// <summary>
        /// Passed through to the terrain sensor used for line-shaped bounds.
        /// </summary>
        public bool QuickTerrainTest = false;

        /// <summary>
        /// Correction gathered per axis by SetFix during collision checks, then applied and zeroed
        /// by ApplyFix.
        /// </summary>
        protected Vector2 _Fix = Vector2.Zero;
        /// <summary>
        /// Position at the start of UpdatePhysics; collision code rebuilds the pre-move bound from
        /// it to tell which side an object came from.
        /// </summary>
        protected Vector2 _InitialPosition;
        /// <summary>
        /// Snapshot taken in PrepareUpdate, before this frame's movement.
        /// </summary>
        protected Vector2 _PreviousPosition = Vector2.Zero;
        /// <summary>
        /// Set during object collision when this object's fix points straight up against a moving
        /// partner and the support flags allow it; consumed and cleared by the next UpdatePhysics.
        /// </summary>
        private MovingPlatformObject _Carrier;

        /// <summary>
        /// Shared by every instance and refilled by GetNearbyObjects at each ObjectCollision call,
        /// so its contents only hold for the call in progress.
        /// </summary>
        private static List<PlatformObject> _PotentialCollisions = new List<PlatformObject> ();

        /// <summary>
        /// Which object in a colliding pair receives the positional correction.
        /// </summary>
        private enum FixObject
            { None, This, Other }

        /// <summary>
        /// Both flags matter to SetCarrier: this object needs Carried and the carrier needs
        /// Carrier.
        /// </summary>
        public CarrierSupport CarrierSupport = CarrierSupport.None;
        public LiquidSubmersion LiquidSubmersion = LiquidSubmersion.None;

        public enum GravitationState
            { Unaffected, JustCaptured, Captured }

        #endregion

        public MovingPlatformObject (object owner)
            : base (owner)
        {
        }

        #region "Position"

        public override Vector2 PreviousPosition
        {
            get
            { return _PreviousPosition; }
        }

        #endregion

        public override void Initialise ()
        {
            base.Initialise();
            Velocity = Vector2.Zero;
            Moved = Vector2.Zero;
            LiquidSubmersion = LiquidSubmersion.None;
            PopState = PopState.None;
            _Carrier = null;
        }

        #region "Update"

        /// <summary>
        /// Runs before UpdatePhysics, so PreviousPosition is where the object stood before any of
        /// this frame's movement, and PopState only holds pushes from the coming frame.
        /// </summary>
        internal override void PrepareUpdate (PlatformWorld world, Vector2 focusPosition, float width, float height)
        {
            base.PrepareUpdate (world, focusPosition, width, height);
            _PreviousPosition = Position;
            PopState = PopState.None;
        }

        /// <summary>
        /// The order matters: carried movement comes first so Moved covers it, fields and pulses
        /// then change Velocity, gravity is added after them, and only then does Move travel. If
        /// the carrier moved (2,0) last update and the object's own travel is (0,1), Moved ends as
        /// (2,1).
        /// </summary>
        internal virtual void UpdatePhysics (PlatformWorld world, float timeElapsed, Vector2 gravity)
        {
            _InitialPosition = Position;

            if (_Carrier != null)
                MoveCarried (world, timeElapsed);

            if (Mass > 0)
            {
                AdvancedPlatformObject thisAdvanced = this as AdvancedPlatformObject;
                // A climbing object ignores fields and is reset to Unaffected, so a capture from
                // before the climb no longer stops gravity.
                if (thisAdvanced == null || thisAdvanced.PlatformMode != PlatformMode.Climbing) // Gravitation
                {
                    ApplyGravitation (world, timeElapsed);
                }
                else
                {
                    GravState = GravitationState.Unaffected;
                }
                
                ApplyForces (world);
            }

            // Gravity is added as given, not scaled by timeElapsed, so it is a velocity change per
            // update; field pulls in ApplyGravitation are scaled.
            if (UseGravity && GravState != GravitationState.Captured) // Gravity
            {
                Velocity = Vector2.Add (Velocity, gravity);
            }

            Move (world, timeElapsed);
            Moved = Position - _InitialPosition;
        }

        /// <summary>
        /// Replays the carrier's last displacement through Move so terrain is still tested on the
        /// way: with carrier Moved (3,0) and timeElapsed 0.5, Velocity becomes (6,0) and Move
        /// covers exactly 3 units. The object's own Velocity is restored afterwards, so any sliding
        /// applied during the carried step is discarded. With timeElapsed zero Move does nothing
        /// and the velocity is restored.
        /// </summary>
        protected virtual void MoveCarried (PlatformWorld world, float timeElapsed)
        {
            Vector2 currentVelocity = Velocity;
            Velocity = Vector2.Multiply (_Carrier.Moved, 1 / timeElapsed); // Velocity = Travel / time... 
            Move (world, timeElapsed);

            // The carrier link lasts one update; a fresh collision must set it again for carrying
            // to continue.
            _Carrier = null;
            Velocity = currentVelocity;
        }

        /// <summary>
        /// Sums every field whose range holds the object, each contributing its full Force
        /// magnitude pointed from the bound centre toward the field's position, whatever the
        /// distance within range. No field in range means Unaffected.
        /// </summary>
        protected void ApplyGravitation (PlatformWorld world, float timeElapsed)
        {
            bool hasForce = false;
            Vector2 totalForce = Vector2.Zero;
            foreach (ExternalForce force in world.GravitationForces)
            {
                float distanceSquared = Vector2.DistanceSquared (Bound.Centre, force.Position);
                // Strict on both sides: exactly at the range edge, or within the threshold, the
                // field is ignored.
                if (distanceSquared < force.DistanceSquared && distanceSquared > GravitationThreshold)
                {
                    totalForce += VectorExtensions.CreateMagnitude (force.Force, VectorExtensions.AngleAToB(Bound.Centre, force.Position));
                    hasForce = true;
                }
            }

            if (!hasForce) 
            {
                GravState = GravitationState.Unaffected;
            }
            else
            {
                AdvancedPlatformObject thisAdvanced = this as AdvancedPlatformObject;
                // An object on a floor is only JustCaptured, so gravity keeps applying to it, and
                // a strong enough pull releases the floor.
                if (thisAdvanced != null && thisAdvanced.PlatformMode == PlatformMode.Floor)
                {
                    GravState = GravitationState.JustCaptured;
                    if (Math.Abs(totalForce.X) > MaxFloorGripGravity || totalForce.Y < -MaxFloorGripGravity)
                        thisAdvanced.ReleaseFloor();
                }
                else
                {
                    // Entry into a field decides the state; once Captured, the object stays
                    // Captured while any field remains in range. An upward total (negative Y) uses
                    // threshold -2: Velocity.Y -3 gives JustCaptured, -1 gives Captured. A
                    // downward total uses 0: Velocity.Y -0.5 gives JustCaptured, 0.5 gives
                    // Captured.
                    if (GravState != GravitationState.Captured)
                    {
                        float threshold = NoGravityDownwardThreshold;
                        if (totalForce.Y < 0)
                            threshold = NoGravityUpwardThreshold;

                        if (Velocity.Y < threshold)
                            GravState = GravitationState.JustCaptured;
                        else
                            GravState = GravitationState.Captured;
                    }
                }

                // Unlike world gravity, field pull is scaled by the elapsed time.
                Velocity += totalForce * timeElapsed;
            }
        }

        /// <summary>
        /// Each pulse in range pushes the object away from the pulse position (the angle runs from
        /// pulse to bound centre) with acceleration Force / Mass, weighted by a proportion from the
        /// distance. A pulse with Distance zero reaches every object.
        /// </summary>
        protected void ApplyForces (PlatformWorld world)
        {
            if (world.ForcePulses.Count > 0)
            {
                foreach (ExternalForce force in world.ForcePulses)
                {
                    bool inRange = false;
                    Vector2 force2pos = force.Position - Bound.Centre;
                    float distance = force2pos.LengthSquared();

                    if (force.Distance == 0f)
                    { // force of infinite distance
                        inRange = true;
                    }
                    else
                    {
                        if (force.DistanceSquared >= distance)
                        { // within max range
                            inRange = true;
                        }
                    }
                    if (inRange)
                    {
                        float proportion;
                        // With DistanceSquared 100 (range 10), minDistSquared is 33: at squared
                        // distance 20 the proportion is 1; at 66.5 it is (1 - 33.5/67) * 0.5 =
                        // 0.25; at 100 it is 0.
                        float minDistSquared = force.DistanceSquared * MaxForcePulseDistance;
                        if (minDistSquared >= distance)
                        {
                            proportion = 1.0f;
                        }
                        else
                        {
                            proportion = (1.0f - ((distance - minDistSquared) / (force.DistanceSquared - minDistSquared))) * WeakForceProportion;
                        }

                        // apply it!
                        Angle angle = VectorExtensions.AngleAToB(force.Position, Bound.Centre);
                        float totalAccel = force.Force / Mass;
                        Vector2 moveAdjust = VectorExtensions.CreateMagnitude(totalAccel * proportion, angle);
                        // The proportion also decides how much old velocity survives: at 1 the
                        // pulse replaces the velocity entirely, at 0.25 three quarters of the old
                        // velocity remain plus the quarter-weighted push.
                        Velocity = (Velocity * (1f - proportion)) + moveAdjust; 
                        AdvancedPlatformObject thisAdvanced = this as AdvancedPlatformObject;
                        if (thisAdvanced != null) {
                            // Any pulse in range lifts an advanced object off its floor, however
                            // weak.
                            thisAdvanced.ReleaseFloor ();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Splits the travel into steps no longer than the bound radius, so each terrain test sees
        /// at most one radius of movement: with radius 4, speed 20 and timeElapsed 0.5, the travel
        /// is 10 and steps = (int)(10/4) + 1 = 3, each moving a third. Nothing happens when
        /// timeElapsed is zero or negative.
        /// </summary>
        protected void Move (PlatformWorld world, float timeElapsed)
        {
            if (timeElapsed > 0f)
            {
                float speed = Velocity.Length();
                if (speed > world.MinSpeed) // microscopic movements result in no visible difference
                {
                    // Calculate number of steps needed (based on object size and velocity)
                    int steps = 1; 
                    if (BoundingArea != null && !(BoundingArea is BoundingLine))
                    {  // Lines require no different tests regardless of velocity
                        float smallestWidth = BoundingArea.Radius;
                        float moveWidth = speed * timeElapsed;
                        if (moveWidth > smallestWidth)
                            steps = ((int)(moveWidth / smallestWidth)) + 1;
                    }
                    float stepTime = timeElapsed / steps;
                    // The step vector is fixed here; pops inside the loop change Velocity but the
                    // remaining steps still use the original step.
                    Vector2 moveVelocity = Vector2.Multiply (Velocity, stepTime);
                    while (steps > 0)
                    {
                        Position.X += moveVelocity.X;
                        Position.Y += moveVelocity.Y;
                        // A line bound is rebuilt from the step vector before its Bound is taken;
                        // every bound is refreshed after each step so the terrain test uses the
                        // new place.
                        if (BoundingArea is BoundingLine) // ugly :-/
                            ((BoundingLine)BoundingArea).CalculateLine(moveVelocity);
                        if (BoundingArea != null) // ugly :-/
                            Bound = BoundingArea.Bound (Position);
                        
                        // A solid hit ends the remaining steps; line bounds never stop early,
                        // since their branch never sets the flag.
                        if (TerrainCollision (world, moveVelocity))
                            steps = 0;
                        else
                            steps--;
                    }
                }
                else
                {
                    // Below MinSpeed the object stays put but terrain is still tested, so resting
                    // objects keep getting pops and liquid state.
                    TerrainCollision (world, Velocity);
                }
            }
        }

        /// <summary>
        /// Requires Carried on this object and Carrier on the other; the last qualifying call
        /// before the next UpdatePhysics wins.
        /// </summary>
        protected virtual void SetCarrier (MovingPlatformObject carrier)
        {
            if (! ((CarrierSupport & CarrierSupport.Carried) == 0
                || (carrier.CarrierSupport & CarrierSupport.Carrier) == 0))
                _Carrier = carrier;
        }

        #endregion

        #region "Liquid"

        public void ResetLiquid() 
            { LiquidSubmersion = LiquidSubmersion.None; }

        #endregion

        #region "Collision"

        /// <summary>
        /// Moves the object at once, unlike SetFix; a zero fix does nothing. With affectVelocity,
        /// the velocity is adjusted against the unit direction of the fix through
        /// ApplySlidingVector; ApplyFix passes false and handles velocity itself.
        /// </summary>
        internal void Pop (Vector2 fix, bool affectVelocity = true)
        {
            if (!fix.Equals (Vector2.Zero))
            {
                Position += fix;
                if (BoundingArea != null) // ugly :-/
                    Bound = BoundingArea.Bound (Position);
                
                SetPopState (fix);

                if (affectVelocity) 
                {
                    if (fix != Vector2.Zero)
                    {
                        fix.Normalize ();
                    }
                    ApplySlidingVector (fix);
                }
            }
        }

        internal void SetPopState (Vector2 fix)
        {
            // Each axis that moved more than 0.001 sets one flag from the sign of the fix: Left
            // and Right name the side pushed from (a wall on the left pushes right), as HitsWall
            // reads them; Up is an upward push, as from a floor, which the landing check reads.
            if (fix.X > 0.001f) PopState |= PopState.Left;
            if (fix.X < -0.001f) PopState |= PopState.Right;
            if (fix.Y < -0.001f) PopState |= PopState.Up;
            if (fix.Y > 0.001f) PopState |= PopState.Down;
        }

        /// <summary>
        /// Per axis, the first non-zero correction is kept and later ones replace it only if
        /// smaller and of the same sign. With X corrections 5, then 3, then -2, _Fix.X ends at 3; a
        /// later 0 leaves it too, since its sign differs.
        /// </summary>
        internal void SetFix (Vector2 fix)
            { // store this frame, maybe pop back next, if it is not flattened ("smoothly")
            if (_Fix.X == 0 || (Math.Abs (_Fix.X) > Math.Abs (fix.X) && Math.Sign (_Fix.X) == Math.Sign (fix.X)))
                _Fix.X = fix.X;
            if (_Fix.Y == 0 || (Math.Abs (_Fix.Y) > Math.Abs (fix.Y) && Math.Sign (_Fix.Y) == Math.Sign (fix.Y)))
                _Fix.Y = fix.Y;
        }

        /// <summary>
        /// Applies the stored fix, then stops motion on each corrected axis unless it already
        /// points the way of the fix: with _Fix.Y -2 and Velocity.Y 5 the Y velocity becomes 0,
        /// while a Velocity.Y of -3 is kept.
        /// </summary>
        internal virtual void ApplyFix ()
        {
            Pop(_Fix, false);

            if (Math.Abs(_Fix.Y) > 0.001f && Math.Sign(Velocity.Y) != Math.Sign(_Fix.Y))
                Velocity.Y = 0;
            if (Math.Abs(_Fix.X) > 0.001f && Math.Sign(Velocity.X) != Math.Sign(_Fix.X))
                Velocity.X = 0;

            _Fix = Vector2.Zero;
            // Setting -1 marks this object as not yet checked, which GetNearbyObjects uses to
            // decide which pairs still need testing.
            _CollisionCheckOrder = -1;
        }

        #endregion

        /// <summary>
        /// Virtual so subclasses can change how a pop alters velocity; Pop passes a unit normal.
        /// </summary>
        internal virtual void ApplySlidingVector (Vector2 normal)
        {
            Velocity = VectorExtensions.ApplyCollisionNormal (Velocity, normal);
        }

        /// <summary>
        /// Tests the current bound against every terrain it overlaps, in that terrain's local
        /// coordinates, pops the object out of any hit and reports it. Returns true only when a
        /// non-line bound hit something, which tells Move to stop stepping. Liquid is tested for
        /// each overlapped terrain afterwards.
        /// </summary>
        protected virtual bool TerrainCollision (PlatformWorld world, Vector2 moveVelocity)
        {
            bool stopSteps = false;
            if ((CollisionSupport & CollisionSupport.Terrain) != 0 && BoundingArea != null)
            {
                Vector2 originalVelocity = Velocity;
                bool ignoreTopOnly = ((CollisionSupport & CollisionSupport.IgnoreTopOnly) != 0);
                foreach (Terrain terrain in world.Terrains)
                {
                    if (terrain.Bound.Overlap (Bound))
                    {
                        List<TerrainObject> nearbyTerrain = terrain.NearbyObjects (Bound);
                        // Local copy of the bound relative to the terrain; it is shifted along
                        // with each pop so the liquid test sees the corrected place.
                        Bound boundWithinTerrain = Bound;
                        boundWithinTerrain.X -= terrain.Bound.X;
                        boundWithinTerrain.Y -= terrain.Bound.Y;

                        // Base and head heights come from the bound before this update's movement,
                        // converted to terrain-local Y; X is left at zero.
                        Bound originalBound = BoundingArea.Bound(_InitialPosition);
                        Vector2 basePoint = new Vector2(0, originalBound.Bottom) - terrain.Bound.Location;
                        Vector2 headPoint = new Vector2(0, originalBound.Top) - terrain.Bound.Location;

                        if (nearbyTerrain.Count > 0)
                        {
                            if (BoundingArea is BoundingLine)
                            {
                                Line terrainLine = ((BoundingLine)BoundingArea).Line;
                                // The line is built about the origin and BoundingArea adds the position to it, so
                                // here it goes to the bound's centre, not its corner.
                                terrainLine.Start.X += boundWithinTerrain.Centre.X;
                                terrainLine.Start.Y += boundWithinTerrain.Centre.Y;
                                terrainLine.End.X += boundWithinTerrain.Centre.X;
                                terrainLine.End.Y += boundWithinTerrain.Centre.Y;
                                Sensor terrainSensor = new Sensor(SensorType.Custom, terrainLine.Start, terrainLine.End, boundWithinTerrain.Bottom);
                                SensorResponse response = terrain.SenseTerrain (nearbyTerrain, terrainSensor, 
                                    basePoint, PlatformMode.None, ignoreTopOnly, QuickTerrainTest, Bound.Zero);
                                if (response.Terrain != null)
                                {
                                    Vector2 terrainColPoint = response.CollisionPoint;
                                    // The offset from the line's end to the hit point: an end at
                                    // local (10,20) and a hit at (10,17) pop the object by (0,-3),
                                    // bringing the end onto the surface.
                                    terrainColPoint.X -= terrainLine.End.X;
                                    terrainColPoint.Y -= terrainLine.End.Y;
                                    Pop(terrainColPoint);

                                    boundWithinTerrain.X += terrainColPoint.X;
                                    boundWithinTerrain.Y += terrainColPoint.Y;

                                    if ((CollisionSupport & CollisionSupport.Report) != 0)
                                    {
                                        Vector2 normal = terrainColPoint;
                                        if (normal != Vector2.Zero)
                                        {
                                            normal.Normalize ();
                                        }
                                        TerrainCollisionEvent terrainEvent = TerrainCollisionEvent.Get (this, terrainColPoint,
                                            response.Terrain, response.Terrain, response.Terrain, normal, originalVelocity);
                                        world.AddCollisionEvent (terrainEvent);
                                    }
                                }
                            }
                            else
                            {
                                // For other shapes, SenseTerrain writes the correction into
                                // headPoint, replacing the value set above.
                                SensorResponse response = terrain.SenseTerrain (nearbyTerrain, BoundingArea, boundWithinTerrain, basePoint, ignoreTopOnly, out headPoint);
                                if (response.Terrain != null)
                                {
                                    // A hit with no correction falls back to undoing this step: a
                                    // step of (0,4) pops by (0,-4).
                                    if (headPoint.Equals (Vector2.Zero)) {
                                        headPoint = moveVelocity * -1.0f;
                                    }
                                    Pop(headPoint);

                                    boundWithinTerrain.X += headPoint.X;
                                    boundWithinTerrain.Y += headPoint.Y;
                                    stopSteps = true;

                                    if ((CollisionSupport & CollisionSupport.Report) != 0)
                                    {
                                        // Unit normal at right angles to the hit surface's angle.
                                        Vector2 normal = VectorExtensions.CreateMagnitude(1f, response.Angle - Angle.Ninety);
                                        TerrainCollisionEvent terrainEvent = TerrainCollisionEvent.Get (this, headPoint,
                                            response.Terrain, response.Terrain, response.Terrain, normal, originalVelocity);
                                        world.AddCollisionEvent (terrainEvent);
                                    }
                                }
                            }
                        }
                        // Runs for each overlapped terrain whether or not any solid terrain was
                        // near.
                        LiquidTerrainCollision (world, terrain, nearbyTerrain, boundWithinTerrain, basePoint.Y);
                    } // if overlap
                }
            }
            return stopSteps;
        }

        /// <summary>
        /// Sets LiquidSubmersion from where the liquid surface lies relative to the bound and
        /// reports every call spent in liquid with the old and new states. With bound height 10 and
        /// Bound.Y 100: a surface at 95 gives Submerged, at 105 the gap 5 is within 7 so Partial,
        /// at 108 Bottom.
        /// </summary>
        protected void LiquidTerrainCollision (PlatformWorld world, Terrain terrain, 
            List<TerrainObject> nearbyTerrain, Bound boundWithinTerrain, float initialBase)
        {
            TerrainLiquid terrainLiquid = terrain.SenseLiquid (nearbyTerrain, boundWithinTerrain);
            if (terrainLiquid != null)
            {
                // Surface Y in world coordinates.
                float liquidHeight = terrainLiquid.Bound.Y + terrain.Bound.Y;
                LiquidSubmersion oldState = LiquidSubmersion;
                if (Bound.Y >= liquidHeight)
                    LiquidSubmersion = LiquidSubmersion.Submerged;
                else if (liquidHeight - Bound.Y <= Bound.Height * LiquidPartialSubmerge)
                    LiquidSubmersion = LiquidSubmersion.Partial;
                else
                    LiquidSubmersion = LiquidSubmersion.Bottom;
                world.AddCollisionEvent (LiquidCollisionEvent.Get (this, terrainLiquid, 
                    new Vector2 (Position.X, liquidHeight), oldState, LiquidSubmersion));
            }
            else if (LiquidSubmersion != LiquidSubmersion.None)
            {
                // Leaving liquid is reported at the pre-move base height in world coordinates,
                // then the state clears so the leave event fires once.
                world.AddCollisionEvent (LiquidCollisionEvent.Get (this, null, 
                    new Vector2 (Position.X, initialBase + terrain.Bound.Y),
                    LiquidSubmersion, LiquidSubmersion.None));
                LiquidSubmersion = LiquidSubmersion.None;
            }
        }

        /// <summary>
        /// Tests this object against nearby objects, decides which one of each overlapping pair
        /// takes the correction and stores it through SetFix; nothing moves until ApplyFix. Every
        /// overlap yields an event, queued if either object reports and otherwise returned to its
        /// pool.
        /// </summary>
        internal void ObjectCollision (PlatformWorld world, int checkOrder)
        {
            // Recording the order before the search lets later objects skip the pairs this call
            // covers.
            _CollisionCheckOrder = checkOrder;
            if (BoundingArea != null && ((CollisionSupport & CollisionSupport.Object) != 0 
                || (CollisionSupport & CollisionSupport.Report) != 0))
            {
                GetNearbyObjects (world);

                // get initialBounds
                Bound thisOldBound = BoundingArea.Bound (_InitialPosition);

                foreach (PlatformObject object2 in _PotentialCollisions)
                {
                    if (RenraLor.BoundingArea.TestIntersection (BoundingArea, object2.BoundingArea, Position, object2.Position, out Vector2 fix))
                    {
                        Vector2 object2Movement;
                        MovingPlatformObject object2Moving = object2 as MovingPlatformObject;
                        if (object2Moving != null) 
                            object2Movement = object2Moving.Velocity;
                        else 
                            object2Movement = Vector2.Zero;
                        ObjectCollisionEvent objectEvent = ObjectCollisionEvent.Get (this, object2, fix, 
                            Velocity, object2Movement);
                        
                        FixObject fixObject;
                        // A locked object hands the fix to an unlocked moving partner; with no
                        // such partner the pair stays overlapping and only the event is raised.
                        if (PopLock) {
                            if (object2Moving != null && !object2Moving.PopLock)
                                fixObject = FixObject.Other;
                            else
                                fixObject = FixObject.None;
                        } else {
                            // If the fix would push this object down (positive Y) while it was
                            // already pushed up this frame, as when resting on something, the
                            // moving partner is moved instead.
                            if (object2Moving != null && object2Moving.PopLock)
                                fixObject = FixObject.This;
                            else {
                                // far from perfect
                                if (fix.Y > 0 && ((PopState & PopState.Up) != 0) && object2Moving != null)
                                    fixObject = FixObject.Other;
                                else
                                    fixObject = FixObject.This;
                            }
                        }
                        if (fixObject != FixObject.None) {
                            bool response = false;
                            // Without Object support on both sides there is no physical response;
                            // Report alone yields an event with Response false.
                            if ((CollisionSupport & CollisionSupport.Object) != 0 && (object2.CollisionSupport & CollisionSupport.Object) != 0) 
                            { 
                                // One-way platforms. If this is TopOnly, it responds only when its
                                // pre-move Top is not above the partner's pre-move Bottom and the
                                // partner is neither TopOnly nor IgnoreTopOnly. If the partner is
                                // TopOnly and this lacks IgnoreTopOnly, this responds only when
                                // its pre-move Bottom was not below the partner's pre-move Top.
                                if ((object2.CollisionSupport & CollisionSupport.TopOnly) != 0 
                                    || (CollisionSupport & CollisionSupport.TopOnly) != 0)
                                { // carrier logic
                                    if ((CollisionSupport & CollisionSupport.TopOnly) != 0)
                                    {
                                        float objectTop;
                                        if (object2Moving != null) {
                                            objectTop = object2Moving.BoundingArea.Bound(object2Moving._InitialPosition).Bottom;
                                        }
                                        else {
                                            objectTop = object2.Bound.Bottom;
                                        }
                                        response = (thisOldBound.Top >= objectTop 
                                            && ((object2.CollisionSupport & CollisionSupport.TopOnly) == 0
                                            && (object2.CollisionSupport & CollisionSupport.IgnoreTopOnly) == 0));
                                    }
                                    else if ((object2.CollisionSupport & CollisionSupport.TopOnly) != 0
                                        && (CollisionSupport & CollisionSupport.IgnoreTopOnly) == 0) // make sure this doesnt carry object2 
                                    {
                                        float objectTop;
                                        if (object2Moving != null) {
                                            objectTop = object2Moving.BoundingArea.Bound(object2Moving._InitialPosition).Top;
                                        }
                                        else {
                                            objectTop = object2.Bound.Top;
                                        }
                                        // With a platform Top of 50, an old Bottom of 48 responds,
                                        // while 52 passes through.
                                        response = (thisOldBound.Bottom <= objectTop);
                                    } 
                                }
                                else
                                { 
                                    response = true;
                                }
                            }
                            if (response) // collision
                            {
                                objectEvent.Response = true;
                                // When this takes the fix, the partner is marked as pushed the
                                // opposite way, and a fix pointing straight up makes the partner
                                // this object's carrier.
                                if (fixObject == FixObject.This)
                                {
                                    SetFix (fix);
                                    if (object2Moving != null)
                                    {
                                        object2Moving.SetPopState (Vector2.Negate(fix));
                                        if (VectorExtensions.Angle (fix) == Angle.Up)
                                            SetCarrier (object2Moving);
                                    }
                                }
                                else
                                {
                                    // Only reached with a moving partner, since Other is only
                                    // chosen then; the partner takes the negated fix and, if that
                                    // points straight up, this object becomes its carrier.
                                    SetPopState (fix);
                                    fix = Vector2.Negate(fix);
                                    object2Moving.SetFix (fix);
                                    if (VectorExtensions.Angle (fix) == Angle.Up)
                                        object2Moving.SetCarrier (this);
                                }
                            }
                        }

                        if ((CollisionSupport & CollisionSupport.Report) != 0 || (object2.CollisionSupport & CollisionSupport.Report) != 0) 
                            world.AddCollisionEvent (objectEvent); 
                        else
                            objectEvent.Return ();
                    } // bounds overlap
                } // loop potentials
            }
        }

        /// <summary>
        /// Fills the shared list. With UseGrid, an object that already ran ObjectCollision with a
        /// lower order is skipped, since it tested this pair then: with A at order 0 and B at 1, B
        /// skips A. Hidden and boundless objects are never tested.
        /// </summary>
        private void GetNearbyObjects (PlatformWorld world)
        {
            List <PlatformObject> objects = world.Grid.GetNearObjects (this);
            
            _PotentialCollisions.Clear();
            foreach (PlatformObject object2 in objects)
            { 
                bool testObject = false;
                if (!object2.Hidden && object2.BoundingArea != null && //  ignore hiddenBounding
                    (!UseGrid || object2._CollisionCheckOrder == -1
                             || object2._CollisionCheckOrder > _CollisionCheckOrder))
                { // if already done (both ways), leave object to save time
                    // SpecialOnly objects meet only Special ones, checked in both directions.
                    if ((CollisionSupport & CollisionSupport.SpecialOnly) != 0
                            && (object2.CollisionSupport & CollisionSupport.Special) == 0)
                        testObject = false;
                    else {
                        if ((CollisionSupport & CollisionSupport.Special) == 0
                            && (object2.CollisionSupport & CollisionSupport.SpecialOnly) != 0)
                            testObject = false;
                        else {
                            // With IgnoreSameType on either side, the pair is tested only when
                            // both owners have a target and those targets differ in runtime type.
                            if ((CollisionSupport & CollisionSupport.IgnoreSameType) != 0 
                                ||  (object2.CollisionSupport & CollisionSupport.IgnoreSameType) != 0)
                                testObject = (!(Owner.Target == null || object2.Owner.Target == null) 
                                    && Owner.Target.GetType () != object2.Owner.Target.GetType ());
                            else 
                                testObject = true;
                        }
                    }

                    if (testObject)
                        _PotentialCollisions.Add (object2);
                }
            }
        }

        #region "Boundaries"

        /// <summary>
        /// Stores a fix for each enabled edge the bound pokes past, stops velocity toward that edge
        /// and raises one terrain event with no terrain; returns the summed fix. Position changes
        /// only when ApplyFix runs. With world Top 0 and bound Top -3, top is 3, giving a fix of
        /// (0,3) and zeroing a negative Velocity.Y.
        /// </summary>
        internal virtual Vector2 BoundaryCollision (PlatformWorld world)
        {
            Vector2 fix = Vector2.Zero;
            Bound worldBound;
            if ((WorldBoundary & PlatformBoundary.UseTempLockArea) == 0)
            {
                worldBound = world.Bound;
            }
            else
            {
                worldBound = world.TempLockBound;
            }
            if (BoundingArea != null)
            {
                Bound bound = Bound;
                float top = worldBound.Top - bound.Top;
                float bottom = worldBound.Bottom - bound.Bottom;
                float left = worldBound.Left - bound.Left;
                float right = worldBound.Right - bound.Right;

                Vector2 initialVelocity = Velocity;
                bool thisPop = false;
                if ((WorldBoundary & PlatformBoundary.Top) == PlatformBoundary.Top && top > 0)
                {
                    SetFix (new Vector2 (0, top));
                    if (Velocity.Y < 0)
                        Velocity.Y = 0;
                    thisPop = true;
                    fix.Y += top;
                }
                if ((WorldBoundary & PlatformBoundary.Bottom) == PlatformBoundary.Bottom && bottom < 0)
                {
                    SetFix (new Vector2 (0, bottom));
                    if (Velocity.Y > 0)
                        Velocity.Y = 0;
                    thisPop = true;
                    fix.Y += bottom;
                }

                if ((WorldBoundary & PlatformBoundary.Left) == PlatformBoundary.Left && left > 0)
                {
                    SetFix (new Vector2 (left, 0));
                    if (Velocity.X < 0)
                        Velocity.X = 0;
                    thisPop = true;
                    fix.X += left;
                }
                if ((WorldBoundary & PlatformBoundary.Right) == PlatformBoundary.Right && right < 0)
                {
                    SetFix (new Vector2 (right, 0));
                    if (Velocity.X > 0)
                        Velocity.X = 0;
                    thisPop = true;
                    fix.X += right;
                } 

                if (thisPop)
                {
                    Vector2 normal = fix;
                    if (normal != Vector2.Zero)
                    {
                        normal.Normalize ();
                    }
                    world.AddCollisionEvent (TerrainCollisionEvent.Get (this, fix, null, null, null, 
                        normal, initialVelocity));                    
                }
            }
            
            return fix;
        }

        /// <summary>
        /// Unlike BoundaryCollision, flags only edges the bound lies wholly beyond, and checks all
        /// four whatever WorldBoundary holds: with world Top 0 and bound Bottom -5, top is 5 and
        /// Top is flagged. The event carries the largest of the four gaps, which is positive
        /// whenever an event is raised.
        /// </summary>
        internal void TestWorldBoundaries (PlatformWorld world)
        {
            PlatformBoundary boundaries = PlatformBoundary.None;
            Bound worldBound;
            if ((WorldBoundary & PlatformBoundary.UseTempLockArea) == 0)
            {
                worldBound = world.Bound;
            }
            else
            {
                worldBound = world.TempLockBound;
            }

            float top = worldBound.Top - Bound.Bottom;
            float bottom = Bound.Top - worldBound.Bottom;
            float left = worldBound.Left - Bound.Right;
            float right = Bound.Left - worldBound.Right;
            float greatest = Math.Max (top, bottom);
            greatest = Math.Max (greatest, left);
            greatest = Math.Max (greatest, right);

            if (top > 0)
                boundaries |= PlatformBoundary.Top;

            if (bottom > 0)
                boundaries |= PlatformBoundary.Bottom;

            if (left > 0)
                boundaries |= PlatformBoundary.Left;

            if (right > 0)
                boundaries |= PlatformBoundary.Right;


            if (boundaries != PlatformBoundary.None)
            {
                world.AddBoundaryEvent (BoundaryEvent.Get (this, boundaries, greatest));
            }
        }

        #endregion   

        #region "Reset"

        /// <summary>
        /// Liquid state is cleared before the base reset runs.
        /// </summary>
        public override void Reset ()
        {
            LiquidSubmersion = LiquidSubmersion.None;
            base.Reset();
        }

        #endregion

    }
}
