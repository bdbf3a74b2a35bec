/*
 * Animates one body of liquid inside a terrain. It moves a level toward a target at a speed scaled
 * by difficulty, adds a sine wave to get the drawn surface, keeps a linked light at the level and
 * spawns splash effects along its width. Update runs the level step and then the splash step each
 * frame, with time in milliseconds. ChangeLevel, Start and Stop set the state that
 * UpdateWaterLevel consumes, and Reset returns to the level set at construction. Whether
 * non-deadly liquids splash depends on one static flag shared by all instances.
 */
using Calranix.BMaxStream;
using Calranix.LanviVio;
using AllaLin;
using RenraLor;
using Microsoft.Xna.Framework;
using System;

namespace Rasternauts.Engine;

internal class RoseLiquid : TerrainLiquid
{
    private const float WaveAmplitude = 0.1f;
    private const float LightDepth = 0.25f;
    private const int WaveCycleTime = 3000;
    private const float WaveFrequency = 1.0f / 3.0f;

    private const float SplashSegmentLength = 1.0f;
    private const int SplashTime = 500;
    private const int SplashTimeVariance = 100;
    private const float SplashOffset = 0.2f;
    private const int SplashZ = 50;
    private const bool AllowSplashes = true;

    /// <summary>
    /// Milliseconds within 0 to WaveCycleTime; each liquid starts at a random phase.
    /// </summary>
    private int _WaveTimer;
    private int[] _SplashTimers;
    private float _SplashSegmentLength;
    private bool _BigSplash;
    private static bool _AllowSmallWaterSplashes;

    private bool _ChangeLevel;
    private float _CurrentLevel;
    private float _LevelLimit;
    private float _Speed;
    private int _Id;
    private int _LightId;
    private readonly float _DefaultLevel;

    #region Properties

    internal int Id => _Id;

    #endregion

    internal RoseLiquid(Vector2 topLeft, Vector2 bottomRight, LiquidDamage damage) : base(topLeft, bottomRight, damage)
    {
        _WaveTimer = RandomNumber.Int(1, WaveCycleTime);
        // The default level is the top edge plus WaveAmplitude; for example, topLeft.Y 10 gives
        // 10.1, which Reset restores.
        _CurrentLevel = _DefaultLevel = topLeft.Y + WaveAmplitude;

        // The width is split into segments about SplashSegmentLength long, each with its own
        // timer. A width of 5.4 gives 5 segments of 1.08, and a width of 0.6 gives one segment of
        // 0.6.
        var segments = Bound.Width <= SplashSegmentLength ? 1 : (int)Math.Round(Bound.Width / SplashSegmentLength);
        _SplashTimers = new int[segments];
        _SplashSegmentLength = Bound.Width / segments;

        for (var i = 0; i < segments; i++)
            _SplashTimers[i] = RandomNumber.Int(1, SplashTime);

        _BigSplash = damage == LiquidDamage.Deadly;
    }

    /// <summary>
    /// Stores a target and a signed speed toward it. With speed 0 the level jumps to the limit and
    /// speed becomes 1, so the next update overshoots slightly, is clamped back and ends the
    /// change. A level already at the limit stops movement.
    /// </summary>
    internal void ChangeLevel(float limit, float speed)
    {
        if (_CurrentLevel != limit)
        {
            _ChangeLevel = true;
            _LevelLimit = limit;
            if (speed == 0)
            {
                // Instant change.
                _CurrentLevel = _LevelLimit;
                speed = 1;
            }
            if (_CurrentLevel > _LevelLimit)
                _Speed = Math.Abs(speed) * -1;
            else
                _Speed = Math.Abs(speed);
        }
        else
            _ChangeLevel = false;
    }

    internal void Start()
    {
        _ChangeLevel = true;
    }

    internal void Stop()
    {
        _ChangeLevel = false;
    }

    /// <summary>
    /// Scales _Speed by difficulty: a speed of 2 becomes 1 on Easy, 1.6 on Normal, and stays 2
    /// otherwise.
    /// </summary>
    private float GetSpeedForDifficulty()
    {
        var levelSpeed = _Speed;
        switch (RoseDifficulty.Difficulty)
        {
            case DifficultyLevel.Easy:
                levelSpeed *= 0.5f;
                break;

            case DifficultyLevel.Normal:
                levelSpeed *= 0.8f;
                break;

            default:
                break;
        }
        return levelSpeed;
    }

    internal void Update(int time, Vector2 terrainPosition, RoseEngine engine)
    {
        UpdateWaterLevel(engine, time);
        UpdateSplashes(time, terrainPosition, engine);
    }

