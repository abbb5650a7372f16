using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RunModify.Tests
{
    // Starts the SQL Server stand-in (stubs/SqlServer) on a free port with the update table's schema.
    public class SqlServerFixture : IDisposable
    {
        /// <summary>
        /// From tests/RunModify.Tests/bin/Debug/&lt;framework&gt;/, five levels up is the
        /// repository root, against which the stub and src paths are resolved.
        /// </summary>
        public static string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
        public int Port;
        Process Server;

        public SqlServerFixture()
        {
            Port = FreePort();
            Server = Process.Start(new ProcessStartInfo("dotnet", "stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll " + Port + " :memory: src/RunModify/RocketUpdateVer.sql") { WorkingDirectory = Root, UseShellExecute = false, RedirectStandardOutput = true });
            Server.StandardOutput.ReadLine();
            DBAcess.ConnectionString = "Data Source=127.0.0.1," + Port + ";Initial Catalog=LicenceDB;User ID=sa;Password=sa";
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            Server.Kill();
        }
    }

    [CollectionDefinition("SqlServer")]
    public class SqlServerCollection : ICollectionFixture<SqlServerFixture>
    {
    }
}
