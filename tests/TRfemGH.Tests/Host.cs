using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;

/// <summary>What the tests share: solving a component through the stand-in host, and reading its mesh outputs.</summary>
static class Host
{
    public const string Refusal = "The licence server refused a lease for this device: TRfem runs as Free expired.";

    public static T Solved<T>(T component, params object[] inputs) where T : GH_Component
    {
        component.Solve(inputs);
        return component;
    }

    public static List<Point3d> Points(IEnumerable<object> data) => data.Cast<Point3d>().ToList();

    public static List<int> Ints(IEnumerable<object> data) => data.Cast<int>().ToList();

    /// <summary>The volume of tet t, whichever way round its vertices go.</summary>
    public static double Volume(List<Point3d> points, List<int> tets, int t)
    {
        var p = Enumerable.Range(0, 4).Select(k => points[tets[4 * t + k]]).ToArray();
        var a = new Vector3d(p[1].X - p[0].X, p[1].Y - p[0].Y, p[1].Z - p[0].Z);
        var b = new Vector3d(p[2].X - p[0].X, p[2].Y - p[0].Y, p[2].Z - p[0].Z);
        var c = new Vector3d(p[3].X - p[0].X, p[3].Y - p[0].Y, p[3].Z - p[0].Z);
        // Triple product over six, taken absolute so the vertex order does not matter. The unit
        // corner tet gives 1/6.
        return Math.Abs(Vector3d.CrossProduct(a, b) * c) / 6;
    }

    /// <summary>The component stopped with this one message and gave nothing.</summary>
    public static void Stopped(GH_Component component, string message, params object[] inputs)
    {
        component.Solve(inputs);
        Xunit.Assert.Equal(message, Xunit.Assert.Single(component.RuntimeMessages).Item2);
        // Every output list must be empty.
        Xunit.Assert.All(component.Outputs, Xunit.Assert.Empty);
    }
}
