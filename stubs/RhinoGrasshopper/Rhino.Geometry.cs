// Stand-in for the Rhino/Grasshopper SDK (Rhino.Geometry): plain, real geometry for the members TRfemGH calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Point3d(Point3d point) : this(point.X, point.Y, point.Z) { }

        public Point3d(Point3f point) : this(point.X, point.Y, point.Z) { }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static Point3d operator *(double t, Point3d point) => new Point3d(t * point.X, t * point.Y, t * point.Z);

        public static Point3d operator +(Point3d a, Point3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        public static implicit operator Point3d(Point3f point) => new Point3d(point);

        public override string ToString() => X + "," + Y + "," + Z;
    }

    public struct Point3f
    {
        public Point3f(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }

        public static Vector3f operator -(Point3f a, Point3f b) => new Vector3f(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public override string ToString() => X + "," + Y + "," + Z;
    }

    public struct Vector3f
    {
        public Vector3f(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public double Length => Math.Sqrt(this * this);

        public static Vector3d CrossProduct(Vector3d a, Vector3d b) =>
            new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        /// <summary>The dot product.</summary>
        public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        public static Vector3d operator *(double t, Vector3d v) => new Vector3d(t * v.X, t * v.Y, t * v.Z);

        public static implicit operator Vector3d(Vector3f v) => new Vector3d(v.X, v.Y, v.Z);
    }

    public struct Interval
    {
        public Interval(double t0, double t1)
        {
            T0 = t0;
            T1 = t1;
        }

        public double T0 { get; set; }
        public double T1 { get; set; }

        /// <summary>
        /// Only NaN and infinities make an interval invalid in this stub; RhinoCommon's IsValid,
        /// through RhinoMath.IsValidDouble, also rejects RhinoMath.UnsetValue, which passes here.
        /// </summary>
        public bool IsValid => !double.IsNaN(T0) && !double.IsInfinity(T0) && !double.IsNaN(T1) && !double.IsInfinity(T1);

        public override string ToString() => T0 + "," + T1;
    }

    /// <summary>A box of an interval along each axis of a plane.</summary>
    public struct Box
    {
        public Box(Plane basePlane, Interval xSize, Interval ySize, Interval zSize)
        {
            Plane = basePlane;
            X = xSize;
            Y = ySize;
            Z = zSize;
        }

        public Interval X { get; }
        public Interval Y { get; }
        public Interval Z { get; }
        public Plane Plane { get; }
    }

    public struct Plane
    {
        Vector3d xAxis;
        Vector3d yAxis;
        Vector3d zAxis;

        /// <summary>
        /// The axes are stored as given, neither unitized nor made perpendicular as RhinoCommon's
        /// planes are, so PointAt and RemapToPlaneSpace scale and skew with any axis that is not a
        /// unit vector or that is oblique.
        /// </summary>
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection, Vector3d normal)
        {
            Origin = origin;
            xAxis = xDirection;
            yAxis = yDirection;
            zAxis = normal;
        }

        public static Plane WorldXY => new Plane(new Point3d(0, 0, 0), new Vector3d(1, 0, 0), new Vector3d(0, 1, 0), new Vector3d(0, 0, 1));

        public Point3d Origin { get; set; }

        public Vector3d Normal => zAxis;

        /// <summary>The point at u, v and w along the plane's axes from its origin.</summary>
        public Point3d PointAt(double u, double v, double w) => new Point3d(
            Origin.X + u * xAxis.X + v * yAxis.X + w * zAxis.X,
            Origin.Y + u * xAxis.Y + v * yAxis.Y + w * zAxis.Y,
            Origin.Z + u * xAxis.Z + v * yAxis.Z + w * zAxis.Z);

        /// <summary>The point's coordinates along the plane's axes, from its origin.</summary>
        public bool RemapToPlaneSpace(Point3d ptSample, out Point3d ptPlane)
        {
            var d = new Vector3d(ptSample.X - Origin.X, ptSample.Y - Origin.Y, ptSample.Z - Origin.Z);
            ptPlane = new Point3d(d * xAxis, d * yAxis, d * zAxis);
            return true;
        }

        /// <summary>
        /// The least-squares plane through the points: through their centroid, normal to the direction of
        /// least spread (the eigenvector of their covariance with the smallest eigenvalue, by Jacobi rotations).
        /// </summary>
        public static bool FitPlaneToPoints(IEnumerable<Point3d> points, out Plane plane)
        {
            var p = points.ToList();
            var c = new Point3d(p.Average(q => q.X), p.Average(q => q.Y), p.Average(q => q.Z));
            var a = new double[3, 3];
            var v = new double[3, 3] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
            foreach (var q in p)
            {
                var d = new[] { q.X - c.X, q.Y - c.Y, q.Z - c.Z };
                for (int i = 0; i < 3; i++)
                    for (int j = 0; j < 3; j++)
                        a[i, j] += d[i] * d[j];
            }
            for (int sweep = 0; sweep < 50; sweep++)
                for (int r = 0; r < 2; r++)
                    for (int s = r + 1; s < 3; s++)
                    {
                        if (a[r, s] == 0)
                            continue;
                        double theta = (a[s, s] - a[r, r]) / (2 * a[r, s]);
                        double t = (theta >= 0 ? 1 : -1) / (Math.Abs(theta) + Math.Sqrt(theta * theta + 1));
                        double cos = 1 / Math.Sqrt(t * t + 1), sin = t * cos;
                        for (int k = 0; k < 3; k++)
                        {
                            double akr = a[k, r], aks = a[k, s];
                            a[k, r] = cos * akr - sin * aks;
                            a[k, s] = sin * akr + cos * aks;
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            double ark = a[r, k], ask = a[s, k];
                            a[r, k] = cos * ark - sin * ask;
                            a[s, k] = sin * ark + cos * ask;
                            double vkr = v[k, r], vks = v[k, s];
                            v[k, r] = cos * vkr - sin * vks;
                            v[k, s] = sin * vkr + cos * vks;
                        }
                    }
            var order = Enumerable.Range(0, 3).OrderByDescending(i => a[i, i]).ToArray();
            var x = new Vector3d(v[0, order[0]], v[1, order[0]], v[2, order[0]]);
            var n = new Vector3d(v[0, order[2]], v[1, order[2]], v[2, order[2]]);
            plane = new Plane(c, x, Vector3d.CrossProduct(n, x), n);
            return p.Count >= 3;
        }
    }

    public struct Transform
    {
        public double M00, M01, M02, M03;
        public double M10, M11, M12, M13;
        public double M20, M21, M22, M23;
        public double M30, M31, M32, M33;

        /// <summary>The inverse by Gauss-Jordan elimination with partial pivoting; false where the matrix is singular.</summary>
        public bool TryGetInverse(out Transform inverseTransform)
        {
            var a = new[,] { { M00, M01, M02, M03 }, { M10, M11, M12, M13 }, { M20, M21, M22, M23 }, { M30, M31, M32, M33 } };
            var b = new double[,] { { 1, 0, 0, 0 }, { 0, 1, 0, 0 }, { 0, 0, 1, 0 }, { 0, 0, 0, 1 } };
            inverseTransform = default;
            for (int col = 0; col < 4; col++)
            {
                int pivot = col;
                for (int r = col + 1; r < 4; r++)
                    if (Math.Abs(a[r, col]) > Math.Abs(a[pivot, col]))
                        pivot = r;
                if (a[pivot, col] == 0)
                    return false;
                for (int j = 0; j < 4; j++)
                {
                    (a[col, j], a[pivot, j]) = (a[pivot, j], a[col, j]);
                    (b[col, j], b[pivot, j]) = (b[pivot, j], b[col, j]);
                }
                double d = a[col, col];
                for (int j = 0; j < 4; j++)
                {
                    a[col, j] /= d;
                    b[col, j] /= d;
                }
                for (int r = 0; r < 4; r++)
                {
                    double f = a[r, col];
                    if (r == col || f == 0)
                        continue;
                    for (int j = 0; j < 4; j++)
                    {
                        a[r, j] -= f * a[col, j];
                        b[r, j] -= f * b[col, j];
                    }
                }
            }
            inverseTransform = new Transform
            {
                M00 = b[0, 0], M01 = b[0, 1], M02 = b[0, 2], M03 = b[0, 3],
                M10 = b[1, 0], M11 = b[1, 1], M12 = b[1, 2], M13 = b[1, 3],
                M20 = b[2, 0], M21 = b[2, 1], M22 = b[2, 2], M23 = b[2, 3],
                M30 = b[3, 0], M31 = b[3, 1], M32 = b[3, 2], M33 = b[3, 3],
            };
            return true;
        }
    }

    public struct Line
    {
        public Line(Point3d from, Point3d to)
        {
            From = from;
            To = to;
        }

        public Point3d From { get; }
        public Point3d To { get; }

        public override string ToString() => From + " to " + To;
    }

    /// <summary>A face of three or four vertex indices; a triangle has D equal to C.</summary>
    public struct MeshFace
    {
        public MeshFace(int a, int b, int c) : this(a, b, c, c) { }

        public MeshFace(int a, int b, int c, int d)
        {
            A = a;
            B = b;
            C = c;
            D = d;
        }

        public int A { get; }
        public int B { get; }
        public int C { get; }
        public int D { get; }

        internal int[] Indices => new[] { A, B, C, D };
    }

    public abstract class GeometryBase { }

    public class Mesh : GeometryBase
    {
        public Mesh()
        {
            Vertices = new MeshVertexList(this);
        }

        public MeshVertexList Vertices { get; }
        public MeshFaceList Faces { get; } = new MeshFaceList();
        public List<Vector3f> FaceNormals { get; } = new List<Vector3f>();
        public List<Color> VertexColors { get; } = new List<Color>();

        /// <summary>Has vertices and faces, and every face index names a vertex.</summary>
        public bool IsValid => Vertices.Count > 0 && Faces.Count > 0 && Faces.All(f => f.Indices.All(i => i >= 0 && i < Vertices.Count));

        /// <summary>Orienting the faces alike is Rhino's display work: nothing is done here.</summary>
        public bool UnifyNormals() => true;

        public override string ToString() => "Mesh (" + Vertices.Count + " vertices, " + Faces.Count + " faces)";
    }
}

