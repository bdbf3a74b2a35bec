#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using AllaLin;
#endregion

namespace RenraLor
{
	/// <summary>This class represents terrain. All terrain within an area is contributes to a platform object's collison.</summary>
	/// <see cref="PlatformObject"/>
	public class Terrain
	{
		#region Static

		/// <summary>The floor's angle in degrees where it is considered steep, that is, angles greater than this value are considered to be not a floor but a wall.</summary>
		internal const float MaxFloorAngle = 60f;


		#endregion

		#region Fields

		/// <summary>Terrain grid, for Platform Grid Optimisation</summary>
		private TerrainGrid _Grid;

		#endregion

		#region Properties

		/// <summary>The amount of objects</summary>
		public int Objects
		{
			get
			{
				return _Objects.Count;
			}
		}

		#endregion

		#region Fields

		/// <summary>The bound of all the terrain</summary>
		public Bound Bound = Bound.Zero;

		/// <summary>Terrain objects</summary>
		protected List<TerrainObject> _Objects = new List<TerrainObject>();

		#endregion

		#region Constructor

		/// <summary>Constructor</summary>
		/// <param name="width">The width of the terrain's area</param>
		/// <param name="height">The height of the terrain's area</param>
		public Terrain(float width, float height)
		{
			// The terrain area always starts at the origin; the grid and NearbyObjects rely on
			// this bound.
			Bound = new Bound(0f, 0f, width, height);
		}

		#endregion

		#region General Management
		
		/// <summary>Adds an object to this terrain</summary>
		/// <param name="obj">The object to add</param>
		public virtual void AddObject(TerrainObject obj)
		{
			_Objects.Add(obj);
		}

		/// <summary>Removes an object from this terrain</summary>
		/// <param name="obj">The object to remove</param>
		public virtual void RemoveObject(TerrainObject obj)
		{
			_Objects.Remove(obj);
		}

		/// <summary>Removes all objects from this terrain</summary>
		public virtual void Clear()
		{
			_Objects.Clear();
		}

		#endregion

		#region Grid Management

		/// <summary>Builds the terrain grid</summary>
		public void BuildGrid(float cellWidth, float cellHeight)
		{
			// The grid is built from the objects present now, so objects added or removed later
			// are not in it until BuildGrid is called again.
			_Grid = new TerrainGrid(cellWidth, cellHeight, Bound.Width, Bound.Height);
			_Grid.Rebuild(_Objects);
		}

		#endregion

		#region Collision Retrieval

		/// <summary>Retrieves nearby terrain around a bound use Platform Grid Optimisation</summary>
		/// <param name="bound">The bound around which the terrain object is in</param>
		/// <returns>Nearby terrain</returns>
		internal List<TerrainObject> NearbyObjects(Bound bound)
		{
			// Without a grid every object is returned, which is the live list itself, so callers
			// must not change it.
			if (_Grid != null) return _Grid.NearbyObjects(Bound, bound, _Objects);
			else return _Objects;
		}

