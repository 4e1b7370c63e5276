/*
 * Supplies a built-in sample tetrahedral mesh with boundary vertex sets, as a Grasshopper
 * component with no inputs. SolveInstance reinterprets two embedded binary resources as float
 * coordinates and int tetrahedron indices, scales the points and shifts the indices. It gives
 * every tet material 0 with a single conductivity of 1, and takes the vertices near the lowest and
 * highest y as the hot and cold sets. After the outputs are set, a solver handle is checked, and
 * that check only adds warnings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using Grasshopper.Plugin;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.Runtime.InteropServices;
using Mesh = Rhino.Geometry.Mesh;
using Line = Rhino.Geometry.Line;
using Grasshopper.Kernel.Types;
using Grasshopper;

namespace TRfemGH
{
    public class Part : GH_Component
    {
        public Part()
          : base("TRfem - Part example", "TRfemPart", "An example tet mesh input for the TRfem solver component", "TRfem", "  Input")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Vertices", "verts", "The (unique) vertices of your tetrahedral mesh", GH_ParamAccess.list);

            pManager.AddIntegerParameter("TetrahedraIndices", "tets", "A list of integers, each four are the vertices of a tetrahedron", GH_ParamAccess.list);

            pManager.AddIntegerParameter("Tetrefs", "tetrefs", "For each tet, an index into the conductivity list, specifying its conductivity", GH_ParamAccess.list);

            pManager.AddNumberParameter("Conductivities", "kappa", "Conductivities in W/(mK), to be indexed by the tet refs", GH_ParamAccess.list);

            pManager.AddIntegerParameter("Hot vertices", "hots", "List of indices of hot (interior) vertices", GH_ParamAccess.list);

            pManager.AddIntegerParameter("Cold vertices", "cold", "List of indices of cold (exterior) vertices", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The resource bytes are copied raw into a float array, four bytes per value, read as
            // x, y, z triples, one per vertex.
            var coordBytes = Properties.Resources.coords;
            var floats = new float[coordBytes.Length / 4];
            Buffer.BlockCopy(coordBytes, 0, floats, 0, coordBytes.Length);

            // The same raw copy for the tetrahedra: four bytes per int and four ints per tet.
            var tetBytes = Properties.Resources.tets;
            var indices = new int[tetBytes.Length / 4];
            Buffer.BlockCopy(tetBytes, 0, indices, 0, tetBytes.Length);

            // A new int array is all zeros, so every tet refers to the single conductivity output
            // below.
            var tetrefs = new int[indices.Length / 4];

            var pts = new Point3d[floats.Length / 3];
            // Every third float starting at index 1 is a y coordinate. Their range sets the hot
            // and cold bands.
            var allyCoordinates = floats.Where((x, i) => i % 3 == 1);
            var minY = allyCoordinates.Min();
            var maxY = allyCoordinates.Max();

            var hotVertices = new List<int>();
            var coldVertices = new List<int>();

            for (int i = 0; i < floats.Length / 3; i++)
            {
                // Coordinates are scaled by 100 for output, while the band tests below use the
                // unscaled floats.
                pts[i] = new Point3d(100 * floats[3 * i + 0], 100 * floats[3 * i + 1], 100 * floats[3 * i + 2]);

                // A vertex within 0.1% of the y span above minY is hot, and one within 0.1% below
                // maxY is cold; with minY 0 and maxY 2, the bands are y < 0.002 and y > 1.998.
                if (floats[3 * i + 1] < minY + (maxY - minY) / 1000)
                {
                    hotVertices.Add(i);
                }

                if (floats[3 * i + 1] > maxY - (maxY - minY) / 1000)
                {
                    coldVertices.Add(i);
                }
            }

            DA.SetDataList(0, pts);
            // Each stored index is shifted down by one so it addresses pts counting from zero.
            DA.SetDataList(1, indices.Select(i => i - 1));
            DA.SetDataList(2, tetrefs);
            DA.SetDataList(3, new List<double>() { 1 });
            DA.SetDataList(4, hotVertices);
            DA.SetDataList(5, coldVertices);

            // Records an entry with a count of 0 and this component's type name.
            TRfemGH.Atoms.atoms.Add(new TRfemGH.Atom(0, this.GetType().Name));

        // This runs after every output is set, so a missing library or one of the listed codes
        // only adds a warning, and the sample data still goes downstream.
        SolverHandle solver = new SolverHandle(new List<string>(), null);
            if (!solver.dllfound)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Can't find poissonvol.dll or one of its dependencies!");
                return;
            }

            var computable = solver.li();
            if (computable.Item1 == 17 || computable.Item1 == 20 || computable.Item1 == 21)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, computable.Item2);
                return;
            }
            // Closed only when both checks pass.
            solver.Close();
        }

        protected override System.Drawing.Bitmap Icon => new System.Drawing.Bitmap(TRfemGH.Properties.Resources.partIcon, new System.Drawing.Size(24, 24));

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("4127583B-500C-4352-B963-415332DF8D8C"); }
        }
    }
}
