// Stand-in for Grasshopper's parameters outside Rhino: typed holders of tree data that collect
// from their sources and draw and bake their items.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    /// <summary>
    /// Collecting here copies every source branch under the same path, without the grafting,
    /// flattening, reversing or simplifying that Grasshopper applies during collection when a
    /// parameter's data mapping asks for it.
    /// </summary>
    public enum GH_ParamAccess { item, list, tree }

    public interface IGH_Param
    {
        string Name { get; set; }
        string NickName { get; set; }
        string Description { get; set; }
        GH_ParamAccess Access { get; set; }
        bool Optional { get; set; }
        IGH_Structure VolatileData { get; }
        IList<IGH_Param> Sources { get; }
        IList<IGH_Param> Recipients { get; }
        /// <summary>Wires this parameter to another one's data, as a wire on the canvas does.</summary>
        void AddSource(IGH_Param source);
        /// <summary>Sets one item, wrapped in the parameter's goo; the branch is padded with nulls.</summary>
        void AddVolatileData(GH_Path path, int index, object data);
        void AddVolatileDataList(GH_Path path, IEnumerable list);
        void ClearData();
        /// <summary>Takes the data of the sources, or the default value when there is nothing else.</summary>
        void CollectData();
    }

    public interface IGH_PreviewArgs
    {
        DisplayPipeline Display { get; }
        Color WireColour { get; }
        int DefaultCurveThickness { get; }
    }

    /// <summary>What the canvas hands to a preview: the viewport pipeline and the wire style.</summary>
    public class GH_PreviewArgs : IGH_PreviewArgs
    {
        public GH_PreviewArgs(DisplayPipeline display, Color wireColour, int thickness)
        {
            Display = display;
            WireColour = wireColour;
            DefaultCurveThickness = thickness;
        }

        public DisplayPipeline Display { get; }
        public Color WireColour { get; }
        public int DefaultCurveThickness { get; }
    }

    public class GH_PreviewWireArgs
    {
        public GH_PreviewWireArgs(DisplayPipeline pipeline, Color color, int thickness)
        {
            Pipeline = pipeline;
            Color = color;
            Thickness = thickness;
        }

        public DisplayPipeline Pipeline { get; }
        public Color Color { get; }
        public int Thickness { get; }
    }

    public class GH_PreviewMeshArgs
    {
        public GH_PreviewMeshArgs(DisplayPipeline pipeline)
        {
            Pipeline = pipeline;
        }

        public DisplayPipeline Pipeline { get; }
    }

    public interface IGH_PreviewData
    {
        BoundingBox ClippingBox { get; }
        void DrawViewportWires(GH_PreviewWireArgs args);
        void DrawViewportMeshes(GH_PreviewMeshArgs args);
    }

    public interface IGH_BakeAwareData
    {
        bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid);
    }

    public interface IGH_PreviewObject
    {
        bool Hidden { get; set; }
        bool IsPreviewCapable { get; }
        BoundingBox ClippingBox { get; }
        void DrawViewportWires(IGH_PreviewArgs args);
        void DrawViewportMeshes(IGH_PreviewArgs args);
    }

    public interface IGH_BakeAwareObject
    {
        bool IsBakeCapable { get; }
        void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids);
        void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids);
    }

    public abstract class GH_Param<T> : GH_ActiveObject, IGH_Param where T : class, IGH_Goo
    {
        private readonly GH_Structure<T> _data = new GH_Structure<T>();
        private readonly List<T> _persistentData = new List<T>();

        protected GH_Param(string name, string nickname, string description, string category, string subcategory, GH_ParamAccess access)
            : base(name, nickname, description, category, subcategory)
        {
            Access = access;
        }

        public GH_ParamAccess Access { get; set; }
        public bool Optional { get; set; }
        public IGH_Structure VolatileData => _data;
        public IList<IGH_Param> Sources { get; } = new List<IGH_Param>();
        public IList<IGH_Param> Recipients { get; } = new List<IGH_Param>();

        public void AddSource(IGH_Param source)
        {
            Sources.Add(source);
            source.Recipients.Add(this);
        }

        public void SetPersistentData(params object[] values)
        {
            _persistentData.Clear();
            _persistentData.AddRange(values.Select(Wrap));
        }

        public void AddVolatileData(GH_Path path, int index, object data)
        {
            _data.EnsurePath(path);
            IList branch = _data.get_Branch(path);
            while (branch.Count < index) branch.Add(null);
            if (index < branch.Count) branch[index] = Wrap(data);
            else branch.Add(Wrap(data));
        }

        public void AddVolatileDataList(GH_Path path, IEnumerable list)
        {
            _data.EnsurePath(path);
            foreach (object item in list) _data.Append(Wrap(item), path);
        }

        public void ClearData() => _data.Clear();

        public void CollectData()
        {
            if (Sources.Count > 0)
            {
                _data.Clear();
                foreach (IGH_Param source in Sources)
                    foreach (GH_Path path in source.VolatileData.Paths)
                        AddVolatileDataList(path, source.VolatileData.get_Branch(path));
            }
            else if (_data.IsEmpty && _persistentData.Count > 0)
            {
                AddVolatileDataList(new GH_Path(0), _persistentData);
            }
        }

        /// <summary>Raw values and other goo become this parameter's goo; what can't convert is null.</summary>
        private static T Wrap(object data)
        {
            if (data == null || data is T) return (T)data;
            if (typeof(T).IsInterface || typeof(T).IsAbstract) return GH_Convert.ToGoo(data) as T;
            var goo = (T)Activator.CreateInstance(typeof(T));
            return goo.CastFrom(data) ? goo : null;
        }

        public BoundingBox Preview_ComputeClippingBox()
        {
            BoundingBox box = BoundingBox.Empty;
            foreach (IGH_PreviewData item in _data.AllData(true).OfType<IGH_PreviewData>())
                box.Union(item.ClippingBox);
            return box;
        }

        public void Preview_DrawWires(IGH_PreviewArgs args)
        {
            foreach (IGH_PreviewData item in _data.AllData(true).OfType<IGH_PreviewData>())
                item.DrawViewportWires(new GH_PreviewWireArgs(args.Display, args.WireColour, args.DefaultCurveThickness));
        }

        public void Preview_DrawMeshes(IGH_PreviewArgs args)
        {
            foreach (IGH_PreviewData item in _data.AllData(true).OfType<IGH_PreviewData>())
                item.DrawViewportMeshes(new GH_PreviewMeshArgs(args.Display));
        }
    }
}

