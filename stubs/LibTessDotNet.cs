// Stand-in for LibTessDotNet: a tessellator for the calls that PolygonTools makes. Contours are
// projected on the plane of the given normal; under the even-odd rule a contour inside an odd number
// of others is a hole. Each outline is joined to its holes by bridges and cut into triangles by ear
// clipping. Vertices are the input vertices, in order, with their Data; Elements index them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace LibTessDotNet
{
    public struct Vec3
    {
        public float X, Y, Z;
        public Vec3(float x, float y, float z) { X = x; Y = y; Z = z; }
    }

    public struct ContourVertex
    {
        public Vec3 Position;
        public object Data;
    }

    public enum ContourOrientation { Original, Clockwise, CounterClockwise }

    public enum WindingRule { EvenOdd, NonZero, Positive, Negative, AbsGeqTwo }

    public enum ElementType { Polygons, ConnectedPolygons, BoundaryContours }

    public delegate object CombineCallback(Vec3 position, object[] data, float[] weights);

    public class Tess
    {
        const double Eps = 1e-12;
        readonly List<ContourVertex[]> contours = new List<ContourVertex[]>();
        double[] px, py;

        public ContourVertex[] Vertices { get; private set; } = new ContourVertex[0];
        public int[] Elements { get; private set; } = new int[0];

        /// <summary>
        /// forceOrientation is ignored in this stub and contours keep their given direction.
        /// LibTessDotNet reverses contours to match a forced orientation.
        /// </summary>
        public void AddContour(ContourVertex[] vertices, ContourOrientation forceOrientation = ContourOrientation.Original) =>
            contours.Add(vertices);

        /// <summary>
        /// windingRule, elementType, polySize and combineCallback are ignored in this stub, which
        /// always gives triangles under the even-odd rule and makes no vertex where edges cross.
        /// LibTessDotNet honours the rule, can give larger polygons or boundary contours, and calls
        /// the callback to create vertices at intersections.
        /// </summary>
        public void Tessellate(WindingRule windingRule = WindingRule.EvenOdd, ElementType elementType = ElementType.Polygons,
            int polySize = 3, CombineCallback combineCallback = null, Vec3 normal = default)
        {
            Vertices = contours.SelectMany(c => c).ToArray();
            Project(normal);

            var rings = new List<List<int>>();
            int offset = 0;
            foreach (var c in contours)
            {
                if (c.Length >= 3) rings.Add(Enumerable.Range(offset, c.Length).ToList());
                offset += c.Length;
            }

            // Depth is the number of rings around a ring: even is filled, odd is a hole.
            var depth = rings.Select(r => rings.Count(o => o != r && Inside(r[0], o))).ToList();
            var elements = new List<int>();
            for (int i = 0; i < rings.Count; i++)
            {
                if (depth[i] % 2 != 0) continue;
                var outline = Oriented(rings[i], true);
                var holes = rings.Where((r, j) => depth[j] == depth[i] + 1 && Inside(r[0], rings[i]) &&
                    !rings.Where((o, k) => depth[k] == depth[i] + 1 && k != j).Any(o => Inside(r[0], o)))
                    .Select(r => Oriented(r, false));
                foreach (var hole in holes.OrderByDescending(h => h.Max(v => px[v]))) outline = Bridge(outline, hole);
                Clip(outline, elements);
            }
            Elements = elements.ToArray();
        }

        void Project(Vec3 normal)
        {
            double nx = normal.X, ny = normal.Y, nz = normal.Z;
            if (nx * nx + ny * ny + nz * nz < Eps && contours.Count > 0)
            {
                var c = contours[0];
                for (int i = 0; i < c.Length; i++)
                {
                    Vec3 a = c[i].Position, b = c[(i + 1) % c.Length].Position;
                    nx += (a.Y - b.Y) * (a.Z + b.Z);
                    ny += (a.Z - b.Z) * (a.X + b.X);
                    nz += (a.X - b.X) * (a.Y + b.Y);
                }
            }
            double len = Math.Sqrt(nx * nx + ny * ny + nz * nz);
            if (len < Eps) { nx = 0; ny = 0; nz = 1; len = 1; }
            nx /= len; ny /= len; nz /= len;

            // u is perpendicular to the normal, v = n x u, so that (u, v, n) is right-handed.
            double ax = Math.Abs(nx) < 0.9 ? 1 : 0, ay = ax == 1 ? 0 : 1;
            double ux = ny * 0 - nz * ay, uy = nz * ax - nx * 0, uz = nx * ay - ny * ax;
            double ul = Math.Sqrt(ux * ux + uy * uy + uz * uz);
            ux /= ul; uy /= ul; uz /= ul;
            double vx = ny * uz - nz * uy, vy = nz * ux - nx * uz, vz = nx * uy - ny * ux;

            px = Vertices.Select(p => p.Position.X * ux + p.Position.Y * uy + p.Position.Z * uz).ToArray();
            py = Vertices.Select(p => p.Position.X * vx + p.Position.Y * vy + p.Position.Z * vz).ToArray();
        }

        double Cross(int a, int b, int c) => (px[b] - px[a]) * (py[c] - py[a]) - (py[b] - py[a]) * (px[c] - px[a]);

        bool Same(int a, int b) => px[a] == px[b] && py[a] == py[b];

        double Area(List<int> ring) =>
            ring.Select((v, i) => px[v] * py[ring[(i + 1) % ring.Count]] - px[ring[(i + 1) % ring.Count]] * py[v]).Sum() / 2;

        List<int> Oriented(List<int> ring, bool counterClockwise)
        {
            var r = ring.ToList();
            if (Area(r) > 0 != counterClockwise) r.Reverse();
            return r;
        }

        bool Inside(int p, List<int> ring)
        {
            bool inside = false;
            for (int i = 0, j = ring.Count - 1; i < ring.Count; j = i++)
            {
                int a = ring[i], b = ring[j];
                if (py[a] > py[p] != py[b] > py[p] &&
                    px[p] < (px[b] - px[a]) * (py[p] - py[a]) / (py[b] - py[a]) + px[a])
                    inside = !inside;
            }
            return inside;
        }

        bool InTriangle(int p, int a, int b, int c) => Cross(a, b, p) >= 0 && Cross(b, c, p) >= 0 && Cross(c, a, p) >= 0;

        /// <summary>Joins a hole to the outline through a bridge from its rightmost vertex to a vertex it sees.</summary>
        List<int> Bridge(List<int> outline, List<int> hole)
        {
            int mi = hole.IndexOf(hole.OrderByDescending(v => px[v]).First()), m = hole[mi], pi = -1;
            double hit = double.MaxValue;
            bool exact = false;
            for (int i = 0; i < outline.Count; i++)
            {
                int ia = i, ib = (i + 1) % outline.Count, a = outline[ia], b = outline[ib];
                if (py[a] == py[b] || py[m] < Math.Min(py[a], py[b]) || py[m] > Math.Max(py[a], py[b])) continue;
                double x = px[a] + (py[m] - py[a]) * (px[b] - px[a]) / (py[b] - py[a]);
                if (x < px[m] || x >= hit) continue;
                hit = x;
                exact = py[a] == py[m] || py[b] == py[m];
                pi = py[a] == py[m] ? ia : py[b] == py[m] ? ib : px[a] > px[b] ? ia : ib;
            }
            if (pi < 0) return outline;

            // A reflex vertex inside the triangle (M, hit, P) would block the view: the one nearest the ray is seen.
            int p = outline[pi];
            double angle = double.MaxValue;
            for (int i = 0; !exact && i < outline.Count; i++)
            {
                int r = outline[i], prev = outline[(i + outline.Count - 1) % outline.Count], next = outline[(i + 1) % outline.Count];
                if (Same(r, p) || Cross(prev, r, next) >= 0 || !InTriangle(px[m], py[m], hit, py[m], px[p], py[p], px[r], py[r])) continue;
                double a = Math.Atan2(Math.Abs(py[r] - py[m]), px[r] - px[m]);
                if (a < angle) { angle = a; pi = i; }
            }

            // Where bridges already meet at that vertex, join at the copy whose corner opens towards the hole.
            for (int j = 0; j < outline.Count; j++)
                if (Same(outline[j], outline[pi]) && LocallyInside(outline, j, m)) { pi = j; break; }

            var joined = outline.Take(pi + 1).ToList();
            joined.AddRange(hole.Skip(mi).Concat(hole.Take(mi + 1)));
            joined.Add(outline[pi]);
            joined.AddRange(outline.Skip(pi + 1));
            return joined;
        }

        bool LocallyInside(List<int> poly, int i, int m)
        {
            int n = poly.Count, prev = poly[(i + n - 1) % n], a = poly[i], next = poly[(i + 1) % n];
            return Cross(prev, a, next) > 0
                ? Cross(a, next, m) >= 0 && Cross(prev, a, m) >= 0
                : Cross(a, next, m) >= 0 || Cross(prev, a, m) >= 0;
        }

        static bool InTriangle(double ax, double ay, double bx, double by, double cx, double cy, double x, double y)
        {
            double d1 = (bx - ax) * (y - ay) - (by - ay) * (x - ax);
            double d2 = (cx - bx) * (y - by) - (cy - by) * (x - bx);
            double d3 = (ax - cx) * (y - cy) - (ay - cy) * (x - cx);
            return !((d1 < 0 || d2 < 0 || d3 < 0) && (d1 > 0 || d2 > 0 || d3 > 0));
        }

        bool Crosses(int a, int c, List<int> poly)
        {
            for (int i = 0; i < poly.Count; i++)
            {
                int e0 = poly[i], e1 = poly[(i + 1) % poly.Count];
                if (Same(e0, a) || Same(e0, c) || Same(e1, a) || Same(e1, c)) continue;
                if (Cross(a, c, e0) * Cross(a, c, e1) < 0 && Cross(e0, e1, a) * Cross(e0, e1, c) < 0) return true;
            }
            return false;
        }

        bool IsEar(List<int> poly, int i)
        {
            int n = poly.Count, a = poly[(i + n - 1) % n], b = poly[i], c = poly[(i + 1) % n];
            if (Cross(a, b, c) <= Eps) return false;
            foreach (var p in poly)
                if (!Same(p, a) && !Same(p, b) && !Same(p, c) && InTriangle(p, a, b, c)) return false;
            return !Crosses(a, c, poly);
        }

        void Clip(List<int> poly, List<int> elements)
        {
            while (poly.Count >= 3)
            {
                int n = poly.Count, ear = Enumerable.Range(0, n).FirstOrDefault(i => IsEar(poly, i), -1);
                if (ear >= 0)
                {
                    elements.AddRange(new[] { poly[(ear + n - 1) % n], poly[ear], poly[(ear + 1) % n] });
                    poly.RemoveAt(ear);
                    continue;
                }
                // No ear: drop a vertex that spans no area (a repeated or collinear point), else stop.
                int flat = Enumerable.Range(0, n).FirstOrDefault(i => Math.Abs(Cross(poly[(i + n - 1) % n], poly[i], poly[(i + 1) % n])) <= Eps, -1);
                // An outline that has neither an ear nor a flat vertex is left partly
                // untriangulated in this stub. LibTessDotNet splits crossing contours at their
                // intersections and fills them under the winding rule.
                if (flat < 0) return;
                poly.RemoveAt(flat);
            }
        }
    }
}
