/*
 * Records each component solve as an Atom holding a vertex count, the caller's type name and a UTC
 * Unix-seconds timestamp, appended to one static shared list.
 */
using System;
using System.Collections.Generic;

namespace TRfemGH
{
    public static class Atoms
    {
        public static List<Atom> atoms = new List<Atom>();
    }

    public class Atom
    {
        public int nverts;
        public string intention;
        public long time;
        public Atom(int nverts, string intention)
        {
            this.nverts = nverts;
            this.intention = intention;
            DateTime timenow = DateTime.UtcNow;
            this.time = new DateTimeOffset(timenow).ToUnixTimeSeconds();
        }
    }
}
