// Stand-in for Grasshopper's data trees outside Rhino: paths, typed structures and DataTree.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
    /// <summary>A branch address such as {0;1;2}; paths sort element by element.</summary>
    public sealed class GH_Path : IComparable<GH_Path>, IEquatable<GH_Path>
    {
        private readonly int[] _indices;

        public GH_Path(params int[] indices)
        {
            _indices = indices.Length == 0 ? new[] { 0 } : (int[])indices.Clone();
        }

        public int[] Indices => (int[])_indices.Clone();

        public GH_Path AppendElement(int index) => new GH_Path(_indices.Concat(new[] { index }).ToArray());

        public int CompareTo(GH_Path other)
        {
            for (int i = 0; i < Math.Min(_indices.Length, other._indices.Length); i++)
                if (_indices[i] != other._indices[i]) return _indices[i].CompareTo(other._indices[i]);
            return _indices.Length.CompareTo(other._indices.Length);
        }

        public bool Equals(GH_Path other) => other != null && _indices.SequenceEqual(other._indices);
        public override bool Equals(object obj) => Equals(obj as GH_Path);
        public override int GetHashCode() => _indices.Aggregate(17, (h, i) => h * 31 + i);
        public override string ToString() => "{" + string.Join(";", _indices) + "}";
    }

    /// <summary>The untyped view of a tree that parameters and the data access share.</summary>
    public interface IGH_Structure
    {
        IList<GH_Path> Paths { get; }
        IList get_Branch(GH_Path path);
        bool IsEmpty { get; }
        int DataCount { get; }
        IEnumerable<IGH_Goo> AllData(bool skipNulls);
    }

    /// <summary>A tree of raw values handed to SetDataTree.</summary>
    public interface IGH_DataTree
    {
        IList<GH_Path> Paths { get; }
        IList Branch(GH_Path path);
    }

    /// <summary>Branches are kept sorted by path, as on the canvas.</summary>
    public class GH_Structure<T> : IGH_Structure where T : IGH_Goo
    {
        private readonly SortedDictionary<GH_Path, List<T>> _branches = new SortedDictionary<GH_Path, List<T>>();

        public IList<GH_Path> Paths => _branches.Keys.ToList();

        public IList get_Branch(GH_Path path) => _branches.TryGetValue(path, out List<T> branch) ? branch : null;

        public bool IsEmpty => DataCount == 0;

        public int DataCount => _branches.Values.Sum(b => b.Count);

        public void Append(T data, GH_Path path)
        {
            if (!_branches.TryGetValue(path, out List<T> branch))
                _branches[path] = branch = new List<T>();
            branch.Add(data);
        }

        /// <summary>Adds an empty branch, or leaves an existing one as it is.</summary>
        public void EnsurePath(GH_Path path)
        {
            if (!_branches.ContainsKey(path)) _branches[path] = new List<T>();
        }

        public void Clear() => _branches.Clear();

        public IEnumerable<IGH_Goo> AllData(bool skipNulls) =>
            _branches.Values.SelectMany(b => b).Where(g => !skipNulls || g != null).Cast<IGH_Goo>();
    }

    /// <summary>A tree of any values; Grasshopper wraps them in goo when it is set on an output.</summary>
    public class DataTree<T> : IGH_DataTree
    {
        private readonly SortedDictionary<GH_Path, List<T>> _branches = new SortedDictionary<GH_Path, List<T>>();

        public IList<GH_Path> Paths => _branches.Keys.ToList();

        public IList Branch(GH_Path path) => _branches.TryGetValue(path, out List<T> branch) ? branch : null;

        public void Add(T data, GH_Path path)
        {
            if (!_branches.TryGetValue(path, out List<T> branch))
                _branches[path] = branch = new List<T>();
            branch.Add(data);
        }
    }
}
