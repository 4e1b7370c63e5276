/*
 * Meshes a box with BoxTet, passes it to SolverHandle the way Solver does, and compares vertex
 * temperatures with one-dimensional analytic profiles; allocMesh3 must accept a mesh before solvep
 * fills solutions, and a rejected mesh leaves the handle invalid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using TRfemGH;
using Xunit;

public class SolverHandleTests
{
    // Solves a BoxTet mesh through SolverHandle as Solver calls it; gives the position along x and u of each vertex.
    static List<Tuple<double, double>> SolveBox(int nx, Func<double, int> tetref, double[] kappa)
    {
        var mesh = Host.Solved(new BoxTet(), nx, 3, 3, null, 0).Outputs;
        var points = Host.Points(mesh[0]);
        var tets = Host.Ints(mesh[1]);
        // Each tet's material index comes from tetref applied to the mean x of its four vertices.
        var tetrefs = Enumerable.Range(0, tets.Count / 4).Select(t => tetref(Enumerable.Range(0, 4).Average(k => points[tets[4 * t + k]].X))).ToArray();
        var messages = new List<string>();
        using (var handle = new SolverHandle(messages))
        {
            // Coordinates are passed flattened as x, y, z per point, and BoxTet outputs 4 and 5
            // are the two boundary vertex lists.
            var result = handle.allocMesh3(points.SelectMany(p => new[] { p.X, p.Y, p.Z }).ToArray(), tets.ToArray(), tetrefs, kappa,
                Host.Ints(mesh[4]).ToArray(), Host.Ints(mesh[5]).ToArray(), 1e-11);
            Assert.Equal(Tuple.Create(0, 20), Tuple.Create(result.Item1, result.Item2));
            Assert.False(handle.IsInvalid);
            handle.solvep();
            Assert.Contains(messages, m => m.StartsWith("Conjugate gradients") && !m.Contains("not converged"));
            return points.Select((p, i) => Tuple.Create(p.X, handle.solutions[i])).ToList();
        }
    }

    [Fact]
    public void UnitBoxHeatedAtXZeroHasALinearProfile()
    {
        // The expected profile runs from 20 at x = 0 to -13.1 at x = 1.
        foreach (var vertex in SolveBox(8, x => 0, new[] { 1.0 }))
            Assert.Equal(20 - 33.1 * vertex.Item1, vertex.Item2, 1e-6);
    }

    [Fact]
    public void TwoLayersInSeriesCarryTheSameFlux()
    {
        // kappa 1 for x < 0.5, 3 beyond: equal flux 1 * (20 - m) / 0.5 = 3 * (m + 13.1) / 0.5 at the interface
        double m = (20 - 3 * 13.1) / 4;
        foreach (var vertex in SolveBox(5, x => x < 0.5 ? 0 : 1, new[] { 1.0, 3.0 }))
        {
            double x = vertex.Item1;
            Assert.Equal(x <= 0.5 ? 20 + (m - 20) * x / 0.5 : m + (-13.1 - m) * (x - 0.5) / 0.5, vertex.Item2, 1e-6);
        }
    }

    [Fact]
    public void FlatTetIsRejectedUnderTheStrictToleranceAndNotSolved()
    {
        // tet 1 lies in the plane z = 0
        var xyz = new double[] { 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0, 1, 1, 1, 0 };
        using (var handle = new SolverHandle(new List<string>()))
        {
            // Vertices 0, 1, 2 and 4 all have z = 0, so tet 1 has zero volume while tet 0 is not
            // flat.
            var result = handle.allocMesh3(xyz, new[] { 0, 1, 2, 3, 0, 1, 2, 4 }, new[] { 0, 0 }, new[] { 1.0 }, new[] { 3 }, new[] { 4 },
                GH_Component.DocumentTolerance());
            Assert.NotEqual(0, result.Item1);
            Assert.StartsWith("Tet 1 ", result.Item3);
            Assert.True(handle.IsInvalid);
            Assert.Equal("No mesh has been accepted.", Assert.Throws<InvalidOperationException>(() => handle.solvep()).Message);
            Assert.Null(handle.solutions);
        }
    }

    [Fact]
    public void LicenceServerRefuses()
    {
        // The licence check needs no mesh and reports code 20 with the same text the example
        // components warn with.
        var licence = new SolverHandle(new List<string>()).li();
        Assert.Equal(20, licence.Item1);
        Assert.Equal(Host.Refusal, licence.Item2);
    }
}
