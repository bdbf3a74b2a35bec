using AllaLin;
using Microsoft.Xna.Framework;
using Xunit;

public class AllaLinTests
{
	[Fact]
	public void RandomIntIncludesBothEnds()
	{
		bool sawMin = false, sawMax = false;
		for(int i = 0; i < 1000; i++)
		{
			int n = RandomNumber.Int(0, 1);
			Assert.InRange(n, 0, 1);
			sawMin |= n == 0;
			sawMax |= n == 1;
		}
		Assert.True(sawMin && sawMax);
	}

	[Fact]
	public void AngleHelpersAgreeWithAtan2()
	{
		Vector2 a = new Vector2(1, 1), b = new Vector2(1, 5);
		Assert.Equal(System.Math.PI / 2, a.AngleAToB(b).Radians, 10);
		Vector2 v = VectorExtensions.CreateMagnitude(2f, Angle.FromDegrees(180));
		Assert.Equal(-2f, v.X, 4);
		Assert.Equal(0f, v.Y, 4);
	}

	[Fact]
	public void CollisionNormalRemovesOnlyTheMotionIntoTheSurface()
	{
		// Falling onto a floor whose normal points up (-Y): the fall stops, the run stays.
		Assert.Equal(new Vector2(3, 0), new Vector2(3, 4).ApplyCollisionNormal(new Vector2(0, -1)));
		// Moving away from the surface is left alone.
		Assert.Equal(new Vector2(3, -4), new Vector2(3, -4).ApplyCollisionNormal(new Vector2(0, -1)));
	}

	[Fact]
	public void BoundPushesACircleOutOfItsCorner()
	{
		// Physics resolves circle overlaps with this push: from the nearest corner towards the centre.
		var bound = new Bound(0, 0, 10, 10);
		Assert.True(bound.OverlapCircleProjection(new Vector2(13, 14), 6, out Vector2 push));
		Assert.Equal(0.6f, push.X, 4);
		Assert.Equal(0.8f, push.Y, 4);
		// The enclosing squares overlap but the circle misses the corner.
		Assert.False(bound.OverlapCircleProjection(new Vector2(14, 14), 5, out push));
	}
}
