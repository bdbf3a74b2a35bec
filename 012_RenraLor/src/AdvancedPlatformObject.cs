using Microsoft.Xna.Framework;
using AllaLin;
using System;
using System.Collections.Generic;

namespace RenraLor
{
	/// <summary>
	/// Extends the moving platform with floor, slope, ceiling and climbing-mesh state driven by
	/// terrain sensors. PlatformMode is settled once per terrain pass, after every terrain has been
	/// sensed.
	/// </summary>
	public class AdvancedPlatformObject : MovingPlatformObject
	{

		#region Fields

		/// <summary>
		/// Fraction of the platform's height used for the climbing sensor strip at its base. With
		/// 0.5 and a height of 40, the strip is the bottom 20.
		/// </summary>
		private const float ClimbingBoundHeight = 0.5f;

		/// <summary>
		/// Fraction of the platform's width passed to Inflate on the climbing sensor's horizontal
		/// axis. A width of 20 gives -2.
		/// </summary>
		private const float ClimbingBoundIndent = -0.1f;

		/// <summary>
		/// Seconds that HasFloorLeeway stays true after the platform drops out of every mode.
		/// PostUpdate counts it down.
		/// </summary>
		private const float FloorLeeway = 0.1f;

		// Terrain collision variables

		/// <summary>
		/// The angle of any floor the platform is on.
		/// </summary>
		public Angle FloorAngle = 0;

		/// <summary>
		/// The type of terrain the platform is currently floored by.
		/// </summary>
		public FloorType FloorType = FloorType.None;

		/// <summary>
		/// The velocity of any floor/walls the platform is on.
		/// </summary>
		public float FloorVelocity = 0;

		/// <summary>
		/// Is the platform still gripping a floor?
		/// </summary>
		public bool FloorGrip = false;

		/// <summary>
		/// Is the platform gripping a sliding floor?
		/// </summary>
		public bool FloorSliding = false;

		/// <summary>
		/// The maximum angle of walk the platform can take on a floor/wall.
		/// </summary>
		public Angle MaxWalkAngle;

		/// <summary>
		/// The maximum angle of slide the platform can take on a floor/wall.
		/// </summary>
		public Angle MaxSlideAngle;

		private float _FloorLeewayTimer = 0;

		/// <summary>
		/// Is the platform still within floor leeway?
		/// </summary>
		public bool HasFloorLeeway { get { return _FloorLeewayTimer > 0; } }

		// Platform mode variables

		/// <summary>
		/// The platform mode the platform is currently in.
		/// </summary>
		public PlatformMode PlatformMode = PlatformMode.None;

		/// <summary>
		/// What platform modes are supported by the CollisionSupport value.
		/// </summary>
		public PlatformMode ModeSupport = PlatformMode.None;
		
		// Mesh variables

		/// <summary>
		/// Where a mesh is nearby to the platform.
		/// </summary>
		public NearbyMesh NearbyMesh = NearbyMesh.None;

		/// <summary>
		/// The bounding area of the mesh.
		/// </summary>
		public Bound MeshBound;

		/// <summary>
		/// Does the mesh have a floor the platform can stand on?
		/// </summary>
		public bool MeshCanStand = false;

		#endregion

		#region Split tagged code variables

		/// <summary>
		/// Use terrain sensors for terrain collision.
		/// </summary>
		public bool UseTerrainSensors = true;

		/// <summary>
		/// The terrain sensor state of the platform.
		/// </summary>
		public SensorState SensorState = SensorState.None;

		#endregion

		public AdvancedPlatformObject(object owner) : base(owner) { }

		public override void Initialise()
		{
			base.Initialise();

			PlatformMode = PlatformMode.None;
			FloorAngle = 0;
			FloorType = FloorType.None;
			FloorVelocity = 0;
			FloorGrip = false;
			FloorSliding = false;
			NearbyMesh = NearbyMesh.None;
			SensorState = SensorState.None;

		}

		/// <summary>
		/// Being carried puts the platform on a flat, non-sliding normal floor. ReacquireFloor
		/// reads FloorSliding before it is cleared here, so a platform that was sliding keeps its
		/// FloorVelocity.
		/// </summary>
		protected override void SetCarrier(MovingPlatformObject carrier)
		{
			base.SetCarrier(carrier);

			ReacquireFloor();

			FloorAngle = 0;
			FloorType = FloorType.Normal;
			FloorSliding = false;

		}

