/*
 * Computes, for each vertex of a tetrahedral mesh, a water vapor concentration, its partial
 * pressure, the saturation pressure at the vertex temperature, and whether the vertex is
 * condensing. SolveInstance reads the mesh, the per-tet material references, the diffusivities,
 * the hot and cold vertex index sets, a boundary concentration interval and per-vertex
 * temperatures, and rejects bad input with a runtime message. A SolverHandle is then used in a
 * fixed order: check that its library loaded, call li(), copy the mesh with allocMesh3, check the
 * responses, call solvep(), read solutions, and finally Close. Each raw solution value is mapped
 * linearly onto the boundary interval and then turned into pressures on the managed side.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TRfemGH
{
    public class CondensationSolver : GH_Component
    {
        public CondensationSolver()
          : base("TRfem - CondensationSolver", "TRfemCondensationSolver",
              "Water condensation solver component of TRfem. " +
              "Solves the steady-state 3D form of the diffusion equation [div(D grad c) = 0] " +
              "of water vapor diffusion through isotropic but inhomogeneous materials, "+
              "and computes the local dew points from the Clausius-Clapeyron equation.",
              "TRfem", " Solve")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Vertices", "verts", "The (unique) vertices of your tetrahedral mesh", GH_ParamAccess.list);
            pManager.AddIntegerParameter("TetrahedraIndices", "tets", "A list of integers, each four of which are the vertex indices of a tetrahedron", GH_ParamAccess.list);
            // Defaults to a single reference 0, so every tet uses the first diffusivity unless
            // refs are supplied.
            pManager.AddIntegerParameter("Tetrefs", "tetrefs", "For each tet, an index into the diffusion coefficient list, specifying its diffusion coefficient", GH_ParamAccess.list, new List<int>() { 0 });
            pManager.AddNumberParameter("DiffusionCoefficients", "D", "Each material's diffusion coefficient in m^2 / sec , to be indexed by the tet refs", GH_ParamAccess.list, new List<double>() { 1.0 });

            pManager.AddIntegerParameter("Hot Vertices", "hots", "List of indices of hot (interior) vertices", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Cold Vertices", "cold", "List of indices of cold (exterior) vertices", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Use strict checks", "strict", "Use extra-strict mesh quality check", GH_ParamAccess.item, false);
            // Only the interval endpoints are used: they set the ends of the linear map applied to
            // the solver output.
            pManager.AddIntervalParameter("Boundary water vapor concentration", "boundaryVaporConc", "Boundary water vapor concentrations in kg/m^3", GH_ParamAccess.item);
            pManager.AddNumberParameter("Temperature", "temps", "The temperatures of the vertices, for example from the Solver component, must be in Celsius!", GH_ParamAccess.list);

        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("VaporConcentration", "c", "Water vapor concentration per vertex in kg/m^3 from the diffusion law", GH_ParamAccess.list);
            pManager.AddNumberParameter("VaporPressures", "P", "Actual partial water vapor pressures per vertex, from the concentration and ideal gas law", GH_ParamAccess.list);
            pManager.AddNumberParameter("SatVaporPressures", "Psat", "Saturation water vapor pressures per vertex, from the temperatures and the Clausius-Clapeyron eqation", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Condensing", "Cond", "A list of booleans expressing whether the vapor pressure exceeds its saturation, resulting in condensation", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Point3d> verts = new List<Point3d>();
            DA.GetDataList(0, verts);
            List<int> tets = new List<int>();
            DA.GetDataList(1, tets);
            List<int> tetrefs = new List<int>();
            DA.GetDataList(2, tetrefs);
            List<double> diffs = new List<double>();
            DA.GetDataList(3, diffs);

            List<int> hots = new List<int>();
            DA.GetDataList(4, hots);
            List<int> colds = new List<int>();
            DA.GetDataList(5, colds);

            bool strict = false;
            DA.GetData(6, ref strict);
            Interval boundaryvaporconc = new Interval();
            DA.GetData(7, ref boundaryvaporconc);
            List<double> temps = new List<double>();
            DA.GetDataList(8, temps);

            // Any empty input, or an invalid interval, ends the solve silently and sets no
            // outputs.
            if (!verts.Any()) return;            
            if (!tets.Any()) return;            
            if (!tetrefs.Any()) return;            
            if (!diffs.Any()) return;            
            if (!hots.Any()) return;            
            if (!colds.Any()) return;            
            if (!boundaryvaporconc.IsValid) return;

            if (verts.Count > 1000000)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This version of TRfem is limited to a million vertices. Contact solver-vendor.example for a GPU-accelerated version that allows for more vertices.");
                return;
            }
            // The list is non-empty by this point, so Min and Max are defined; each index must
            // address an existing vertex.
            if ((tets.Min() < 0) || (tets.Max() >= verts.Count))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "There is a wrong tet index.");
                return;
            }
            // Four indices make one tet, so 3 tets need 12 indices and exactly 3 tetrefs.
            if (tetrefs.Count * 4 != tets.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The number of tetrefs must be exactly equal to the number of tet indices divided by four");
                return;
            }
            if (!diffs.Any())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error: you did not supply any diffusivity values. Just supply the value 1.0, and set all tetrefs to zero.");
                return;
            }
            if ((tetrefs.Min() < 0) || (tetrefs.Max() >= diffs.Count))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The tetrefs must be indices into your supplied list of diffusivities.");
                return;
            }
            // Any diffusivity above 1e-5 m^2/s is rejected before the solver runs.
            if (diffs.Max() > 0.00001)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "There is an unrealistically high diffusivity in the diffusivities input parameter. A typical value is 10^(-10) to 10^(-9) m^2/s for timber, for example.");
                return;
            }
            if (!hots.Any())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No hot (interior) vertex indices provided.");
                return;
            }
            if (!colds.Any())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No cold (exterior) vertex indices provided.");
                return;
            }
            if ((hots.Min() < 0) || (hots.Max() >= verts.Count))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error, invalid hot vertex index");
                return;
            }
            if ((colds.Min() < 0) || (colds.Max() >= verts.Count))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error, invalid cold vertex index");
                return;
            }
            // Temperatures are paired with vertices by position, so the two lists must match one
            // to one.
            if (temps.Count != verts.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error, the supplied list of temperatures should have the same length as the list of vertices.");
                return;
            }

            // Duplicates are removed only after the range checks, so each boundary vertex is
            // passed to the solver once.
            hots = hots.Distinct().ToList();
            colds = colds.Distinct().ToList();
            
            List<string> messages = new List<string>();
            var sh = new SolverHandle(messages, null);
            // Without the native library, none of the later solver calls can run.
            if (!sh.dllfound)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Couldn't find poissonvol.dll or one of its dependencies in the installation folder.");
                return;
            }
            var val3callids = sh.li();
            // If li() returns one of these three codes in its first element, its text is shown as
            // a warning and the solve stops.
            if (val3callids.Item1 == 17
                || val3callids.Item1 == 20
                || val3callids.Item1 == 21
                )
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, val3callids.Item2);
                return;
            }

            // Coordinates are flattened, so vertex k occupies slots 3k, 3k+1 and 3k+2. With strict
            // checks on, the document tolerance is used; otherwise the fixed 1e-11 is used.
            var valmeshcopyresp = sh.allocMesh3(
                verts.SelectMany(pp => new double[] { pp.X, pp.Y, pp.Z }).ToArray(),
                tets.ToArray(),
                tetrefs.ToArray(),
                diffs.ToArray(),
                hots.ToArray(),
                colds.ToArray(),
                strict ? GH_Component.DocumentTolerance() : 0.00000000001);
            // The call is treated as a license failure if its code is -1 or if its second element
            // differs from the first element returned by li().
            if (valmeshcopyresp.Item1 == -1 || val3callids.Item1 != valmeshcopyresp.Item2)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Some license issue: " + valmeshcopyresp.Item3);
                return;
            }
            if (valmeshcopyresp.Item1 != 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, valmeshcopyresp.Item3);
                return;
            }
            if (sh.IsInvalid) 
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Solver is invalid but I didn't receive a reponse why. This shouldn't happen: " + valmeshcopyresp.Item3);
                return;
            }

            sh.solvep();

            // These are the latent heat of vaporization of water (J/kg), the specific gas constant
            // of water vapor (J/(kg K)), the Celsius-to-Kelvin offset, and the saturation pressure
            // at 0 °C in Pa.
            var Lv = 2.257e6;
            var Rv = 461.5;
            var T0 = 273.15;
            var P0 = 611.657;

            // The linear map sends a raw value of -13.1 to the interval start and 20 to its end.
            // For an interval of 0.005 to 0.015, a raw value of 3.45 gives 0.010 kg/m^3.
            var ccs = sh.solutions.Select(cc => boundaryvaporconc.T0 + (boundaryvaporconc.T1 - boundaryvaporconc.T0) * (cc + 13.1) / (33.1)).ToList();
            // Temperatures arrive in Celsius and are shifted to Kelvin. For example, c = 0.01 at
            // 20 °C gives 0.01 * 461.5 * 293.15 ≈ 1353 Pa.
            var pps = ccs.Zip(temps, (cc, uu) => cc * Rv * (uu + T0)).ToList(); // PV = mRT
            // At 0 °C the exponent is zero, so the result is exactly P0. At 20 °C the exponent is
            // 4890.6 * 0.00024977 ≈ 1.2215, giving about 2075 Pa.
            var pps0 = temps.Select(uu => P0 * Math.Exp(Lv / Rv * (1.0 / T0-1.0/(uu+T0)))).ToList(); // Clausius-Clapeyron 

            // A vertex counts as condensing only when its pressure strictly exceeds saturation. In
            // the 20 °C example, 1353 Pa against 2075 Pa gives false.
            var condensing = pps.Zip(pps0, (pp, sat) => pp > sat).ToList();

            DA.SetDataList(0, ccs);
            DA.SetDataList(1, pps);
            DA.SetDataList(2, pps0);
            DA.SetDataList(3, condensing);

            // Records the vertex count and this component's type name in the shared Atoms.atoms
            // list after every successful solve.
            Atoms.atoms.Add(new Atom(verts.Count, GetType().Name));
            sh.li();
            // The handle is closed only after solutions has been read, since all four outputs
            // depend on it.
            sh.Close();
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // The embedded condensation image is scaled to the 24x24 size used for the
                // component icon.
                return new System.Drawing.Bitmap(TRfemGH.Properties.Resources.condensation, new System.Drawing.Size(24, 24));
            }
        }

        /// <summary>
        /// The outputs are plain numbers and booleans, so there is no geometry to bake.
        /// </summary>
        public override bool IsBakeCapable { get => false; }

        public override Guid ComponentGuid
        {
            // This GUID identifies the component in saved documents and must stay fixed, or
            // existing definitions lose their link to it.
            get { return new Guid("32B919D1-96AF-4B48-8F88-C4D7993B67F8"); }
        }
    }
}
