/*
 * Holds a polygon's vertices and turns them into a fill and an outline. BuildPoly snaps the
 * vertices to pixels, triangulates a shrunken copy for the fill, and recomputes the bounding box.
 * It must run again whenever the vertices change, and both the constructor and SetRectangleLines
 * call it. Render draws the fill triangles directly on the graphics device, then draws each edge
 * that is not hidden as a neon line inside a new sprite batch. IsVisible culls against the
 * bounding box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using ContentDataTypes;
using AllaLin;

namespace Calranix.LanviVio 
{
	public class VectorPoly : VectorObject
	{
		private PolyVertex[] _Vertices;
		public int Vertices { get { return this._Vertices.Length; } }
		private List<VectorPolyTriangle> _Triangles;
		public float GapWidth;
		public bool Filled;
		private VertexPositionColorTexture[] _RenderVerts;
		private Texture2D _Texture;
		public Texture2D Texture 
      {
         get { return this._Texture; }
         set
         {
            this._Texture = value;
            this.SetTextureCoordinates();
         }
      }
		public float FillColorIntensity = 1.0f;
		public bool DisplayLines = true;
		private Bound _Bound;
		public override Bound Bound { get { return this._Bound; } }

		public VectorPoly(PolyVertex[] vertices, float neonWidth, bool filled = true, float gapWidth = 1 ) : base()
		{
			_Vertices = vertices;
			this.NeonWidth = neonWidth;
			this.Filled = filled;
			this.GapWidth = gapWidth;

			// A neon width of zero turns the outline off, but DisplayLines is public and can be
			// switched back on later.
			if ( neonWidth == 0 )
				this.DisplayLines = false;

			this.BuildPoly();
		}

      public void SetRectangleLines( bool top, bool bottom, bool left, bool right )
      {
         // Only a four-vertex polygon is changed; any other vertex count is ignored and nothing is
         // rebuilt.
         if ( _Vertices.Length == 4 )
         {
            // Every edge starts hidden, and each requested side below clears its flags to show
            // that edge again.
            _Vertices[0].Line = PolyHideLine.Both;
            _Vertices[1].Line = PolyHideLine.Both;
            _Vertices[2].Line = PolyHideLine.Both;
            _Vertices[3].Line = PolyHideLine.Both;

            // Each side clears Start on the vertex where the edge begins and End on the
            // vertex where it ends, so vertices 0 to 3 run top-left, top-right, bottom-right,
            // bottom-left.
            if ( top )
            {
               _Vertices[0].Line &= ~PolyHideLine.Start;
               _Vertices[1].Line &= ~PolyHideLine.End;
            }
            if ( bottom )
            {
               _Vertices[2].Line &= ~PolyHideLine.Start;
               _Vertices[3].Line &= ~PolyHideLine.End;
            }
            if ( left )
            {
               _Vertices[0].Line &= ~PolyHideLine.End;
               _Vertices[3].Line &= ~PolyHideLine.Start;
            }
            if ( right )
            {
               _Vertices[1].Line &= ~PolyHideLine.Start;
               _Vertices[2].Line &= ~PolyHideLine.End;
            }

            BuildPoly();
         }
      }

		public void BuildPoly()
		{
			foreach ( PolyVertex p in _Vertices )
			{
				p.SnapToPixels();
			}
			// With fewer than three vertices, or with Filled off, _Triangles stays null. That
			// skips fill rendering, texture mapping and the render vertex buffer.
			if ( this.Filled && this.Vertices >= 3 )
			{
				// The fill is triangulated from ShrinkPoly's output for GapWidth, not from the raw
				// vertices.
				PolyVertex[] shrunkenVerts = Poly.ShrinkPoly( this._Vertices, true, GapWidth );
				this._Triangles = Poly.Triangulate( shrunkenVerts );
			}
			else
				this._Triangles = null;

			// The bound comes from the snapped, unshrunk vertices, and the first vertex seeds all
			// four extremes. For (2,3), (10,1) and (6,8) this gives left 2, right 10, top 1,
			// bottom 8, so the bound is (2,1,8,7). With no vertices it stays zero-sized at the
			// origin.
			bool first = true;
			float left = 0f;
			float right = 0f;
			float top = 0f;
			float bottom = 0f;
			foreach ( PolyVertex p in _Vertices )
			{
				if ( first )
				{
					left = right = p.X;
					bottom = top = p.Y;
					first = false;
				}
				else
				{
					left = Math.Min( left, p.X );
					right = Math.Max( right, p.X );
					top = Math.Min( top, p.Y );
					bottom = Math.Max( bottom, p.Y );
				}
			}
			this._Bound = new Bound( left, top, right - left, bottom - top );
			// Texture coordinates are mapped against the bound, so they must be set after it is
			// recomputed.
			this.SetTextureCoordinates();

			// The buffer holds three vertices per triangle and is refilled on every Render call
			// instead of being reallocated.
			this._RenderVerts = this._Triangles != null ? new VertexPositionColorTexture[this._Triangles.Count * 3] : null;
		}

		public void SetTextureCoordinates()
		{
			if ( this._Texture != null && this._Triangles != null )
			{
				foreach ( VectorPolyTriangle tri in this._Triangles )
				{
					tri.SetTextureCoordinates( this._Bound, this._Texture );
				}
			}
		}

		#region Render
		internal override void Render( Camera camera, Vector2 position, Color mapColor, VectorMap vectorMap )
		{
			base.Render( camera, position, mapColor, vectorMap );

			if ( this._Triangles != null )
			{
				camera.EndSprites();

				// Multiplying a Color by a float scales its alpha as well, so the original alpha
				// is put back to change only brightness.
				Color fillShadeColor = this.ShadedColor * this.FillColorIntensity;
				fillShadeColor.A = this.ShadedColor.A;
				var sampleState = SamplerState.LinearWrap;
				camera.GraphicsDevice.BlendState = BlendState.AlphaBlend;
				camera.GraphicsDevice.SamplerStates[0] = sampleState;
				camera.SetProjection( ProjectionResolution.Hi, this._Texture );

				for ( int i = 0; i < this._Triangles.Count; i++ )
				{
					// Triangle i fills buffer slots 3i to 3i+2.
					var triIndex = i * 3;
					VertexPositionColorTexture[] verts = this._Triangles[i].GetRenderVerts( position, fillShadeColor );
					for ( int j = 0; j < 3; j++ )
					{
						this._RenderVerts[triIndex + j] = verts[j]; 
					}
				}


				// The primitive count passed here is the number of triangles, not the number of
				// vertices.
				camera.GraphicsDevice.DrawUserPrimitives( Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList, this._RenderVerts, 0, this._Triangles.Count );

			}


			//Lines
			if ( this.DisplayLines )
			{
				// With AlphaBlendLines set, lines use point sampling and alpha blending; otherwise
				// they use linear sampling and the map's blend state.
				SamplerState sampleState = this.AlphaBlendLines ? SamplerState.PointClamp : SamplerState.LinearClamp;
				BlendState blend = this.AlphaBlendLines ? BlendState.AlphaBlend : vectorMap.BlendState;
				camera.BeginSprites( blend, sampleState, ProjectionResolution.Hi );
				for ( int i = 0; i < this.Vertices; i++ )
				{
					PolyVertex p1 = this._Vertices[i];
					PolyVertex p2;

					// The last vertex joins back to the first, which closes the outline.
					if ( i == this.Vertices - 1 )
					{
						p2 = this._Vertices[0];
					}
					else
						p2 = this._Vertices[i + 1];

					// An edge is skipped only when its start vertex hides Start and its end
					// vertex hides End; clearing either flag alone makes the edge draw again.
					if ( ( p1.Line & PolyHideLine.Start ) != PolyHideLine.Start || ( p2.Line & PolyHideLine.End ) != PolyHideLine.End )


						Neon.DrawLine( this.LineTextureId, camera.SpriteBatch, new Vector2( p1.X, p1.Y ) + position, new Vector2( p2.X, p2.Y ) + position, this.NeonWidth, this.ShadedColor, true );
				}
			}
		}

		internal override bool IsVisible( Bound visibleBound )
		{
			// The view is widened by the neon glow radius times the line width, so glow that
			// reaches past the bound still counts as visible.
			visibleBound.Inflate( Neon.GetRadius(this.LineTextureId) * this.NeonWidth);
			bool visible = true;

			// The two boxes are compared on each axis; edges that only touch still count as
			// overlapping.
			if ( this._Bound.Right < visibleBound.Left || this._Bound.Left > visibleBound.Right )
				visible = false;
			else if ( this._Bound.Bottom < visibleBound.Top || this._Bound.Top > visibleBound.Bottom )
				visible = false;

			return visible;
		}
		#endregion
	}
}
