using System;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace RunModify
{
    public partial class frmGetModify : Form
    {

        public frmGetModify()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Downloads url into localPath. Any error is written to the console only, and false is
        /// returned.
        /// </summary>
        public bool DownloadntFile(string url, string localPath = null)
        {
           
            bool resault;
            try
            {
                // This setting is process-wide. It enables TLS 1.1 and 1.2 beside 1.0 so that
                // HTTPS hosts refusing older protocols can still be reached.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                string fileName = System.IO.Path.GetFileName(new Uri(url).AbsolutePath);
                using (var client = new WebClient())
                {
                    client.DownloadFile(url, localPath);
                }
               
                resault = true;
            }
            catch (WebException ex)
            {
                Console.WriteLine("Web error downloading file: " + ex.Message);
                resault = false;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error downloading file: " + ex.Message);
                resault = false;
            }
            return resault;
        }
        /// <summary>
        /// A non-success HTTP status throws in EnsureSuccessStatusCode, so the method returns
        /// false.
        /// </summary>
        private async Task<bool> DownloadFileFromNet(string url, string filePath)
        {
            using (var client = new HttpClient())
            {
                try
                {
                    using (var response = await client.GetAsync(url))
                    {
                        response.EnsureSuccessStatusCode();

                        using (var content = response.Content)
                        {
                            using (var fileStream = System.IO.File.Create(filePath))
                            {
                                await content.CopyToAsync(fileStream);
                                return true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error downloading file: " + ex.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// Reads the newest update row, the one with the highest Id. Updatetype "0" stores the
        /// executable bytes in UpdateFile. Type "1" downloads from UpdateLink. Any other type, or
        /// an empty link, returns false. The old LastModify.exe is deleted first so that a stale
        /// copy is never started.
        /// </summary>
        private bool DownloadModifyFromDB()
        { 
            bool resault = false;
           
            string Url = System.IO.Path.Combine(Application.StartupPath, "LastModify.exe");
            if (System.IO.File.Exists(Url))
            {
                System.IO.File.Delete(Url);
            }

            DataTable dt = new DataTable();

            string Sql = "SELECT top 1  UpdateFile,Id,UpdateLink,Updatetype   FROM [dbo].[RocketUpdateVer] order by Id desc ";
            dt = DBAcess.ReturnDatatable(Sql);
            if (dt.Rows.Count>0)
            {
                if (dt.Rows[0]["Updatetype"].ToString() == "0")
                {
                    System.IO.FileStream fsFile = new System.IO.FileStream(Url, System.IO.FileMode.Create);
                    // ItemArray[0] is UpdateFile only because of the column order in the SELECT.
                    byte[] content = (byte[])dt.Rows[0].ItemArray[0];
                    fsFile.Write(content, 0, content.Length);
                    fsFile.Close();
                    resault = true;
                }
                else
                {
                    if (dt.Rows[0]["Updatetype"].ToString() == "1" && dt.Rows[0]["UpdateLink"].ToString().Trim() != "")
                    {
                        DownloadntFile(dt.Rows[0]["UpdateLink"].ToString().Trim(),Url);
                        resault = true;
                    }
                    else
                        resault = false;
                }
                  
            }
            else
                resault = false;
            return resault;
        }
        private bool EtraxtModify()
        {
            bool resault = false;
            
            string Url = System.IO.Path.Combine(Application.StartupPath, "LastModify.exe");
            if (System.IO.File.Exists(Url))
            {
                System.Diagnostics.Process.Start(Url);
                resault = true;
            }
            else
                resault = false;
            return resault;
        }

        private bool RunRocekt()
        {
            bool resault = false;

            string Url = System.IO.Path.Combine(Application.StartupPath, "Rocket Cashier.exe");
            if (System.IO.File.Exists(Url))
            {
                System.Diagnostics.Process.Start(Url);
                resault = true;
            }
            else
                resault = false;
            return resault;
        }
        /// <summary>
        /// Ends the main application's running processes, waits 10 s, fetches and starts the
        /// update, waits another 10 s, relaunches and exits. Process.Start does not wait, so the
        /// delays give the killed processes and the updater time to finish.
        /// </summary>
        private async void Form1_Load(object sender, EventArgs e)
        {
           var processlist = System.Diagnostics.Process.GetProcessesByName("Rocket Cashier V3.2").OrderByDescending(c => c.StartTime).ToList();
            foreach (var proc in processlist)
            {
                proc.Kill();
            }

            await Task.Delay(10000);
            if (!DownloadModifyFromDB())
            {
                MessageBox.Show("لم يتم تحميل التحديث");
            }
            // Runs even after a failed download. The old file was deleted, so nothing is found and
            // the second message appears.
            if (!EtraxtModify())
                MessageBox.Show("لم يتم التحديث");
            await Task.Delay(10000);
            RunRocekt();
            Application.Exit();
        }
    }
}