		/// <summary>Senses a collision with any terrain</summary>
		/// <param name="nearbyTerrain">Nearby terrain</param>
		/// <param name="sensor">The sensor to test by</param>
		/// <param name="initialBase">The base of the object which this sensing is based on</param>
		/// <param name="platformMode">The platform's mode</param>
		/// <param name="ignoreFloorOnly">Effectively removes floor only type terrain from the test if true</param>
		/// <param name="quickTest">Ceases the test at the first found collsion</param>
		/// <param name="meshBound">The object's bound, used to test floor only terrain</param>
		/// <returns>The terrain collided with if there was a collision found - null if there was nothing</returns>
		internal SensorResponse SenseTerrain(List<TerrainObject> nearbyTerrain, Sensor sensor, Vector2 initialBase, PlatformMode platformMode, bool ignoreFloorOnly, bool quickTest, Bound meshBound)
		{
			SensorResponse result = new SensorResponse();
			int loopCount = 0;
			bool carryOn = false;

			// The loop stops early only when quickTest is set and a hit was found; otherwise every
			// nearby object is tested and the best hit kept.
			while((carryOn == false) && (loopCount < nearbyTerrain.Count))
			{
				TerrainObject terrainElement = nearbyTerrain[loopCount];

				// Test the initial point for the sensor against the terrain
				Vector2 initialPosition = Vector2.Zero;
				Angle intialAngle;
				// Both out values are overwritten by this call, so the Vector2.Zero start value is
				// never used when a hit is found.
				SurfaceCollision initialCollision = terrainElement.Collision(sensor, initialBase, quickTest, out initialPosition, out intialAngle);

				// If the sensor fires 'Coincident' it means the point it tested against the platform is inside the terrain piece
				if(initialCollision == SurfaceCollision.Coincident)
				{
					// Re-test closer to the origin
					switch(sensor.Type)
					{
						case SensorType.Floor:
						case SensorType.RightWall:
							// A coincident point is replaced by a corner of the terrain's bound on
							// the side the sensor pushes out from; a Wall or other combined type
							// matches no case and keeps the returned point.
							initialPosition = new Vector2(terrainElement.Bound.Left, terrainElement.Bound.Top);
							break;
						case SensorType.Ceiling:
							initialPosition = new Vector2(terrainElement.Bound.Left, terrainElement.Bound.Bottom);
							break;
						case SensorType.LeftWall:
							initialPosition = new Vector2(terrainElement.Bound.Right, terrainElement.Bound.Top);
							break;
					}
				}
				// If this is a rider test and we ignore this type of terrain, or the 
				// terrain is floor only but the rider's top is below the top of the platform,
				// we should only use it as a floor
				else
				{
					// Floor only terrain counts as a hit only while both the base and the bottom
					// of the mesh bound are at or above its top; from below or the side it is
					// ignored.
					if((initialCollision == SurfaceCollision.FloorOnly) &&
						((ignoreFloorOnly == true) ||
						 (platformMode == PlatformMode.Climbing)))
					{
						// A floor only should not be able to sustain walls in a rider test
						if((initialBase.Y <= terrainElement.Bound.Top) && (meshBound.Bottom <= terrainElement.Bound.Top))
							initialCollision = SurfaceCollision.True;
						else
							initialCollision = SurfaceCollision.False;
					}
				}

				// Passed test if...
				if(initialCollision != SurfaceCollision.False)
				{
					// We already collided elsewhere with something - test to see if this is a viable alternative
					bool testPass = false;

					// The first hit is always taken; later hits replace it only if nearer in the
					// sensor's direction.
					if(result.Terrain == null)
					{
						testPass = true;
					}
					else
					{
						switch(sensor.Type)
						{
							case SensorType.Floor:
								// For floors a smaller Y wins, so the highest floor is kept; for
								// example a floor at Y 90 replaces one at Y 100.
								if(result.CollisionPoint.Y > initialPosition.Y)
									testPass = true;
								// Priority test - if both are at the same height, the one with the highest priority wins
								else if((result.CollisionPoint.Y == initialPosition.Y) && (terrainElement.Priority > result.Terrain.Priority))
									testPass = true;
								break;
							case SensorType.Ceiling:
								// For ceilings a larger Y wins, the lowest ceiling; walls keep the
								// hit closest to the sensor's inside in X.
								if(result.CollisionPoint.Y < initialPosition.Y)
									testPass = true;
								break;
							case SensorType.LeftWall:
								if(result.CollisionPoint.X > initialPosition.X)
									testPass = true;
								break;
							case SensorType.RightWall:
								if(result.CollisionPoint.X < initialPosition.X)
									testPass = true;
								break;
						}
					}

					if(testPass == true)
					{
						result.Terrain = terrainElement;
						result.CollisionPoint = initialPosition;
						result.Angle = intialAngle;
					}

					// Stop the test if all we're after is whether or not this object collides with anything else
					if(quickTest == true) carryOn = true;
				}

				loopCount ++;
			}

			return result;
		}

		/// <summary>Senses a collision with any terrain with the object's main bounding area respectively</summary>
		/// <param name="nearbyTerrain">Nearby terrain</param>
		/// <param name="boundingArea">The object's bounding area</param>
		/// <param name="bound">The pre-calculated, pre-repositioned bound of the object</param>
		/// <param name="initialBase">The base of the object which this sensing is based on - the collision detections out-push based on this</param>
		/// <param name="ignoreFloorOnly">Effectively removes floor only type terrain from the test if true</param>
		/// <param name="project">The projection vector containing any push that should be applied to W and H of bound</param>
		/// <returns>The terrain collided with if there was a collision found - null if there was nothing</returns>
		internal SensorResponse SenseTerrain(List<TerrainObject> nearbyTerrain, BoundingArea boundingArea, Bound bound, Vector2 initialBase, bool ignoreFloorOnly, out Vector2 project)
		{
			SensorResponse result = new SensorResponse();
			// The push starts at zero, so only a non-zero push from a colliding object can be
			// stored.
			project = new Vector2();

			// Both flags stay true here, so every object that is not skipped as floor only is
			// tested.
			bool pushH = true;
			bool pushW = true;

			foreach(TerrainObject terrainElement in nearbyTerrain)
			{
				if(ignoreFloorOnly == false || !terrainElement.IsFloorOnly)
				{
					// Skip the test if neither direction may be pushed
					if(pushH == true || pushW == true)
					{
						Angle surfaceAngle;
						Vector2 testProject;
						SurfaceCollision testCollision = terrainElement.Collision(boundingArea, bound, initialBase, out surfaceAngle, out testProject);

						if(testCollision != SurfaceCollision.False)
						{
							bool set = false;

							// Pick the largest push to acheive an outside sensing area after collision
							// Also only accept a push if it's non-zero
							if(pushW == true && Math.Abs(testProject.X) > Math.Abs(project.X))
							{
								project.X = testProject.X;
								set = true;
							}

							if(pushH == true && Math.Abs(testProject.Y) > Math.Abs(project.Y))
							{
								project.Y = testProject.Y;
								set = true;
							}

							// Terrain and angle come from the last object that enlarged either
							// axis, which may not be the one that gave the other axis its push.
							if(set == true)
							{
								result.Terrain = terrainElement;
								result.Angle = surfaceAngle;
							}
						}
					}
				}
			}

			return result;
		}

