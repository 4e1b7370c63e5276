/*
 * A Grasshopper component that can store a user-supplied license key in a file under the roaming
 * application data folder, then asks a native solver handle for the license status and reports it
 * on six outputs. SolveInstance first checks the key's length, reduces it to lowercase letters and
 * digits, and writes it only when the key file already exists. It then opens a SolverHandle and
 * stops with a warning if the solver library cannot be loaded. Otherwise it records an Atom, reads
 * the license tuple, echoes up to 40 characters of the key file, and maps the status code to the
 * component message before closing the handle.
 */
using Grasshopper.Kernel;
using System;
using System.IO;
using System.Runtime.InteropServices;


namespace TRfemGH
{
    public class TRfemLicense : GH_Component
    {

        public TRfemLicense()
        : base("TRfem - LicenseStatus", "TRfemLic",
            "Manage your TRfem license status.",
            "TRfem", "  Input")
        { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Your license key",
              "license key",
              "Your license key to apply",
              GH_ParamAccess.item);
            // Optional, so the component can report the current status without a key being
            // entered.
            pManager[0].Optional = true;
        }


        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("License info", "", "TRfem license information");
            pManager.Register_StringParam("deviceID", "DeviceID", "Your device ID");
            pManager.Register_StringParam("license key", "", "Your license key if present");
            pManager.Register_StringParam("lease start", "", "Lease start");
            pManager.Register_StringParam("lease end", "", "Lease end");
            pManager.Register_StringParam("TRfem version", "version", "TRfem version");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string licensekey = null;
            DA.GetData(0, ref licensekey);
            // Only keys of 1 to 39 characters are rejected here, before cleaning. A longer key
            // passes this check even if cleaning shortens it later: for example, 41 characters
            // with one hyphen cleans to 40.
            if (licensekey != null && licensekey.Length > 0 && licensekey.Length < 40)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "You provided a license key but it's only " + licensekey.Length.ToString() + " characters long. We need 40.");
                return;
            }


            string licensekeypath = Environment.ExpandEnvironmentVariables(@"%appdata%\TRfem.lic");
            // The key is written only over an existing key file. When the file is absent, no file
            // is created and the entered key is ignored.
            if (licensekey != null && licensekey != "" && File.Exists(licensekeypath))
            {
                string keycleaned = "";
                for (int i = 0; i < licensekey.Length; ++i)
                {
                    // Keeps only '0'-'9' (48 to 57) and 'a'-'z' (97 to 122), dropping uppercase
                    // letters, punctuation and whitespace. For example, "AB12-cd" becomes "12cd".
                    if ((licensekey[i] >= 48 && licensekey[i] <= 122) && ((licensekey[i] <= 57 || licensekey[i] >= 97)))
                    {
                        keycleaned += licensekey[i];
                    }
                }

                StreamWriter streamWriter = null;

                try
                {

                    streamWriter = new StreamWriter(licensekeypath);
                    if (streamWriter == null)
                    {
                        throw new Exception("Could not write to " + licensekeypath + " for unkown reasons.");
                    }

                    streamWriter.Write(keycleaned);
                    streamWriter.Close();
                }
                catch (Exception e)
                {
                    // Any failure to open or write the file becomes a warning, and the solve ends
                    // before the solver is contacted.
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, e.Message);
                    return;
                }
                finally
                {
                    if (streamWriter != null)
                    {
                        streamWriter.Dispose();
                    }
                }

                // This check runs after the file has been written, so a key that cleans to the
                // wrong length is already stored when the error is shown.
                if (keycleaned.Length != 40)
                {
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This key doesn't work ... it must have 40 alphanumeric lowercase letters or digits.");
                    return;
                }
            }

            SolverHandle sh = new SolverHandle(new System.Collections.Generic.List<string>() { });
            if (!sh.dllfound)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Can't find poissonvol.dll or one of its prerequisites!");
                return;
            }

            // Adds an Atom built from 0 and this component's type name to the shared static
            // Atoms.atoms list on every solve that reaches this point.
            Atoms.atoms.Add(new Atom(0, this.GetType().Name));

            // Item1 is the status code used by the switch below, Item2 is the info text sent to
            // output 0 and tested for offline, and Item3 and Item4 are the lease start and end
            // dates.
            Tuple<int, string, DateTime, DateTime> li = sh.li();

            DA.SetData(0, li.Item2);
            // The device ID output is whatever sh.macaddress() returns.
            DA.SetData(1, sh.macaddress());
            if (File.Exists(licensekeypath))
            {
                using (StreamReader streamReader = new StreamReader(licensekeypath))
                {
                    // Reads at most 40 characters. A shorter file is padded with '\0', so the
                    // output string is always 40 characters long: a 32-character file gives 32
                    // characters plus 8 nulls.
                    char[] array = new char[40];
                    int num = streamReader.Read(array, 0, 40);
                    if (num < 40)
                    {
                        for (int j = num; j < 40; j++)
                        {
                            array[j] = '\0';
                        }
                    }
                    DA.SetData(2, new string(array));
                }
            }
            else
            {
                DA.SetData(2, "License key file " + licensekeypath + " not found");
            }
            DA.SetData(3, li.Item3.ToShortDateString());
            DA.SetData(4, li.Item4.ToShortDateString());
            // The case-sensitive match on "ffline" catches both "Offline" and "offline". Offline
            // text takes precedence over the status code.
            if (li.Item2.Contains("ffline"))
            {
                base.Message = "offline";
            }
            else
            {
                // Codes 15 to 17 are Pro valid, about to expire and expired; 18 to 20 are the same
                // for Free; 21 marks an unsupported version. Any other code clears the message.
                switch (li.Item1)
                {
                    case 15:
                        base.Message = "Pro Valid";
                        break;
                    case 16:
                        base.Message = "Pro about to expire";
                        break;
                    case 17:
                        base.Message = "Pro expired";
                        break;
                    case 18:
                        base.Message = "Free Valid";
                        break;
                    case 19:
                        base.Message = "Free about to expire";
                        break;
                    case 20:
                        base.Message = "Free expired";
                        break;
                    case 21:
                        base.Message = "This TRfem version is no more supported.";
                        break;
                    default:
                        base.Message = "";
                        break;
                }
            }
            DA.SetData(5, ghcomponentInfo.version);
            // Closes the solver handle once all outputs have been set.
            sh.Close();
        }

        protected override System.Drawing.Bitmap Icon => new System.Drawing.Bitmap(TRfemGH.Properties.Resources.licenseIcon, new System.Drawing.Size(24, 24));

        public override Guid ComponentGuid => new Guid("58ED41DA-B475-4138-BFE0-B22FA543F10E");
    }
}
