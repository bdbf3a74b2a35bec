/*
 * A level marker with a position and a facing, set to CollisionSupport.None. RoseEngine places the
 * player on it when loading a checkpoint and copies its Orientation. LoadContent must run before
 * any is constructed, since the constructor copies the static bounding circle.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Calranix.BMaxStream;
using Calranix.LanviVio;
using AllaLin;
using RenraLor;

namespace Rasternauts.Engine
{
    class RoseSpawnPoint : RoseObject
    {
        private const float SpawnRadius = 1f;

        private Angle _Orientation;
        private static BoundingArea _BoundArea;

        internal Angle Orientation
        {
            get { return _Orientation; }
        }

        internal RoseSpawnPoint() : this(Vector2.Zero, 0){ }

        internal RoseSpawnPoint(Vector2 position, Angle orientation)
        {
            Physical = new PlatformObject(this);
            Physical.BoundingArea = _BoundArea;
            Physical.CollisionSupport = CollisionSupport.None;
            SetPosition(position);

            _Orientation = orientation;
        }

        internal static void LoadContent(ContentManager content)
        {
            _BoundArea = new BoundingCircle(SpawnRadius, BoundingAutoHandle.Centre);
        }

        internal static RoseSpawnPoint Load(BMaxStream stream)
        {
            float x =   stream.ReadFloat();
            float y =   stream.ReadFloat();
            int layer = stream.ReadInt();
            // The facing is stored in degrees in the level data.
            Angle angle = Angle.FromDegrees(stream.ReadFloat());

            RoseSpawnPoint spawn = new RoseSpawnPoint(new Vector2(x, y), angle);
            spawn.SetLayer(layer);
            return spawn;
        }
    }
}
