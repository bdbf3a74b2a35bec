/*
 * Runs one rectangular enemy spawn zone loaded from a level stream: it works out whether the
 * player is close enough to activate it, counts down a spawn timer scaled by difficulty, and
 * queues spawn points either anywhere near the player or just outside the camera view. Update
 * drives everything each frame. It tracks camping time and a pause timer, picks a queue method by
 * location mode, then drains queued entries whose due time has passed into Spawn. Spawn asks the
 * RoseSpawnSystem for a character, aims it, gives it speed and adds it to the engine. Load builds
 * a zone and then applies the settings the constructor does not take.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Calranix;
using Calranix.Action;
using Calranix.BMaxStream;
using Calranix.LanviVio;
using AllaLin;
using RenraLor;
using Calranix.Pool;

namespace Rasternauts.Engine
{
  /// <summary>
  /// Spawn timings are in milliseconds; positions and distances are in world units.
  /// </summary>
  internal class RoseSpawnZone
  {
    private const float MinPlayerDistance = 4f;
    private const float MaxPlayerDistance = 14f;
    /// <summary>
    /// These are the squares of MinPlayerDistance and MaxPlayerDistance, so distance checks can
    /// skip a square root.
    /// </summary>
    private const float MinDistSquared = 16f;
    private const float MaxDistSquared = 196f;
    private const float MaxDistX = 20f;
    private const float MaxDistY = 15f;

    private const int SpawnQueueTime = 1000;
    private const int RareRate = 5;

    private const float OffScreenDistance = 2f;

    /// <summary>
    /// The camp constants below are not read in this class; SetCampLimit uses its own literals.
    /// </summary>
    private const int NoCampLimit = 0;
    private const int CampMinute = 60 * 1000;
    private const float ShortCampLimit = 1f;
    private const float MediumCampLimit = 2f;
    private const float LongCampLimit = 3f;

    private const int SpawnPauseTime = 5 * 1000;
    private const bool UseCamping = true;

    /// <summary>
    /// Left at 0, so on Easy and Normal the decrease branch only fires when the player has zero or
    /// fewer tokens.
    /// </summary>
    private int DecreaseDifficultyThreshold;
    private int IncreaseDifficultyThreshold = 10;

    /// <summary>
    /// Components are left, right, top and bottom in the order Load writes them. Update uses them
    /// as per-side limits for activation.
    /// </summary>
    public Vector4 ActiveDistance = Vector4.Zero;

    private enum Edge
    {
      Left,
      Right,
      Top,
      Bottom
    }

    private enum EdgeSpawn
    {
      Never,
      Rarely,
      Often
    }

    private enum SpawnLocation
    {
      Anywhere,
      OffScreen
    }

    private enum SpawnCampTime
    {
      None,
      Short,
      Medium,
      Long
    }

    /// <summary>
    /// A pending spawn. SpawnTime is a due time on _QueueTimer's clock, not an absolute time.
    /// </summary>
    private struct SpawnInfo
    {
      internal float X;
      internal float Y;
      internal int SpawnTime;
      internal Angle Angle;

      internal SpawnInfo(float x, float y, int time, Angle angle)
      {
        X = x;
        Y = y;
        SpawnTime = time;
        Angle = angle;
      }
    }

    private Bound _Bound;

    private int _SpawnTime;
    /// <summary>
    /// Counts down to the next spawn attempt. It may go negative; the overshoot carries into the
    /// next interval.
    /// </summary>
    private int _Timer;
    /// <summary>
    /// Only advances while the queue holds entries, and drops back to 0 once it empties.
    /// </summary>
    private int _QueueTimer;
    private Queue<SpawnInfo> _SpawnQueue;

    /// <summary>
    /// Sits between 0 and _CampLimit. It climbs while the zone is active and drains while it is
    /// not.
    /// </summary>
    private int _CampTimer;
    private int _CampLimit;
    private int _PauseTimer;

    private RoseSpawnSystem _SpawnSystem;
    private Angle? _Orientation;
    private Angle _OrientationRange;
    private float _SpawnSpeed;
    private SpawnLocation _Location;
    private EdgeSpawn[] _OffScreenEdge = new EdgeSpawn[4];
    /// <summary>
    /// Static, so every zone shares this list. GetValidEdges clears and refills it, and the results
    /// are read immediately in the same call.
    /// </summary>
    private static List<Edge> _AvailableEdges = new List<Edge>(4);
    private bool _LandEnemiesAtBase = false;

    internal RoseSpawnZone(float x, float y, float width, float height, int spawns, float spawnRate, string spawnProfile)
    {
      _Bound = new Bound(x, y, width, height);

      RoseSpawnSystem.DifficultyFlag difficultyFlags = RoseSpawnSystem.DifficultyFlag.ChangeMaxSpawns;
      _SpawnSystem = new RoseSpawnSystem(spawnProfile, spawns, UseCamping, difficultyFlags, true);
      _SpawnQueue = new Queue<SpawnInfo>(spawns);


      if (spawnRate > 0)
      {
        // The spawn rate is given in seconds, for example 1.5 becomes 1500 ms. A zero or negative
        // rate falls back to the profile default.
        _SpawnTime = (int)(1000 * spawnRate);
      }
      else
      {
        _SpawnTime = _SpawnSystem.GetDefaultSpawnRate();
      }

      _Timer = _SpawnSystem.GetFirstSpawnTime(_SpawnTime);
    }

    private void SetOrientation(Angle? orientation, Angle orientationRange)
    {
      _Orientation = orientation;
      _OrientationRange = orientationRange;
    }

    private void SetSpeed(float speed)
    {
      _SpawnSpeed = speed;
    }

    /// <summary>
    /// Short, Medium and Long each set a one-minute limit. Any other value, including None or an
    /// unknown number from the stream, sets 0, which turns camp tracking off.
    /// </summary>
    private void SetCampLimit(SpawnCampTime campTime)
    {
      switch (campTime)
      {
        case SpawnCampTime.Short:
          _CampLimit = 60 * 1000;
          break;
        case SpawnCampTime.Medium:
          _CampLimit = 60 * 1000;
          break;
        case SpawnCampTime.Long:
          _CampLimit = 60 * 1000;
          break;
        default:
          _CampLimit = 0;
          break;
      }
    }

    internal void Update(int time, RoseEngine engine)
    {
      // This count is taken before the update can enqueue anything, so the spawn check below sees
      // the earlier queue size.
      int queued = _SpawnQueue.Count;
      if (queued > 0)
      {
        _QueueTimer += time;
      }

      Vector2 playerPos = engine.Player.Physical.Bound.Centre;
      Vector2 pointVector = _Bound.GetPointVector(engine.Player.Physical.Bound.Centre);

      Vector2 distVector = Vector2.Zero;
      // The sign of each component picks which ActiveDistance side limits it. A zero component
      // leaves its limit at 0, and that still passes because 0 <= 0.
      if (pointVector.X > 0)
      {
        distVector.X = ActiveDistance.X;
      }
      else if (pointVector.X < 0)
      {
        distVector.X = ActiveDistance.Y;
      }

      if (pointVector.Y > 0)
      {
        distVector.Y = ActiveDistance.Z;
      }
      else if (pointVector.Y < 0)
      {
        distVector.Y = ActiveDistance.W;
      }

      // For example, pointVector (3, -2) with ActiveDistance (5, 1, 4, 6) tests 3 <= 5 and 2 <= 6,
      // so the zone is active.
      bool active = Math.Abs(pointVector.X) <= distVector.X
        && Math.Abs(pointVector.Y) <= distVector.Y;

      if (_CampLimit > 0)
      {
        if (active)
        {
          _CampTimer += time;
          if (_CampTimer > _CampLimit)
          {
            _CampTimer = _CampLimit;
          }
        }
        else
        {
          _CampTimer -= time;
          if (_CampTimer < 0)
          {
            _CampTimer = 0;
          }
        }
      }

      bool pauseSpawning;
      DifficultyLevel difficulty = GetAdjustedDifficulty(engine, out pauseSpawning);
      UpdatePauseTimer(difficulty, time);

      // Spawning needs the pause to be over and at least one spawn left, counting entries already
      // queued.
      if (_PauseTimer <= 0 && _SpawnSystem.SpawnsRemaining + queued > 0)
      {
        if (active)
        {
          int adjTime = _SpawnSystem.AdjustTimeUpdate(difficulty, time);
          _Timer -= adjTime;

          if (_Timer <= 0)
          {
            //spawn
            switch (_Location)
            {
              case SpawnLocation.Anywhere:
                QueueAnywhereSpawn(engine, playerPos);
                break;
              case SpawnLocation.OffScreen:
                QueueOffScreenSpawn(engine, playerPos);
                break;
            }

            // The next interval is 0.66 to 1.33 times the base. For a 2000 ms rate, that adds 1320
            // to 2660 ms on top of any overshoot.
            _Timer += (int)RandomNumber.Float(_SpawnTime * 0.66f, _SpawnTime * 1.33f);
          }
        }
      }

      bool doDequeue = false;
      // Entries are stored in due order because each one is queued relative to the current queue
      // clock. The loop can stop at the first entry that is not yet due.
      while (!doDequeue && _SpawnQueue.Count > 0)
      {
        if (_SpawnQueue.Peek().SpawnTime <= _QueueTimer)
        {
          Spawn(engine, playerPos, _SpawnQueue.Dequeue());
        }
        else
        {
          doDequeue = true;
        }
      }

      if (_SpawnQueue.Count == 0)
      {
        _QueueTimer = 0;
      }
    }

    /// <summary>
    /// While a pause is running, how fast it runs down depends on difficulty. Easy drops to 1 ms
    /// per update, Hard runs 1.5 times faster (16 ms becomes 24), and Extreme clears the whole
    /// pause in one update. Other levels use the real elapsed time.
    /// </summary>
    private void UpdatePauseTimer(DifficultyLevel difficulty, int time)
    {
      if (_PauseTimer > 0)
      {
        switch (difficulty)
        {
          case DifficultyLevel.Easy:
            time = 0;
            break;
          case DifficultyLevel.Hard:
            time = (int) (time * 1.5f);
            break;
          case DifficultyLevel.Extreme:
            time = SpawnPauseTime;
            break;
        }

        // This floor keeps the countdown moving even when the adjusted step is zero.
        if (time <= 0)
        {
          time = 1;
        }

        _PauseTimer -= time;
      }
      else
      {
        // A new 5000 ms pause starts only once the previous one has finished and the spawn system
        // reports its pause limit.
        if (_SpawnSystem.IsPauseLimitReached())
        {
          _PauseTimer = SpawnPauseTime;
        }
      }
    }

    private void QueueAnywhereSpawn(RoseEngine engine, Vector2 playerPos)
    {
      Bound spawnArea = new Bound();
      
      //center around player
      spawnArea.X = Math.Max(_Bound.Left, playerPos.X - MaxDistX);
      spawnArea.Width = Math.Min(_Bound.Right, playerPos.X + MaxDistX) - spawnArea.Left;

      spawnArea.Y = Math.Max(_Bound.Top, playerPos.Y - MaxDistY);
      spawnArea.Height = Math.Min(_Bound.Bottom, playerPos.Y + MaxDistY) - spawnArea.Top;

      Vector2 pos = new Vector2(RandomNumber.Float(spawnArea.Left, spawnArea.Right),
        RandomNumber.Float(spawnArea.Top, spawnArea.Bottom));

      float distSquared = (pos - playerPos).LengthSquared();
      bool queue = true;

      // A point closer than 4 units is pushed out to exactly 4 units in the same direction. For
      // example, player (10,10) and sample (11,10) become (14,10). The result is then clamped into
      // the zone, and if clamping brings it back inside 4 units, nothing is queued.
      if (distSquared < MinDistSquared)
      {
        pos = _Bound.LimitPoint(playerPos + VectorExtensions.CreateMagnitude(MinPlayerDistance,
          VectorExtensions.AngleAToB(playerPos, pos)));

        distSquared = (pos - playerPos).LengthSquared();
        queue = distSquared >= MinDistSquared;
      }

      if (queue)
      {
        Angle spawnAngle = _Orientation.HasValue ? _Orientation.Value : Angle.Zero;
        // This spawn is due 1000 ms later. The red explosion added at the same point acts as a
        // warning before the enemy appears.
        _SpawnQueue.Enqueue(new SpawnInfo(pos.X, pos.Y, _QueueTimer + SpawnQueueTime, spawnAngle));
        Emitter emitter = RoseParticle.CreateEmitter(pos, EmitterType.Explosion,
          ParticleType.Explosion, 1f, Angle.Zero, Color.Red, 0f);
        engine.World.AddVisual(emitter);
      }
    }

    private void QueueOffScreenSpawn(RoseEngine engine, Vector2 playerPos)
    {
      bool doSpawn = false;

      Bound validEdges = GetValidEdges(engine);

      //get edge
      Edge chosenEdge = Edge.Left;
      if (_AvailableEdges.Count > 0)
      {
        // Edges that GetValidEdges keeps are either Rarely or Often, so every edge that is not
        // Rarely counts as Often here.
        int numRare = 0;
        int numOften = 0;
        foreach (Edge edge in _AvailableEdges)
        {
          if (_OffScreenEdge[(int)edge] == EdgeSpawn.Rarely)
          {
            numRare++;
          }
          else
          {
            numOften++;
          }
        }

        bool spawnRare = false;

        // Rare edges are only considered from Hard difficulty upward, and only when
        // RandomNumber.Int(1, RareRate) returns 1.
        if (numRare > 0 && RoseDifficulty.Difficulty >= DifficultyLevel.Hard)
        {
          spawnRare = (RandomNumber.Int(1, RareRate) == 1);
        }

        int numEdge;
        EdgeSpawn edgeSpawn;
        if (spawnRare)
        {
          numEdge = numRare;
          edgeSpawn = EdgeSpawn.Rarely;
        }
        else
        {
          numEdge = numOften;
          edgeSpawn = EdgeSpawn.Often;
        }

        // If the chosen group is empty, for example only rare edges are open and the roll went to
        // Often, nothing is queued this time.
        if (numEdge > 0)
        {
          doSpawn = true;
          int edgeRand = RandomNumber.Int(0, numEdge - 1);

          // This counts down over the edges of the chosen group, and the edge where the count
          // reaches -1 wins. With matching edges [Left, Top] and edgeRand 1, Left takes it to 0
          // and Top to -1, so Top is chosen.
          foreach (Edge edge in _AvailableEdges)
          {
            if (_OffScreenEdge[(int)edge] == edgeSpawn)
            {
              edgeRand--;

              if (edgeRand == -1)
              {
                chosenEdge = edge;
              }
            }
          }
        }
      }

      if (doSpawn)
      {
        Vector2 pos = Vector2.Zero;
        Angle direction = Angle.Zero;
        switch (chosenEdge)
        {
          case Edge.Left:
            // Landing at the base pins the left and right edge spawns to the zone's bottom instead
            // of a random height.
            if (_LandEnemiesAtBase)
            {
              pos = new Vector2(validEdges.Left, _Bound.Bottom);
            }
            else
            {
              // The random height is inset by OffScreenDistance from each end of the edge.
              pos = new Vector2(validEdges.Left, RandomNumber.Float(validEdges.Top + OffScreenDistance, validEdges.Bottom - OffScreenDistance));
            }
            direction = Angle.Right;
            break;
          case Edge.Right:
            if (_LandEnemiesAtBase)
            {
              pos = new Vector2(validEdges.Right, _Bound.Bottom);
            }
            else
            {
              pos = new Vector2(validEdges.Right, RandomNumber.Float(validEdges.Top + OffScreenDistance, validEdges.Bottom - OffScreenDistance));
            }
            direction = Angle.Left;
            break;
          case Edge.Top:
            pos = new Vector2(RandomNumber.Float(validEdges.Left + OffScreenDistance, validEdges.Right - OffScreenDistance),
              validEdges.Top);
            direction = Angle.Down;
            break;
          case Edge.Bottom:
            pos = new Vector2(RandomNumber.Float(validEdges.Left + OffScreenDistance, validEdges.Right - OffScreenDistance),
              validEdges.Bottom);
            direction = Angle.Up;
            break;
        }

        pos = _Bound.LimitPoint(pos);
        // No delay is added, so the entry is already due and the drain loop in Update spawns it in
        // the same update.
        _SpawnQueue.Enqueue(new SpawnInfo(pos.X, pos.Y, _QueueTimer, direction));
      }
    }

    private Bound GetValidEdges(RoseEngine engine)
    {
      // The camera's world view is grown by 2 units, so the returned rectangle's sides are spawn
      // lines just out of sight.
      Bound camScreen = engine.World.Camera.GetWorldScreen();
      camScreen.Inflate(OffScreenDistance);

      _AvailableEdges.Clear();

      if (camScreen.Overlap(_Bound))
      {
        // A side is offered only if its edge flag is not Never and that side's line falls within
        // the zone's span on the same axis.
        if (_OffScreenEdge[(int)Edge.Left] != EdgeSpawn.Never &&
          camScreen.Left >= _Bound.Left &&
          camScreen.Left <= _Bound.Right)
        {
          _AvailableEdges.Add(Edge.Left);
        }

        if (_OffScreenEdge[(int)Edge.Right] != EdgeSpawn.Never &&
          camScreen.Right >= _Bound.Left &&
          camScreen.Right <= _Bound.Right)
        {
          _AvailableEdges.Add(Edge.Right);
        }

        if (_OffScreenEdge[(int)Edge.Top] != EdgeSpawn.Never &&
          camScreen.Top >= _Bound.Top &&
          camScreen.Top <= _Bound.Bottom)
        {
          _AvailableEdges.Add(Edge.Top);
        }

        if (_OffScreenEdge[(int)Edge.Bottom] != EdgeSpawn.Never &&
          camScreen.Bottom >= _Bound.Top &&
          camScreen.Bottom <= _Bound.Bottom)
        {
          _AvailableEdges.Add(Edge.Bottom);
        }
      }

      return camScreen;
    }

    private void Spawn(RoseEngine engine, Vector2 playerPos, SpawnInfo info)
    {
      Vector2 pos = new Vector2(info.X, info.Y);
      // If the spawn system returns null, the queued entry has still been used up and nothing
      // appears.
      RoseCharacter character = _SpawnSystem.Spawn(RoseDifficulty.Difficulty, pos);
      if (character != null)
      {
        // Without a fixed orientation, the character faces the player. With one, off-screen spawns
        // add it to the inward edge direction. Anywhere spawns already carry the orientation from
        // when they were queued.
        if (!_Orientation.HasValue)
        {
          info.Angle = VectorExtensions.AngleAToB(pos, playerPos);
        }
        else if(_Location == SpawnLocation.OffScreen)
        {
          info.Angle += _Orientation.Value;
        }

        // A random offset within plus or minus _OrientationRange is added in every case.
        info.Angle += (Angle)RandomNumber.Float(-(float)_OrientationRange, (float)_OrientationRange);
        MovingPlatformObject physObj = character.Physical as MovingPlatformObject;
        // if it is a moving platform object then set it's velocity
        if (physObj != null)
        {
          physObj.Velocity = VectorExtensions.CreateMagnitude(_SpawnSpeed, info.Angle);
        }
        
        engine.ObjectManager.AddNPC(character);

        // Off-screen spawns get no explosion because they appear out of view.
        if (character.Visual != null && _Location != SpawnLocation.OffScreen)
        {
          Emitter emitter = RoseParticle.CreateEmitter(pos, EmitterType.Explosion,
            ParticleType.Explosion, 1f, Angle.Zero, character.Visual.Color, 0f);
          engine.World.AddVisual(emitter);
        }
      }
    }

    private DifficultyLevel GetAdjustedDifficulty(RoseEngine engine, out bool pauseSpawning)
    {
      DifficultyLevel difficulty = RoseDifficulty.Difficulty;
      pauseSpawning = false;

      // Difficulty is only adjusted once the camp timer has reached its cap. Otherwise the global
      // difficulty is returned as it is.
      if (_CampLimit > 0 && _CampTimer >= _CampLimit)
      {
        int tokens = engine.Player.Tokens;

        switch (difficulty)
        {
          case DifficultyLevel.Easy:
            if (tokens <= DecreaseDifficultyThreshold)
            {
              pauseSpawning = true;
            }
            break;
          case DifficultyLevel.Normal:
          case DifficultyLevel.Hard:
          {
            if (tokens <= DecreaseDifficultyThreshold)
            {
              // These branches step the enum by one value. For example, on Normal with 12 tokens,
              // 12 >= 10 moves one value up.
              difficulty--;
            }
            else if (tokens >= IncreaseDifficultyThreshold)
            {
              difficulty++;
            }
            break;
          }
        }
      }

      return difficulty;
    }

    internal void Reset()
    {
      // Restores the zone to its freshly built state: the first spawn delay, an empty queue, and
      // cleared camp and pause timers.
      _Timer = _SpawnSystem.GetFirstSpawnTime(_SpawnTime);
      _SpawnSystem.Reset();
      _SpawnQueue.Clear();
      _QueueTimer = 0;
      _CampTimer = 0;
      _PauseTimer = 0;
    }

    /// <summary>
    /// The fields are read in a fixed order that defines the stream format. Moving or removing any
    /// read shifts every value after it.
    /// </summary>
    internal static RoseSpawnZone Load(BMaxStream stream)
    {
      float x = stream.ReadFloat();
      float y = stream.ReadFloat();

      float width = stream.ReadFloat();
      float height = stream.ReadFloat();
      int spawns = stream.ReadInt();
      float spawnRate = stream.ReadFloat();
      string spawnProfile = stream.ReadString();
        
      SpawnCampTime campTime = (SpawnCampTime)stream.ReadInt();

      bool randomDir = stream.ReadBool();
      Angle spawnOrientation = Angle.FromDegrees(stream.ReadFloat());
      Angle spawnOrientationRange = Angle.FromDegrees(stream.ReadFloat());

      float spawnSpeed = stream.ReadFloat();
      bool convergeOnPlayer = stream.ReadBool();

      SpawnLocation spawnLocation = (SpawnLocation)stream.ReadByte();
      EdgeSpawn leftSpawn = (EdgeSpawn)stream.ReadByte();
      EdgeSpawn rightSpawn = (EdgeSpawn)stream.ReadByte();
      EdgeSpawn topSpawn = (EdgeSpawn)stream.ReadByte();
      EdgeSpawn bottomSpawn = (EdgeSpawn)stream.ReadByte();

      bool spawnAtBase = stream.ReadByte() > 0;

      float activeLeftDist = stream.ReadFloat();
      float activeRightDist = stream.ReadFloat();
      float activeTopDist = stream.ReadFloat();
      float activeBottomDist = stream.ReadFloat();

      Angle? orientation = null;
      // When random direction is set, the orientation is left null, so Spawn aims each character
      // at the player.
      if (!randomDir)
      {
        orientation = spawnOrientation;
      }

      RoseSpawnZone zone = new RoseSpawnZone(x, y, width, height, spawns, spawnRate, spawnProfile);
      zone.SetCampLimit(campTime);
      zone.SetOrientation(orientation, spawnOrientationRange);
      zone.SetSpeed(spawnSpeed);

      zone._Location = spawnLocation;
      zone._OffScreenEdge[(int)Edge.Left] = leftSpawn;
      zone._OffScreenEdge[(int)Edge.Right] = rightSpawn;
      zone._OffScreenEdge[(int)Edge.Top] = topSpawn;
      zone._OffScreenEdge[(int)Edge.Bottom] = bottomSpawn;
      zone._LandEnemiesAtBase = spawnAtBase;

      // The four active distances are packed into X, Y, Z and W in the order left, right, top and
      // bottom.
      zone.ActiveDistance = new Vector4(activeLeftDist, activeRightDist, activeTopDist, activeBottomDist);

      return zone;
    }
  }
}