		/// <summary>
		/// Reacquire a floor if possible.
		/// </summary>
		public void ReacquireFloor()
		{
			// Only a change of mode captures the floor speed, so a platform already on a floor
			// keeps its FloorVelocity. While sliding, the value set by ApplySlidingVector is kept.
			if (PlatformMode != PlatformMode.Floor)
			{
				PlatformMode = PlatformMode.Floor;
				if (!FloorSliding) FloorVelocity = Velocity.X;
			}
		}

		/// <summary>
		/// Release the platform from the current floor.
		/// </summary>
		public void ReleaseFloor()
		{
			PlatformMode = PlatformMode.None;
			FloorGrip = false;
		}

		/// <summary>
		/// Remove any current floor leeway.
		/// </summary>
		public void RemoveFloorLeeway()
		{
			_FloorLeewayTimer = 0;
		}

		internal override void PrepareUpdate(PlatformWorld world, Vector2 focusPosition, float width, float height)
		{
			base.PrepareUpdate(world, focusPosition, width, height);

			// The sensor flags are rebuilt from nothing on every update by TerrainCollision.
			SensorState = SensorState.None;

		}

		internal override void UpdatePhysics(PlatformWorld world, float timeElapsed, Vector2 gravity)
		{
			// On a floor the velocity is rebuilt from the scalar floor speed along the floor
			// angle, so walking follows the slope. Climbing removes gravity for this step only.
			if (PlatformMode == PlatformMode.Floor)
				Velocity = VectorExtensions.CreateMagnitude(FloorVelocity, FloorAngle);

			else if (PlatformMode == PlatformMode.Climbing)
				gravity = Vector2.Zero;

			base.UpdatePhysics(world, timeElapsed, gravity);

		}

		protected override void MoveCarried(PlatformWorld world, float timeElapsed)
		{
			// The base carrier move may change PlatformMode, so the mode held before the move is
			// put back.
			PlatformMode pmode = PlatformMode;
			base.MoveCarried(world, timeElapsed);
			PlatformMode = pmode;
		}

		internal override void PostUpdate(float timeElapsed)
		{
			base.PostUpdate(timeElapsed);

			// The timer only counts down while the platform has no mode, and it may end slightly
			// below zero. Any mode refills it, so leaving a floor gives 0.1 seconds of leeway.
			if (PlatformMode == PlatformMode.None)
			{
				if (_FloorLeewayTimer > 0)
				{
					_FloorLeewayTimer -= timeElapsed;
				}
			}
			else
			{
				_FloorLeewayTimer = FloorLeeway;
			}

		}

		internal override void ApplySlidingVector(Vector2 normal)
		{
			base.ApplySlidingVector(normal);

			// While sliding, the floor speed becomes the full speed, signed by the horizontal
			// direction. A velocity of (3, 4) gives 5.
			if (FloorSliding) FloorVelocity = Velocity.Length() * Math.Sign(Velocity.X);

		}

		internal override void ApplyFix()
		{
			// Only negate floor velocity if moving opposite to the correction.
			if (Math.Abs(_Fix.X) > 0.001f && Math.Sign(Velocity.X) != Math.Sign(_Fix.X)) { FloorVelocity = 0; }

			base.ApplyFix();
		}

