using System.Collections.Generic;
using AllaLin;
using Calranix.Log;
using Microsoft.Xna.Framework;
using RenraLor;
using Xunit;

public class PhysicsTests
{
	const float Step = 1f / 60;

	// What one drained event said, read before it goes back to its pool.
	class Seen
	{
		public PlatformObject Object, Second;
		public bool Floor, Response, BrokeSurface;
		public LiquidSubmersion? Submersion;
	}

	// A world set up as RoseWorld's constructor and SetDimensions set it up.
	static PlatformWorld NewWorld(float width, float height)
	{
		Logger.Initialise(System.IO.Path.GetTempPath(), "physics-tests", false, false);
		PlatformWorld world = new PlatformWorld(6, 1);
		world.MinSpeed = 0.16f;
		world.FocusHeight = 15;
		world.FocusWidth = 20;
		world.Gravity = new Vector2(0, 9.81f * 3);
		world.Bound = new Bound(0, 0, width, height);
		return world;
	}

	// A walker as RoseLand and RoseBiped make one: a 1 x 1.5 box standing on its bottom centre.
	static AdvancedPlatformObject NewWalker(PlatformWorld world, Vector2 position)
	{
		AdvancedPlatformObject walker = new AdvancedPlatformObject(null);
		walker.Initialise();
		walker.BoundingArea = new BoundingRect(1f, 1.5f, BoundingAutoHandle.Bottom);
		walker.CollisionSupport = CollisionSupport.Terrain | CollisionSupport.Object | CollisionSupport.Report;
		walker.ModeSupport = PlatformMode.Floor;
		walker.MaxWalkAngle = Angle.FromDegrees(42);
		walker.MaxSlideAngle = Angle.FromDegrees(60);
		walker.Mass = 1;
		walker.SetPosition(position);
		world.AddObject(walker);
		return walker;
	}

	static Terrain AddTerrain(PlatformWorld world, float width, float height, params TerrainObject[] objects)
	{
		Terrain terrain = new Terrain(width, height);
		foreach(TerrainObject obj in objects) terrain.AddObject(obj);
		terrain.BuildGrid(5, 5);
		world.AddTerrain(terrain);
		return terrain;
	}

	// One frame as RoseWorld runs it (the physics thread, then the owners), with the events
	// drained as RoseEngine.UpdateCollisions drains them.
	static List<Seen> Frame(PlatformWorld world, Vector2 focus)
	{
		world.FocusPosition = focus;
		world.UpdateSeconds = Step;
		world.ThreadStart.Set();
		world.ThreadFinish.WaitOne();
		world.UpdateFocusObjectOwners();

		List<Seen> seen = new List<Seen>();
		while(world.CollisionEvents > 0)
		{
			CollisionEvent e = world.NextCollisionEvent();
			Seen s = new Seen { Object = e.Object };
			TerrainCollisionEvent terrainEvent = e as TerrainCollisionEvent;
			ObjectCollisionEvent objectEvent = e as ObjectCollisionEvent;
			LiquidCollisionEvent liquidEvent = e as LiquidCollisionEvent;
			if(terrainEvent != null) s.Floor = terrainEvent.IsFloor;
			if(objectEvent != null)
			{
				s.Second = objectEvent.SecondObject;
				s.Response = objectEvent.Response;
			}
			if(liquidEvent != null)
			{
				s.Submersion = liquidEvent.Submersion;
				s.BrokeSurface = liquidEvent.BrokeSurface;
			}
			seen.Add(s);
			e.Return();
		}
		return seen;
	}

	[Fact]
	public void DroppedWalkerFallsLandsAndStopsOnTheGround()
	{
		PlatformWorld world = NewWorld(40, 30);
		AddTerrain(world, 40, 30, new TerrainBlock(new Vector2(0, 20), new Vector2(40, 30), false, TerrainRect.ShowLines.All));
		AdvancedPlatformObject walker = NewWalker(world, new Vector2(10, 10));

		bool landedWithEvent = false;
		for(int i = 0; i < 120; i++)
			foreach(Seen s in Frame(world, walker.Position))
				landedWithEvent |= s.Object == walker && s.Floor;

		Assert.True(landedWithEvent);
		Assert.Equal(PlatformMode.Floor, walker.PlatformMode);
		Assert.Equal(20f, walker.Position.Y, 2);
		Assert.Equal(10f, walker.Position.X, 3);

		// Resting: another second leaves it where it stood.
		for(int i = 0; i < 60; i++) Frame(world, walker.Position);
		Assert.Equal(20f, walker.Position.Y, 2);
	}

