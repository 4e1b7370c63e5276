/*
 * Builds example tetrahedral-mesh inputs for a solver as two Grasshopper components: one meshes a
 * box procedurally, the other unpacks a stored mesh from embedded binary resources. Both emit the
 * same six outputs in the same order: points, flat groups of four vertex indices, a per-tet
 * reference into the conductivity list, a one-entry conductivity list, and hot and cold vertex
 * index lists. After setting its outputs, each component appends an Atom to the shared static
 * Atoms list and then opens a SolverHandle. It stops with a message if the library was not found
 * or if li() returns status 17, 20 or 21, and otherwise calls Close.
 */
using System;
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;

namespace TRfemGH
{
    /// <summary>
    /// Splits the box into (nx-1)(ny-1)(nz-1) grid cells and each cell into six tetrahedra.
    /// </summary>
    public class BoxTet : GH_Component
    {
        public BoxTet()
          : base(
            name: "TRfem - Box",
            nickname: "TRfemBox",
            description: "A box tet mesh example input for the TRfem solver component",
            category: "TRfem",
            subCategory: "  Input")
        { }

        /// Registers all the input parameters for this component.
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {

            // Counts are vertices per axis, not cells; SolveInstance requires each to be at least
            // 2 so every axis has at least one cell.
            pManager.AddIntegerParameter("nx", "nx", "number of vertices in x direction", GH_ParamAccess.item, 8);
            pManager.AddIntegerParameter("ny", "ny", "number of vertices in y direction", GH_ParamAccess.item, 9);
            pManager.AddIntegerParameter("nz", "nz", "number of vertices in z direction", GH_ParamAccess.item, 10);

            pManager.AddBoxParameter("Box to cover", "box", "the box to cover with tets", GH_ParamAccess.item,
              new Box(Plane.WorldXY, new Interval(0, 1), new Interval(0, 1), new Interval(0, 1)));

            // Value 3 selects the corner-region setup handled in case 3 of the switch below.
            pManager.AddIntegerParameter("Boundary condition direction", "bcDirection", "The direction in which to apply boundary conditions (0=x, 1=y, 2=z, 3=fancy)", GH_ParamAccess.item, 3);
        }

        // Registers all the output parameters for this component.
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Vertices", "verts", "The (unique) vertices of your tetrahedral mesh", GH_ParamAccess.list);
            pManager.AddIntegerParameter("TetrahedraIndices", "tets", "A list of integers, each four are the vertices of a tetrahedron", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Tetrefs", "tetrefs", "For each tet, an index into the conductivity list, specifying its conductivity", GH_ParamAccess.list);
            pManager.AddNumberParameter("Conductivities", "kappa", "Conductivities in W/(mK), to be indexed by the tet refs", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Hot vertices", "hots", "Example list of indices of hot (interior) vertices", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Cold vertices", "cold", "Example list of indices of cold (exterior) vertices", GH_ParamAccess.list);
        }

        // This is the meat of the component
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int nx = 0;
            int ny = 0;
            int nz = 0;

            DA.GetData<int>(0, ref nx);
            DA.GetData<int>(1, ref ny);
            DA.GetData<int>(2, ref nz);

            Box box = new Box();
            DA.GetData<Box>(3, ref box);

            int bcDirection = 0;
            DA.GetData(4, ref bcDirection);

            // Rejecting values below 2 also keeps (nx - 1) and its siblings nonzero when vertices
            // are positioned, which would otherwise give 0/0 = NaN.
            if (nx <= 1 || ny <= 1 || nz <= 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "All of nx, ny, nz need to be at least 2.");
                return;
            }

