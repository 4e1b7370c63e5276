/*
 * Slices a tetrahedral temperature field at the requested isovalues and estimates the heat flow
 * through each slice, as a Grasshopper component. SolveInstance first checks the solver handle,
 * then reads and validates the mesh, material, solution and isovalue inputs. It processes every
 * isovalue in parallel with PLINQ: each branch builds its own Mesh by cutting every tetrahedron
 * the isovalue crosses into a triangle or a quad, and sums the normal heat flux times area over
 * those faces. The surviving results are gathered in a concurrent bag, and the meshes, their
 * isovalues, the average flow and the resulting thermal resistance are written out.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Plugin;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Grasshopper;

namespace TRfemGH
{
    /// <summary>
    /// Unordered pair of vertex indices: Equals accepts both orders and the XOR hash is symmetric,
    /// so Edg(3, 7) and Edg(7, 3) are equal and hash alike, which keeps the two consistent for
    /// dictionary or set use.
    /// </summary>
    struct Edg
    {
        public readonly int A;
        public readonly int B;

        public Edg(int vertex1Index, int vertex2Index)
        {
            this.A = vertex1Index;
            this.B = vertex2Index;
        }

        /// <summary>
        /// An int hashes to its own value, so Edg(3, 7) hashes to 3 ^ 7 = 4. Any pair with A == B
        /// hashes to 0. Unequal pairs such as Edg(1, 5) can share a hash, which costs only lookup
        /// speed.
        /// </summary>
        public override int GetHashCode()
        {
            var hashA = this.A.GetHashCode();
            var hashB = this.B.GetHashCode();
            return hashA ^ hashB;
        }

        public override bool Equals(object? obj)
        {
            if (!(obj is Edg other))
            {
                return false;
            }

            return ((this.A == other.A && this.B == other.B) || (this.A == other.B && this.B == other.A));
        }
    }

    /// <summary>
    /// Unordered triple of vertex indices: equality compares sorted copies and the hash is an XOR
    /// of all three, so any permutation of the same three indices counts as the same triangle.
    /// </summary>
    struct Tri
    {
        public readonly int A;
        public readonly int B;
        public readonly int C;

        public Tri(int A, int B, int C)
        {
            this.A = A;
            this.B = B;
            this.C = C;
        }

        public override int GetHashCode()
        {
            var hashA = this.A.GetHashCode();
            var hashB = this.B.GetHashCode();
            var hashC = this.C.GetHashCode();
            return hashA ^ hashB ^ hashC;
        }

        public override bool Equals(object? obj)
        {
            if (!(obj is Tri other))
            {
                return false;
            }

            // Sorting local copies leaves the struct's own order untouched; (5, 2, 9) and (9, 5,
            // 2) both become {2, 5, 9} and compare equal.
            int[] me = { this.A, this.B, this.C };
            Array.Sort(me);
            int[] you = { other.A, other.B, other.C };
            Array.Sort(you);
            return Enumerable.SequenceEqual(me, you);
        }
    }

    /// <summary>
    /// Inputs 0 to 3 use the same names and order as the first four outputs of the Part component,
    /// so those can be wired straight across.
    /// </summary>
    public class MarchingCubes : GH_Component
    {
        public MarchingCubes()
          : base("TRfem - Isosurfaces", "TRfemIsoSurf", "Extract temperature isosurface of TRfem solution", "TRfem", "Processing")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Vertices", "verts", "The (unique) vertices of your tetrahedral mesh", GH_ParamAccess.list);

            pManager.AddIntegerParameter("TetrahedraIndices", "tets", "A list of integers, each four are the vertices of a tetrahedron", GH_ParamAccess.list);

            // The default of a single 0 lets the component run with tetrefs unwired. SolveInstance
            // also replaces a list of the wrong length with zeros.
            pManager.AddIntegerParameter("Tetrefs", "tetrefs", "For each tet, an index into the conductivity list, specifying its conductivity", GH_ParamAccess.list, new List<int>() { 0 });

            // The default single conductivity of 1.0 pairs with the default tetref 0.
            pManager.AddNumberParameter("Conductivities", "kappa", "Conductivities in W/(mK), to be indexed by the tet refs", GH_ParamAccess.list, new List<double>() { 1.0 });

            pManager.AddNumberParameter("Solution", "u", "The temperature scalar field in the units of the boundary values (Kelvin or Celsius)", GH_ParamAccess.list);

            // Each value here yields at most one mesh. Values outside the solution's range are
            // dropped rather than reported one by one.
            pManager.AddNumberParameter("Temperature values to query (in the units of the boundary values supplied to the solver, i.e. Kelvin or Celsius)", "u0", "Values of temperature to query", GH_ParamAccess.list);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // The meshes and the isovalues are both taken from the same result list, so the i-th
            // mesh belongs to the i-th isovalue even though parallel processing does not keep the
            // input order.
            pManager.AddMeshParameter("Isomesh", "M", "mesh of iso temperatures", GH_ParamAccess.list);
            pManager.AddNumberParameter("Isovalues", "u0", "isovalue temperatures (in the units of the boundary values) in the order of the computed meshes", GH_ParamAccess.list);

            // G is one number for the whole request: the average flow over all kept isosurfaces.
            pManager.AddNumberParameter("Thermal loss", "G", "thermal loss of the object in Watt", GH_ParamAccess.item);
            pManager.AddNumberParameter("Thermal resistance", "R", "Absolute thermal resistance of the object in Kelvin/Watt", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The handle is created here only for the checks below. If dllfound is false, the
            // component stops before reading any input.
            SolverHandle solver = new SolverHandle(new List<string>(),null);
            if (!solver.dllfound)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Couldn't find poissonvol.dll, or one of its dependencies in the installation folder.");
                return;
            }

            // When Item1 of the result is 17, 20 or 21, Item2 is shown as the error text and the
            // component stops.
            var computable = solver.li();
            if (computable.Item1 == 17 || computable.Item1 == 20 || computable.Item1 == 21)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, computable.Item2);
                return;
            }

            List<Point3d> tetMeshVertices = new();
            DA.GetDataList(0, tetMeshVertices);

            List<int> tetrahedra = new();
            DA.GetDataList(1, tetrahedra);

            List<int>? tetrefs = new();
            DA.GetDataList(2, tetrefs);

            // A missing tetrefs list, or one not holding one entry per tetrahedron, is replaced by
            // all zeros, so every tet then uses kappa[0]; for example, 40 indices and 3 tetrefs
            // give 10 zeros.
            if (tetrefs is null || tetrefs.Count != (tetrahedra.Count) / 4)
            {
                tetrefs = Enumerable.Repeat(0, tetrahedra.Count / 4).ToList();
            }

            List<double>? kappa = new();
            DA.GetDataList(3, kappa);

            // With no conductivities, tetrefs is reset to zeros as well, so the single default 1.0
            // is the only conductivity used.
            if (kappa is null || kappa.Count == 0)
            {
                tetrefs = Enumerable.Repeat(0, tetrahedra.Count / 4).ToList();
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Since you supplied no material conductivities, I' assuming all tets have the same material with conductivity 1.");
                kappa = new List<double>();
                kappa.Add(1.0);
            }

            List<double> solution = new();
            DA.GetDataList(4, solution);

            List<double>? isovalues = new();
            DA.GetDataList(5, isovalues);

            // Any empty required input ends the solve with no runtime message.
            if (!tetMeshVertices.Any())
            {
                return;
            }

            if (!tetrahedra.Any())
            {
                return;
            }

            if (!kappa.Any())
            {
                return;
            }

            if (!solution.Any())
            {
                return;
            }

            if (!isovalues.Any())
            {
                return;
            }

            if (tetMeshVertices.Count > 500000)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This version of TRfem is limited to 5e5 vertices. Contact solver-vendor.example for a GPU-accelerated version that allows for more vertices.");
                return;
            }

            // Every index must address an existing vertex. Min and Max need a non-empty list,
            // which the checks above ensure.
            if (tetrahedra.Min() < 0 || tetrahedra.Max() >= tetMeshVertices.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "There is a wrong tet index.");
                return;
            }

            // tetrefs was already sized to tetrahedra.Count / 4, so this check fails only when the
            // index count is not a multiple of four; for example, 10 indices give 2 tetrefs and 2
            // * 4 = 8, which differs from 10.
            if (tetrefs.Count * 4 != tetrahedra.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The number of tetrefs must be exactly equal to the number of tet indices divided by four");
                return;
            }


            if (!kappa.Any())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error: you did not supply any conductivity values. Just supply the value 1.0, and set all tetrefs to zero.");
                return;
            }

            // Each tetref is used as kappa[tetrefs[i]] in the loop below, so it must lie in 0 to
            // kappa.Count - 1.
            if (tetrefs.Min() < 0 || tetrefs.Max() >= kappa.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The tetrefs must be indices into your supplied list of conductitivites.");
                return;
            }

            // Together with the next check, this accepts conductivities only from 0.001 to 1000.
            if (kappa.Min() < 0.001)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "There is an unrealistically low conductivity in the kappa input parameter. Typical value is 0.02 W/mK for insulation and 2 W/mK for concrete.");
                return;
            }

            if (kappa.Max() > 1000)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "There is an unrealistically high conductivity in the kappa input parameter. Typical value is 0.02 W/mK for insulation and 2 W/mK for concrete.");
                return;
            }

            // The solution is read by vertex index, so it needs exactly one value per vertex.
            if (solution.Count != tetMeshVertices.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Wrong number of solutions.");
                return;
            }

            var coldest = solution.Min();
            var hottest = solution.Max();
            // The request is rejected only when every isovalue is at or below the coldest value or
            // at or above the hottest. A mixed list passes, and its out-of-range entries are
            // dropped later, one isovalue at a time.
            if (isovalues.Max() <= coldest || isovalues.Min() >= hottest)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The supplied isovalues are outside the supplied temperature range [" + coldest.ToString() + ", " + hottest.ToString() + "].");
                return;
            }

            // Collects the results from the parallel branches. A ConcurrentBag does not preserve
            // input order, so the outputs are later paired up from this one list.
            var resultBag = new System.Collections.Concurrent.ConcurrentBag<Tuple<Mesh, double, double>>();
            // Each isovalue is handled independently. The input lists are only read inside, and
            // each branch keeps its own mesh, dictionary and sums.
            isovalues
                .AsParallel()
                .Select(isovalue =>
                {
                    double isosigma = 0.0;

                    // An out-of-range isovalue returns an empty mesh with zero flow, which the
                    // Where filter removes.
                    if (isovalue < coldest || isovalue > hottest)
                    {
                        return new Tuple<Mesh, double, double>(new Mesh(), isovalue, isosigma);
                    }

                    // Maps a crossed edge to the mesh vertex already placed on it, so tetrahedra
                    // that reach the same edge key reuse that vertex instead of adding a
                    // duplicate.
                    Dictionary<MidpointEdge, int> vertexIndices = new Dictionary<MidpointEdge, int>();
                    Mesh res = new Mesh();
                    res.Vertices.UseDoublePrecisionVertices = true;

                    // Returns the index of the mesh vertex where the isosurface crosses edge A-B,
                    // adding the vertex on first use, or null when both ends lie on the same side.
                    Func<int, int, int?> queryOrCrossing = (A, B) =>
                    {
                        var aValue = solution[A];
                        var bValue = solution[B];

                        // A value equal to the isovalue counts as below, the same test
                        // verticesAbove uses. Because the two ends lie on different sides here,
                        // aValue != bValue, and the divisions below are never by zero.
                        if ((aValue > isovalue) == (bValue > isovalue))
                        {
                            return null;
                        }

                        var edge = new MidpointEdge(A, B);
                        if (vertexIndices.TryGetValue(edge, out var vertexIndex))
                        {
                            return vertexIndex;
                        }
                        
                        // Linear interpolation along the edge: with aValue 10, bValue 20 and
                        // isovalue 12, the weights are (12-20)/(10-20) = 0.8 for A and
                        // (12-10)/(20-10) = 0.2 for B. That places the point a fifth of the way
                        // from A to B.
                        var midPoint = new Point3d(((isovalue - bValue) / (aValue - bValue)) * tetMeshVertices[A] + ((isovalue - aValue) / (bValue - aValue)) * tetMeshVertices[B]);
                        var newIndex = res.Vertices.Add(midPoint);
                        vertexIndices[edge] = newIndex;
                        return newIndex;
                    };

                    // totalAreaWeighted collects the flow through triangles and
                    // totalAreaWeightedFromTet the flow through quads. Only these two are summed
                    // into isosigma.
                    var totalArea = 0.0;
                    var totalAreaWeighted = 0.0;
                    var totalAreaWeightedFromTet = 0.0;
                    var totalAreaTet = 0.0;

                    // tetrahedra is a flat list of four vertex indices per tet; tet i uses entries
                    // 4i to 4i+3 and material tetrefs[i].
                    for (int i = 0; i < tetrahedra.Count / 4; i++)
                    {
                        var a = tetrahedra[4 * i + 0];
                        var b = tetrahedra[4 * i + 1];
                        var c = tetrahedra[4 * i + 2];
                        var d = tetrahedra[4 * i + 3];

                        // The number of vertices above the isovalue fixes the cut shape: with k
                        // vertices above, k*(4-k) edges are crossed. So k = 1 or 3 gives a
                        // triangle and k = 2 gives a quad.
                        var verticesAbove = Convert.ToInt32(solution[a] > isovalue)
                            + Convert.ToInt32(solution[b] > isovalue)
                            + Convert.ToInt32(solution[c] > isovalue)
                            + Convert.ToInt32(solution[d] > isovalue);

                        // When all four vertices are above or all four are below, the isosurface
                        // misses this tet.
                        if (verticesAbove == 4)
                        {
                            continue;
                        }

                        if (verticesAbove == 0)
                        {
                            continue;
                        }

                        // The centroid value and position anchor the linear fit below.
                        double ttet = (solution[a] + solution[b] + solution[c] + solution[d]) / 4;
                        double xtet = (tetMeshVertices[a].X + tetMeshVertices[b].X + tetMeshVertices[c].X + tetMeshVertices[d].X) / 4;
                        double ytet = (tetMeshVertices[a].Y + tetMeshVertices[b].Y + tetMeshVertices[c].Y + tetMeshVertices[d].Y) / 4;
                        double ztet = (tetMeshVertices[a].Z + tetMeshVertices[b].Z + tetMeshVertices[c].Z + tetMeshVertices[d].Z) / 4;

                        // Each row holds one vertex relative to the centroid, followed by a 1.
                        // Solving m * (gx, gy, gz, c) = u - ttet then fits a linear field through
                        // the four vertex values, with (gx, gy, gz) its gradient.
                        Transform m = default;
                        m.M00 = tetMeshVertices[a].X - xtet;
                        m.M01 = tetMeshVertices[a].Y - ytet;
                        m.M02 = tetMeshVertices[a].Z - ztet;
                        m.M03 = 1;
                        m.M10 = tetMeshVertices[b].X - xtet;
                        m.M11 = tetMeshVertices[b].Y - ytet;
                        m.M12 = tetMeshVertices[b].Z - ztet;
                        m.M13 = 1;
                        m.M20 = tetMeshVertices[c].X - xtet;
                        m.M21 = tetMeshVertices[c].Y - ytet;
                        m.M22 = tetMeshVertices[c].Z - ztet;
                        m.M23 = 1;
                        m.M30 = tetMeshVertices[d].X - xtet;
                        m.M31 = tetMeshVertices[d].Y - ytet;
                        m.M32 = tetMeshVertices[d].Z - ztet;
                        m.M33 = 1;

                        // Applying the inverse to the centered vertex values gives the gradient in
                        // its first three rows. The fourth row, the constant offset, is not used.
                        Transform invM;
                        m.TryGetInverse(out invM);

                        Vector3d tetGradient = new Vector3d(
                                                invM.M00 * (solution[a] - ttet) + invM.M01 * (solution[b] - ttet) + invM.M02 * (solution[c] - ttet) + invM.M03 * (solution[d] - ttet),
                                                invM.M10 * (solution[a] - ttet) + invM.M11 * (solution[b] - ttet) + invM.M12 * (solution[c] - ttet) + invM.M13 * (solution[d] - ttet),
                                                invM.M20 * (solution[a] - ttet) + invM.M21 * (solution[b] - ttet) + invM.M22 * (solution[c] - ttet) + invM.M23 * (solution[d] - ttet));

                        // Fourier's law: the heat flux is minus the conductivity of this tet's
                        // material times the temperature gradient.
                        tetGradient = -kappa[tetrefs[i]] * tetGradient;

                        var triIndices = new List<int>();

                        // All six edges are tested in a fixed order. The crossed ones yield 3 or 4
                        // indices, appended in this order, which for a quad is not yet the order
                        // around its edge.
                        var pab = queryOrCrossing(a, b);
                        var pac = queryOrCrossing(a, c);
                        var pad = queryOrCrossing(a, d);
                        var pbc = queryOrCrossing(b, c);
                        var pbd = queryOrCrossing(b, d);
                        var pcd = queryOrCrossing(c, d);

                        if (pab != null)
                        {
                            triIndices.Add((int)pab);
                        }

                        if (pac != null)
                        {
                            triIndices.Add((int)pac);
                        }

                        if (pad != null)
                        {
                            triIndices.Add((int)pad);
                        }

                        if (pbc != null)
                        {
                            triIndices.Add((int)pbc);
                        }

                        if (pbd != null)
                        {
                            triIndices.Add((int)pbd);
                        }

                        if (pcd != null)
                        {
                            triIndices.Add((int)pcd);
                        }

                        Plane plane;
                        List<Tuple<double, double, double>> cooxy;

                        // if triIndices.Count == 3, we have a triangle iso-surface
                        // if triIndices.Count == 4, we have a quads..
                        // any other valence, arghhh
                        if (triIndices.Count == 3 || triIndices.Count == 4)
                        {
                            if (triIndices.Count == 3)
                            {
                                res.Faces.AddFace(triIndices[0], triIndices[1], triIndices[2]);
                                var vl = res.Vertices[triIndices[0]];
                                var vr = res.Vertices[triIndices[1]];
                                var vs = res.Vertices[triIndices[2]];
                                // Half the cross product's length is the triangle's area. Half the
                                // absolute dot product of the cross product with the flux is that
                                // area times the normal flux, i.e. the heat flow through the
                                // triangle.
                                var cross = Vector3d.CrossProduct(vr - vl, vs - vl);
                                totalArea += cross.Length * 0.5;
                                totalAreaWeighted += Math.Abs(cross * tetGradient * 0.5);
                            }
                            else
                            {
                                // get plane axes - from https://discourse.mcneel.com/t/correctly-order-coplanar-corner-point-indices-of-a-planar-mesh-quad/117639/2
                                Plane.FitPlaneToPoints(triIndices.Select(v => new Point3d(res.Vertices[v])), out plane);
                                // Moving the plane origin to the centroid of the four points makes
                                // the angles below circle the quad's center, so sorting by them
                                // orders the corners around its boundary.
                                float cx = (res.Vertices[triIndices[0]].X + res.Vertices[triIndices[1]].X + res.Vertices[triIndices[2]].X + res.Vertices[triIndices[3]].X) / 4.0f, cy = (res.Vertices[triIndices[0]].Y + res.Vertices[triIndices[1]].Y + res.Vertices[triIndices[2]].Y + res.Vertices[triIndices[3]].Y) / 4.0f, cz = (res.Vertices[triIndices[0]].Z + res.Vertices[triIndices[1]].Z + res.Vertices[triIndices[2]].Z + res.Vertices[triIndices[3]].Z) / 4.0f;
                                var origin = new Point3d(cx, cy, cz);
                                plane.Origin = origin;

                                // Each point is mapped into plane coordinates, keeping its x, its
                                // y and its Atan2 angle about the centroid.
                                cooxy = triIndices.Select(v => { plane.RemapToPlaneSpace(res.Vertices[v], out Point3d midPointPlaneSpace); return new Tuple<double, double, double>(midPointPlaneSpace.X, midPointPlaneSpace.Y, Math.Atan2(midPointPlaneSpace.Y, midPointPlaneSpace.X)); }).ToList();
                                // Indices are sorted by the angle of their own point, and cooxy is
                                // then sorted by the same key, so the two lists stay aligned.
                                var orderedByAngle = triIndices.Select((value, index) => new { value, index })
                                           .OrderBy(item => cooxy[item.index].Item3)
                                           .Select(item => item.value);

                                triIndices = orderedByAngle.ToList();
                                cooxy = cooxy.OrderBy(c => c.Item3).ToList();
                                var areaQuad = 0.0;
                                // Sums four triangles fanned from the centroid, each with area
                                // |x_j*y_{j+1} - y_j*x_{j+1}|/2. For example, corners (1,0),
                                // (0,1), (-1,0) and (0,-1) give four halves, for an area of 2.
                                for (int j = 0; j < 4; j++)
                                {
                                    double xj = cooxy[j].Item1;
                                    double yj = cooxy[j].Item2;
                                    double xjplus1 = cooxy[(j + 1) % 4].Item1;
                                    double yjplus1 = cooxy[(j + 1) % 4].Item2;
                                    areaQuad += Math.Abs(xj * yjplus1 - yj * xjplus1) / 2.0;
                                }

                                // The area times the absolute normal component of the flux is the
                                // heat flow through the quad.
                                totalAreaWeightedFromTet += areaQuad * (Math.Abs(plane.Normal * tetGradient));
                                totalAreaTet += areaQuad;

                                // Corners are added in angle order so the quad face does not cross
                                // itself.
                                res.Faces.AddFace(triIndices[0], triIndices[1], triIndices[2], triIndices[3]);
                            }
                        }

                    } // for i loop over tets

                    // The isosurface's total heat flow, over its triangles and quads, becomes this
                    // result's third item.
                    isosigma = totalAreaWeighted + totalAreaWeightedFromTet;
                    // Faces were added in whatever vertex order each tet produced, so their
                    // orientations are made consistent afterwards.
                    res.UnifyNormals();
                    return new Tuple<Mesh, double, double>(res, isovalue, isosigma);
                })
                .Where(m => m.Item1.Vertices.Count != 0 && m.Item1.IsValid && m.Item3 > 1e-15)
                .ForAll(m =>
                {
                    resultBag.Add(m);
                });

            var l = resultBag.ToList();
            if (!l.Any())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Did not find any isosurfaces.");
                return;
            }

            DA.SetDataList(0, l.Select(k => k.Item1));
            DA.SetDataList(1, l.Select(k => k.Item2));
            // G averages the flow over the kept isosurfaces; for example, 9.8, 10.0 and 10.2 give
            // 10.0. R divides the full temperature span by it, so a span of 20 gives 20 / 10 = 2.
            var G = l.Average(k => k.Item3);
            DA.SetData(2, G);
            DA.SetData(3, (hottest - coldest) / G);
            // Records the total vertex count of all output meshes together with this component's
            // type name.
            TRfemGH.Atoms.atoms.Add(new TRfemGH.Atom(l.Sum(m => m.Item1.Vertices.Count), this.GetType().Name));

            solver.li();
            solver.Close();
        }

        /// <summary>
        /// Only delegates to the base preview.
        /// </summary>
        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            base.DrawViewportMeshes(args);
        }

        /// <summary>
        /// The embedded icon is resized to 24 by 24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => new System.Drawing.Bitmap(TRfemGH.Properties.Resources.isosurfaceIcon, new System.Drawing.Size(24, 24));

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("ABE7E7EA-B61B-48C3-96D0-526337C43864"); }
        }
    }
}