	[Fact]
	public void WalkerWalksUpASlope()
	{
		// The ground rises 10 units over 40 to the right (Y grows downward).
		Line slope = new Line(0, 25, 40, 15);
		PlatformWorld world = NewWorld(40, 30);
		AddTerrain(world, 40, 30, new TerrainSurface(slope.Start, slope.End));
		AdvancedPlatformObject walker = NewWalker(world, new Vector2(10, 20));

		for(int i = 0; i < 60; i++) Frame(world, walker.Position);
		Assert.Equal(PlatformMode.Floor, walker.PlatformMode);

		for(int i = 0; i < 120; i++)
		{
			walker.FloorVelocity = 3;
			Frame(world, walker.Position);
			Assert.Equal(PlatformMode.Floor, walker.PlatformMode);
		}

		Assert.InRange(walker.Position.X, 15.5f, 16.5f);
		// The base rests on the slope under its right floor sensor, a little up the hill.
		Assert.Equal(slope.PointY(walker.Position.X + 0.45f).Y, walker.Position.Y, 1);
		Assert.Equal(-14.04, walker.FloorAngle.Degrees, 1);
	}

	// Walking right into a wall stops the walker at its face, popped from the right only, as
	// HitsWall and the tanks read it to turn round or stop.
	[Fact]
	public void WalkerWalkingIntoAWallStopsAndIsPoppedFromThatSide()
	{
		PlatformWorld world = NewWorld(40, 30);
		AddTerrain(world, 40, 30,
			new TerrainBlock(new Vector2(0, 20), new Vector2(40, 30), false, TerrainRect.ShowLines.All),
			new TerrainBlock(new Vector2(30, 10), new Vector2(40, 20), false, TerrainRect.ShowLines.All));
		AdvancedPlatformObject walker = NewWalker(world, new Vector2(25, 20));

		for(int i = 0; i < 120; i++)
		{
			walker.FloorVelocity = 3;
			Frame(world, walker.Position);
		}

		Assert.InRange(walker.Bound.Right, 29.5f, 30.01f);
		Assert.Equal(PopState.Right, walker.PopState & (PopState.Left | PopState.Right));
	}

	[Fact]
	public void WalkerDroppedIntoLiquidIsSubmergedWithEvents()
	{
		PlatformWorld world = NewWorld(40, 40);
		TerrainLiquid liquid = new TerrainLiquid(new Vector2(0, 20), new Vector2(40, 30), LiquidDamage.Drown);
		AddTerrain(world, 40, 40, liquid, new TerrainBlock(new Vector2(0, 30), new Vector2(40, 40), false, TerrainRect.ShowLines.All));
		AdvancedPlatformObject walker = NewWalker(world, new Vector2(10, 15));

		List<Seen> liquidEvents = new List<Seen>();
		for(int i = 0; i < 180; i++)
			foreach(Seen s in Frame(world, walker.Position))
				if(s.Submersion != null) liquidEvents.Add(s);

		Assert.NotEmpty(liquidEvents);
		Assert.True(liquidEvents[0].BrokeSurface);
		Assert.NotEqual(LiquidSubmersion.None, liquidEvents[0].Submersion);
		Assert.Equal(LiquidSubmersion.Submerged, liquidEvents[liquidEvents.Count - 1].Submersion);
		Assert.Equal(LiquidSubmersion.Submerged, walker.LiquidSubmersion);
		// The liquid does not hold it up: it sinks to the floor beneath.
		Assert.Equal(30f, walker.Position.Y, 2);
	}

	[Fact]
	public void TwoObjectsMeetReportAndArePushedApart()
	{
		PlatformWorld world = NewWorld(40, 30);
		MovingPlatformObject[] movers = new MovingPlatformObject[2];
		for(int i = 0; i < 2; i++)
		{
			movers[i] = new MovingPlatformObject(null);
			movers[i].Initialise();
			movers[i].BoundingArea = new BoundingRect(1, 1);
			movers[i].CollisionSupport = CollisionSupport.Object | CollisionSupport.Report;
			movers[i].UseGravity = false;
			movers[i].SetPosition(new Vector2(18 + 4 * i, 10));
			movers[i].Velocity = new Vector2(i == 0 ? 3 : -3, 0);
			world.AddObject(movers[i]);
		}

		Seen hit = null;
		for(int i = 0; i < 60 && hit == null; i++)
			foreach(Seen s in Frame(world, new Vector2(20, 10)))
				if(s.Second != null) hit = s;

		Assert.NotNull(hit);
		Assert.True(hit.Response);
		Assert.Contains(hit.Object, movers);
		Assert.Contains(hit.Second, movers);
		Assert.NotSame(hit.Object, hit.Second);
		// After the fix the boxes no longer overlap.
		Assert.True(movers[0].Bound.Right <= movers[1].Bound.Left + 0.0001f);
	}

