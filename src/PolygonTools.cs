using LibTessDotNet;
using System.Collections.Generic;
using UnityEngine;

class PolygonTools
{
    //Only do very basic check at the moment.
    public static bool CheckPoly(List<Vector5> points, Vector3? normal = null)
    {
        if (points.Count < 3)
            return false;

       Plane plane;

        if (normal==null)
        {
            // With no normal given, the plane comes from the first three points, so those points
            // must not be collinear.
            plane = new Plane(points[0], points[1], points[2]);
        }
        else
        {
            plane = new Plane((Vector3)normal, points[0]);
        }
        
      
        foreach (var point in points)
        {
            var distance = plane.GetDistanceToPoint(point);
            // Allows a tenth of a model unit for float rounding, which leaves small distances on
            // planes that are not along an axis.
            if (System.Math.Abs(distance) > 0.1f)
            {
                return false;
            }
        }
        return true;
    }

    //Takes a set of points in 3d-space, and projects it into 2d space.
    //The 'lowest' point (min x, min y, min z) is used as the origin, and each point is projected onto the given plane axes.
    public static List<Vector2> Create2DPoly(List<Vector5> points, Vector3 planeX, Vector3 planeY)
    {
        //Create a lowest point by comparing the existing points.
        Vector3 lowest = points[0];
        foreach (Vector5 point in points)
        {
            if (point.x < lowest.x)
                lowest.x = point.x;
            if (point.y < lowest.y)
                lowest.y = point.y;
            if (point.z < lowest.z)
                lowest.z = point.z;
        }

        List<Vector2> poly2d = new List<Vector2>();
        foreach (Vector5 point in points)
        {

                var xx = Vector3.Dot(((Vector3)point - lowest), planeX);
                var yy = Vector3.Dot(((Vector3)point - lowest), planeY);
                poly2d.Add(new Vector2(xx, yy));
        }
        
        return poly2d;
    }



    /// <summary>
    /// Called by the tessellator when it creates a new vertex at an edge crossing. It blends u and
    /// v of the four source vertices by the given weights. It assumes four non-null Vector5 entries
    /// in data.
    /// </summary>
    private static object VertexCombine(Vec3 position, object[] data, float[] weights)
    {
        var vertex= new Vector5(position.X, position.Y, position.Z, 0, 0);
        Vector5[] d1 = new Vector5[]{ (Vector5)data[0], (Vector5)data[1], (Vector5)data[2], (Vector5)data[3] };
        vertex.u = (d1[0].u * weights[0]) + (d1[1].u * weights[1]) + (d1[2].u * weights[2]) + d1[3].u * weights[3];
        vertex.v = (d1[0].v * weights[0]) + (d1[1].v * weights[1]) + (d1[2].v * weights[2]) + d1[3].v * weights[3];
        return vertex;
    }

   


    //Tesselate a polygon and holes.
    public static void TesselatePoly(in List<Vector5> points, in List<List<Vector5>> holes, in Vector3 normal, out List<Vector5> triangles, out List<int> indexes)
    {
        var tess = new Tess();

        // Create a contourvertex edge from the polygons points
        var valmemexContour = new ContourVertex[points.Count];

        for (int i = 0; i < points.Count; ++i)
        {
            valmemexContour[i] = new ContourVertex();
            valmemexContour[i].Position.X = points[i].x;
            valmemexContour[i].Position.Y = points[i].y;
            valmemexContour[i].Position.Z = points[i].z;
            valmemexContour[i].Data = points[i];
        }
        // The outer contour is marked clockwise and holes counter-clockwise. With the even-odd
        // rule, areas inside a hole are left untriangulated.
        tess.AddContour(valmemexContour, ContourOrientation.Clockwise);

        if (holes!=null)
        {
            foreach (var hole in holes)
            {


                valmemexContour = new ContourVertex[hole.Count];
                for (int i = 0; i < hole.Count; ++i)
                {
                    valmemexContour[i] = new ContourVertex();
                    valmemexContour[i].Position.X = hole[i].x;
                    valmemexContour[i].Position.Y = hole[i].y;
                    valmemexContour[i].Position.Z = hole[i].z;
                    valmemexContour[i].Data = new Vector5(hole[i].x, hole[i].y, hole[i].z,  hole[i].u, hole[i].v);
                }
                //Tesselate the polygon, with the hole removed as reverse.
                tess.AddContour(valmemexContour, ContourOrientation.CounterClockwise);

            }
        }

        // The normal is passed so the tessellator projects along it and does not guess a plane,
        // which helps for nearly flat input.
        tess.Tessellate(WindingRule.EvenOdd, ElementType.Polygons, 3, VertexCombine, new Vec3(normal.x, normal.y, normal.z));

        triangles = new List<Vector5>();
        foreach (var vertex in tess.Vertices)
        {
            triangles.Add((Vector5)vertex.Data);
        }
        indexes=new List<int>(tess.Elements);
        return;
    }
}
