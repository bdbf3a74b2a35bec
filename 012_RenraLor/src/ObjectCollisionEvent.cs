using System;
using AllaLin;
using Microsoft.Xna.Framework;

namespace RenraLor
{
    /// <summary>
    /// Pooled event describing an overlap between two objects; call Return when done, and do not
    /// keep a reference after that.
    /// </summary>
    public class ObjectCollisionEvent : CollisionEvent
    {
        public PlatformObject SecondObject;
        public Vector2 Projection;

        /// <summary>
        /// True if any response has been performed, or false if this callback will be performed again
        /// </summary>
        public bool Response;

        /// <summary>
        /// Static pool for object collision events
        /// </summary>
        private static Calranix.Pool.Pool<ObjectCollisionEvent> _Pool = 
            new Calranix.Pool.Pool<ObjectCollisionEvent>(100, false, true, true);

        bool _PriorCollisionPossible;

        readonly Vector2[] _Velocities = new Vector2[2];

        public ObjectCollisionEvent()
        {
        }

        private void Setup(PlatformObject movingObject, PlatformObject secondObject, Vector2 projection, 
                           Vector2 movingVelocity, Vector2 secondVelocity)
        {
            _Object = movingObject;
            SecondObject = secondObject;
            Projection = projection;
            _Velocities[0] = movingVelocity;
            _Velocities[1] = secondVelocity;

            // A prior-overlap test needs a previous position for both objects, which an object
            // does not have on its first update.
            _PriorCollisionPossible = !_Object.FirstUpdate && !SecondObject.FirstUpdate;
        }

        public static ObjectCollisionEvent Get(PlatformObject movingObject, PlatformObject secondObject, Vector2 projection, 
                                               Vector2 movingVelocity, Vector2 secondVelocity)
        {
            ObjectCollisionEvent ev = _Pool.Get();

            if (ev != null)
            {
                ev.Initialise();
                ev.Setup(movingObject, secondObject, projection, movingVelocity, secondVelocity);
            }

            return ev;
        }
        public override void Return()
        {
            _Pool.Return(this);
        }
        public static Calranix.Pool.PoolMetric GetPoolMetrics()
        {
            return _Pool.GetMetrics();
        }

        internal void Initialise()
        {
            Response = false;
        }
        
        /// <summary>
        /// Gets the angle of the projection relative to a specified PlatformObject
        /// </summary>
        /// <param name="obj">The object the projection is taken from</param>
        /// <returns></returns>
        public Angle Angle(PlatformObject obj)
        {
            // Projection is stored from the moving object's side, so the other object sees it
            // reversed.
            if (obj == _Object)
                return Projection.Angle();
            else
                return Vector2.Negate(Projection).Angle();
        }

        /// <summary>
        /// Returns the separating projection vector of one of the two Collided objects (2nd object would be the negative of the separating vector if normal)
        /// </summary>
        /// <param name="obj">The object to return the projection for</param>
        /// <returns></returns>
        public Vector2 ObjectProjection(PlatformObject obj)
        {
            if (obj == _Object)
                return Projection;
            else
                return Vector2.Negate(Projection);
        }
        /// <summary>
        /// Gets the impulse velocity of the provided object. If negative, its moving into the second object. If positive, its moving out of the second object. If zero, its not moving towards or away from the second object.
        /// </summary>
        /// <param name="obj">The object to get the impulse velocity from</param>
        /// <returns></returns>
        public Vector2 ObjectVelocity(PlatformObject obj)
        {
            if (obj == _Object)
                return _Velocities[0];
            else if (obj == SecondObject)
                return _Velocities[1];

            // An object that is in neither role gets a zero velocity.
            return Vector2.Zero;
        }

        /// <summary>
        /// Gets the impulse velocity of the other object. If negative, its moving into this object. If positive, its moving out of this object. If zero, its not moving towards or away from this object.
        /// </summary>
        /// <param name="obj">Gets the impulse velocity of the other than the provided one</param>
        /// <returns></returns>
        public Vector2 OtherObjectVelocity(PlatformObject obj)
        {
            if (obj == _Object)
                return _Velocities[1];
            else if (obj == SecondObject)
                return _Velocities[0];

            return Vector2.Zero;
        }

        /// <summary>
        /// Gets the normal of the collided object relative to the other.
        /// </summary>
        /// <param name="obj">Which object to get the projection from</param>
        /// <returns></returns>
        public Vector2 ObjectNormal(PlatformObject obj)
        {
            Vector2 v = ObjectProjection(obj);

            // Normalizing a zero vector gives NaN, so a zero projection is returned as it is.
            if (v != Vector2.Zero)
            {
                v.Normalize();
            }
                
            return v;
        }

        /// <summary>
        /// Tells you whether the two objects were already overlapping at their previous positions,
        /// which separates a new contact from an ongoing one.
        /// </summary>
        public bool TestPriorCollision()
        {
            if (_PriorCollisionPossible)
            {
                Vector2 impulse; // Unused in this context.
                return BoundingArea.TestIntersection(_Object.BoundingArea, SecondObject.BoundingArea, _Object.PreviousPosition, SecondObject.PreviousPosition, out impulse);
            }
            else
                return false;
        }
    }
}
