// Stand-in for RhinoCommon outside Rhino: a mesh of triangles and quads with double-precision
// vertices.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    /// <summary>Vertex indices; a triangle repeats C as D.</summary>
    public struct MeshFace
    {
        public MeshFace(int a, int b, int c) : this(a, b, c, c) { }
        public MeshFace(int a, int b, int c, int d) { A = a; B = b; C = c; D = d; }

        public int A { get; set; }
        public int B { get; set; }
        public int C { get; set; }
        public int D { get; set; }
        public bool IsTriangle => C == D;
        public bool IsQuad => C != D;

        internal MeshFace Remap(int[] map) => new MeshFace(map[A], map[B], map[C], map[D]);
        internal IEnumerable<int> Indices() => IsQuad ? new[] { A, B, C, D } : new[] { A, B, C };
    }

    public class Mesh : GeometryBase
    {
        public Mesh()
        {
            Vertices = new MeshVertexList(this);
            Faces = new MeshFaceList();
        }

        public MeshVertexList Vertices { get; }
        public MeshFaceList Faces { get; }

        public override bool IsValid => Faces.Count > 0 && Vertices.All(v => v.IsValid)
            && Faces.All(f => f.Indices().All(i => i >= 0 && i < Vertices.Count) && f.Indices().Distinct().Count() == f.Indices().Count());

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Vertices);

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < Vertices.Count; i++) Vertices.Points[i] = xform * Vertices.Points[i];
            return true;
        }

        public Mesh DuplicateMesh()
        {
            var m = new Mesh();
            m.Vertices.Points.AddRange(Vertices.Points);
            m.Vertices.UseDoublePrecisionVertices = Vertices.UseDoublePrecisionVertices;
            foreach (var f in Faces) m.Faces.AddFace(f);
            return m;
        }

        public override GeometryBase Duplicate() => DuplicateMesh();
    }
}

namespace Rhino.Geometry.Collections
{
    public class MeshVertexList : IEnumerable<Point3d>
    {
        private readonly Mesh mesh;
        internal readonly List<Point3d> Points = new List<Point3d>();

        internal MeshVertexList(Mesh mesh) { this.mesh = mesh; }

        public int Count => Points.Count;
        public Point3d this[int index] => Points[index];
        /// <summary>
        /// Only a flag in this stub: vertices are always stored as doubles, whereas in RhinoCommon
        /// false means they are held in single precision.
        /// </summary>
        public bool UseDoublePrecisionVertices { get; set; }

        public int Add(double x, double y, double z) => Add(new Point3d(x, y, z));
        public int Add(Point3d vertex) { Points.Add(vertex); return Points.Count - 1; }
        public Point3d[] ToPoint3dArray() => Points.ToArray();

        /// <summary>Merges vertices at the same location, keeping the first, and remaps the faces.</summary>
        public bool CombineIdentical(bool ignoreNormals, bool ignoreAdditional)
        {
            // Both arguments are ignored and only exact positions are compared, while RhinoCommon
            // also compares vertex normals and other vertex data unless told to ignore them.
            var first = new Dictionary<Point3d, int>();
            var map = new int[Points.Count];
            var kept = new List<Point3d>();
            for (int i = 0; i < Points.Count; i++)
            {
                if (!first.TryGetValue(Points[i], out int j)) { j = kept.Count; first[Points[i]] = j; kept.Add(Points[i]); }
                map[i] = j;
            }
            Replace(kept, map);
            return true;
        }

        /// <summary>Drops vertices no face uses; returns how many went.</summary>
        public int CullUnused()
        {
            var used = new bool[Points.Count];
            foreach (var f in mesh.Faces) foreach (int i in f.Indices()) used[i] = true;
            var map = new int[Points.Count];
            var kept = new List<Point3d>();
            for (int i = 0; i < Points.Count; i++)
            {
                map[i] = used[i] ? kept.Count : -1;
                if (used[i]) kept.Add(Points[i]);
            }
            int removed = Points.Count - kept.Count;
            Replace(kept, map);
            return removed;
        }

        private void Replace(List<Point3d> kept, int[] map)
        {
            Points.Clear();
            Points.AddRange(kept);
            mesh.Faces.Remap(map);
        }

        public IEnumerator<Point3d> GetEnumerator() => Points.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MeshFaceList : IEnumerable<MeshFace>
    {
        private readonly List<MeshFace> faces = new List<MeshFace>();

        internal MeshFaceList() { }

        public int Count => faces.Count;
        public int TriangleCount => faces.Count(f => f.IsTriangle);
        public int QuadCount => faces.Count(f => f.IsQuad);
        public MeshFace this[int index] => faces[index];

        public int AddFace(int vertex1, int vertex2, int vertex3) => AddFace(new MeshFace(vertex1, vertex2, vertex3));
        public int AddFace(int vertex1, int vertex2, int vertex3, int vertex4) => AddFace(new MeshFace(vertex1, vertex2, vertex3, vertex4));
        public int AddFace(MeshFace face) { faces.Add(face); return faces.Count - 1; }

        internal void Remap(int[] map)
        {
            for (int i = 0; i < faces.Count; i++) faces[i] = faces[i].Remap(map);
        }

        public IEnumerator<MeshFace> GetEnumerator() => faces.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
