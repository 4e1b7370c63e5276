/*
 * Grasshopper component that computes a temperature for every vertex of a tetrahedral mesh from
 * per-tet conductivities and two index lists of hot and cold vertices. SolveInstance reads the
 * eight inputs by position, fills in defaults for material refs and conductivities, and then runs
 * a chain of checks; each failed check posts a message and returns with no output. Valid data goes
 * in flattened arrays to a SolverHandle, whose calls run in a fixed order: li, allocMesh3, solvep,
 * then reading solutions, li again and Close. The solutions are rescaled linearly into the
 * boundary temperature interval before output.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System.Linq;
using Grasshopper.Kernel.Data;
using System.Runtime.InteropServices;
using System.Security.Policy;
using Rhino;

namespace TRfemGH
{
   public class Solver : GH_Component
   {
      public Solver() : base("TRfem - Solver", "TRfemSolver",
          "Main solver component of TRfem. Solves the 3D form of the steady-state heat equation [div(kappa grad u) = 0] for isotropic but inhomogeneous materials.",
          "TRfem", " Solve")
      {
      }

      /// <summary>
      /// Parameter order is a contract: SolveInstance reads inputs by index 0 to 7, so inserting or
      /// reordering a parameter shifts every later index there.
      /// </summary>
      protected override void RegisterInputParams(GH_InputParamManager pManager)
      {
         pManager.AddPointParameter("Vertices", "verts", "The (unique) vertices of your tetrahedral mesh", GH_ParamAccess.list);
         pManager.AddIntegerParameter("TetrahedraIndices", "tets", "A list of integers, each four of which are the vertex indices of a tetrahedron",
             GH_ParamAccess.list);
         // The single-zero default is expanded in SolveInstance to one zero per tetrahedron, so
         // one material applies everywhere.
         pManager.AddIntegerParameter("Tetrefs", "tetrefs", "For each tet, an index into the conductivity list, specifying its conductivity",
             GH_ParamAccess.list, new List<int> { 0 });
         pManager.AddNumberParameter("Conductivities", "kappa", "Conductivities in W/(Km) , to be indexed by the tet refs", GH_ParamAccess.list,
             new List<double>() { 1.0 });
         pManager.AddIntegerParameter("Hot vertices", "hots", "List of indices of hot (interior) vertices", GH_ParamAccess.list);
         pManager.AddIntegerParameter("Cold vertices", "cold", "List of indices of cold (exterior) vertices", GH_ParamAccess.list);
         pManager.AddBooleanParameter("Use strict checks", "strict", "Use extra-strict mesh quality check", GH_ParamAccess.item, false);

         //add a optional boundary temperature interval
         pManager.AddIntervalParameter("Boundary temperatures", "boundaryTemps", "Boundary temperatures in K or degree Celsius", GH_ParamAccess.item, new Interval(-13.1, 20.0));
         // Only tetrefs and conductivities are marked optional, and both have defaults.
         pManager[2].Optional = true;
         pManager[3].Optional = true;
      }

      protected override void RegisterOutputParams(GH_OutputParamManager pManager)
      {
         // One value per input vertex, in the order of the verts list.
         pManager.AddNumberParameter("Temperatures", "u", "Scalar temperature values at the tet mesh vertices", GH_ParamAccess.list);
      }


      /// <summary>
      /// Reads the inputs, normalises tetrefs and kappa, rejects bad input, drives the SolverHandle
      /// and writes the rescaled temperatures to output 0.
      /// </summary>
      protected override void SolveInstance(IGH_DataAccess DA)
      {
         // Get mesh vertices and tet indices
         List<Point3d> pts = new List<Point3d>();
         DA.GetDataList(0, pts);

         List<int> tt = new List<int>();
         DA.GetDataList(1, tt);

         List<int> trefs = new List<int>();
         DA.GetDataList(2, trefs);

         // The && binds tighter than ||, so the list is replaced when it is null, or when its
         // length differs from the tet count and all its entries are zero (an empty list counts as
         // all zero). Example: the default {0} with 8 tet indices becomes {0, 0}. A wrong-length
         // list with any nonzero entry is kept and is rejected later by the length check.
         if (trefs == null || trefs.Count != tt.Count/4 && trefs.All(r => r == 0))
         {
            trefs = Enumerable.Repeat(0, tt.Count / 4).ToList();
         }

         //get kappa ("Conductivities")
         List<double> kappa = new List<double>();
         DA.GetDataList(3, kappa);
         // An empty conductivity list resets every tetref to 0 and uses the single conductivity
         // 1.0.
         if (kappa == null || kappa.Count == 0)
         {
            //assume the user wanted to use the same material everywhere.
            trefs = Enumerable.Repeat(0, tt.Count / 4).ToList();
            AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Since you supplied no material conductivities, I' assuming all tets have the same material with conductivity 1.");

            kappa = new List<double>();
            kappa.Add(1.0);
         }

         // Get hot vertices
         List<int> hts = new List<int>();
         DA.GetDataList(4, hts);

         // Get cold vertices
         List<int> cls = new List<int>();
         DA.GetDataList(5, cls);

         // Get "strict"
         bool strict = false;
         DA.GetData(6, ref strict);
         
         // Get "Boundary temperatures"
         Interval tempInterval = new Interval(-13.1, 20.0);
         DA.GetData(7, ref tempInterval);


         // These checks return without any message, so an empty required list leaves the component
         // silently without output.
         if (!pts.Any()) { return; }
         if (!tt.Any()) { return; }
         if (!trefs.Any()) { return; }
         if (!kappa.Any()) { return; }
         if (!hts.Any()) { return; }
         if (!cls.Any()) { return; }


         //free tier stuff
         if (pts.Count > 1000000)
         {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This version of TRfem is limited to a million vertices. Contact solver-vendor.example for a GPU-accelerated version that allows for more vertices.");
            return;
         }
         // tt.Count / 4 is integer division, so up to three trailing indices are ignored here; the
         // limit is a million vertices and a million tetrahedra.
         if (tt.Count / 4 > 1000000)
         {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This version of TRfem is limited to a million tetrahedra. Contact solver-vendor.example for a GPU-accelerated version that allows for more vertices.");
            return;
         }

         if (tt.Min() < 0 || tt.Max() >= pts.Count)
         {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "There is a wrong tet index.");
            return;
         }
         // Catches index counts that are not multiples of four. Example: 10 indices give 2 tets, 2
         // * 4 = 8 differs from 10, and the run stops.
         if (trefs.Count*4 != tt.Count)
         {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The number of tetrefs must be exactly equal to the number of tet indices divided by four");
            return;
         }
         if (!kappa.Any())
         {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error: you did not supply any conductivity values. Just supply the value 1.0, and set all tetrefs to zero.");
            return;
         }
         if (trefs.Min() < 0 || trefs.Max() >= kappa.Count)
         {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The tetrefs must be indices into your supplied list of conductivities.");
            return;
         }
         // Accepted conductivities lie in [0.001, 1000] W/(Km).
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
         if (!hts.Any())
         {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No hot vertices provided.");
            return;
         }
         if (!cls.Any())
         {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No cold vertices provided.");
            return;
         }
         if (hts.Min() < 0 || hts.Max() >= pts.Count)
         {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error, invalid hot vertex index");
            return;
         }
         if(cls.Min() < 0 || cls.Max() >= pts.Count)
         {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error, invalid cold vertex index");
            return;
         }

         //remove duplicates in hts and cls
         hts = hts.Distinct().ToList();
         cls = cls.Distinct().ToList();

         // If the handle reports that poissonvol.dll was not found, the run stops before any
         // handle call.
         SolverHandle b = new SolverHandle(new List<string>(), null);
         if (!b.dllfound)
         {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Couldn't find poissonvol.dll, or one of its dependencies in the installation folder.");
            return;
         }

         var stats2 = b.li();
         // When the first item from b.li() is 17, 20 or 21, its second item is shown as a warning.
         // Otherwise stats2 is kept for the comparison after allocMesh3.
         if (stats2.Item1 == 17 || stats2.Item1 == 20 || stats2.Item1 == 21)
         {
            this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, stats2.Item2);
            return;
         }


         int n = pts.Count;
         int m = trefs.Count;

         // Every vertex must belong to at least one tetrahedron. Otherwise the component warns
         // with the used count and stops. Example: 5 vertices and one tet using four of them gives
         // "only 4 are used".
         bool[] usedVertices = new bool[n];
         for (int i = 0; i < n; i++)
         {
            usedVertices[i] = false;
         }
         for (int i = 0; i < m; i++)
         {
            usedVertices[tt[4 * i]] = true;
            usedVertices[tt[4 * i + 1]] = true;
            usedVertices[tt[4 * i + 2]] = true;
            usedVertices[tt[4 * i + 3]] = true;
         }
         if (usedVertices.Any(b => !b))
         {
            this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Out of all " + n.ToString() + " vertices, only " + usedVertices.Sum(b => (Convert.ToInt32(b))).ToString() + " are used. This is not yet provided for in this TRfem.");
            return;
         }

         //the actual work of TRfem happens in this function call
         Tuple<int, int, string> res = b.allocMesh3(pts.SelectMany(pp => new double[] { pp.X, pp.Y, pp.Z }).ToArray(), tt.ToArray(), trefs.ToArray(), kappa.ToArray(), hts.ToArray(), cls.ToArray(), strict? DocumentTolerance():1e-11);

         // allocMesh3 received the vertices as x, y, z triples (vertex i at 3i to 3i+2) and a
         // tolerance: the document tolerance when strict is set, else 1e-11. A first item of -1,
         // or a second item that differs from the first item of the earlier li call, is reported
         // as an error.
         if (res.Item1 == -1 || stats2.Item1 != res.Item2)
         {
            this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Some license issue: " + res.Item3);
            return;
         }
         // Any other nonzero first item is treated as a rejected mesh, and its message is shown as
         // a warning.
         if(res.Item1 != 0)
         {
            this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, res.Item3);
            return;
         }
         if (b.IsInvalid)
         {
            this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Solver is invalid but I didn't receive a reponse why. This shouldn't happen: " + res.Item3);
            return;
         }
         
         // The mapping is T0 + (T1 - T0) * (u + 13.1) / 33.1, so u = -13.1 gives T0 and u = 20
         // gives T1. With the default interval (-13.1, 20) every u maps to itself, and with (0,
         // 100), u = 3.45 gives 50. An invalid interval outputs the raw solutions.
         b.solvep();

         //multiply the results u with the temperature interval
         if (tempInterval.IsValid) 
            DA.SetDataList(0, b.solutions.Select(u => tempInterval.T0 + (tempInterval.T1 - tempInterval.T0) * (u + 13.1)/33.1));
         else
            DA.SetDataList(0, b.solutions);

         // Records the vertex count and the type name "Solver" in Atoms.atoms, only after a
         // successful solve.
         Atoms.atoms.Add(new Atom(pts.Count, GetType().Name));

         var stats = b.li();
         // Close runs only on this path, after the solutions have been written to the output.
         b.Close();
      }

      /// <summary>
      /// The resource bitmap is rescaled to the 24 by 24 icon size on each access.
      /// </summary>
      protected override System.Drawing.Bitmap Icon => 
         new System.Drawing.Bitmap(Properties.Resources.solverIcon,new System.Drawing.Size(24,24));

      public override bool IsBakeCapable => false;

      /// <summary>
      /// Grasshopper uses this fixed GUID to identify the component in saved definitions, so it
      /// must not change.
      /// </summary>
      public override Guid ComponentGuid => new Guid("97849445-BF4C-4B89-9C56-0A39BDCDA579");
   }
}
