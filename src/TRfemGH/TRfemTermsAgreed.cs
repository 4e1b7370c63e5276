/*
 * Extends Grasshopper components with an agreement check, which as written returns true for every
 * component.
 */
using System;
using Grasshopper.Kernel;


namespace TRfemGH
{
    public static class Extensions
    {
        static string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\TRfemTermsAgreed.txt";

        public static bool CheckAgreed(this GH_Component c)
        {
            return true;
        }
    }
}
