using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace TRfemGH
{
    /// <summary>
    /// A solver object of the native library poissonvol.dll: its licence answer, the mesh with its
    /// boundary vertices, the solve, and the solution at each vertex.
    /// </summary>
    public class SolverHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// All four entry points bind to this file name, which is found by the usual DLL search.
        /// </summary>
        const string Library = "poissonvol.dll";
        /// <summary>
        /// This is the size of each message buffer and is passed along with it, so the library
        /// knows how much it may write.
        /// </summary>
        const int MessageCapacity = 1024;

        [DllImport(Library)]
        static extern int pv_licence(StringBuilder message, int capacity, out long leaseStart, out long leaseEnd);

        [DllImport(Library)]
        static extern IntPtr pv_alloc(double[] xyz, int nverts, int[] tets, int[] tetrefs, int ntets, double[] kappa, int nkappa,
            int[] hots, int nhots, int[] colds, int ncolds, double tolerance, out int status, out int licence, StringBuilder message, int capacity);

        [DllImport(Library)]
        static extern int pv_solve(IntPtr solver, double[] solution, StringBuilder message, int capacity);

        [DllImport(Library)]
        static extern void pv_free(IntPtr solver);

        readonly List<string> messages;
        readonly Action<string> report;
        int vertexCount;

        /// <param name="messages">receives what the library reports</param>
        /// <param name="report">where given, is called with each of those messages too</param>
        public SolverHandle(List<string> messages, Action<string> report = null) : base(true)
        {
            this.messages = messages;
            this.report = report;
            // PrelinkAll binds every entry point now, so a missing DLL or export leaves dllfound
            // false here rather than failing at the first call. Other load errors, such as
            // BadImageFormatException, propagate from the constructor.
            try
            {
                Marshal.PrelinkAll(typeof(SolverHandle));
                dllfound = true;
            }
            catch (DllNotFoundException) { }
            catch (EntryPointNotFoundException) { }
        }

        public bool dllfound { get; }

        /// <summary>The solution at each vertex, after solvep.</summary>
        public double[] solutions { get; private set; }

        /// <summary>The licence state: code, message, lease start, lease end.</summary>
        public Tuple<int, string, DateTime, DateTime> li()
        {
            var message = new StringBuilder(MessageCapacity);
            int code = pv_licence(message, MessageCapacity, out long start, out long end);
            return Tuple.Create(code, message.ToString(), LeaseDate(start), LeaseDate(end));
        }

        /// <summary>
        /// A zero timestamp gives default(DateTime) rather than the Unix epoch.
        /// </summary>
        static DateTime LeaseDate(long unixSeconds) =>
            unixSeconds == 0 ? default : DateTimeOffset.FromUnixTimeSeconds(unixSeconds).UtcDateTime;

        /// <summary>The device ID: the MAC address of this machine's first network interface that has one.</summary>
        public string macaddress() =>
            NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().ToString())
                .FirstOrDefault(address => address.Length > 0) ?? "";

        /// <summary>
        /// Hands the mesh to the library: x, y, z per vertex; four 0-based vertex indices per tet; per tet an
        /// index into kappa; the hot and cold vertices; the volume below which a tet is refused.
        /// Gives (status, licence code, message): status 0 where the mesh is accepted, -1 for a licence issue.
        /// </summary>
        public Tuple<int, int, string> allocMesh3(double[] xyz, int[] tets, int[] tetrefs, double[] kappa, int[] hots, int[] colds, double tolerance)
        {
            var message = new StringBuilder(MessageCapacity);
            IntPtr solver = pv_alloc(xyz, xyz.Length / 3, tets, tetrefs, tets.Length / 4, kappa, kappa.Length,
                hots, hots.Length, colds, colds.Length, tolerance, out int status, out int licence, message, MessageCapacity);
            // Only an accepted mesh hands its pointer to this handle and sets vertexCount. Until
            // then IsInvalid stays true, and ReleaseHandle is never called.
            if (status == 0)
            {
                SetHandle(solver);
                vertexCount = xyz.Length / 3;
            }
            Report(message.ToString());
            return Tuple.Create(status, licence, message.ToString());
        }

        /// <summary>Solves the accepted mesh; where the library fails, throws with its message and sets no solutions.</summary>
        public void solvep()
        {
            // Precondition: allocMesh3 returned status 0. The buffer holds one value per vertex.
            var solution = new double[vertexCount];
            var message = new StringBuilder(MessageCapacity);
            int status = pv_solve(handle, solution, message, MessageCapacity);
            Report(message.ToString());
            // Only negative statuses count as failure; zero and positive ones keep the solution.
            if (status < 0)
                throw new InvalidOperationException(message.ToString());
            solutions = solution;
        }

        void Report(string message)
        {
            // Every message is appended, even an empty one, so messages must not be null.
            messages.Add(message);
            report?.Invoke(message);
        }

        protected override bool ReleaseHandle()
        {
            // SafeHandle calls this once, on Close or finalisation, and only while the handle is
            // valid.
            pv_free(handle);
            return true;
        }
    }
}
