/*
 * Holds the state every world object shares: position, layer, focus and grid flags, and a bound
 * derived from position. Each step the world calls PrepareUpdate on every visible object, which
 * re-grids it if SetPosition asked for it, runs the focus test and recomputes its bound.
 * PostUpdate follows only for objects that were in focus.
 */
using System;
using AllaLin;
using Microsoft.Xna.Framework;

namespace RenraLor {
    // All objects in world inherit from this class
    public class PlatformObject {
        public Vector2 Position;
        public virtual Vector2 PreviousPosition { get { return Position; } }

        public int Layer = 0;
        public int Z = 0;

        // Dont update
        public bool Hidden = false;

        /// <summary>
        /// Weak, so the object doesn't keep its owner alive; once the owner is collected, Target is
        /// null.
        /// </summary>
        public WeakReference Owner;

        // Is in focus
        public bool InFocus = false;

        public bool UseGrid = true;
        internal int GridCellIndex = -1;

        public BoundingArea BoundingArea = null;
        public Bound Bound;

        public bool AlwaysTest = false;
        bool _RefreshGrid = false;

        public FocusRules FocusRules = FocusRules.NoUpdate;
        public CollisionSupport CollisionSupport = CollisionSupport.None;

        internal bool FirstUpdate = true;
        internal int _CollisionCheckOrder = -1;

        public PlatformObject(Object owner) {
            this.Owner = new WeakReference(owner);
        }

        public virtual void Initialise() {
            Position = Vector2.Zero;
            Layer = 0;
            Z = 0;
            Hidden = false;
            FirstUpdate = true;
            GridCellIndex = -1;
            InFocus = true;
        }

        public void SetPosition(Vector2 position) {
            this.Position = position;
            UpdateBound();
            // The grid cell isn't moved here; PrepareUpdate refreshes it on the next step when
            // UseGrid is set.
            _RefreshGrid = true;
        }

        internal virtual void PrepareUpdate(PlatformWorld world, Vector2 focusPosition, float width, float height) {
            if (_RefreshGrid && UseGrid) world.Grid.Refresh(this);

            // AlwaysInFocus skips the distance test. Width and height act as half-extents around
            // the focus point: with focus X 0 and width 10, an object at X 15 is out of focus, but
            // with DoubleFocus the limit is 20 and it is in.
            if ((this.FocusRules & FocusRules.AlwaysInFocus) == FocusRules.AlwaysInFocus) {
                InFocus = true;
            } else {
                if ((this.FocusRules & FocusRules.DoubleFocus) != 0) {
                    width *= 2f;
                    height *= 2f;
                }

                if (Math.Abs(focusPosition.X - Position.X) > width) InFocus = false;
                else if (Math.Abs(focusPosition.Y - Position.Y) > height) InFocus = false;
                else InFocus = true;
            }

            UpdateBound();
        }

        internal virtual void PostUpdate(float timeElapsed) {
            // The world calls this only for focus objects, so FirstUpdate stays true until the
            // object's first in-focus step.
            FirstUpdate = false;
        }

        private void UpdateBound() {
            // Without a bounding area the bound is a zero-size box at Position.
            if (this.BoundingArea != null) Bound = this.BoundingArea.Bound(Position);
            else Bound = new Bound(Position, 0f, 0f);
        }

        public virtual void Reset() {
        }
    }
}