	// A shot's line body flying into a round body is pushed back only as far as it went in: its
	// front end ends on the circle grown by the line's radius.
	[Fact]
	public void LineBodyHittingACircleIsPushedOutByItsDepth()
	{
		PlatformWorld world = NewWorld(40, 30);
		MovingPlatformObject ball = new MovingPlatformObject(null);
		ball.Initialise();
		ball.BoundingArea = new BoundingCircle(1);
		ball.CollisionSupport = CollisionSupport.Object | CollisionSupport.Report;
		ball.UseGravity = false;
		ball.PopLock = true;
		ball.SetPosition(new Vector2(20, 10));
		world.AddObject(ball);
		MovingPlatformObject shot = new MovingPlatformObject(null);
		shot.Initialise();
		shot.BoundingArea = new BoundingLine(0.5f, 0.1f);
		shot.CollisionSupport = CollisionSupport.Object | CollisionSupport.Report;
		shot.UseGravity = false;
		shot.SetPosition(new Vector2(16, 10));
		shot.Velocity = new Vector2(6, 0);
		world.AddObject(shot);

		bool hit = false;
		for(int i = 0; i < 60 && !hit; i++)
			foreach(Seen s in Frame(world, new Vector2(20, 10)))
				hit |= s.Second != null;

		Assert.True(hit);
		float front = shot.Position.X + 0.25f;
		Assert.InRange(ball.Position.X - front, 1.1f, 1.11f);
	}

	[Fact]
	public void LineBodyFallingOntoABlockStopsAtItsTop()
	{
		// A projectile's line body: its sensor runs along the motion and clips into the block.
		PlatformWorld world = NewWorld(40, 30);
		TerrainBlock ground = new TerrainBlock(new Vector2(0, 20), new Vector2(40, 30), false, TerrainRect.ShowLines.All);
		AddTerrain(world, 40, 30, ground);
		MovingPlatformObject shot = new MovingPlatformObject(null);
		shot.Initialise();
		shot.BoundingArea = new BoundingLine(0.5f, 0.1f);
		shot.CollisionSupport = CollisionSupport.Terrain | CollisionSupport.Report;
		shot.SetPosition(new Vector2(10, 15));
		shot.Velocity = new Vector2(2, 10);
		world.AddObject(shot);

		bool hitGround = false;
		for(int i = 0; i < 60 && !hitGround; i++)
			foreach(Seen s in Frame(world, shot.Position))
				hitGround |= s.Object == shot;

		Assert.True(hitGround);
		// The front end of its line rests on the top.
		Assert.InRange(shot.Position.Y, 19.5f, 20f);
	}

	[Fact]
	public void SegmentsCrossTouchOverlapOrMiss()
	{
		Vector2 p;
		Assert.Equal(LineIntersection.True, Line.SegmentIntersection(new Line(0, 0, 4, 4), new Line(0, 4, 4, 0), out p));
		Assert.Equal(new Vector2(2, 2), p);
		// An end resting on the other line counts.
		Assert.Equal(LineIntersection.True, Line.SegmentIntersection(new Line(2, -3, 2, 0), new Line(0, 0, 4, 0), out p));
		Assert.Equal(new Vector2(2, 0), p);
		// They would cross, but beyond the end of the second.
		Assert.Equal(LineIntersection.False, Line.SegmentIntersection(new Line(0, 0, 4, 4), new Line(0, 4, 1, 3), out p));
		// Parallel and apart.
		Assert.Equal(LineIntersection.False, Line.SegmentIntersection(new Line(0, 0, 4, 0), new Line(0, 1, 4, 1), out p));
		// On one line: overlapping is Coincident, a gap between them is not.
		Assert.Equal(LineIntersection.Coincident, Line.SegmentIntersection(new Line(0, 0, 4, 0), new Line(6, 0, 3, 0), out p));
		Assert.Equal(new Vector2(3, 0), p);
		Assert.Equal(LineIntersection.False, Line.SegmentIntersection(new Line(0, 0, 2, 0), new Line(3, 0, 6, 0), out p));
	}

	[Fact]
	public void SegmentMeetsBoundWhereverAnyPartTouches()
	{
		Bound box = new Bound(10, 20, 10, 10);
		Vector2 p;
		// Diagonal through the top edge: the entry point lies exactly on it.
		Line through = new Line(8, 16, 16, 24);
		Assert.True(through.InsideBound(box));
		Assert.True(through.BoundIntersection(box, out p));
		Assert.Equal(box.Top, p.Y);
		Assert.Equal(12f, p.X, 4);
		// Entering through the left edge.
		Assert.True(new Line(5, 25, 12, 25).BoundIntersection(box, out p));
		Assert.Equal(new Vector2(10, 25), p);
		// Wholly inside counts; passing by the corner does not.
		Assert.True(new Line(12, 22, 14, 24).InsideBound(box));
		Assert.False(new Line(5, 18, 12, 16).InsideBound(box));
		Assert.False(new Line(5, 18, 12, 16).BoundIntersection(box, out p));
	}

	[Fact]
	public void SegmentMeetsCircleByItsNearestPoint()
	{
		Line line = new Line(0, 0, 10, 0);
		Assert.True(Line.CircleIntersection(line, new Vector2(5, 2), 2));
		Assert.False(Line.CircleIntersection(line, new Vector2(5, 2.1f), 2));
		// Past the end only the end point is near.
		Assert.True(Line.CircleIntersection(line, new Vector2(12, 1), 2.3f));
		Assert.False(Line.CircleIntersection(line, new Vector2(12, 1), 2.2f));
	}
}