		// This variation of the terrain collision function uses terrain to terrain sensors
		protected override bool TerrainCollision(PlatformWorld world, Vector2 moveVelocity)
		{
			// With sensors disabled, the base collision handles terrain, and none of the floor,
			// mode or sensor state below is updated.
			if (!UseTerrainSensors) return base.TerrainCollision(world, moveVelocity);

			bool collision = false;

			if ((CollisionSupport & CollisionSupport.Terrain) != 0 && BoundingArea != null)
			{
				// Only the Climbing bit carries into this pass. Floor has to be earned again from
				// a floor sensor during this update.
				PlatformMode nextMode = PlatformMode & PlatformMode.Climbing;

				Vector2 realVelocity = Velocity;

				Bound overlappingBound = Bound;
				// Broad-phase bound. Its height is scaled by Sensor.FloorSensorLength, while the
				// sensors below are built from the unscaled Bound.
				overlappingBound.Height *= Sensor.FloorSensorLength;

				bool checkTop = (CollisionSupport & CollisionSupport.IgnoreTopOnly) != 0;

				foreach (Terrain terrain in world.Terrains)
				{
					if (terrain.Bound.Overlap(overlappingBound))
					{
						// Bottom-centre and top-centre of the bounding area at the position where
						// the move started, in terrain-local space. Terrain uses these points to
						// tell whether the platform began above a floor-only surface.
						Bound boundingBound = BoundingArea.Bound(_InitialPosition);
						Vector2 corner = new Vector2(boundingBound.Centre.X, boundingBound.Bottom) - terrain.Bound.Location;
						Vector2 cornerUp = new Vector2(boundingBound.Centre.X, boundingBound.Top) - terrain.Bound.Location;

						// Offset bound into terrain space rather than world space
						Bound collisionBound = Bound;
						collisionBound.X -= terrain.Bound.X;
						collisionBound.Y -= terrain.Bound.Y;
						Bound meshBound = MeshBound;
						meshBound.X -= terrain.Bound.X;
						meshBound.Y -= terrain.Bound.Y;

						Vector2 totalFix = Vector2.Zero;
						Vector2 totalNormal = Vector2.Zero;

						// This list tells terrain sensors where to look for terrain
						List<TerrainObject> sensorList = terrain.NearbyObjects(overlappingBound);

						// If sensor list is empty no terrain to check.
						if (sensorList.Count > 0)
						{
							// responseLeftWall ends up holding the combined wall response and
							// responseRightWall the ceiling response. Both feed the collision
							// event.
							SensorResponse responseLeftWall = new SensorResponse();
							SensorResponse responseRightWall = new SensorResponse();
							SensorResponse responseFloor = new SensorResponse();

							#region Wall collision

							Sensor[] sensors = Sensor.GetSensors(Bound, terrain, SensorType.Wall);

							SensorResponse leftWall = terrain.SenseTerrain(sensorList, sensors[0], Vector2.Zero, PlatformMode.None, false, QuickTerrainTest, meshBound);
							SensorResponse rightWall = terrain.SenseTerrain(sensorList, sensors[1], Vector2.Zero, PlatformMode.None, false, QuickTerrainTest, meshBound);

							if (leftWall.Terrain != null) SensorState |= SensorState.LeftWall;
							if (rightWall.Terrain != null) SensorState |= SensorState.RightWall;

							Vector2 wallFix;
							responseLeftWall = SensorResponse.CompareWall(leftWall, rightWall, sensors, out wallFix);
							// collisionBound follows every pop, so the climbing and liquid tests
							// below see the corrected position.
							if (!wallFix.Equals(Vector2.Zero))
							{
								Pop(wallFix, false);
								collisionBound.X += wallFix.X;
								collisionBound.Y += wallFix.Y;

								// Velocity into the wall is cancelled, and so is the walking speed
								// along the floor.
								if (Math.Sign(Velocity.X) != Math.Sign(wallFix.X)) { Velocity.X = 0; FloorVelocity = 0; }

								// The normal is perpendicular to the wall angle, on the side the
								// platform was pushed towards.
								if (wallFix.X < 0)
								{
									totalNormal = Vector2.Add(totalNormal, VectorExtensions.CreateMagnitude(1, responseLeftWall.Angle - Angle.Ninety));
								}
								else if (wallFix.X > 0)
								{
									totalNormal = Vector2.Add(totalNormal, VectorExtensions.CreateMagnitude(1, responseLeftWall.Angle + Angle.Ninety));
								}

								totalFix = Vector2.Add(totalFix, wallFix);
								collision = true;
							}

							#endregion

							#region Ceiling collision

							// Ceilings are sensed only while the platform moves upward and is not
							// on a floor.
							if (Velocity.Y < 0 && PlatformMode != PlatformMode.Floor)
							{
								// Refresh sensors
								sensors = Sensor.GetSensors(Bound, terrain, SensorType.Ceiling);

								SensorResponse leftCeiling = terrain.SenseTerrain(sensorList, sensors[0], Vector2.Zero, PlatformMode.None, false, QuickTerrainTest, meshBound);
								SensorResponse rightCeiling = terrain.SenseTerrain(sensorList, sensors[1], Vector2.Zero, PlatformMode.None, false, QuickTerrainTest, meshBound);

								if (leftCeiling.Terrain != null) SensorState |= SensorState.LeftCeiling;
								if (rightCeiling.Terrain != null) SensorState |= SensorState.RightCeiling;

								Vector2 ceilingFix;
								responseRightWall = SensorResponse.CompareCeiling(leftCeiling, rightCeiling, sensors, out ceilingFix);
								if (!ceilingFix.Equals(Vector2.Zero))
								{
									// Only shallow ceilings pass true to Pop. Ceilings steeper
									// than CeilingSlideThreshold are slid along instead.
									bool ceilingSlide = Math.Abs(responseRightWall.Angle) > CeilingSlideThreshold;
									Pop(ceilingFix, !ceilingSlide);
									collisionBound.X += ceilingFix.X;
									collisionBound.Y += ceilingFix.Y;

									// Sliding down ceilings
									Vector2 slide = VectorExtensions.CreateMagnitude(1, responseRightWall.Angle + Angle.Ninety);
									if (ceilingSlide) ApplySlidingVector(slide);

									totalNormal = Vector2.Add(totalNormal, slide);
									totalFix = Vector2.Add(totalFix, ceilingFix);
									collision = true;
								}
							}

							#endregion

							#region Floor Collision

							// The floor senors need more tolerance before they let go as players don't slow down
							// as they walk up slopes.
							if (FloorGrip || Velocity.Y > 0)
							{
								sensors = Sensor.GetSensors(Bound, terrain, SensorType.Floor);

								SensorResponse leftFloor = terrain.SenseTerrain(sensorList, sensors[0], corner, PlatformMode, checkTop, QuickTerrainTest, meshBound);
								SensorResponse rightFloor = terrain.SenseTerrain(sensorList, sensors[1], corner, PlatformMode, checkTop, QuickTerrainTest, meshBound);

								if (leftFloor.Terrain != null)
								{
									SensorState |= SensorState.LeftFloor;
								}
								if (rightFloor.Terrain != null) SensorState |= SensorState.RightFloor;

								Vector2 floorFix;
								responseFloor = SensorResponse.CompareFloor(leftFloor, rightFloor, sensors, FloorGrip, out floorFix);
								// The branch depends on whether a terrain was found, not on the
								// fix, so a floor with a zero fix still counts.
								if (responseFloor.Terrain != null)
								{
									FloorType floorType;
									if (responseFloor.Terrain is TerrainClimbingMesh) floorType = FloorType.Mesh;
									else if (responseFloor.Terrain is TerrainSpikes) floorType = FloorType.Spikes;
									else floorType = FloorType.Normal;

									// Built from the angle of the floor just sensed.
									Vector2 floorNormal = VectorExtensions.CreateMagnitude(1, responseFloor.Angle - Angle.Ninety);

									// While climbing, a climbing mesh under the sensors is not
									// treated as a floor.
									if (PlatformMode != PlatformMode.Climbing || floorType != FloorType.Mesh)
									{
										// Up to MaxWalkAngle the floor is walkable. Above that and
										// up to MaxSlideAngle it keeps grip but slides. Beyond
										// MaxSlideAngle there is no grip and no Floor mode. With
										// limits of 45 and 60, a 50° floor slides and a 70° floor
										// is let go.
										bool floorSlide = Math.Abs(responseFloor.Angle) > MaxSlideAngle;
										bool floorWall = Math.Abs(responseFloor.Angle) > MaxWalkAngle && Math.Abs(responseFloor.Angle) <= MaxSlideAngle;

										FloorAngle = responseFloor.Angle;
										FloorType = floorType;
										FloorGrip = !floorSlide;
										FloorSliding = floorWall;
										if (!floorSlide) nextMode = PlatformMode.Floor;

										Pop(floorFix, !floorSlide && !floorWall);
										collisionBound.X += floorFix.X;
										collisionBound.Y += floorFix.Y;

										// Sliding is applied only when the pop pushed the platform
										// upward. PopState takes its side from the horizontal
										// velocity, and zero counts as left.
										if (floorFix.Y < 0)
										{
											if (floorSlide || floorWall)
											{
												ApplySlidingVector(floorNormal);

												if (Velocity.X > 0) PopState |= PopState.Right;
												else PopState |= PopState.Left;
											}
										}

										totalNormal = Vector2.Add(totalNormal, floorNormal);
										totalFix = Vector2.Add(totalFix, floorFix);
										collision = true;
									} // Climbing and on mesh
								}
							}

							#endregion

							#region Collision event

							// The normal is summed from every surface hit and normalised only if
							// the parts do not cancel out.
							if (collision && (CollisionSupport & CollisionSupport.Report) != 0)
							{
								// Normalise the total normal
								if (totalNormal != Vector2.Zero)
								{
									totalNormal.Normalize();
								}
								TerrainCollisionEvent collEvent = TerrainCollisionEvent.Get(this, totalFix, responseLeftWall.Terrain, responseRightWall.Terrain, responseFloor.Terrain, totalNormal, realVelocity);
								world.AddCollisionEvent(collEvent);
							}

							#endregion

							#region Climbing mesh collision

							// The climbing check runs even when nothing else touched during this
							// pass.
							if ((ModeSupport & PlatformMode.Climbing) != 0)
							{
								float sensorHeight = this.Bound.Height * ClimbingBoundHeight;
								float sensorIndent = this.Bound.Width * ClimbingBoundIndent;

								// The sensor covers the bottom sensorHeight of the corrected
								// bound, in terrain space.
								Bound meshSensorBound = new Bound(collisionBound.X, collisionBound.Y + (collisionBound.Height - sensorHeight), collisionBound.Width, sensorHeight);
								meshSensorBound.Inflate(sensorIndent, 0);
								Vector2 meshFix;
								TerrainClimbingMesh mesh = terrain.SenseClimbing(sensorList, meshSensorBound, cornerUp, collisionBound.Y, out meshFix);

								if (mesh != null)
								{
									// Around when the mesh top lies above the sensor's bottom
									// edge, otherwise Below.
									if (mesh.Bound.Top < meshSensorBound.Bottom) NearbyMesh = NearbyMesh.Around;
									else NearbyMesh = NearbyMesh.Below;

									// Only upward climbing is stopped at the mesh fix, with
									// vertical speed zeroed.
									if (PlatformMode == PlatformMode.Climbing && Velocity.Y < 0)
									{
										Pop(meshFix, true);
										collisionBound.X += meshFix.X;
										collisionBound.Y += meshFix.Y;

										Velocity.Y = 0;
									}

									// MeshBound is stored in world space and moved back into
									// terrain space at the start of each terrain test.
									MeshBound = mesh.Bound;
									MeshBound.X += terrain.Bound.X; MeshBound.Y += terrain.Bound.Y;
									MeshCanStand = mesh.Floor;
								}
								else
								{
									nextMode &= ~PlatformMode.Climbing;
									NearbyMesh = NearbyMesh.None;
								}

							}

							#endregion

							#region Liquid collision

							LiquidTerrainCollision(world, terrain, sensorList, collisionBound, corner.Y);

							#endregion

						}
						else
						{
							// Terrain inside the broad bound with nothing nearby clears every
							// mode, Climbing included. A later terrain can still set Floor.
							nextMode = PlatformMode.None;
							NearbyMesh = NearbyMesh.None;
						}
					}
				}

				// Some stuff is done here to keep the collision process deterministic, right at the end when the platform is in its final position.
				if (nextMode == PlatformMode.Floor) ReacquireFloor();
				else { PlatformMode = nextMode; FloorGrip = false; }

			}

			return collision;
		}

		internal override Vector2 BoundaryCollision(PlatformWorld world)
		{
			Vector2 _BoundaryFix = base.BoundaryCollision(world);

			// A negative Y fix means the platform was pushed up off the world boundary, which is
			// treated as a flat floor. A horizontal fix cancels floor speed only when that speed
			// points into the boundary.
			if (_BoundaryFix.Y < 0)
			{
				FloorAngle = Angle.Right;
				FloorType = FloorType.Normal;
				FloorGrip = false;
				FloorSliding = false;
				ReacquireFloor();
			}
			else if (_BoundaryFix.X < 0 && FloorVelocity > 0) FloorVelocity = 0;
			else if (_BoundaryFix.X > 0 && FloorVelocity < 0) FloorVelocity = 0;

			return _BoundaryFix;
		}

	}
}