namespace Rhino.Geometry.Collections
{
    public class MeshVertexList : IEnumerable<Point3f>
    {
        readonly Mesh mesh;
        readonly List<Point3d> points = new List<Point3d>();

        internal MeshVertexList(Mesh mesh)
        {
            this.mesh = mesh;
        }

        /// <summary>The vertices are always held in double precision here.</summary>
        public bool UseDoublePrecisionVertices { get; set; }

        public int Count => points.Count;

        public Point3f this[int index] => new Point3f((float)points[index].X, (float)points[index].Y, (float)points[index].Z);

        public int Add(Point3d vertex)
        {
            points.Add(vertex);
            return points.Count - 1;
        }

        public void AddVertices(IEnumerable<Point3d> vertices) => points.AddRange(vertices);

        /// <summary>Drops the vertices that no face uses and renumbers the faces; gives how many were dropped.</summary>
        public int CullUnused()
        {
            var used = new HashSet<int>(mesh.Faces.SelectMany(f => f.Indices));
            var renumbered = new int[points.Count];
            var kept = new List<Point3d>();
            for (int i = 0; i < points.Count; i++)
            {
                if (!used.Contains(i))
                    continue;
                renumbered[i] = kept.Count;
                kept.Add(points[i]);
            }
            for (int f = 0; f < mesh.Faces.Count; f++)
            {
                var face = mesh.Faces[f];
                mesh.Faces[f] = new MeshFace(renumbered[face.A], renumbered[face.B], renumbered[face.C], renumbered[face.D]);
            }
            int culled = points.Count - kept.Count;
            points.Clear();
            points.AddRange(kept);
            return culled;
        }

        public IEnumerator<Point3f> GetEnumerator() => Enumerable.Range(0, Count).Select(i => this[i]).GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MeshFaceList : List<MeshFace>
    {
        public int AddFace(int vertex1, int vertex2, int vertex3) => AddFace(new MeshFace(vertex1, vertex2, vertex3));

        public int AddFace(int vertex1, int vertex2, int vertex3, int vertex4) => AddFace(new MeshFace(vertex1, vertex2, vertex3, vertex4));

        public void AddFaces(IEnumerable<MeshFace> faces) => AddRange(faces);

        int AddFace(MeshFace face)
        {
            Add(face);
            return Count - 1;
        }
    }
}