		/// <summary>Senses climbing terrain meshes (no push reporting is made)</summary>
		/// <param name="nearbyTerrain">Nearby terrain</param>
		/// <param name="bound">Bound to test sense within</param>
		/// <param name="initialTop">Initial platform top position</param>
		/// <param name="top">Current platform top position</param>
		/// <param name="fix">An offset to move a Climbing platform type to a new mesh top effectively bouncing it off the mesh top surface</param>
		/// <returns>The found mesh, null if there's nothing found</returns>
		internal TerrainClimbingMesh SenseClimbing(List<TerrainObject> nearbyTerrain, Bound bound, Vector2 initialTop, float top, out Vector2 fix)
		{
			// Start off with the floor as the 'last hit floor' y position
			TerrainClimbingMesh result = null;
			// This value is only read after a mesh has been stored, so its starting zero never
			// decides a result.
			float lastY = 0f;
			fix = Vector2.Zero;

			foreach(TerrainObject terrainElement in nearbyTerrain)
			{
				TerrainClimbingMesh testTerrainMesh = terrainElement as TerrainClimbingMesh;

				if(testTerrainMesh != null)
				{
					Bound terrainBound = testTerrainMesh.Bound;

					// Check for bounding area overlaps (only overlapping is needed as nothing will collide with the mesh like regular terrain, 'coincident' or within something)
					if(terrainBound.Overlap(bound) == true)
					{
						// Test to see if it's the lowest so far, store it
						bool conditional = false;

						if(result != null)
						{
							// A smaller Y is kept as the highest mesh; on equal Y a floor mesh
							// replaces a ceiling mesh.
							if(terrainBound.Y < lastY || (terrainBound.Y == lastY && testTerrainMesh.Floor))
								conditional = true;
						}
						else
							conditional = true;

						if(conditional == true)
						{
							result = testTerrainMesh;
							lastY = terrainBound.Y;
						}
					}
				}
			}

			// Check for a push even if there are no meshes (allow ceilings to hurt platforms)
			if(result != null)
			{
				// We have to check to see if the found mesh is actually a mesh because
				// if it's a floor we're ok to go as far as possible, but if the mesh was a
				// ceiling we should double check the platforms initial position to make sure
				// it doesn't clear the bottom of the mesh
				if(result.Floor == false && lastY > bound.Y)
				{
					if(initialTop.Y < lastY)
						fix.Y = initialTop.Y - top;
					else
						fix.Y = lastY - top;
				}
			}

			return result;
		}

		/// <summary>Senses liquid terrain</summary>
		/// <param name="nearbyTerrain">Nearby terrain</param>
		/// <param name="bound">Bound to test sense within</param>
		/// <returns>The found liquid, returns 'null' if there is no liquid at all</returns>
		internal TerrainLiquid SenseLiquid(List<TerrainObject> nearbyTerrain, Bound bound)
		{
			TerrainLiquid result = null;
			float lastY = 0f;

			foreach(TerrainObject terrainElement in nearbyTerrain)
			{
				TerrainLiquid testTerrainLiquid = terrainElement as TerrainLiquid;
				if(testTerrainLiquid != null)
				{
					Bound terrainBound = testTerrainLiquid.Bound;

					// Check for bounding area overlaps (only overlapping is needed as nothing will collide with the surface like regular terrain, 'coincident' or within something)
					if(terrainBound.Overlap(bound) == true)
					{
						// Test to see if it's the lowest so far, store it
						bool conditional = false;

						if(result != null)
						{
							// Only a strictly smaller Y replaces the current liquid, so on equal
							// height the first one found is kept.
							if(terrainBound.Y < lastY)
								conditional = true;
						}
						else
							conditional = true;

						if(conditional == true)
						{
							result = testTerrainLiquid;
							lastY = terrainBound.Y;
						}
					}
				}
			}

			return result;
		}

		#endregion
	}
}
