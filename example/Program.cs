// Does Grasshopper's part for TRfemGH: loads the plug-in, lists its components, then wires and solves
// them through the Rhino/Grasshopper stand-in in stubs/, printing each one's outputs and messages.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using Grasshopper.Kernel;
using Rhino.Geometry;

static class Program
{
    static Dictionary<string, Type> componentTypes;

    static void Main()
    {
        var plugin = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TRfemGH.dll"));
        var info = (GH_AssemblyInfo)Activator.CreateInstance(plugin.GetTypes().Single(t => t.IsSubclassOf(typeof(GH_AssemblyInfo))));
        Console.WriteLine(info.Name + " " + info.Version + ": " + info.Description + ", icon " + info.Icon.Width + "x" + info.Icon.Height);
        componentTypes = plugin.GetTypes().Where(t => t.IsSubclassOf(typeof(GH_Component))).ToDictionary(t => t.Name);
        foreach (var c in componentTypes.Values.Select(t => (GH_Component)Activator.CreateInstance(t)).OrderBy(c => c.SubCategory).ThenBy(c => c.Name))
            Console.WriteLine("  " + c.Category + " > " + c.SubCategory.Trim() + " > " + c.Name + ", icon " + c.CanvasIcon.Width + "x" + c.CanvasIcon.Height);

        var box = Run("BoxTet");
        Run("PreviewTetMesh", box.Outputs[0], box.Outputs[1], box.Outputs[4], box.Outputs[5]);
        var temperatures = Run("Solver", box.Outputs.ToArray()).Outputs[0];
        Run("MarchingCubes", box.Outputs[0], box.Outputs[1], box.Outputs[2], box.Outputs[3], temperatures, new[] { -5.0, 0.0, 5.0, 10.0 });
        Run("CondensationSolver", box.Outputs[0], box.Outputs[1], box.Outputs[2], 1e-10, box.Outputs[4], box.Outputs[5], false, new Interval(0.0015, 0.0087), temperatures);

        Run("Solver", Run("Part").Outputs.ToArray());
        Run("Solver", Run("IBeam").Outputs.ToArray());

        // Two tets in TRmesh's encoding: each tet a quad face, its material index in the bits of its face
        // normal's X, each vertex's boundary state in its colour's R (255 hot, 39 cold, 245 both).
        var trmesh = new Mesh();
        trmesh.Vertices.AddVertices(new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(0, 1, 0), new Point3d(0, 0, 1), new Point3d(1, 1, 1) });
        trmesh.Faces.AddFace(0, 1, 2, 3);
        trmesh.Faces.AddFace(1, 2, 3, 4);
        trmesh.FaceNormals.AddRange(new[] { 0, 1 }.Select(material => new Vector3f(BitConverter.ToSingle(BitConverter.GetBytes(material), 0), 0, 0)));
        trmesh.VertexColors.AddRange(new[] { 255, 0, 0, 0, 39 }.Select(r => Color.FromArgb(r, 0, 0)));
        Run("TetMeshFromTRmesh", null, trmesh);

        Run("TRfemLicense");
    }

    /// <summary>Places a new component of that type, wires the inputs to it, solves it and prints what it gives.</summary>
    static GH_Component Run(string type, params object[] inputs)
    {
        var component = (GH_Component)Activator.CreateInstance(componentTypes[type]);
        component.Solve(inputs);
        Console.WriteLine();
        Console.WriteLine(component.Name + (component.Message == null ? "" : " [" + component.Message + "]"));
        for (int i = 0; i < component.Outputs.Count; i++)
        {
            var data = component.Outputs[i];
            Console.WriteLine("  " + component.OutputParams[i].Name + ": " + data.Count + (data.Count == 1 ? " item" : " items") +
                (data.Count > 0 ? ", " + string.Join("; ", data.Take(3)) + (data.Count > 3 ? "; ..." : "") : ""));
        }
        foreach (var message in component.RuntimeMessages)
            Console.WriteLine("  " + message.Item1 + ": " + message.Item2);
        return component;
    }
}