namespace Grasshopper.Kernel.Parameters
{
    using Grasshopper.Kernel.Types;

    public class Param_String : GH_Param<GH_String>
    {
        public Param_String() : base("Text", "Txt", "Contains a collection of text fragments", "Params", "Primitive", GH_ParamAccess.item) { }
    }

    public class Param_FilePath : GH_Param<GH_String>
    {
        public Param_FilePath() : base("File Path", "File", "Contains a collection of file paths", "Params", "Primitive", GH_ParamAccess.item) { }

        public string FileFilter { get; set; }
    }

    public class Param_Number : GH_Param<GH_Number>
    {
        public Param_Number() : base("Number", "Num", "Contains a collection of floating point numbers", "Params", "Primitive", GH_ParamAccess.item) { }
    }

    public class Param_Boolean : GH_Param<GH_Boolean>
    {
        public Param_Boolean() : base("Boolean", "Bool", "Contains a collection of boolean values", "Params", "Primitive", GH_ParamAccess.item) { }
    }

    public class Param_Interval : GH_Param<GH_Interval>
    {
        public Param_Interval() : base("Domain", "Dom", "Contains a collection of numeric domains", "Params", "Primitive", GH_ParamAccess.item) { }
    }

    public class Param_Point : GH_Param<GH_Point>
    {
        public Param_Point() : base("Point", "Pt", "Contains a collection of three-dimensional points", "Params", "Geometry", GH_ParamAccess.item) { }
    }

    public class Param_Curve : GH_Param<GH_Curve>
    {
        public Param_Curve() : base("Curve", "Crv", "Contains a collection of generic curves", "Params", "Geometry", GH_ParamAccess.item) { }
    }

    public class Param_Mesh : GH_Param<GH_Mesh>
    {
        public Param_Mesh() : base("Mesh", "Mesh", "Contains a collection of polygon meshes", "Params", "Geometry", GH_ParamAccess.item) { }
    }

    public class Param_GenericObject : GH_Param<IGH_Goo>
    {
        public Param_GenericObject() : base("Generic Data", "Data", "Contains a collection of generic data", "Params", "Primitive", GH_ParamAccess.item) { }
    }
}
