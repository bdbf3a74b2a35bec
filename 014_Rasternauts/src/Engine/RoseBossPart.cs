/*
 * Base for boss pieces. Each piece pairs a visual object with a moving-platform physical object
 * and a health value. Update counts down the invulnerability timer, and the collision hooks do
 * nothing unless a subclass overrides them. UpdatePhysics copies the physical position onto the
 * visual. AddToWorld registers both objects with the world.
 */
using System;
using Microsoft.Xna.Framework;
using Calranix;
using Calranix.LanviVio;
using RenraLor;

namespace Rasternauts.Engine
{
    internal abstract class RoseBossPart : IPhysicsUpdateable
    {
        protected const Int32 HitFlashTime = 500;
        protected const Int32 HitInvulnerability = 250;

        protected LanviVioObject _Visual;
        protected MovingPlatformObject _Physical;

        protected HitPoints _Health;

        /// <summary>
        /// Milliseconds left. Update subtracts each frame's elapsed time while it is positive, so
        /// it can end slightly negative; for example, 10 minus 16 gives -6.
        /// </summary>
        protected Int32 _InvulnerableTime;

        internal MovingPlatformObject Physical { get { return _Physical; } }
        internal LanviVioObject Visual { get { return _Visual; } }

        internal Vector2 Position
        {
            get { return _Physical.Position; }
            // Writes both objects so the visual matches the physical before the next physics pass.
            set { _Physical.Position = _Visual.Position = value; }
        }

        internal Boolean Hurt { get { return _Health.IsDead; } }

        internal virtual void Update(Int32 time, RoseEngine engine)
        {
            if (_InvulnerableTime > 0)
            {
                _InvulnerableTime -= time;
            }
        }

        public void UpdatePhysics()
        {
            if (Physical != null)
            {
                _Visual.Position = Physical.Position;
            }
        }

        internal virtual void UpdateObjectCollision(RoseObject obj, ObjectCollisionEvent collision, RoseEngine engine)
        {
        }

        internal virtual void UpdateTerrainCollision(TerrainCollisionEvent collision, RoseEngine engine)
        {
        }

        internal virtual void AddToWorld(RoseWorld world)
        {
            world.AddVisual(_Visual);
            world.AddPhysical(_Physical);
        }
    }
}
