/*
 * Describes the TRfem plugin assembly to Grasshopper, giving its name, icons, descriptions,
 * identifier, author details and license kind. One static version string supplies both the Version
 * and AssemblyVersion overrides.
 */
using Grasshopper.Kernel;
using System;

namespace TRfemGH
{
    public class ghcomponentInfo : GH_AssemblyInfo
    {
        public override String Name => "TRfem";

        public override String AssemblyName => "TRfemGH";

        public override System.Drawing.Bitmap Icon => TRfemGH.Properties.Resources.trfemMainIcon;

        public override System.Drawing.Bitmap AssemblyIcon => TRfemGH.Properties.Resources.trfemMainIcon;

        public override String Description => "A full and accurate 3D (volumetric) heat transfer solver";

        public override String AssemblyDescription => "A full and accurate 3D (volumetric) heat transfer solver";

        public override Guid Id => new Guid("6D50D9D3-361F-49C1-BD82-43D2F194E612");

        public override String AuthorName => "Jordan Sample";

        public override String AuthorContact => "jordan@sample.example";

        public override string Version => version;
        public override string AssemblyVersion => version;

        /// <summary>
        /// Static so it can be read without an instance; TRfemLicense sends it to its version
        /// output.
        /// </summary>
        public static string version { 
            get{ 
                return "0.2.9021.1007"; 
            } 
        }

        /// <summary>
        /// The same expire license kind is reported for both the assembly and the library.
        /// </summary>
        public override GH_LibraryLicense AssemblyLicense => GH_LibraryLicense.expire;

        public override GH_LibraryLicense License => GH_LibraryLicense.expire;
    }



}
