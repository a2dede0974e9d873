// Stand-in for Grasshopper's component kernel outside Rhino: components register their
// parameters, collect input data, solve once, keep runtime messages, build right-click menus,
// take +/- parameter changes and save their settings. The canvas itself is absent.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    public enum GH_Exposure { primary, secondary, tertiary, hidden }
    public enum GH_RuntimeMessageLevel { Blank, Remark, Warning, Error }
    public enum GH_ParameterSide { Input, Output }
    public enum GH_LoadingInstruction { Proceed, Abort }

    public abstract class GH_InstanceDescription
    {
        protected GH_InstanceDescription(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            NickName = nickname;
            Description = description;
            Category = category;
            SubCategory = subCategory;
        }

        public string Name { get; set; }
        public string NickName { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
    }

    /// <summary>Layout on the canvas; there is no canvas here, so nothing is laid out.</summary>
    public class GH_Attributes
    {
        public void ExpireLayout() { }
    }

    public abstract class GH_DocumentObject : GH_InstanceDescription
    {
        protected GH_DocumentObject(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory) { }

        /// <summary>
        /// This stub gives Guid.Empty unless a subclass overrides it, whereas Grasshopper requires
        /// every component to supply its own id.
        /// </summary>
        public virtual Guid ComponentGuid => Guid.Empty;
        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        protected virtual Bitmap Icon => null;
        public Bitmap Icon_24x24 => Icon;
        public GH_Attributes Attributes { get; } = new GH_Attributes();

        /// <summary>Fills the right-click menu of the object.</summary>
        public bool AppendMenuItems(ToolStripDropDown menu)
        {
            // Only the object's additional items are added here. Grasshopper first fills the menu
            // with its standard entries, such as name, preview, enable and bake, before calling
            // AppendAdditionalMenuItems.
            AppendAdditionalMenuItems(menu);
            return true;
        }

        protected virtual void AppendAdditionalMenuItems(ToolStripDropDown menu) { }

        public static ToolStripMenuItem Menu_AppendItem(ToolStripDropDown menu, string text, EventHandler click, bool enabled, bool isChecked)
        {
            var item = new ToolStripMenuItem(text) { Enabled = enabled, Checked = isChecked };
            if (click != null) item.Click += click;
            menu.Items.Add(item);
            return item;
        }

        public static ToolStripSeparator Menu_AppendSeparator(ToolStripDropDown menu)
        {
            var separator = new ToolStripSeparator();
            menu.Items.Add(separator);
            return separator;
        }

        public virtual bool Write(GH_IWriter writer)
        {
            // This stub saves only Name and NickName, while Grasshopper also stores further object
            // data such as the instance id.
            writer.SetString("Name", Name);
            writer.SetString("NickName", NickName);
            return true;
        }

        public virtual bool Read(GH_IReader reader)
        {
            if (reader.ItemExists("Name")) Name = reader.GetString("Name");
            if (reader.ItemExists("NickName")) NickName = reader.GetString("NickName");
            return true;
        }
    }

    public abstract class GH_ActiveObject : GH_DocumentObject
    {
        private readonly List<(GH_RuntimeMessageLevel Level, string Text)> _messages = new List<(GH_RuntimeMessageLevel, string)>();

        protected GH_ActiveObject(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory) { }

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) => _messages.Add((level, text));

        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) =>
            _messages.Where(m => m.Level == level).Select(m => m.Text).ToList();

        public GH_RuntimeMessageLevel RuntimeMessageLevel =>
            _messages.Count == 0 ? GH_RuntimeMessageLevel.Blank : _messages.Max(m => m.Level);

        public void ClearRuntimeMessages() => _messages.Clear();

        public virtual void ExpireSolution(bool recompute) { }
    }

    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo;
        bool SetData(int paramIndex, object data);
        bool SetDataList(int paramIndex, System.Collections.IEnumerable data);
        bool SetDataTree(int paramIndex, IGH_Structure tree);
        bool SetDataTree(int paramIndex, IGH_DataTree tree);
    }

    public interface IGH_VariableParameterComponent
    {
        bool CanInsertParameter(GH_ParameterSide side, int index);
        bool CanRemoveParameter(GH_ParameterSide side, int index);
        IGH_Param CreateParameter(GH_ParameterSide side, int index);
        bool DestroyParameter(GH_ParameterSide side, int index);
        void VariableParameterMaintenance();
    }

    public class GH_ComponentParamServer
    {
        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();

        public bool RegisterInputParam(IGH_Param param, int index)
        {
            Input.Insert(index, param);
            return true;
        }

        public bool RegisterOutputParam(IGH_Param param, int index)
        {
            Output.Insert(index, param);
            return true;
        }

        public bool UnregisterInputParameter(IGH_Param param) => Input.Remove(param);

        /// <summary>Removes the parameter; when isolate is true its wires go too.</summary>
        public bool UnregisterOutputParameter(IGH_Param param, bool isolate)
        {
            if (isolate)
            {
                foreach (IGH_Param recipient in param.Recipients) recipient.Sources.Remove(param);
                param.Recipients.Clear();
            }
            return Output.Remove(param);
        }
    }

    /// <summary>Shared Add methods of the input and output managers.</summary>
    public abstract class GH_ParamManager
    {
        private readonly List<IGH_Param> _params;

        protected GH_ParamManager(List<IGH_Param> parameters)
        {
            _params = parameters;
        }

        public IGH_Param this[int index] => _params[index];

        public int AddParameter(IGH_Param param)
        {
            _params.Add(param);
            return _params.Count - 1;
        }

        public int AddParameter(IGH_Param param, string name, string nickname, string description, GH_ParamAccess access)
        {
            param.Name = name;
            param.NickName = nickname;
            param.Description = description;
            param.Access = access;
            return AddParameter(param);
        }

        public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) =>
            AddParameter(new Param_String(), name, nickname, description, access);

        public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) =>
            AddParameter(new Param_Number(), name, nickname, description, access);

        public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) =>
            AddParameter(new Param_Boolean(), name, nickname, description, access);

        public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool @default)
        {
            var param = new Param_Boolean();
            param.SetPersistentData(@default);
            return AddParameter(param, name, nickname, description, access);
        }

        public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) =>
            AddParameter(new Param_Curve(), name, nickname, description, access);

        public int AddIntervalParameter(string name, string nickname, string description, GH_ParamAccess access) =>
            AddParameter(new Param_Interval(), name, nickname, description, access);

        public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) =>
            AddParameter(new Param_Point(), name, nickname, description, access);

        public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) =>
            AddParameter(new Param_Mesh(), name, nickname, description, access);

        public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) =>
            AddParameter(new Param_GenericObject(), name, nickname, description, access);
    }

    public abstract class GH_Component : GH_ActiveObject
    {
        public class GH_InputParamManager : GH_ParamManager
        {
            internal GH_InputParamManager(GH_Component owner) : base(owner.Params.Input) { }
        }

        public class GH_OutputParamManager : GH_ParamManager
        {
            internal GH_OutputParamManager(GH_Component owner) : base(owner.Params.Output) { }
        }

        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
        }

        public GH_ComponentParamServer Params { get; } = new GH_ComponentParamServer();
        public string Message { get; set; }

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);

        /// <summary>
        /// Clears outputs and messages, collects the inputs, and solves once when every required
        /// input has data.
        /// </summary>
        public void ComputeData()
        {
            ClearRuntimeMessages();
            Params.Output.ForEach(p => p.ClearData());
            Params.Input.ForEach(p => p.CollectData());
            IGH_Param missing = Params.Input.FirstOrDefault(p => !p.Optional && p.VolatileData.IsEmpty);
            if (missing != null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input parameter {missing.NickName} failed to collect data");
                return;
            }
            // SolveInstance runs exactly once here. Grasshopper instead calls it once per
            // iteration, matching item and list inputs across their branches and items.
            SolveInstance(new GH_DataAccess(this));
        }

        public override void ExpireSolution(bool recompute)
        {
            // This stub solves only this component, and does it at once. Grasshopper instead
            // expires every downstream object and schedules a new solution of the whole document.
            if (recompute) ComputeData();
        }

        protected override void AppendAdditionalMenuItems(ToolStripDropDown menu) => AppendAdditionalComponentMenuItems(menu);

        protected virtual void AppendAdditionalComponentMenuItems(ToolStripDropDown menu) { }

        /// <summary>A component with variable parameters also saves its parameter layout.</summary>
        public override bool Write(GH_IWriter writer)
        {
            if (this is IGH_VariableParameterComponent)
            {
                WriteParams(writer, "param_input", Params.Input);
                WriteParams(writer, "param_output", Params.Output);
            }
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            if (this is IGH_VariableParameterComponent && reader.ItemExists("param_input_count"))
            {
                ReadParams(reader, "param_input", Params.Input);
                ReadParams(reader, "param_output", Params.Output);
            }
            return base.Read(reader);
        }

        private static void WriteParams(GH_IWriter writer, string key, List<IGH_Param> parameters)
        {
            writer.SetInt32(key + "_count", parameters.Count);
            for (int i = 0; i < parameters.Count; i++)
            {
                IGH_Param param = parameters[i];
                GH_IWriter chunk = writer.CreateChunk(key, i);
                chunk.SetString("Type", param.GetType().AssemblyQualifiedName);
                chunk.SetString("Name", param.Name);
                chunk.SetString("NickName", param.NickName);
                chunk.SetString("Description", param.Description);
                chunk.SetInt32("Access", (int)param.Access);
                chunk.SetBoolean("Optional", param.Optional);
            }
        }

        private static void ReadParams(GH_IReader reader, string key, List<IGH_Param> parameters)
        {
            parameters.Clear();
            for (int i = 0; i < reader.GetInt32(key + "_count"); i++)
            {
                GH_IReader chunk = reader.FindChunk(key, i);
                var param = (IGH_Param)Activator.CreateInstance(Type.GetType(chunk.GetString("Type"), true));
                param.Name = chunk.GetString("Name");
                param.NickName = chunk.GetString("NickName");
                param.Description = chunk.GetString("Description");
                param.Access = (GH_ParamAccess)chunk.GetInt32("Access");
                param.Optional = chunk.GetBoolean("Optional");
                parameters.Add(param);
            }
        }
    }

    /// <summary>Hands a component its input data and takes its results, for a single iteration.</summary>
    internal class GH_DataAccess : IGH_DataAccess
    {
        private static readonly GH_Path Root = new GH_Path(0);
        private readonly GH_Component _component;

        public GH_DataAccess(GH_Component component)
        {
            _component = component;
        }

        private static bool Convert<T>(object item, ref T destination)
        {
            if (item is T value)
            {
                destination = value;
                return true;
            }
            return item is IGH_Goo goo && goo.CastTo(ref destination);
        }

        public bool GetData<T>(int index, ref T destination)
        {
            IGH_Structure data = _component.Params.Input[index].VolatileData;
            // This stub takes the first item of the first non-empty branch whatever the iteration,
            // whereas Grasshopper hands each iteration its own matched item.
            System.Collections.IList branch = data.Paths.Select(data.get_Branch).FirstOrDefault(b => b.Count > 0);
            return branch != null && Convert(branch[0], ref destination);
        }

        public bool GetDataList<T>(int index, List<T> list)
        {
            IGH_Structure data = _component.Params.Input[index].VolatileData;
            if (data.Paths.Count == 0) return false;
            // Only the first path is read here, where Grasshopper gives each iteration the branch
            // it matches.
            foreach (object item in data.get_Branch(data.Paths[0]))
            {
                T value = default;
                // A null item stays null in a list of objects; a list of values has no null to hold.
                if (item == null ? !typeof(T).IsValueType : Convert(item, ref value)) list.Add(value);
            }
            return true;
        }

        public bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo
        {
            IGH_Structure data = _component.Params.Input[index].VolatileData;
            tree = new GH_Structure<T>();
            foreach (GH_Path path in data.Paths)
            {
                tree.EnsurePath(path);
                foreach (object item in data.get_Branch(path))
                {
                    T value = default;
                    tree.Append(Convert(item, ref value) ? value : default, path);
                }
            }
            return true;
        }

        public bool SetData(int paramIndex, object data)
        {
            IGH_Param param = _component.Params.Output[paramIndex];
            System.Collections.IList branch = param.VolatileData.get_Branch(Root);
            param.AddVolatileData(Root, branch?.Count ?? 0, data);
            return true;
        }

        public bool SetDataList(int paramIndex, System.Collections.IEnumerable data)
        {
            if (data == null) return false;
            _component.Params.Output[paramIndex].AddVolatileDataList(Root, data);
            return true;
        }

        public bool SetDataTree(int paramIndex, IGH_Structure tree) => SetTree(paramIndex, tree.Paths, tree.get_Branch);

        public bool SetDataTree(int paramIndex, IGH_DataTree tree) => SetTree(paramIndex, tree.Paths, tree.Branch);

        private bool SetTree(int paramIndex, IList<GH_Path> paths, Func<GH_Path, System.Collections.IList> branch)
        {
            IGH_Param param = _component.Params.Output[paramIndex];
            param.ClearData();
            foreach (GH_Path path in paths) param.AddVolatileDataList(path, branch(path));
            return true;
        }
    }

    public abstract class GH_AssemblyInfo
    {
        public virtual string Name => string.Empty;
        public virtual Bitmap Icon => null;
        public virtual string Description => string.Empty;
        public virtual Guid Id => Guid.Empty;
        public virtual string AuthorName => string.Empty;
        public virtual string AuthorContact => string.Empty;
    }

    /// <summary>Run by Grasshopper before any component of the assembly loads.</summary>
    public abstract class GH_AssemblyPriority
    {
        public abstract GH_LoadingInstruction PriorityLoad();
    }
}

namespace Grasshopper.Instances
{
    /// <summary>The ribbon's record of each category's tab icon and short symbol.</summary>
    public static class ComponentServer
    {
        private static readonly Dictionary<string, Bitmap> Icons = new Dictionary<string, Bitmap>();
        private static readonly Dictionary<string, char> Symbols = new Dictionary<string, char>();

        public static void AddCategoryIcon(string category, Bitmap icon) => Icons[category] = icon;
        public static void AddCategorySymbolName(string category, char symbol) => Symbols[category] = symbol;

        public static Bitmap GetCategoryIcon(string category) => Icons.TryGetValue(category, out Bitmap icon) ? icon : null;
        public static char GetCategorySymbolName(string category) => Symbols.TryGetValue(category, out char symbol) ? symbol : '\0';
    }
}
