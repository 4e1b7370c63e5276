/*
 * Solves each example component with no inputs and checks that its mesh is well formed: outputs 0
 * and 1 give points and tets, outputs 4 and 5 give disjoint non-empty boundary vertex sets, and
 * exactly one warning is raised.
 */
using System;
using System.Linq;
using Grasshopper.Kernel;
using TRfemGH;
using Xunit;

public class ExampleMeshTests
{
    [Theory]
    [InlineData(typeof(Part))]
    [InlineData(typeof(IBeam))]
    public void ExampleGivesAValidMeshWithBothBoundaries(Type type)
    {
        var component = Host.Solved((GH_Component)Activator.CreateInstance(type));
        var points = Host.Points(component.Outputs[0]);
        var tets = Host.Ints(component.Outputs[1]);
        Assert.All(tets, i => Assert.InRange(i, 0, points.Count - 1));
        // With every index in range, equal counts mean each point belongs to some tet.
        Assert.Equal(points.Count, tets.Distinct().Count());
        Assert.All(Enumerable.Range(0, tets.Count / 4), t => Assert.True(Host.Volume(points, tets, t) > 0));
        var hots = Host.Ints(component.Outputs[4]);
        var colds = Host.Ints(component.Outputs[5]);
        Assert.NotEmpty(hots);
        Assert.NotEmpty(colds);
        Assert.Empty(hots.Intersect(colds));
        Assert.Equal(Tuple.Create(GH_RuntimeMessageLevel.Warning, Host.Refusal), Assert.Single(component.RuntimeMessages));
    }
}
