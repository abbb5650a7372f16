using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace RunModify.Tests
{
    [Collection("SqlServer")]
    public class UpdateFlowTests
    {
        static string Cashier = Path.Combine(SqlServerFixture.Root, "stubs/RocketCashier/bin/Debug/net48/Rocket Cashier.exe");
        SqlServerFixture Server;

        public UpdateFlowTests(SqlServerFixture server)
        {
            Server = server;
            // Each test starts with an empty update table.
            DBAcess.ExecuteonDB("DELETE FROM RocketUpdateVer");
        }

        // Runs RunModify.exe from a folder of its own, as a user would, with ServerName.txt and the
        // cashier stand-in beside it and a running "Rocket Cashier V3.2"; checks the whole flow.
        void RunUpdate(byte[] update)
        {
            // A fresh folder makes it RunModify's startup folder, where it looks for
            // ServerName.txt and writes LastModify.exe.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            foreach (string file in Directory.GetFiles(Path.Combine(SqlServerFixture.Root, "src/RunModify/bin/Debug/net48")).Where(f => f.EndsWith(".dll") || f.EndsWith("RunModify.exe")))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            File.Copy(Cashier, Path.Combine(dir, "Rocket Cashier.exe"));
            File.WriteAllLines(Path.Combine(dir, "ServerName.txt"), new[] { "127.0.0.1," + Server.Port, "LicenceDB", "sa", "sa" });
            // A copy of sleep under this name gives a process called "Rocket Cashier V3.2" that
            // runs for 120 seconds. The flow is expected to end it.
            File.Copy("/bin/sleep", Path.Combine(dir, "Rocket Cashier V3.2"));
            Process running = Process.Start(new ProcessStartInfo(Path.Combine(dir, "Rocket Cashier V3.2"), "120") { UseShellExecute = false });
            Process program = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "RunModify.exe") + "\"") { UseShellExecute = false });
            Assert.True(program.WaitForExit(60000));
            Assert.True(running.HasExited);
            Assert.Equal(update, File.ReadAllBytes(Path.Combine(dir, "LastModify.exe")));
            string log = Path.Combine(dir, "RocketCashier.log");
            for (int i = 0; i < 100 && (!File.Exists(log) || File.ReadAllLines(log).Length < 2); i++)
                Thread.Sleep(100);
            // LastModify.exe must run before Rocket Cashier.exe.
            Assert.Equal(new[] { "LastModify.exe", "Rocket Cashier.exe" }, File.ReadAllLines(log));
        }

        [Fact]
        public void StoredUpdateOfNewestRowIsWrittenAndRun()
        {
            byte[] update = File.ReadAllBytes(Cashier);
            // Row 1 has a blank link. The stored file in the newer row 2 is the one expected.
            DBAcess.ExecuteonDB("INSERT INTO RocketUpdateVer (Id, UpdateLink, Updatetype) VALUES (1, '', 1)");
            DBAcess.ExecuteonDB("INSERT INTO RocketUpdateVer (Id, UpdateFile, Updatetype) VALUES (2, @File, 0)", new[] { new SqlParameter("@File", update) });
            RunUpdate(update);
        }

        [Fact]
        public void LinkedUpdateIsDownloadedAndRun()
        {
            byte[] update = File.ReadAllBytes(Cashier);
            string url = "http://127.0.0.1:" + SqlServerFixture.FreePort() + "/";
            HttpListener http = new HttpListener();
            http.Prefixes.Add(url);
            http.Start();
            http.BeginGetContext(result =>
            {
                HttpListenerResponse response = http.EndGetContext(result).Response;
                response.OutputStream.Write(update, 0, update.Length);
                response.Close();
            }, null);
            // The link is padded with spaces, so it has to be trimmed before it is downloaded.
            DBAcess.ExecuteonDB("INSERT INTO RocketUpdateVer (Id, UpdateLink, Updatetype) VALUES (1, @Link, 1)", new[] { new SqlParameter("@Link", " " + url + "LastModify.exe ") });
            RunUpdate(update);
            http.Close();
        }

        [Fact]
        public void NoUpdateWhenTableIsEmptyOrLinkIsBlank()
        {
            MethodInfo download = typeof(frmGetModify).GetMethod("DownloadModifyFromDB", BindingFlags.NonPublic | BindingFlags.Instance);
            MethodInfo run = typeof(frmGetModify).GetMethod("EtraxtModify", BindingFlags.NonPublic | BindingFlags.Instance);
            using (frmGetModify form = new frmGetModify())
            {
                Assert.False((bool)download.Invoke(form, null));
                // A link of only a space counts as no update, and no file may be written.
                DBAcess.ExecuteonDB("INSERT INTO RocketUpdateVer (Id, UpdateLink, Updatetype) VALUES (1, ' ', 1)");
                Assert.False((bool)download.Invoke(form, null));
                Assert.False(File.Exists(Path.Combine(Application.StartupPath, "LastModify.exe")));
                Assert.False((bool)run.Invoke(form, null));
            }
        }
    }
}
