/*
 * Lists the listening TCP sockets on Linux together with their owning process ids, sorted or not.
 * GetExtendedTcpTable first maps every socket inode to a process by reading the /proc/PID/fd
 * links. It then parses the IPv4 and IPv6 tables, keeps rows in the listen state and looks up each
 * row's inode in that map. Rows with no known owner get process id 0, and lines that fail to parse
 * are traced and skipped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;

namespace MECSwitchBoard
{
    /// <summary>
    /// A listening TCP endpoint and the id of the process that owns its socket (0 if unknown).
    /// </summary>
    internal class TcpRow
    {
        internal TcpRow(IPEndPoint localEndPoint, int processId)
        {
            LocalEndPoint = localEndPoint;
            ProcessId = processId;
        }

        internal IPEndPoint LocalEndPoint { get; private set; }

        internal int ProcessId { get; private set; }
    }

    internal class TcpTable : IEnumerable<TcpRow>
    {
        private readonly List<TcpRow> rows;

        /// <summary>
        /// Wraps the given list without copying it.
        /// </summary>
        internal TcpTable(List<TcpRow> rows)
        {
            this.rows = rows;
        }

        public IEnumerator<TcpRow> GetEnumerator()
        {
            return rows.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return rows.GetEnumerator();
        }
    }

    /// <summary>
    /// Snapshot of the listening TCP endpoints with their owning process ids, read from the
    /// kernel's tables (/proc/net/tcp, /proc/net/tcp6) and the socket inodes in /proc/PID/fd.
    /// </summary>
    internal static class ManagedIpHelper
    {
        private const string CATEGORY = "Switchboard";
        /// <summary>
        /// The kernel prints the socket state as two hex digits; 0A is the listen state.
        /// </summary>
        private const string TCP_LISTEN = "0A";

        /// <summary>
        /// readlink returns the number of bytes written, adds no terminating NUL and returns -1 on
        /// error; a longer target is cut at the buffer size.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        private static extern int readlink(string path, byte[] buffer, int size);

        internal static TcpTable GetExtendedTcpTable(bool sorted)
        {
            // Owners are collected first, so each table row needs only one dictionary lookup.
            Dictionary<string, int> owners = GetSocketOwners();
            List<TcpRow> rows = new List<TcpRow>();
            ReadTable("/proc/net/tcp", owners, rows);
            ReadTable("/proc/net/tcp6", owners, rows);
            if (sorted)
            {
                // Orders by port, then by process id when ports are equal.
                rows.Sort((a, b) => a.LocalEndPoint.Port != b.LocalEndPoint.Port
                    ? a.LocalEndPoint.Port.CompareTo(b.LocalEndPoint.Port)
                    : a.ProcessId.CompareTo(b.ProcessId));
            }
            return new TcpTable(rows);
        }

        // Lines: "sl local_address rem_address st tx_queue:rx_queue tr:tm->when retrnsmt uid timeout inode ..."
        private static void ReadTable(string path, Dictionary<string, int> owners, List<TcpRow> rows)
        {
            if (!File.Exists(path))
            {
                return;
            }
            string[] lines = File.ReadAllLines(path);
            // Starts at 1 to skip the column header line.
            for (int i = 1; i < lines.Length; i++)
            {
                string[] f = lines[i].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // The inode is the tenth field (f[9]), so shorter lines are skipped together with
                // any socket that is not listening.
                if (f.Length < 10 || f[3] != TCP_LISTEN)
                {
                    continue;
                }
                try
                {
                    string[] local = f[1].Split(':');
                    IPAddress address = new IPAddress(ParseAddress(local[0]));
                    int port = int.Parse(local[1], NumberStyles.HexNumber);
                    int pid;
                    // When the inode is not in the map, TryGetValue leaves pid at 0.
                    owners.TryGetValue(f[9], out pid);
                    rows.Add(new TcpRow(new IPEndPoint(address, port), pid));
                }
                catch (Exception e)
                {
                    Trace.WriteLine(string.Format("Error: Reading TCP table line [{0}] failed: {1}", lines[i], e.Message), CATEGORY);
                }
            }
        }

        // The kernel prints each 32-bit word of the address in host (little-endian) order.
        private static byte[] ParseAddress(string hex)
        {
            // Eight hex digits give 4 bytes and thirty-two give 16, so IPAddress picks IPv4 or
            // IPv6 from the array length.
            byte[] bytes = new byte[hex.Length / 2];
            for (int word = 0; word < bytes.Length / 4; word++)
            {
                for (int b = 0; b < 4; b++)
                {
                    // Reverses the bytes inside each word: for "0100007F", b = 0 takes characters
                    // 6 and 7, "7F".
                    bytes[word * 4 + b] = byte.Parse(hex.Substring(word * 8 + (3 - b) * 2, 2), NumberStyles.HexNumber);
                }
            }
            return bytes;
        }

        // Socket inode -> id of a process holding a descriptor on it.
        private static Dictionary<string, int> GetSocketOwners()
        {
            Dictionary<string, int> owners = new Dictionary<string, int>();
            byte[] buffer = new byte[256];
            // Only directories with numeric names are processes; the rest are skipped.
            foreach (string procDir in Directory.GetDirectories("/proc"))
            {
                int pid;
                if (!int.TryParse(Path.GetFileName(procDir), out pid))
                {
                    continue;
                }
                try
                {
                    // Reading another user's descriptors can throw; the catch is per process, so
                    // the other processes are still read.
                    foreach (string fd in Directory.GetFiles(Path.Combine(procDir, "fd")))
                    {
                        int len = readlink(fd, buffer, buffer.Length);
                        string target = len > 0 ? Encoding.ASCII.GetString(buffer, 0, len) : string.Empty;
                        if (target.StartsWith("socket:[") && target.EndsWith("]"))
                        {
                            // Strips the "socket:[" prefix and the closing "]": "socket:[12345]"
                            // gives "12345".
                            string inode = target.Substring(8, target.Length - 9);
                            // When several processes hold the same socket, the first one in
                            // directory order is kept.
                            if (!owners.ContainsKey(inode))
                            {
                                owners.Add(inode, pid);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // The process ended, or its descriptors cannot be read.
                }
            }
            return owners;
        }
    }
}