            if (bcDirection < 0 || bcDirection > 3)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The direction must be at least 0 and at most 3.");
                return;
            }

            // Each interval is the box extent along its plane axis; an invalid one falls back to
            // 0..n, so the spacing along that axis becomes n/(n-1) units.
            Interval xInterval = box.X;
            Interval yInterval = box.Y;
            Interval zInterval = box.Z;

            // All interval MUST be valid
            if (!xInterval.IsValid)
            {
                xInterval = new Interval(0, nx);
            }

            if (!yInterval.IsValid)
            {
                yInterval = new Interval(0, ny);
            }

            if (!zInterval.IsValid)
            {
                zInterval = new Interval(0, nz);
            }

            // This list tells us what combination of local vertex indices form our tet.
            int[] volumeIndices = { 3, 6, 7, 8, 2, 5, 6, 8, 1, 2, 4, 5, 2, 4, 5, 8, 2, 3, 6, 8, 2, 3, 4, 8 };

            // Now we iterate over all the vertices and create a grid of them
            Point3d[] vertices = new Point3d[nx * ny * nz];


            // That many cells make up the mesh
            int[] tetInds = new int[4 * 6 * (nx - 1) * (ny - 1) * (nz - 1)];
            // We have a one-to-one correspondence between tets and tetrefs.
            int[] tetRefs = new int[6 * (nx - 1) * (ny - 1) * (nz - 1)];


            // A map from the index triple (x, y, z) (as a tuple) to the index of the vertex in the list.
            var indUnpackDict = new Dictionary<Tuple<int, int, int>, int>();
            // Vertices are numbered in loop order with z fastest, so triple (xx, yy, zz) gets
            // index (xx*ny + yy)*nz + zz; with the defaults 8, 9, 10, (1, 2, 3) maps to
            // (1*9+2)*10+3 = 113.
            int vertexIndexIter = 0;
            // Each cell decomposes into six tets, for later indexing
            int tetIndexIter = 0;

            // we're going to calculate the "hot" and "cold" vertices
            List<int> hotVertexInds = new List<int>();
            List<int> coldVertexInds = new List<int>();

            // go over possible values of (x, y, z) indices.
            for (int xx = 0; xx < nx; xx++)
            {
                for (int yy = 0; yy < ny; yy++)
                {
                    for (int zz = 0; zz < nz; zz++)
                    {
                        // The dictionary lets the cell step below look up corner indices by grid
                        // position; the same index is used for the vertex array and the hot/cold
                        // lists.
                        indUnpackDict[new Tuple<int, int, int>(xx, yy, zz)] = vertexIndexIter;
                        // PointAt takes plane-local coordinates, so each index is mapped linearly
                        // into its interval (index 0 gives T0, index n-1 gives T1) and the box
                        // plane's orientation is then applied.
                        vertices[vertexIndexIter++] = box.Plane.PointAt(
                          xx / (double)(nx - 1) * (xInterval.T1 - xInterval.T0) + xInterval.T0,
                          yy / (double)(ny - 1) * (yInterval.T1 - yInterval.T0) + yInterval.T0,
                          zz / (double)(nz - 1) * (zInterval.T1 - zInterval.T0) + zInterval.T0
                        );

                        // vertexIndexIter was already advanced, so vertexIndexIter - 1 is the
                        // vertex just placed.
                        switch (bcDirection)
                        {
                            // Cases 0 to 2 mark the whole minimum face of the chosen axis hot and
                            // the whole maximum face cold.
                            case 0:
                                if (xx == 0)
                                    hotVertexInds.Add(vertexIndexIter - 1);
                                if (xx == nx - 1)
                                    coldVertexInds.Add(vertexIndexIter - 1);
                                break;
                            case 1:
                                if (yy == 0)
                                    hotVertexInds.Add(vertexIndexIter - 1);
                                if (yy == ny - 1)
                                    coldVertexInds.Add(vertexIndexIter - 1);
                                break;
                            case 2:
                                if (zz == 0)
                                    hotVertexInds.Add(vertexIndexIter - 1);
                                if (zz == nz - 1)
                                    coldVertexInds.Add(vertexIndexIter - 1);
                                break;
                            // Hot vertices lie on any of the three minimum faces with every index
                            // in the lower half of its axis; integer division makes the half
                            // inclusive, e.g. nx = 8 gives (8-1)/2 = 3, so xx runs 0..3. Cold
                            // mirrors this on the maximum faces with every index from the half
                            // upward, so only the region around the origin corner is hot and the
                            // region around the opposite corner is cold.
                            case 3:
                                if (xx == 0 || yy == 0 || zz == 0)
                                {
                                    if (xx <= (nx - 1) / 2 && yy <= (ny - 1) / 2 && zz <= (nz - 1) / 2)
                                        hotVertexInds.Add(vertexIndexIter - 1);
                                }


                                if (xx == nx - 1 || yy == ny - 1 || zz == nz - 1)
                                {
                                    if (xx >= (nx - 1) / 2 && yy >= (ny - 1) / 2 && zz >= (nz - 1) / 2)
                                        coldVertexInds.Add(vertexIndexIter - 1);
                                }
                                break;
                            default:
                                return;
                        }

                        // A cell is emitted when the current vertex is its upper corner; the loop
                        // order puts all seven other corners earlier, so they are already in the
                        // dictionary.
                        if (xx != 0 && yy != 0 && zz != 0)
                        {
                            // create tet
                            int[] curIndices = new int[8];
                            // Slots 0 to 3 are the lower z layer and slots 4 to 7 the upper one,
                            // each going around the cell face in the same order.
                            curIndices[0] = indUnpackDict[new Tuple<int, int, int>(xx - 1, yy - 1, zz - 1)];
                            curIndices[1] = indUnpackDict[new Tuple<int, int, int>(xx, yy - 1, zz - 1)];
                            curIndices[2] = indUnpackDict[new Tuple<int, int, int>(xx, yy, zz - 1)];
                            curIndices[3] = indUnpackDict[new Tuple<int, int, int>(xx - 1, yy, zz - 1)];
                            curIndices[4] = indUnpackDict[new Tuple<int, int, int>(xx - 1, yy - 1, zz)];
                            curIndices[5] = indUnpackDict[new Tuple<int, int, int>(xx, yy - 1, zz)];
                            curIndices[6] = indUnpackDict[new Tuple<int, int, int>(xx, yy, zz)];
                            curIndices[7] = indUnpackDict[new Tuple<int, int, int>(xx - 1, yy, zz)];

                            // now turn into actual tet with all orderings
                            for (int volumeInd = 0; volumeInd < 4 * 6; volumeInd++)
                            {
                                // volumeIndices holds six groups of four 1-based slot numbers,
                                // hence the -1; each group is one tet's corners, and the cell's 24
                                // entries are written contiguously from 24*tetIndexIter.
                                tetInds[4 * 6 * tetIndexIter + volumeInd] = curIndices[volumeIndices[volumeInd] - 1];
                            }

                            // With the defaults there are 7*8*9 = 504 cells, so tetIndexIter ends
                            // at 504 and the 504*24 = 12096 entries fill tetInds exactly.
                            tetIndexIter++;
                        }
                    }
                }
            }


            // Outputs are assigned before the solver handle is created, so they are set whatever
            // the solver check below returns.
            DA.SetDataList(0, vertices);
            DA.SetDataList(1, tetInds);
            // tetRefs is never written, so every entry stays 0 and each tet refers to the single
            // conductivity of 1 in output 3.
            DA.SetDataList(2, tetRefs);

            DA.SetDataList(3, new List<double>() { 1 });

            DA.SetDataList(4, hotVertexInds);
            DA.SetDataList(5, coldVertexInds);
            // Records this solve's vertex count and component type name in the shared static list.
            Atoms.atoms.Add(new Atom(vertices.Length, this.GetType().Name));

            SolverHandle dllinteractHand = new SolverHandle(new List<string> { }, null);
            // When dllfound is false the method returns before li() or Close is called.
            if (dllinteractHand.dllfound == false)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Can't find poissonvol.dll or one of its dependencies!");
                return;
            }

            // Only Item1, the status code, and Item2, the message text, are read here.
            Tuple <int, string, DateTime, DateTime> res_state = dllinteractHand.li(); // codes of relevance to GH: 20 (complete), 17 (issue)

            // if dll said bad we are kill time.
            if(res_state.Item1 == 17 || res_state.Item1 == 20 || res_state.Item1 == 21)
            {
                // Statuses 17, 20 and 21 are reported at Error level with Item2 as text and return
                // before Close; any other status falls through to Close.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, res_state.Item2);
                return;
            }
            
            dllinteractHand.Close();
        }
        protected override System.Drawing.Bitmap Icon => new System.Drawing.Bitmap(Properties.Resources.cuboidIcon, new System.Drawing.Size(24, 24));
        /// <summary>
        /// Grasshopper identifies the component by this GUID, so it must stay unchanged for saved
        /// definitions to find it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("0A8B2774-7562-4BE7-A1F6-5870EEBBCCD4");
    }

    /// <summary>
    /// Emits a fixed mesh read from embedded resources; it takes no inputs, so every solve gives
    /// the same outputs.
    /// </summary>
    public class IBeam : GH_Component
        {
            public IBeam()
              : base(
                name: "TRfem - I-beam example",
                nickname: "TRfemIbeam",
                description: "A 2nd example tet mesh input for the TRfem solver component",
                category: "TRfem",
                subCategory: "  Input")
            { }

            /// Registers all the input parameters for this component.
            protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
            {
            }

            // Registers all the output parameters for this component.
            protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
            {
            pManager.AddPointParameter("Vertices", "verts", "The (unique) vertices of your tetrahedral mesh", GH_ParamAccess.list);
                pManager.AddIntegerParameter("TetrahedraIndices", "tets", "A list of integers, each four are the vertices of a tetrahedron", GH_ParamAccess.list);
                pManager.AddIntegerParameter("Tetrefs", "tetrefs", "For each tet, an index into the conductivity list, specifying its conductivity", GH_ParamAccess.list);
                pManager.AddNumberParameter("Conductivities", "kappa", "Conductivities in W(mK), to be indexed by the tet refs", GH_ParamAccess.list);
                pManager.AddIntegerParameter("Hot vertices", "hots", "List of indices of hot (interior) vertices", GH_ParamAccess.list);
                pManager.AddIntegerParameter("Cold vertices", "cold", "List of indices of cold (exterior) vertices", GH_ParamAccess.list);
            }

            // This is the meat of the component
            protected override void SolveInstance(IGH_DataAccess DA)
            {
                // The resource bytes are reinterpreted directly as 32-bit floats by BlockCopy, in
                // the machine's byte order; three consecutive floats form one vertex.
                byte[] coordsRaw = Properties.Resources.coordsMainHalf;
                float[] coords = new float[coordsRaw.Length / 4];
                Buffer.BlockCopy(coordsRaw, 0, coords, 0, coordsRaw.Length);
                // Tet indices are 32-bit integers, four per tet, stored 1-based, as the shift at
                // output 1 shows.
                byte[] tetsRaw = Properties.Resources.tetsMainHalf;
                int[] tets = new int[tetsRaw.Length / 4];
                Buffer.BlockCopy(tetsRaw, 0, tets, 0, tetsRaw.Length);

                // Left all zero, so each tet uses the single conductivity in output 3.
                int[] tetRefs = new int[tets.Length / 4];


                Point3d[] vertices = new Point3d[coords.Length / 3];
                // for splitting into hot and cold regions, we just use the lowest and highest y values.
                var yrange = coords.Where((x, i) => i % 3 == 1);
                // yrange is lazy, so Min and Max each enumerate coords again, taking every third
                // value from index 1, which is the y component.
                float minY = yrange.Min();
                float maxY = yrange.Max();

                List<int> hotVertexInds = new List<int>();
                List<int> coldVertexInds = new List<int>();

                // Again, vertices are exactly what they sound like
                for (int i = 0; i < coords.Length / 3; i++)
                {
                    // Each coordinate is divided by 1000 for the output points, while the hot/cold
                    // tests below use the unscaled values.
                    vertices[i] = new Point3d(
                      coords[3 * i] / 1000,
                      coords[3 * i + 1] / 1000,
                      coords[3 * i + 2] / 1000
                    );
                    // A vertex is hot when its y lies within a thousandth of the y range above the
                    // minimum; e.g. minY 0 and maxY 200 give a threshold of 0.2. If all y values
                    // are equal the range is 0 and neither strict test holds, so both lists stay
                    // empty.
                    if (coords[3 * i + 1] < minY + (maxY - minY) / 1000)
                    {
                        hotVertexInds.Add(i);
                    }
                    // Cold mirrors hot at the top: with the same numbers, y must exceed 199.8.
                    if (coords[3 * i + 1] > maxY - (maxY - minY) / 1000)
                    {
                        coldVertexInds.Add(i);
                    }
                }

                DA.SetDataList(0, vertices);
                // Shifts the 1-based resource indices to the 0-based vertex indices used by the
                // points output.
                DA.SetDataList(1, tets.Select(i => i - 1));
                DA.SetDataList(2, tetRefs);
                DA.SetDataList(3, new List<double>() { 1 });
                DA.SetDataList(4, hotVertexInds);
                DA.SetDataList(5, coldVertexInds);

            // Unlike BoxTet, the recorded vertex count is 0 rather than vertices.Length.
            Atoms.atoms.Add(new Atom(0, this.GetType().Name));

            SolverHandle dllinteractHand = new SolverHandle(new List<string> { }, null);
                if (dllinteractHand.dllfound == false)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Can't find poissonvol.dll or one of its dependencies!");
                    return;
                }

                Tuple<int, string, DateTime, DateTime> res_state = dllinteractHand.li(); // codes of relevance to GH: 20 (complete), 17 (issue)

                // if dll said bad we are kill time.
                if (res_state.Item1 == 17 || res_state.Item1 == 20 || res_state.Item1 == 21)
                {
                    // Same status codes as BoxTet, but reported at Warning level; Close is again
                    // skipped on them.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, res_state.Item2);
                    return;
                }

                dllinteractHand.Close();
        }
            protected override System.Drawing.Bitmap Icon => new System.Drawing.Bitmap(Properties.Resources.partIcon, new System.Drawing.Size(24, 24));
        /// <summary>
        /// Must stay unchanged so saved definitions can find this component.
        /// </summary>
        public override Guid ComponentGuid => new Guid("48995053-FF89-42DC-B32A-AF7C4FD62754");
    }
}
