// Stand-in for the Rhino/Grasshopper SDK (Grasshopper.Kernel): the members TRfemGH calls, and Solve,
// the host's part, which solves a component once as Grasshopper does when its inputs are wired.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess { item, list }

    public enum GH_RuntimeMessageLevel { Remark, Warning, Error }

    public enum GH_LibraryLicense { unset, expire }

    public interface IGH_PreviewArgs { }

    public interface IGH_Param
    {
        string Name { get; set; }
        string NickName { get; set; }
        string Description { get; set; }
        GH_ParamAccess Access { get; set; }
        bool Optional { get; set; }
    }

    public class GH_Param : IGH_Param
    {
        public string Name { get; set; }
        public string NickName { get; set; }
        public string Description { get; set; }
        public GH_ParamAccess Access { get; set; }
        public bool Optional { get; set; }
        internal List<object> Defaults = new List<object>();
    }

    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool SetData(int index, object data);
        bool SetDataList(int index, IEnumerable data);
    }

    public abstract class GH_ParamManager
    {
        internal readonly List<IGH_Param> Params = new List<IGH_Param>();

        public IGH_Param this[int index] => Params[index];

        public int AddParameter(IGH_Param param, string name, string nickname, string description, GH_ParamAccess access)
        {
            param.Name = name;
            param.NickName = nickname;
            param.Description = description;
            param.Access = access;
            Params.Add(param);
            return Params.Count - 1;
        }

        protected int Add(string name, string nickname, string description, GH_ParamAccess access, IEnumerable defaults = null)
        {
            var param = new GH_Param();
            if (defaults != null)
                param.Defaults.AddRange(defaults.Cast<object>());
            return AddParameter(param, name, nickname, description, access);
        }
    }

    public abstract class GH_Component
    {
        public class GH_InputParamManager : GH_ParamManager
        {
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, access);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, access);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int @default) => Add(name, nickname, description, access, new[] { @default });
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, IEnumerable<int> @default) => Add(name, nickname, description, access, @default);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, access);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, IEnumerable<double> @default) => Add(name, nickname, description, access, @default);
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool @default) => Add(name, nickname, description, access, new[] { @default });
            public int AddBoxParameter(string name, string nickname, string description, GH_ParamAccess access, Box @default) => Add(name, nickname, description, access, new[] { @default });
            public int AddIntervalParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, access);
            public int AddIntervalParameter(string name, string nickname, string description, GH_ParamAccess access, Interval @default) => Add(name, nickname, description, access, new[] { @default });
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, access);
            public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, access);
        }

        public class GH_OutputParamManager : GH_ParamManager
        {
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, access);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, access);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, access);
            public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, access);
            public int AddLineParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, access);
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, access);
            public void Register_StringParam(string name, string nickname, string description) => Add(name, nickname, description, GH_ParamAccess.item);
        }

        readonly GH_InputParamManager inputs = new GH_InputParamManager();
        readonly GH_OutputParamManager outputs = new GH_OutputParamManager();

        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            NickName = nickname;
            Description = description;
            Category = category;
            SubCategory = subCategory;
            RegisterInputParams(inputs);
            RegisterOutputParams(outputs);
        }

        public string Name { get; }
        public string NickName { get; }
        public string Description { get; }
        public string Category { get; }
        public string SubCategory { get; }
        public string Message { get; set; }
        public IReadOnlyList<IGH_Param> Inputs => inputs.Params;
        public IReadOnlyList<IGH_Param> OutputParams => outputs.Params;

        /// <summary>The data on each output after the last Solve.</summary>
        public List<List<object>> Outputs { get; } = new List<List<object>>();

        /// <summary>The runtime messages of the last Solve.</summary>
        public List<Tuple<GH_RuntimeMessageLevel, string>> RuntimeMessages { get; } = new List<Tuple<GH_RuntimeMessageLevel, string>>();

        /// <summary>The icon that the host shows on its canvas.</summary>
        public Bitmap CanvasIcon => Icon;

        public abstract Guid ComponentGuid { get; }
        protected virtual Bitmap Icon => null;
        public virtual bool IsBakeCapable => true;

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);

        /// <summary>
        /// An empty body in this stub; Grasshopper's own component draws the preview meshes of its
        /// output geometry here.
        /// </summary>
        public virtual void DrawViewportMeshes(IGH_PreviewArgs args) { }

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) => RuntimeMessages.Add(Tuple.Create(level, text));

        /// <summary>The absolute tolerance of a new Rhino document.</summary>
        public static double DocumentTolerance() => 0.001;

        /// <summary>
        /// Solves the component once. Each argument is the data on the input of that index: null for none,
        /// a sequence for several items, else one item. An input with no data gets its default; where a
        /// required input has none, SolveInstance is not called and a warning names that input.
        /// </summary>
        public void Solve(params object[] data)
        {
            RuntimeMessages.Clear();
            Outputs.Clear();
            Outputs.AddRange(OutputParams.Select(p => new List<object>()));
            var collected = new List<List<object>>();
            for (int i = 0; i < Inputs.Count; i++)
            {
                var param = (GH_Param)Inputs[i];
                var items = i < data.Length ? Items(data[i]) : new List<object>();
                collected.Add(items.Count > 0 ? items : param.Defaults);
                if (collected[i].Count == 0 && !param.Optional)
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input parameter " + param.Name + " failed to collect data");
            }
            if (RuntimeMessages.Count == 0)
                SolveInstance(new DataAccess(collected, Outputs));
        }

        static List<object> Items(object data) =>
            data == null ? new List<object>()
            : data is IEnumerable sequence && !(data is string) ? sequence.Cast<object>().ToList()
            : new List<object> { data };

        class DataAccess : IGH_DataAccess
        {
            readonly List<List<object>> inputs;
            readonly List<List<object>> outputs;

            public DataAccess(List<List<object>> inputs, List<List<object>> outputs)
            {
                this.inputs = inputs;
                this.outputs = outputs;
            }

            public bool GetData<T>(int index, ref T destination)
            {
                if (inputs[index].Count == 0)
                    return false;
                // In this stub a value that cannot be converted throws from Cast (for example an
                // InvalidCastException from Convert.ChangeType); Grasshopper's GetData instead
                // returns false and adds a runtime error to the component.
                destination = Cast<T>(inputs[index][0]);
                return true;
            }

            public bool GetDataList<T>(int index, List<T> list)
            {
                list.AddRange(inputs[index].Select(Cast<T>));
                return inputs[index].Count > 0;
            }

            public bool SetData(int index, object data)
            {
                outputs[index] = new List<object> { data };
                return true;
            }

            public bool SetDataList(int index, IEnumerable data)
            {
                outputs[index] = data.Cast<object>().ToList();
                return true;
            }

            // Converts as Grasshopper does where a wire needs it: numbers to numbers, a mesh vertex to a point.
            static T Cast<T>(object value) =>
                value is T same ? same
                : value is Point3f point && typeof(T) == typeof(Point3d) ? (T)(object)new Point3d(point)
                : (T)Convert.ChangeType(value, typeof(T));
        }
    }

    public abstract class GH_AssemblyInfo
    {
        public virtual string Name => null;
        public virtual string AssemblyName => null;
        public virtual Bitmap Icon => null;
        public virtual Bitmap AssemblyIcon => null;
        public virtual string Description => null;
        public virtual string AssemblyDescription => null;
        public virtual Guid Id => Guid.Empty;
        public virtual string AuthorName => null;
        public virtual string AuthorContact => null;
        public virtual string Version => null;
        public virtual string AssemblyVersion => null;
        public virtual GH_LibraryLicense License => GH_LibraryLicense.unset;
        public virtual GH_LibraryLicense AssemblyLicense => GH_LibraryLicense.unset;
    }
}

namespace Grasshopper.Kernel.Parameters
{
    public class Param_Guid : GH_Param { }
}

// Namespaces that TRfemGH imports but calls nothing in.
namespace Grasshopper.Plugin { internal class Placeholder { } }
namespace Grasshopper.Kernel.Types { internal class Placeholder { } }
namespace Grasshopper.Kernel.Data { internal class Placeholder { } }
namespace Rhino.Runtime.InteropServices { internal class Placeholder { } }
