using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using AllaLin;

namespace Calranix.LanviVio
{
    /// <summary>
    /// Polygon helpers for the fill of a VectorPoly. Either winding of the vertices works.
    /// </summary>
    internal static class Poly
    {
        /// <summary>
        /// Twice the signed area (shoelace). Its sign gives the winding: when it is positive the
        /// inside lies on the (-y, x) side of each edge (x, y), which is clockwise with Y down.
        /// </summary>
        private static float SignedArea2(IList<PolyVertex> vertices)
        {
            float area = 0f;
            for (int i = 0; i < vertices.Count; i++)
            {
                PolyVertex a = vertices[i];
                PolyVertex b = vertices[(i + 1) % vertices.Count];
                area += a.X * b.Y - b.X * a.Y;
            }
            return area;
        }

        /// <summary>
        /// Returns new vertices with every edge moved by distance, inwards or else outwards, each
        /// corner being where its two moved edges meet. The hide-line flags are copied.
        /// </summary>
        internal static PolyVertex[] ShrinkPoly(PolyVertex[] vertices, bool inwards, float distance)
        {
            int count = vertices.Length;
            PolyVertex[] result = new PolyVertex[count];
            // Normals point to the inside for a positive area, then flip for the other winding
            // or for growing.
            float sign = SignedArea2(vertices) >= 0 ? 1f : -1f;
            if (!inwards)
                sign = -sign;

            for (int i = 0; i < count; i++)
            {
                PolyVertex prev = vertices[(i + count - 1) % count];
                PolyVertex current = vertices[i];
                PolyVertex next = vertices[(i + 1) % count];

                Vector2 n1 = EdgeNormal(prev, current) * sign;
                Vector2 n2 = EdgeNormal(current, next) * sign;

                // The two moved edges meet at current + (n1 + n2) / (1 + n1.n2) * distance. A
                // corner folded back on itself has no meeting point, so it moves along one normal.
                float cos = Vector2.Dot(n1, n2);
                Vector2 offset;
                if (cos > -0.999f)
                    offset = (n1 + n2) / (1f + cos);
                else
                    offset = n1;

                Vector2 moved = new Vector2(current.X, current.Y) + offset * distance;
                result[i] = new PolyVertex(moved.X, moved.Y, current.Line);
            }
            return result;
        }

        /// <summary>
        /// Unit normal to the left of the edge from a to b; zero for an edge of no length.
        /// </summary>
        private static Vector2 EdgeNormal(PolyVertex a, PolyVertex b)
        {
            Vector2 normal = new Vector2(-(b.Y - a.Y), b.X - a.X);
            float length = normal.Length();
            if (length > 0f)
                normal /= length;
            return normal;
        }

        /// <summary>
        /// Splits a simple polygon into triangles by ear clipping: a corner that turns towards
        /// the inside and whose triangle holds no other vertex is cut off, until three remain.
        /// </summary>
        internal static List<VectorPolyTriangle> Triangulate(PolyVertex[] vertices)
        {
            List<VectorPolyTriangle> triangles = new List<VectorPolyTriangle>();
            List<PolyVertex> remaining = new List<PolyVertex>(vertices);
            float sign = SignedArea2(remaining) >= 0 ? 1f : -1f;

            while (remaining.Count > 3)
            {
                int count = remaining.Count;
                int ear = -1;
                bool straight = false;
                for (int i = 0; i < count && ear < 0; i++)
                {
                    PolyVertex a = remaining[(i + count - 1) % count];
                    PolyVertex b = remaining[i];
                    PolyVertex c = remaining[(i + 1) % count];
                    float turn = Cross(a, b, c) * sign;

                    if (turn == 0f)
                    {
                        // A corner on a straight line adds no area: it is dropped.
                        ear = i;
                        straight = true;
                    }
                    else if (turn > 0f && !ContainsOther(remaining, a, b, c, sign))
                    {
                        ear = i;
                    }
                }

                // A polygon that crosses itself may have no ear; cutting the first corner still
                // ends the loop.
                if (ear < 0)
                    ear = 0;

                if (!straight)
                {
                    AddTriangle(triangles, remaining[(ear + count - 1) % count], remaining[ear], remaining[(ear + 1) % count], sign);
                }
                remaining.RemoveAt(ear);
            }

            if (remaining.Count == 3)
            {
                AddTriangle(triangles, remaining[0], remaining[1], remaining[2], sign);
            }
            return triangles;
        }

        /// <summary>
        /// Triangles are given clockwise on screen (a positive area with Y down), the side that
        /// the device's default cull state keeps.
        /// </summary>
        private static void AddTriangle(List<VectorPolyTriangle> triangles, PolyVertex a, PolyVertex b, PolyVertex c, float sign)
        {
            if (sign > 0f)
                triangles.Add(new VectorPolyTriangle(a, b, c));
            else
                triangles.Add(new VectorPolyTriangle(c, b, a));
        }

        /// <summary>
        /// The turn at b on the way from a to c: above zero is left, below zero right.
        /// </summary>
        private static float Cross(PolyVertex a, PolyVertex b, PolyVertex c)
        {
            return (b.X - a.X) * (c.Y - b.Y) - (b.Y - a.Y) * (c.X - b.X);
        }

        /// <summary>
        /// Whether a vertex other than the triangle's own lies inside it or on its edges.
        /// </summary>
        private static bool ContainsOther(List<PolyVertex> vertices, PolyVertex a, PolyVertex b, PolyVertex c, float sign)
        {
            foreach (PolyVertex p in vertices)
            {
                if (p == a || p == b || p == c)
                    continue;
                if ((p.X == a.X && p.Y == a.Y) || (p.X == b.X && p.Y == b.Y) || (p.X == c.X && p.Y == c.Y))
                    continue;

                if (Cross(a, b, p) * sign >= 0f && Cross(b, c, p) * sign >= 0f && Cross(c, a, p) * sign >= 0f)
                    return true;
            }
            return false;
        }
    }
}
