/*
 * Builds a boundary preview of a tetrahedral mesh from a flat list of points and a flat list of
 * tet indices, where each group of four indices is one tetrahedron. A status check on a solver
 * handle runs first and can stop the solve. The inputs are then range-checked. Each tet's four
 * triangles are toggled in a set so that faces shared by two tets cancel and only faces seen an
 * odd number of times survive. Those faces become the surface mesh, and the tets' six edges become
 * unique lines. The hot and cold indices are returned as points.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System.Security.Cryptography;

namespace TRfemGH
{
   public class PreviewTetMesh : GH_Component
   {

      /// <summary>
      /// The five base arguments are the display name, nickname, description, category and
      /// subcategory, in that order.
      /// </summary>
      public PreviewTetMesh() : base(  "TRfem - Preview tet mesh",  "TRfemPrevTm",  "Extract the surface mesh and the edges from verts and tets",  "TRfem",  "  Input")
      {
      }

      protected override void RegisterInputParams(GH_InputParamManager pManager)
      {
         // The "tets" and the hot and cold indices are zero-based indices into this list.
         pManager.AddPointParameter("Vertices", "verts", "The (unique) vertices of your tetrahedral mesh", GH_ParamAccess.list);
         pManager.AddIntegerParameter("TetrahedraIndices", "tets", "A list of integers, each four are the vertices of a tetrahedron", GH_ParamAccess.list);
         pManager.AddIntegerParameter("Hot vertices", "hots", "List of indices of hot (interior) vertices", GH_ParamAccess.list);
         pManager.AddIntegerParameter("Cold vertices", "cold", "List of indices of cold (exterior) vertices", GH_ParamAccess.list);
      }

      protected override void RegisterOutputParams(GH_OutputParamManager pManager)
      {
         pManager.AddMeshParameter("Surface mesh", "m", "Surface", GH_ParamAccess.item);
         pManager.AddLineParameter("Edges", "te", "Edges", GH_ParamAccess.list);
         pManager.AddPointParameter("Hot points", "hp", "Hot points", GH_ParamAccess.list);
         pManager.AddPointParameter("Cold points", "cp", "Cold points", GH_ParamAccess.list);
      }

      protected override void SolveInstance(IGH_DataAccess DA)
      {
         //licensing stuff
         SolverHandle handle = new SolverHandle(new List<string>(), null);
         // If the native library is missing, the component reports an error and stops before it
         // reads any input.
         if (!handle.dllfound)
         {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Couldn't find poissonvol.dll, or one of its dependencies in the installation folder.");
            return;
         }

         var stats2 = handle.li();
         // Only status codes 17, 20 and 21 stop the solve, and the text returned alongside the
         // code becomes the warning. Any other code lets the solve continue.
         if (stats2.Item1 == 17 || stats2.Item1 == 20 || stats2.Item1 == 21)
         {
            this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, stats2.Item2);
            return;
         }

         List<Point3d> verts = new List<Point3d>();
         DA.GetDataList(0, verts);

         List<int> tets = new List<int>();
         DA.GetDataList(1, tets);

         List<int> hots = new List<int>();
         DA.GetDataList(2, hots);

         List<int> colds = new List<int>();
         DA.GetDataList(3, colds);

         // Empty points or tets end the solve silently, with no outputs and no message.
         if (!verts.Any()) { return; }
         if (!tets.Any()) { return; }


         //free tier stuff
         if (verts.Count > 1e6)
         {
            this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This version of TRfem is limited to 1000000 vertices. Contact solver-vendor.example for a GPU-accelerated version that allows for more vertices.");
            return;
         }

         // Min and Max are safe here because the list was shown to be non-empty.
         if(tets.Min() < 0 || tets.Max() >= verts.Count)
         {
            this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "There is a wrong tet index.");
            return;
         }


         // Hot and cold indices are range-checked only when some are given, so an empty list
         // passes.
         if (hots.Any())
         {
            //check index range
            bool inrange = hots.Min() >= 0 && hots.Max() < verts.Count;
            if (!inrange)
            {
               this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error, invalid hot vertex index");
               return;
            }
         }

         if (colds.Any())
         {
            //check indexrange
            bool inrange = colds.Min() >= 0 && colds.Max() < verts.Count;
            if (!inrange)
            {
               this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error, invalid cold vertex index");
               return;
            }
         }


         // Sorting makes the hot and cold points come out in ascending index order.
         colds.Sort();
         hots.Sort();

         // Intersect yields distinct values, so a shared index listed twice is still counted once.
         var inboth = hots.Intersect(colds);

         if (inboth.Any())
         {
            this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Warning, there are " + inboth.Count().ToString() + " vertices that are both hot and cold.");
         }

         HashSet<Tri> firstOccTris = new HashSet<Tri>();
         HashSet<Edg> edges = new HashSet<Edg>();

         // Integer division drops a trailing partial group. For example, 10 indices give two tets,
         // and the last two indices are ignored.
         for (int i = 0; i < tets.Count / 4; i++)
         {
            int a = tets[4 * i];
            int b = tets[4 * i + 1];
            int c = tets[4 * i + 2];
            int d = tets[4 * i + 3];
            List<Tri> tris = new List<Tri> { new Tri(a, b, c),
                                            new Tri(a, b, d),
                                            new Tri(a, c, d),
                                            new Tri(b, c, d) };
            foreach (var t in tris)
            {
               // Toggling leaves a face only if it occurs an odd number of times. A face shared by
               // two tets is added, then removed.
               if (firstOccTris.Contains(t))
               {
                  firstOccTris.Remove(t);
               }
               else
               {
                  firstOccTris.Add(t);
               } 
            }

            List<Edg> edgs = new List<Edg> { new Edg(a,b),
                                             new Edg(a,c),
                                             new Edg(a,d),
                                             new Edg(b,c),
                                             new Edg(b,d),
                                             new Edg(c,d)};

            foreach (var e in edgs)
            {
               // The set keeps each edge once, even though neighbouring tets repeat it.
               edges.Add(e);
            }
         }

         Mesh result = new Mesh();
         result.Vertices.AddVertices(verts);
         result.Faces.AddFaces(firstOccTris.Select(t => new MeshFace(t.A, t.B, t.C)));
         // Culling drops the points that no surface face uses, and it renumbers the mesh vertices.
         result.Vertices.CullUnused();
         // Face orientations are made consistent, because the triangles keep whatever vertex order
         // the tets gave them.
         result.UnifyNormals();

         DA.SetData(0, result);

         // Edge endpoints index the uncropped input list, not the culled mesh, so the original
         // indices still apply.
         DA.SetDataList(1, edges.Select(e => new Line(verts[e.A], verts[e.B])));


         DA.SetDataList(2, hots.Select(i => verts[i]));

         DA.SetDataList(3, colds.Select(i => verts[i]));

         // The logged count is the culled surface vertex count, not the input count.
         Atoms.atoms.Add(new Atom(result.Vertices.Count, GetType().Name));

         var stats = handle.li();
         handle.Close();
      }

      /// <summary>
      /// The embedded icon is rescaled to 24 by 24 pixels.
      /// </summary>
      protected override System.Drawing.Bitmap Icon =>
        new System.Drawing.Bitmap(Properties.Resources.previewtmIcon,new System.Drawing.Size(24,24));

      /// <summary>
      /// This fixed GUID identifies the component type in saved Grasshopper definitions, so
      /// changing it would break existing files.
      /// </summary>
      public override Guid ComponentGuid => new Guid("ED8A4FB2-A0CF-4B36-99EB-37F6CCB85F63");
   }
}
