/*
 * Updates the launcher in place from a 1x1 minimized form with no taskbar entry. The constructor
 * resets a scratch .launcher folder, then starts the update without awaiting it: running launchers
 * are stopped, the zip is downloaded and extracted there, its files are copied into the working
 * directory and the launcher is restarted. On success or failure, the scratch folder is removed
 * and the form closes.
 */
using System;
using System.Diagnostics;
using System.IO.Compression;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Windows.Forms;

namespace Updater
{
    public partial class Form1 : Form
    {

        const string UpdateUrl = "https://sso.solnorix.example/launcher.zip";
        public Form1()
        {
            InitializeComponent();


            // Leftovers from an earlier run must go, because extraction below throws when target
            // files already exist.
            if (Directory.Exists(".launcher")) 
            {
                Directory.Delete(".launcher", true);
            }
            Directory.CreateDirectory(".launcher");

            PerformUpdate();
        }

        private async void PerformUpdate()
        {
            try
            {
                var processes = Process.GetProcessesByName("solnoRix-Launcher");
                foreach (var p in processes)
                {
                    p.Kill();
                    // Waiting for exit keeps the old executable from still being locked when it is
                    // overwritten below.
                    p.WaitForExit();
                    p.Dispose();
                }


                FileInfo launcherInfo = new FileInfo(".launcher/launcher.zip");

                var client = new HttpClient();
                // The UPDATE_URL environment variable, when set, takes precedence over the
                // built-in address.
                var response = await client.GetAsync(Environment.GetEnvironmentVariable("UPDATE_URL") ?? UpdateUrl);
                response.EnsureSuccessStatusCode();
                Stream content = await response.Content.ReadAsStreamAsync();


                using (FileStream fs = File.Create(launcherInfo.FullName))
                {
                    content.Seek(0, SeekOrigin.Begin);
                    await content.CopyToAsync(fs);
                }

                ZipFile.ExtractToDirectory(launcherInfo.FullName, ".launcher/extracted");

                // Copy new files over to root
                string[] files = Directory.EnumerateFiles(@".launcher/extracted/", "*.*", SearchOption.AllDirectories).ToArray();
                for (int i = 0; i < files.Length; i++)
                {
                    var f = files[i];
                    var parts = f.Split('/', '\\');


                    // Only the file name is kept, so archive subfolders are flattened into the
                    // working directory, and with duplicate names the file copied last wins.
                    File.Copy(f, @"./" + parts.Last(), true);
                }

                // Relaunch
                ProcessStartInfo info = new ProcessStartInfo
                {
                    FileName = "solnoRix-Launcher.exe",
                    UseShellExecute = true,
                    Arguments = string.Empty
                };

                Process.Start(info);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);

                // Start the launcher stopped above again, so that a failed update leaves the old one running
                if (File.Exists("solnoRix-Launcher.exe"))
                {
                    Process.Start("solnoRix-Launcher.exe");
                }
            }
            finally
            {
                // Clean up temp files before exiting
                if (Directory.Exists(".launcher"))
                {
                    // This removes the downloaded zip and extracted copies; the files copied into
                    // the working directory stay.
                    Directory.Delete(".launcher", true);
                }

                Close();
            }

        }
    }
}
