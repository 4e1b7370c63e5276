/*
 * xUnit tests that build each TRfemGH component, give it inputs through the Host helpers and check
 * its outputs, its Message and its runtime messages. BoxTet's outputs feed most later tests, so
 * its point, tet and boundary orderings are what the solver tests build on. The Solver,
 * CondensationSolver, MarchingCubes, PreviewTetMesh and TetMeshFromTRmesh tests check each input
 * rule in turn, and where all inputs pass they expect Host.Refusal, the licence answer. The TRmesh
 * reader is checked twice on the same two tets, once from a mesh and once from the user strings of
 * an older TRmesh object found by its guid.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using TRfemGH;
using Xunit;

public class ComponentTests
{
    /// <summary>
    /// The six outputs are passed on in the order the Solver takes them: points, tets, tetrefs,
    /// kappa, hot vertices and cold vertices. With three vertices per axis that is 2·2·2 cells.
    /// </summary>
    static List<object>[] SmallBox() => Host.Solved(new BoxTet(), 3, 3, 3, null, 0).Outputs.ToArray();

    [Fact]
    public void BoxFillsTheUnitBoxByDefaultAndAPlacedBoxOnItsPlane()
    {
        var box = Host.Solved(new BoxTet());
        var points = Host.Points(box.Outputs[0]);
        var tets = Host.Ints(box.Outputs[1]);
        // The default grid of 8·9·10 vertices has 7·8·9 = 504 cells, split into six tets each,
        // with four indices per tet: 4·6·504 = 12096 ints.
        Assert.Equal(8 * 9 * 10, points.Count);
        Assert.Equal(4 * 6 * 7 * 8 * 9, tets.Count);
        var volumes = Enumerable.Range(0, tets.Count / 4).Select(t => Host.Volume(points, tets, t)).ToList();
        Assert.All(volumes, v => Assert.True(v > 0));
        // Every tet has a positive signed volume, so all are oriented alike, and together they
        // fill exactly the unit box.
        Assert.Equal(1.0, volumes.Sum(), 1e-9);
        // a box on a plane moved to (10, 20, 30) and turned a quarter about z
        var plane = new Plane(new Point3d(10, 20, 30), new Vector3d(0, 1, 0), new Vector3d(-1, 0, 0), new Vector3d(0, 0, 1));
        var placed = Host.Solved(new BoxTet(), 2, 2, 2, new Box(plane, new Interval(0, 1), new Interval(0, 2), new Interval(0, 3)));
        // The order shows that z varies fastest, then the plane's y, then its x. Plane x (0,1,0)
        // over 0..1 moves world y from 20 to 21, plane y (-1,0,0) over 0..2 moves world x from 10
        // to 8, and z over 0..3 moves world z from 30 to 33.
        Assert.Equal(new[] { "10,20,30", "10,20,33", "8,20,30", "8,20,33", "10,21,30", "10,21,33", "8,21,30", "8,21,33" },
            Host.Points(placed.Outputs[0]).Select(p => p.ToString()));
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    [InlineData(2)]
    [InlineData(3)]
    public void BoxBoundarySetsFollowTheDirection(int direction)
    {
        var box = Host.Solved(new BoxTet(), 3, 3, 3, null, direction);
        var coordinates = Host.Points(box.Outputs[0]).Select(p => new[] { p.X, p.Y, p.Z }).ToList();
        // Directions 0 to 2 heat the face where that coordinate is 0 and cool the face where it is
        // 1. Direction 3 heats the vertices that lie on some 0 face with no coordinate above 0.5,
        // so with coordinates 0, 0.5 and 1, (0, 0.5, 0.5) is hot and (0, 1, 0) is not.
        Func<double[], bool> hot = c => direction < 3 ? c[direction] == 0 : c.Contains(0) && c.All(x => x <= 0.5);
        Func<double[], bool> cold = c => direction < 3 ? c[direction] == 1 : c.Contains(1) && c.All(x => x >= 0.5);
        // The expected indices are ascending, so the hot and cold outputs must be ascending too.
        Assert.Equal(Enumerable.Range(0, coordinates.Count).Where(i => hot(coordinates[i])), Host.Ints(box.Outputs[4]));
        Assert.Equal(Enumerable.Range(0, coordinates.Count).Where(i => cold(coordinates[i])), Host.Ints(box.Outputs[5]));
    }

    [Fact]
    public void BoxRejectsTooFewVerticesAndAnUnknownDirection()
    {
        Host.Stopped(new BoxTet(), "All of nx, ny, nz need to be at least 2.", 1);
        // Direction 4 is one past the accepted range of 0 to 3; the nulls leave the other inputs
        // at their defaults.
        Host.Stopped(new BoxTet(), "The direction must be at least 0 and at most 3.", null, null, null, null, 4);
    }

    // Two tets in TRmesh's encoding; vertex 1 is both hot and cold.
    static Mesh TRmesh()
    {
        var mesh = new Mesh();
        mesh.Vertices.AddVertices(new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(0, 1, 0), new Point3d(0, 0, 1), new Point3d(1, 1, 1) });
        mesh.Faces.AddFace(0, 1, 2, 3);
        mesh.Faces.AddFace(1, 2, 3, 4);
        // The material indices 7 and 2 are kept as the raw bits of each face normal's X. The R
        // values mark vertex 0 hot, vertex 1 both hot and cold, and vertex 4 cold.
        mesh.FaceNormals.AddRange(new[] { 7, 2 }.Select(m => new Vector3f(BitConverter.ToSingle(BitConverter.GetBytes(m), 0), 0, 0)));
        mesh.VertexColors.AddRange(new[] { 255, 245, 0, 0, 39 }.Select(r => Color.FromArgb(r, 0, 0)));
        return mesh;
    }

    static void AssertReadsTRmesh(GH_Component reader)
    {
        // Only X is compared, and the points are accepted as either Point3f or Point3d.
        Assert.Equal(new[] { 0.0, 1, 0, 0, 1 }, reader.Outputs[0].Select(p => p is Point3f f ? f.X : ((Point3d)p).X));
        Assert.Equal(new object[] { 0, 1, 2, 3, 1, 2, 3, 4 }, reader.Outputs[1]);
        Assert.Equal(new object[] { 7, 2 }, reader.Outputs[2]);
        Assert.Equal(new object[] { 0, 1 }, reader.Outputs[3]);
        Assert.Equal(new object[] { 1, 4 }, reader.Outputs[4]);
        // The last message is the licence refusal as an error, so the reader fills all its outputs
        // before it stops at the licence.
        Assert.Equal(Tuple.Create(GH_RuntimeMessageLevel.Error, Host.Refusal), reader.RuntimeMessages.Last());
    }

    [Fact]
    public void TRmeshReaderReadsAMesh()
    {
        var reader = Host.Solved(new TetMeshFromTRmesh(), null, TRmesh());
        AssertReadsTRmesh(reader);
        Assert.Equal("There are 1 vertices which are both hot and cold!", reader.RuntimeMessages[0].Item2);
        // The same mesh read by guid reports "#hi: 2, #ci: 2", while its outputs are the same.
        Assert.Equal("#V: 5, #T: 2, #hi: 1, #ci: 1", reader.Message);
    }

    static string Base64<T>(params T[] values)
    {
        // The values are copied byte for byte, in memory order. Two ints give 8 bytes, which is 12
        // Base64 characters with one '=' of padding, written here as '.'.
        var bytes = new byte[Buffer.ByteLength(values)];
        Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
        return Convert.ToBase64String(bytes).Replace("=", ".");
    }

    static Guid OldTRmesh(string tets)
    {
        // The older format keeps everything in user strings and attaches them to an empty mesh.
        // The 15 doubles are the same five vertices that TRmesh() uses.
        var attributes = new ObjectAttributes();
        attributes.SetUserString("TRmesh_version", "0.2.80");
        attributes.SetUserString("TRmesh_v", Base64(0.0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0, 1, 1, 1, 1));
        attributes.SetUserString("TRmesh_t", tets);
        attributes.SetUserString("TRmesh_mi", Base64(7, 2));
        attributes.SetUserString("TRmesh_hi", Base64(0, 1));
        attributes.SetUserString("TRmesh_ci", Base64(1, 4));
        return RhinoDoc.ActiveDoc.Objects.AddMesh(new Mesh(), attributes);
    }

    [Fact]
    public void TRmeshReaderReadsAnOlderMeshByGuid()
    {
        var reader = Host.Solved(new TetMeshFromTRmesh(), OldTRmesh(Base64(0, 1, 2, 3, 1, 2, 3, 4)));
        AssertReadsTRmesh(reader);
        Assert.Equal("There are 1 vertices which are both hot and cold!", reader.RuntimeMessages[0].Item2);
        Assert.Equal("#V: 5, #T: 2, #hi: 2, #ci: 2", reader.Message);
    }

    [Fact]
    public void TRmeshReaderRejectsAGuidWithAMeshAndGarbledBase64()
    {
        var guid = OldTRmesh("not base64!");
        // Giving both a guid and a mesh is refused with that single message, before the garbled
        // tets string is read.
        Assert.Equal("Please supply either a guid or a mesh from TRmesh >= version 2.99, but not both.",
            Assert.Single(Host.Solved(new TetMeshFromTRmesh(), guid, TRmesh()).RuntimeMessages).Item2);
        Assert.Equal("This object is a TRmesh but the base64 encoding is garbled.",
            Assert.Single(Host.Solved(new TetMeshFromTRmesh(), guid).RuntimeMessages).Item2);
    }

    [Fact]
    public void SolverChecksItsInputThenStopsAtTheLicence()
    {
        var box = SmallBox();
        var wrongTets = Host.Ints(box[1]);
        // The point count is one past the last valid 0-based index.
        wrongTets[5] = box[0].Count;
        Host.Stopped(new Solver(), "There is a wrong tet index.", box[0], wrongTets, box[2], box[3], box[4], box[5]);
        Host.Stopped(new Solver(), "There is an unrealistically low conductivity in the kappa input parameter. Typical value is 0.02 W/mK for insulation and 2 W/mK for concrete.",
            box[0], box[1], box[2], 0.0005, box[4], box[5]);
        Host.Stopped(new Solver(), "The number of tetrefs must be exactly equal to the number of tet indices divided by four",
            box[0], box[1], new[] { 0, 1 }, new[] { 1.0, 2.0 }, box[4], box[5]);
        // Null tetrefs and kappa pass every check and reach the licence.
        Host.Stopped(new Solver(), Host.Refusal, box[0], box[1], null, null, box[4], box[5]);
        Host.Stopped(new Solver(), Host.Refusal, box);
    }

    [Fact]
    public void CondensationSolverChecksItsInputThenStopsAtTheLicence()
    {
        var box = SmallBox();
        var vapour = new Interval(0.0015, 0.0087);
        var temperatures = Enumerable.Repeat(5.0, box[0].Count).ToList();
        // A diffusivity of 1e-4 is refused and 1e-10 is accepted.
        Host.Stopped(new CondensationSolver(), "There is an unrealistically high diffusivity in the diffusivities input parameter. A typical value is 10^(-10) to 10^(-9) m^2/s for timber, for example.",
            box[0], box[1], box[2], 1e-4, box[4], box[5], false, vapour, temperatures);
        Host.Stopped(new CondensationSolver(), "Error, the supplied list of temperatures should have the same length as the list of vertices.",
            box[0], box[1], box[2], 1e-10, box[4], box[5], false, vapour, temperatures.Skip(1));
        Host.Stopped(new CondensationSolver(), Host.Refusal, box[0], box[1], box[2], 1e-10, box[4], box[5], false, vapour, temperatures);
    }

    [Fact]
    public void IsosurfacesAndPreviewStopAtTheLicence()
    {
        var box = SmallBox();
        // Over the unit box this field falls from 20 to -13.1, so the levels 0 and 5 both cross
        // it.
        var solution = Host.Points(box[0]).Select(p => 20 - 33.1 * p.X);
        Host.Stopped(new MarchingCubes(), Host.Refusal, box[0], box[1], box[2], box[3], solution, new[] { 0.0, 5.0 });
        Host.Stopped(new PreviewTetMesh(), Host.Refusal, box[0], box[1], box[4], box[5]);
    }

    [Fact]
    public void LicenseStatusRejectsAShortKey()
    {
        Host.Stopped(new TRfemLicense(), "You provided a license key but it's only 10 characters long. We need 40.", "0123456789");
    }

    [Fact]
    public void LicenseStatusWithoutAKeyShowsTheRefusal()
    {
        var license = Host.Solved(new TRfemLicense());
        Assert.Equal(Host.Refusal, Assert.Single(license.Outputs[0]));
        // The device ID is uppercase hex pairs, or empty, which the pattern also accepts.
        Assert.Matches("^([0-9A-F]{2})*$", (string)Assert.Single(license.Outputs[1]));
        Assert.Equal(ghcomponentInfo.version, Assert.Single(license.Outputs[5]));
        // Without a key the refusal comes back as an output, not as a runtime message.
        Assert.Equal("Free expired", license.Message);
        Assert.Empty(license.RuntimeMessages);
    }
}
