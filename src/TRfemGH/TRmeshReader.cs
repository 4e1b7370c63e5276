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
        public class VectorToInt
        {
            [StructLayout(LayoutKind.Explicit)]
            private struct FloatToInt
            {
                [FieldOffset(0)]
                public float floatValue;
                [FieldOffset(0)]
                public int intValue;
            }


            

            public static int GetFirstIntFromVector(Vector3f vector)
            {
                FloatToInt c = default;
                c.floatValue = vector.X;
                return c.intValue;
            }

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

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Guid(), "TRmesh", "TRmesh", "The guid of a mesh baked by TRmesh", GH_ParamAccess.item);
            pManager.AddMeshParameter("TRmesh", "TRmesh", "Alternatively, a mesh baked by TRmesh >= version 0.2.99", GH_ParamAccess.item);
            pManager[0].Optional = true;
            pManager[1].Optional = true;
        }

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
            Guid input = default;
            DA.GetData(0, ref input);
            Mesh input2 = null;
            DA.GetData(1, ref input2);
            if (input == Guid.Empty)
            {
                if (input2 == null || input2.Vertices.Count == 0)
                {
                    return;
                }
            }
            if (input != Guid.Empty && input2 != null && input2.Vertices.Count != 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please supply either a guid or a mesh from TRmesh >= version 2.99, but not both.");
                return;
            }
            int num = 0;
            if (input != Guid.Empty)
            {
                if (input == Guid.Empty)
                {
                    return;
                }
                RhinoObject rhinoObject = RhinoDoc.ActiveDoc.Objects.Find(input);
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
                NameValueCollection userStrings = rhinoObject.Attributes.GetUserStrings();
                if (!userStrings.HasKeys())
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This object does not have TRmesh info.");
                    return;
                }
                string[] allKeys = userStrings.AllKeys;
                num = 0;
                if (!allKeys.Contains("TRmesh_version"))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This object does not have TRmesh info.");
                    return;
                }
                string text = userStrings["TRmesh_version"];
                string text2 = "0.2.90";
                Version version = new Version(text);
                Version version2 = new Version(text2);
                int num2 = 0;
                int num3 = 0;
                if (version >= version2)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "This is a recent mesh, you can directly supply it, as the second parameter.");
                    input2 = (rhinoObject.Geometry as Mesh);
                    if (input2 == null)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "I can't convert that geometry to a Rhino mesh.");
                        return;
                    }
                    DA.SetDataList(0, input2.Vertices);
                    IEnumerable<int> tets = from f in input2.Faces
                                         from i in new int[4] { f.A, f.B, f.C, f.D }
                                         select i;
                    DA.SetDataList(1, tets);
                    if (input2.FaceNormals.Count == input2.Faces.Count)
                    {
                        IEnumerable<int> x2 = from n in input2.FaceNormals
                                              select VectorToInt.GetFirstIntFromVector(n);
                        DA.SetDataList(2, x2);
                    }
                    if (input2.VertexColors.Count == input2.Vertices.Count)
                    {
                        List<int> list = (from c in input2.VertexColors
                                          select VectorToInt.GetBSFromColor(c)).ToList();
                        IEnumerable<int> x3 = from x in list.Select((int value, int index) => new
                        {
                            value = value,
                            index = index
                        })
                                              where x.value == 3 || x.value == 2
                                              select x.index;
                        DA.SetDataList(3, x3);
                        IEnumerable<int> x4 = from x in list.Select((int value, int index) => new
                        {
                            value = value,
                            index = index
                        })
                                              where x.value == 1 || x.value == 2
                                              select x.index;
                        DA.SetDataList(4, x4);
                    }
                    return;
                }
                if (!allKeys.Contains("TRmesh_v"))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This object does not have TRmesh info.");
                    return;
                }
                string s = userStrings["TRmesh_v"].Replace(".", "=");
                byte[] array;
                try
                {
                    array = System.Convert.FromBase64String(s);
                }
                catch (Exception)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This object is a TRmesh but the base64 encoding is garbled.");
                    return;
                }
                if (array.Length == 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This object is a TRmesh but I can't read vertices.");
                    return;
                }
                double[] verts = new double[array.Length / 8];
                System.Buffer.BlockCopy(array, 0, verts, 0, array.Length);
                DA.SetDataList(0, from i in Enumerable.Range(0, verts.Length / 3)
                                  select new Point3d(verts[i * 3], verts[i * 3 + 1], verts[i * 3 + 2]));
                num = verts.Length / 3;
                if (!allKeys.Contains("TRmesh_t"))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This object has TRmesh vertices but does not have TRmesh tetrahedral info.");
                    return;
                }
                string s2 = userStrings["TRmesh_t"].Replace(".", "=");
                try
                {
                    array = System.Convert.FromBase64String(s2);
                }
                catch (Exception)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This object is a TRmesh but the base64 encoding is garbled.");
                    return;
                }
                if (array.Length == 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This object is a TRmesh but I can't read tetrahedra.");
                    return;
                }
                int[] array2 = new int[array.Length / 4];
                System.Buffer.BlockCopy(array, 0, array2, 0, array.Length);
                DA.SetDataList(1, array2);
                int num5 = array2.Length / 4;
                if (array2.Min() < 0 || array2.Max() >= num)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This object is a TRmesh but the tetrahedral indices are wrong.");
                    return;
                }
                if (!allKeys.Contains("TRmesh_mi"))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This object has TRmesh vertices and tets but does not have TRmesh material info.");
                    return;
                }
                string s3 = userStrings["TRmesh_mi"].Replace(".", "=");
                try
                {
                    array = System.Convert.FromBase64String(s3);
                }
                catch (Exception)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This object is a TRmesh but the base64 encoding is garbled.");
                    return;
                }
                if (array.Length == 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This object is a TRmesh but I can't read material indices.");
                    return;
                }
                int[] array3 = new int[array.Length / 4];
                System.Buffer.BlockCopy(array, 0, array3, 0, array.Length);
                DA.SetDataList(2, array3);
                if (array3.Length != num5)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The material indices don't have the correct length.");
                    return;
                }
                int[] array4 = new int[0];
                if (allKeys.Contains("TRmesh_hi"))
                {
                    string s4 = userStrings["TRmesh_hi"].Replace(".", "=");
                    try
                    {
                        array = System.Convert.FromBase64String(s4);
                    }
                    catch (Exception)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This object is a TRmesh but the base64 encoding is garbled.");
                        return;
                    }
                    if (array.Length != 0)
                    {
                        array4 = new int[array.Length / 4];
                        System.Buffer.BlockCopy(array, 0, array4, 0, array.Length);
                        DA.SetDataList(3, array4);
                        if (array4.Max() >= num || array4.Min() < 0)
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The indices of hot vertices seem to be not quite correct.");
                            return;
                        }
                        num2 = array4.Length;
                    }
                }
                int[] array5 = new int[0];
                if (allKeys.Contains("TRmesh_ci"))
                {
                    string s5 = userStrings["TRmesh_ci"].Replace(".", "=");
                    try
                    {
                        array = System.Convert.FromBase64String(s5);
                    }
                    catch (Exception)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This object is a TRmesh but the base64 encoding is garbled.");
                        return;
                    }
                    if (array.Length != 0)
                    {
                        array5 = new int[array.Length / 4];
                        System.Buffer.BlockCopy(array, 0, array5, 0, array.Length);
                        DA.SetDataList(4, array5);
                        if (array5.Max() >= num || array5.Min() < 0)
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The indices of cold vertices seem to be not quite correct.");
                            return;
                        }
                        num3 = array5.Length;
                    }
                }
                IEnumerable<int> enumerable = array4.Intersect(array5);
                if (enumerable.Any())
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "There are " + enumerable.Count() + " vertices which are both hot and cold!");
                }
                base.Message = "#V: " + num + ", #T: " + num5 + ", #hi: " + num2 + ", #ci: " + num3;
            }
            else
            {
                if (input2 == null || input2.Vertices.Count == 0)
                {
                    return;
                }
                DA.SetDataList(0, input2.Vertices);
                num = input2.Vertices.Count;
                IEnumerable<int> x5 = from f in input2.Faces
                                      from i in new int[4] { f.A, f.B, f.C, f.D }
                                      select i;
                DA.SetDataList(1, x5);
                if (input2.FaceNormals.Count == input2.Faces.Count)
                {
                    IEnumerable<int> x6 = from n in input2.FaceNormals
                                          select VectorToInt.GetFirstIntFromVector(n);
                    DA.SetDataList(2, x6);
                }
                if (input2.VertexColors.Count == input2.Vertices.Count)
                {
                    List<int> list2 = (from c in input2.VertexColors
                                       select VectorToInt.GetBSFromColor(c)).ToList();
                    IEnumerable<int> x7 = from x in list2.Select((int value, int index) => new
                    {
                        value = value,
                        index = index
                    })
                                          where x.value == 3 || x.value == 2
                                          select x.index;
                    DA.SetDataList(3, x7);
                    IEnumerable<int> x8 = from x in list2.Select((int value, int index) => new
                    {
                        value = value,
                        index = index
                    })
                                          where x.value == 1 || x.value == 2
                                          select x.index;
                    DA.SetDataList(4, x8);
                    if (list2.Where((int x) => x == 2).Any())
                    {
                        int num6 = list2.Where((int x) => x == 2).Count();
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "There are " + num6 + " vertices which are both hot and cold!");
                    }
                    int num7 = input2.Faces.Count;
                    int num8 = list2.Where((int x) => x == 3).Count();
                    int num9 = list2.Where((int x) => x == 1).Count();
                    base.Message = "#V: " + num + ", #T: " + num7 + ", #hi: " + num8 + ", #ci: " + num9;
                }
            }
            Atoms.atoms.Add(new Atom(num, GetType().Name));
            SolverHandle solverHandle = new SolverHandle(new List<string>());
            if (!solverHandle.dllfound)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Can't find poissonvol.dll or one of its dependencies!");
                return;
            }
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

        protected override System.Drawing.Bitmap Icon => new System.Drawing.Bitmap(TRfemGH.Properties.Resources.iconee_24, new System.Drawing.Size(24, 24));

        public override Guid ComponentGuid => new Guid("FC302D74-331F-4DD8-8F44-247D88C8FE38");
    }
}
