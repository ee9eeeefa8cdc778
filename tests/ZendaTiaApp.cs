using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using ZendaTia;

namespace Tests
{
    /// <summary>
    /// ZendaTia's main window as Program.Main starts it (Application.Run(new MainForm())), on a UI
    /// thread of its own, shared by the tests of the "ZendaTia" collection, which run one at a time.
    /// Home is a scratch folder of the run (the program's data folder stays $HOME/IXMETOR/IxmetorView:
    /// Mono reads HOME once, at start); the images, help and samples that ship beside ZendaTia.exe are
    /// put beside the test host, which is where Application.StartupPath points.
    /// </summary>
    public static class App
    {
        public static readonly string Home = Path.Combine(Path.GetTempPath(), "zendatia-tests-" + System.Diagnostics.Process.GetCurrentProcess().Id);
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        static MainForm form;

        public static MainForm Form { get { Start(); return form; } }
        public static MainHub Hub { get { return (MainHub)typeof(MainForm).GetField("main_hub", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form); } }

        public static void Start()
        {
            if (form != null) return;
            Directory.CreateDirectory(Home);
            foreach (string dir in new[] { "images", "help", "samples" })
                foreach (string file in Directory.GetFiles(Path.Combine(Bin, dir)))
                {
                    string dest = Path.Combine(Path.Combine(Application.StartupPath, dir), Path.GetFileName(file));
                    Directory.CreateDirectory(Path.GetDirectoryName(dest));
                    if (!File.Exists(dest)) File.Copy(file, dest);
                }
            ManualResetEvent up = new ManualResetEvent(false);
            Thread ui = new Thread(() =>
            {
                form = new MainForm();
                // Today as the last update check, so the once-a-day check (a message box when no
                // server answers) does not run in the first ticks.
                Hub.LastUpgradeDate = DateTime.Today;
                // The constructor already shows the form; this runs once the loop is up.
                form.BeginInvoke((Action)(() => up.Set()));
                Application.Run(form);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            Assert.True(up.WaitOne(60000), "MainForm did not show");
        }

        public static T Ui<T>(Func<T> f) { return (T)Form.Invoke(f); }
        public static void Ui(Action a) { Form.Invoke(a); }

        /// <summary>Polls the condition on the UI thread until it holds or the time is up.</summary>
        public static bool WaitFor(Func<bool> condition, int ms = 20000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end)
            {
                if (Ui(condition)) return true;
                Thread.Sleep(100);
            }
            return false;
        }
    }

    [CollectionDefinition("ZendaTia", DisableParallelization = true)]
    public class ZendaTiaCollection { }
}