    private void UpdateWaterLevel(RoseEngine engine, int time)
    {
        var level = _CurrentLevel;
        if (_ChangeLevel)
        {
            var moveSpeed = GetSpeedForDifficulty();
            // Speed is per second and time is in milliseconds, so a speed of -0.8 over 16 ms moves
            // the level by -0.0128. Overshooting the limit in either direction clamps to it and
            // ends the change.
            var amount = moveSpeed * (time / 1000.0f);
            if (amount > 0)
            {
                level += amount;
                if (level > _LevelLimit)
                {
                    level = _LevelLimit;
                    _ChangeLevel = false;
                }
            }
            else if (amount < 0)
            {
                level += amount;
                if (level < _LevelLimit)
                {
                    level = _LevelLimit;
                    _ChangeLevel = false;
                }
            }
        }

        // The wave phase advances only while the level is still, so the wave holds its shape
        // during a level change.
        if (!_ChangeLevel)
        {
            _WaveTimer += time;
            if (_WaveTimer >= WaveCycleTime)
                _WaveTimer -= WaveCycleTime;
        }

        // sin(2π/3 · t), with t in seconds, repeats every 3 s and matches WaveCycleTime of 3000
        // ms, so the wrap above causes no jump in the surface.
        var surface = level + (float)(WaveAmplitude * Math.Sin(2 * Math.PI / 3 * (_WaveTimer / 1000.0d)));

        SetLevel(engine, level);
        UpdateSurface(surface);
    }

    private void UpdateSplashes(int time, Vector2 terrainPosition, RoseEngine engine)
    {
        if (_AllowSmallWaterSplashes || _BigSplash)
        {
            var top = Bound.Top;
            // Deadly liquids always splash, from SplashOffset past the top edge; other liquids
            // splash only when the static rule allows.
            if (_BigSplash) top += SplashOffset;
            var rect = Extra as VectorRect;
            var color = Color.White;
            if (rect != null) color = rect.Color;

            for (var i = 0; i < _SplashTimers.Length; i++)
            {
                _SplashTimers[i] += time;
                if (_SplashTimers[i] >= SplashTime)
                {
                    var splashXOffset = Bound.Left + (_SplashSegmentLength * i);
                    var splashPosition = terrainPosition + new Vector2(splashXOffset + RandomNumber.Float(0, _SplashSegmentLength), top);
                    if (engine.World.Camera.IsPositionOnScreen(splashPosition, true))
                        engine.EffectsManager.CreateSplash(splashPosition, color, _BigSplash, SplashZ, false, LiquidDamage.Deadly);

                    // Subtracting SplashTime plus a random variance keeps any leftover time and
                    // staggers the next splash to roughly 400 to 600 ms later; the timer resets
                    // even when the splash was off screen.
                    _SplashTimers[i] -= SplashTime + RandomNumber.Int(-SplashTimeVariance, SplashTimeVariance);
                }
            }
        }
    }

    internal static void SetWaterSplashRules(string backgroundName)
    {
        // Static, so the last area populated decides small-splash behaviour for every liquid.
        _AllowSmallWaterSplashes = backgroundName == "Rain Forest";
    }

    private void UpdateSurface(float surface)
    {
        SetSurface(surface);

        if (Extra is VectorRect rect)
            rect.SetDimensions(new Bound(Bound.Location * 48f, Bound.Width * 48f, Bound.Height * 48f));
    }

    private void SetLevel(RoseEngine engine, float level)
    {
        _CurrentLevel = level;
        // A light id of -1 or less means no linked light; otherwise the light with that id is kept
        // LightDepth from the level.
        if (_LightId > -1)
        {
            if (engine.GetAreaObject(_LightId) is RoseLight light)
                light.SetYPosition(level + LightDepth);
        }
    }

    internal void Reset()
    {
        _ChangeLevel = false;
        _CurrentLevel = _DefaultLevel;
        UpdateSurface(_CurrentLevel);
    }

    #region Load Functions

    /// <summary>
    /// The liquid id and light id follow the geometry in the stream; a positive id also places the
    /// surface at terrainTop at load time.
    /// </summary>
    internal static RoseLiquid Load(Vector2 topLeft, Vector2 bottomRight, LiquidDamage damage, float terrainTop, BMaxStream stream)
    {
        var liquid = new RoseLiquid(topLeft, bottomRight, damage);
        liquid._Id = stream.ReadInt();
        liquid._LightId = stream.ReadInt();
        if (liquid._Id > 0)
            liquid.SetSurface(terrainTop);

        return liquid;
    }

    #endregion
}
