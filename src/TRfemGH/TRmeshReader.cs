/*
 * Reads a tetrahedral mesh from Rhino, either from a document object found by its guid or from a
 * mesh supplied directly, and outputs vertices, four vertex indices per tet, a material index per
 * tet and lists of hot and cold vertex indices. Guid input is checked first. Newer objects, judged
 * by their "TRmesh_version" user string, are read from their mesh geometry. Older ones are decoded
 * from base64 user strings, in the order vertices, tets, materials, then the optional hot and cold
 * lists. Mesh data is decoded by the nested helpers, which read material indices from face-normal
 * bits and boundary codes from vertex colours. After a successful read, an Atom is recorded and a
 * SolverHandle is opened and checked.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.InteropServices;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Collections;

namespace TRfemGH
{

    /// <summary>
    /// Take in a guid of a mesh that's supposed to come from TRmesh. Use that guid to read out the contents of the mesh.
    /// </summary>
    public class TetMeshFromTRmesh : GH_Component
    {
        /// <summary>
        /// Static helpers that turn values packed into mesh face normals and vertex colours back
        /// into integers.
        /// </summary>
        public class VectorToInt
        {
            /// <summary>
            /// Both fields sit at byte offset 0, so writing the float and reading the int returns
            /// the float's raw IEEE 754 bits, with no numeric conversion.
            /// </summary>
            [StructLayout(LayoutKind.Explicit)]
            private struct FloatToInt
            {
                [FieldOffset(0)]
                public float floatValue;
                [FieldOffset(0)]
                public int intValue;
            }


            

            /// <summary>
            /// Only X is used; Y and Z are ignored. If X holds the bit pattern of the int 7, this
            /// returns 7, while a genuine 1.0f would come back as 1065353216.
            /// </summary>
            public static int GetFirstIntFromVector(Vector3f vector)
            {
                FloatToInt c = default;
                c.floatValue = vector.X;
                return c.intValue;
            }

            /// <summary>
            /// Only the red channel is looked at; green and blue are ignored. The five listed red
            /// values map to codes 1 to 5, and any other red value gives -1, which neither the hot
            /// filter (codes 3 or 2) nor the cold filter (codes 1 or 2) selects.
            /// </summary>
            public static int GetBSFromColor(System.Drawing.Color color)
            {
                switch (color.R)
                {
                    case 39:
                        return 1;

                    case 245:
                        return 2;

                    case 255:
                        return 3;

                    case 135:
                        return 4;

                    case 50:
                        return 5;

                    default:
                        return -1;
                }
            }
        }

        public class ColorToInt
        {
        }

        public TetMeshFromTRmesh()
          : base("TRfem - Read tet mesh made by TRmesh", "TRmesh2TRfem",
              "Read a tetrahedral mesh made with TRmesh",
              "TRfem", "  Input")
        {
        }

        /// <summary>
        /// Both inputs are optional so the component can run with either one; SolveInstance rejects
        /// the case where both are given and does nothing when neither is.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Guid(), "TRmesh", "TRmesh", "The guid of a mesh baked by TRmesh", GH_ParamAccess.item);
            pManager.AddMeshParameter("TRmesh", "TRmesh", "Alternatively, a mesh baked by TRmesh >= version 0.2.99", GH_ParamAccess.item);
            pManager[0].Optional = true;
            pManager[1].Optional = true;
        }

        /// <summary>
        /// Outputs are written by position in SolveInstance (0 verts, 1 tets, 2 materials, 3 hots,
        /// 4 colds), so reordering these registrations changes what each index means.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Vertices", "verts", "The (unique) vertices of your tetrahedral mesh", GH_ParamAccess.list);
            pManager.AddIntegerParameter("TetrahedraIndices", "tets", "A list of integers, each four are the vertices of a tetrahedron", GH_ParamAccess.list);
            pManager.AddIntegerParameter("MaterialIndices", "mis", "For each tet, an index into the document material table", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Hot vertices", "hots", "List of indices of hot (interior) vertices", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Cold vertices", "cold", "List of indices of cold (exterior) vertices", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // An unconnected guid input leaves this at Guid.Empty, which the checks below treat as
            // "no guid".
            Guid meshGuid = default;
            DA.GetData(0, ref meshGuid);
            Mesh mesh = null;
            DA.GetData(1, ref mesh);
            // With no guid and no usable mesh, the component returns silently and sets no outputs
            // or message.
            if (meshGuid == Guid.Empty)
            {
                if (mesh == null || mesh.Vertices.Count == 0)
                {
                    return;
                }
            }
            // A guid together with a non-empty mesh is rejected. After this check exactly one
            // source is used, and the guid wins whenever it is set.
            if (meshGuid != Guid.Empty && mesh != null && mesh.Vertices.Count != 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please supply either a guid or a mesh from TRmesh >= version 2.99, but not both.");
                return;
            }
            int vertexCount = 0;
            if (meshGuid != Guid.Empty)
            {
                if (meshGuid == Guid.Empty)
                {
                    return;
                }
                // The guid is resolved in the active Rhino document. A null result means no object
                // with that id exists there.
                RhinoObject rhinoObject = RhinoDoc.ActiveDoc.Objects.Find(meshGuid);
                if (rhinoObject == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Could not find the reference TRmesh in the document.");
                    return;
                }
                if (rhinoObject.Attributes == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This object does not have attributes.");
                    return;
                }
                // All reading below is driven by the object's user strings. The "TRmesh_version"
                // key chooses between the geometry path and the base64 path.
                NameValueCollection userStrings = rhinoObject.Attributes.GetUserStrings();
                if (!userStrings.HasKeys())
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This object does not have TRmesh info.");
                    return;
                }
                string[] allKeys = userStrings.AllKeys;
                vertexCount = 0;
                if (!allKeys.Contains("TRmesh_version"))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This object does not have TRmesh info.");
                    return;
                }
                // System.Version compares component by component as integers, so "0.2.100" counts
                // as newer than "0.2.90" because 100 > 90. A plain string comparison would rank
                // them the other way.
                Version version = new Version(userStrings["TRmesh_version"]);
                Version recentVersion = new Version("0.2.90");
                int hotCount = 0;
                int coldCount = 0;
                if (version >= recentVersion)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "This is a recent mesh, you can directly supply it, as the second parameter.");
                    // The "as" cast yields null for any geometry that is not a Mesh, which is
                    // reported as an error.
                    mesh = (rhinoObject.Geometry as Mesh);
                    if (mesh == null)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "I can't convert that geometry to a Rhino mesh.");
                        return;
                    }
                    DA.SetDataList(0, mesh.Vertices);
                    // Each mesh face stands for one tet, and its four corners A, B, C, D are
                    // flattened in order. A face (0,1,2,3) contributes 0, 1, 2, 3.
                    IEnumerable<int> tets = from f in mesh.Faces
                                         from i in new int[4] { f.A, f.B, f.C, f.D }
                                         select i;
                    DA.SetDataList(1, tets);
                    // Materials are emitted only when there is exactly one face normal per face;
                    // otherwise output 2 stays empty.
                    if (mesh.FaceNormals.Count == mesh.Faces.Count)
                    {
                        IEnumerable<int> materials = from n in mesh.FaceNormals
                                              select VectorToInt.GetFirstIntFromVector(n);
                        DA.SetDataList(2, materials);
                    }
                    // Boundary codes are read only when every vertex has a colour; otherwise
                    // outputs 3 and 4 stay empty.
                    if (mesh.VertexColors.Count == mesh.Vertices.Count)
                    {
                        List<int> boundaryStates = (from c in mesh.VertexColors
                                          select VectorToInt.GetBSFromColor(c)).ToList();
                        // Each code is paired with its vertex index before filtering. Codes
                        // [1,3,2,-1] give hots [1,2] and colds [0,2], so code 2 lands in both
                        // lists.
                        IEnumerable<int> hots = from x in boundaryStates.Select((int value, int index) => new
                        {
                            value = value,
                            index = index
                        })
                                              where x.value == 3 || x.value == 2
                                              select x.index;
                        DA.SetDataList(3, hots);
                        IEnumerable<int> colds = from x in boundaryStates.Select((int value, int index) => new
                        {
                            value = value,
                            index = index
                        })
                                              where x.value == 1 || x.value == 2
                                              select x.index;
                        DA.SetDataList(4, colds);
                    }
                    // The geometry path ends here, so it sets no Message and skips the Atom and
                    // solver steps at the end of SolveInstance.
                    return;
                }
                if (!allKeys.Contains("TRmesh_v"))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This object does not have TRmesh info.");
                    return;
                }
                // The stored string carries '.' where base64 has '='. Since '.' is not a base64
                // character, replacing every occurrence only restores the padding before decoding.
                string base64Vertices = userStrings["TRmesh_v"].Replace(".", "=");
                byte[] bytes;
                try
                {
                    bytes = System.Convert.FromBase64String(base64Vertices);
                }
                catch (Exception)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This object is a TRmesh but the base64 encoding is garbled.");
                    return;
                }
                if (bytes.Length == 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This object is a TRmesh but I can't read vertices.");
                    return;
                }
                // The decoded bytes are copied in machine byte order into doubles, 8 bytes each.
                // For example, 72 bytes give 9 doubles, which give 3 points.
                double[] verts = new double[bytes.Length / 8];
                System.Buffer.BlockCopy(bytes, 0, verts, 0, bytes.Length);
                // Consecutive triples (x, y, z) become points, and vertexCount is set from the
                // same division by 3.
                DA.SetDataList(0, from i in Enumerable.Range(0, verts.Length / 3)
                                  select new Point3d(verts[i * 3], verts[i * 3 + 1], verts[i * 3 + 2]));
                vertexCount = verts.Length / 3;
                if (!allKeys.Contains("TRmesh_t"))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This object has TRmesh vertices but does not have TRmesh tetrahedral info.");
                    return;
                }
                string base64Tets = userStrings["TRmesh_t"].Replace(".", "=");
                try
                {
                    bytes = System.Convert.FromBase64String(base64Tets);
                }
                catch (Exception)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This object is a TRmesh but the base64 encoding is garbled.");
                    return;
                }
                if (bytes.Length == 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This object is a TRmesh but I can't read tetrahedra.");
                    return;
                }
                // Tet indices are 4-byte ints in groups of four per tet. For example, 32 bytes
                // give 8 ints, which give tetCount 2.
                int[] tetArray = new int[bytes.Length / 4];
                System.Buffer.BlockCopy(bytes, 0, tetArray, 0, bytes.Length);
                DA.SetDataList(1, tetArray);
                int tetCount = tetArray.Length / 4;
                // Every index must lie in [0, vertexCount). With 3 vertices, an index of 3 fails.
                // Outputs 0 and 1 have already been set when this check runs.
                if (tetArray.Min() < 0 || tetArray.Max() >= vertexCount)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This object is a TRmesh but the tetrahedral indices are wrong.");
                    return;
                }
                if (!allKeys.Contains("TRmesh_mi"))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This object has TRmesh vertices and tets but does not have TRmesh material info.");
                    return;
                }
                string base64Materials = userStrings["TRmesh_mi"].Replace(".", "=");
                try
                {
                    bytes = System.Convert.FromBase64String(base64Materials);
                }
                catch (Exception)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This object is a TRmesh but the base64 encoding is garbled.");
                    return;
                }
                if (bytes.Length == 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This object is a TRmesh but I can't read material indices.");
                    return;
                }
                // Material indices are 4-byte ints, one per tet, and are output before their
                // length is checked.
                int[] materialArray = new int[bytes.Length / 4];
                System.Buffer.BlockCopy(bytes, 0, materialArray, 0, bytes.Length);
                DA.SetDataList(2, materialArray);
                // Two tets need exactly two material ints (8 bytes). On a mismatch, the method
                // stops with a warning before the hot and cold lists are read and before Message
                // is set.
                if (materialArray.Length != tetCount)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The material indices don't have the correct length.");
                    return;
                }
                // Starts empty so that a missing "TRmesh_hi" key still leaves a valid array for
                // the intersection below; hotCount then stays 0.
                int[] hotArray = new int[0];
                if (allKeys.Contains("TRmesh_hi"))
                {
                    string base64Hots = userStrings["TRmesh_hi"].Replace(".", "=");
                    try
                    {
                        bytes = System.Convert.FromBase64String(base64Hots);
                    }
                    catch (Exception)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This object is a TRmesh but the base64 encoding is garbled.");
                        return;
                    }
                    // An empty decoded string leaves the array empty and output 3 unset, without
                    // raising an error.
                    if (bytes.Length != 0)
                    {
                        hotArray = new int[bytes.Length / 4];
                        System.Buffer.BlockCopy(bytes, 0, hotArray, 0, bytes.Length);
                        DA.SetDataList(3, hotArray);
                        // Hot indices must lie in [0, vertexCount), the same range rule as the tet
                        // indices.
                        if (hotArray.Max() >= vertexCount || hotArray.Min() < 0)
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The indices of hot vertices seem to be not quite correct.");
                            return;
                        }
                        hotCount = hotArray.Length;
                    }
                }
                // Same handling as the hot list, read from the "TRmesh_ci" key and written to
                // output 4.
                int[] coldArray = new int[0];
                if (allKeys.Contains("TRmesh_ci"))
                {
                    string base64Colds = userStrings["TRmesh_ci"].Replace(".", "=");
                    try
                    {
                        bytes = System.Convert.FromBase64String(base64Colds);
                    }
                    catch (Exception)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This object is a TRmesh but the base64 encoding is garbled.");
                        return;
                    }
                    if (bytes.Length != 0)
                    {
                        coldArray = new int[bytes.Length / 4];
                        System.Buffer.BlockCopy(bytes, 0, coldArray, 0, bytes.Length);
                        DA.SetDataList(4, coldArray);
                        if (coldArray.Max() >= vertexCount || coldArray.Min() < 0)
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The indices of cold vertices seem to be not quite correct.");
                            return;
                        }
                        coldCount = coldArray.Length;
                    }
                }
                // Intersect yields distinct shared indices, so a vertex listed twice in both
                // arrays counts once. The error does not return, so Message is still set.
                IEnumerable<int> hotAndCold = hotArray.Intersect(coldArray);
                if (hotAndCold.Any())
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "There are " + hotAndCold.Count() + " vertices which are both hot and cold!");
                }
                // Summary text shown on the component. For example, "#V: 3, #T: 2, #hi: 1, #ci:
                // 1".
                base.Message = "#V: " + vertexCount + ", #T: " + tetCount + ", #hi: " + hotCount + ", #ci: " + coldCount;
            }
            else
            {
                // Mesh-input path, used when no guid was supplied. It reads faces, face normals
                // and vertex colours the same way as the geometry path above.
                if (mesh == null || mesh.Vertices.Count == 0)
                {
                    return;
                }
                DA.SetDataList(0, mesh.Vertices);
                vertexCount = mesh.Vertices.Count;
                IEnumerable<int> tets = from f in mesh.Faces
                                      from i in new int[4] { f.A, f.B, f.C, f.D }
                                      select i;
                DA.SetDataList(1, tets);
                if (mesh.FaceNormals.Count == mesh.Faces.Count)
                {
                    IEnumerable<int> materials = from n in mesh.FaceNormals
                                          select VectorToInt.GetFirstIntFromVector(n);
                    DA.SetDataList(2, materials);
                }
                // Hot, cold and both-state counts and the Message are produced only when every
                // vertex has a colour.
                if (mesh.VertexColors.Count == mesh.Vertices.Count)
                {
                    List<int> boundaryStates = (from c in mesh.VertexColors
                                       select VectorToInt.GetBSFromColor(c)).ToList();
                    IEnumerable<int> hots = from x in boundaryStates.Select((int value, int index) => new
                    {
                        value = value,
                        index = index
                    })
                                          where x.value == 3 || x.value == 2
                                          select x.index;
                    DA.SetDataList(3, hots);
                    IEnumerable<int> colds = from x in boundaryStates.Select((int value, int index) => new
                    {
                        value = value,
                        index = index
                    })
                                          where x.value == 1 || x.value == 2
                                          select x.index;
                    DA.SetDataList(4, colds);
                    // Code 2 marks a vertex as both hot and cold. These vertices are reported as
                    // an error, but processing continues.
                    if (boundaryStates.Where((int x) => x == 2).Any())
                    {
                        int bothCount = boundaryStates.Where((int x) => x == 2).Count();
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "There are " + bothCount + " vertices which are both hot and cold!");
                    }
                    // Here #hi counts only code 3 and #ci only code 1. Vertices with code 2
                    // therefore appear in both output lists but in neither count.
                    int tetCount = mesh.Faces.Count;
                    int hotCount = boundaryStates.Where((int x) => x == 3).Count();
                    int coldCount = boundaryStates.Where((int x) => x == 1).Count();
                    base.Message = "#V: " + vertexCount + ", #T: " + tetCount + ", #hi: " + hotCount + ", #ci: " + coldCount;
                }
            }
            // Reached from the base64 path and the mesh-input path with vertexCount set by each.
            // It records an Atom built from that count and this component's type name.
            Atoms.atoms.Add(new Atom(vertexCount, GetType().Name));
            // The handle is created with an empty list of strings. If its dllfound flag is false,
            // a warning is shown and nothing more is done.
            SolverHandle solverHandle = new SolverHandle(new List<string>());
            if (!solverHandle.dllfound)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Can't find poissonvol.dll or one of its dependencies!");
                return;
            }
            // Item1 values 17, 20 and 21 are reported as an error using the text in Item2. Any
            // other value leads to Close being called on the handle.
            Tuple<int, string, DateTime, DateTime> tuple = solverHandle.li();
            if (tuple.Item1 == 17 || tuple.Item1 == 20 || tuple.Item1 == 21)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, tuple.Item2);
            }
            else
            {
                solverHandle.Close();
            }
        }

        /// <summary>
        /// The embedded icon resource is rescaled to the 24×24 size Grasshopper uses for component
        /// icons.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => new System.Drawing.Bitmap(TRfemGH.Properties.Resources.iconee_24, new System.Drawing.Size(24, 24));

        /// <summary>
        /// Grasshopper identifies this component type by this fixed GUID in saved definitions, so
        /// it must not change.
        /// </summary>
        public override Guid ComponentGuid => new Guid("FC302D74-331F-4DD8-8F44-247D88C8FE38");
    }
}
