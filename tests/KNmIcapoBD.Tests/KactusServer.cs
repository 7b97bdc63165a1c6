using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using KNmIcapoBD;

namespace KNmIcapoBD.Tests
{
    // Runs the stand-in Kactus application server (stubs/KactusServer) with Mono on a free port of 127.0.0.1.
    public sealed class KactusServer : IDisposable
    {
        public readonly string Port;
        readonly Process process;

        public KactusServer() : this(FreePort())
        {
        }

        internal KactusServer(string port)
        {
            Port = port;
            string bin = AppContext.BaseDirectory;
            // Climbs five folders from the test output directory, then picks the server build
            // under the folder named like the test output's parent.
            string exe = Path.Combine(bin, "../../../../../stubs/KactusServer/bin", new DirectoryInfo(bin).Parent.Name, "net48/KactusServer.exe");
            // Stdin is redirected so the server's ReadToEnd keeps it running until the pipe
            // closes. Stdout is redirected so ReadLine can read it.
            process = Process.Start(new ProcessStartInfo("mono", "\"" + Path.GetFullPath(exe) + "\" " + Port) { RedirectStandardInput = true, RedirectStandardOutput = true });
            // The server prints a line once its host is open, so null here means it exited first.
            if (ReadLine() == null)
            {
                throw new InvalidOperationException("KactusServer did not start: " + exe);
            }
        }

        public static string FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            return port;
        }

        public string ReadLine()
        {
            return process.StandardOutput.ReadLine();
        }

        // Pauses (STOP) or resumes (CONT) the server process.
        public void Signal(string name)
        {
            Process.Start("kill", "-" + name + " " + process.Id).WaitForExit();
        }

        public KNmIcapo Login()
        {
            KNmIcapo appServer = new KNmIcapo();
            appServer.Set_Appserver("localhost", Port);
            object dataOut;
            string error;
            appServer.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error);
            return appServer;
        }

        public void Dispose()
        {
            process.Kill();
            // Waiting for exit lets a new server bind the same port.
            process.WaitForExit();
        }
    }
}
