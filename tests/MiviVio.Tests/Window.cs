using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MiviVio.Tests
{
    /// <summary>
    /// Runs a MainFrm on its own UI thread, as Program.Main does, and lets a test act on it there.
    /// Message boxes are closed as they open and their texts kept in Messages.
    /// </summary>
    internal sealed class Window : IDisposable
    {
        private const BindingFlags All = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        public static readonly List<string> Messages = new List<string>();
        private readonly Thread _ui;
        private readonly System.Threading.Timer _closer;
        public readonly MainFrm Form;

        static Window()
        {
            // The music server stand-in answers the Address host, and, as a proxy, the fixed host of id look-ups.
            MusicServer.MusicServer.Start(18931, System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));
            System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy("http://127.0.0.1:18931");
            // The browser and file manager stand-ins record what they are asked to open.
            var root = new System.IO.DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!System.IO.Directory.Exists(System.IO.Path.Combine(root.FullName, "stubs", "bin"))) root = root.Parent;
            Environment.SetEnvironmentVariable("PATH", System.IO.Path.Combine(root.FullName, "stubs", "bin") + ":" + Environment.GetEnvironmentVariable("PATH"));
            Environment.SetEnvironmentVariable("MIVIVIO_OPENED", Opened);
        }

        public static readonly string Opened = System.IO.Path.GetTempFileName();

        /// <summary>Waits for the stand-in to record a request to open something, and returns the line.</summary>
        public string WaitOpened(string text)
        {
            WaitFor(() => System.IO.File.ReadAllText(Opened).Contains(text));
            return System.IO.File.ReadAllLines(Opened).Last(l => l.Contains(text));
        }

        /// <summary>Opens the window on fresh settings, or, with reset false, on those the last window saved.</summary>
        public Window(Action<Properties.Settings> settings = null, bool reset = true)
        {
            if (reset)
            {
                // Mono's Reset keeps what the last run saved, so each setting gets its default here.
                foreach (System.Configuration.SettingsProperty p in Properties.Settings.Default.Properties)
                {
                    Properties.Settings.Default[p.Name] = System.ComponentModel.TypeDescriptor.GetConverter(p.PropertyType).ConvertFromInvariantString((string)p.DefaultValue);
                }
                Properties.Settings.Default.DownBase = "Music";
                Properties.Settings.Default.UpdateSetting = false;
            }
            if (settings != null) settings(Properties.Settings.Default);
            Properties.Settings.Default.Save();
            lock (Messages) Messages.Clear();
            Answer = null;
            MainFrm form = null;
            var shown = new ManualResetEvent(false);
            _ui = new Thread(() =>
            {
                form = new MainFrm();
                form.Shown += delegate { shown.Set(); };
                Application.Run(form);
            });
            _ui.SetApartmentState(ApartmentState.STA);
            _ui.Start();
            _closer = new System.Threading.Timer(_ => CloseMessageBoxes(), null, 100, 100);
            Assert.True(shown.WaitOne(20000), "the main window did not open");
            Form = form;
        }

        /// <summary>Answers the next dialog other than a message box; left null, dialogs are cancelled.</summary>
        public static Action<Form> Answer;

        private static void CloseMessageBoxes()
        {
            foreach (var box in Application.OpenForms.Cast<Form>().ToList().Where(f => !(f is MainFrm) && f.Visible && f.Modal))
            {
                var text = box.GetType().GetField("msgbox_text", All);
                lock (Messages) Messages.Add(text == null ? box.GetType().Name : (string)text.GetValue(box));
                var answer = text == null ? Answer : null;
                Answer = null;
                box.BeginInvoke(new MethodInvoker(() =>
                {
                    if (answer != null) answer(box);
                    else box.Close();
                }));
            }
        }

        public static string[] MessagesSeen
        {
            get { lock (Messages) return Messages.ToArray(); }
        }

        public T Ui<T>(Func<T> f)
        {
            return (T)Form.Invoke(f);
        }

        public void Ui(Action a)
        {
            Form.Invoke(a);
        }

        public T Get<T>(string field)
        {
            return Ui(() => (T)typeof(MainFrm).GetField(field, All).GetValue(Form));
        }

        public void Set(string field, object value)
        {
            Ui(() => typeof(MainFrm).GetField(field, All).SetValue(Form, value));
        }

        public object Call(string method, params object[] args)
        {
            return Ui(() => typeof(MainFrm).GetMethod(method, All).Invoke(Form, args));
        }

        /// <summary>Raises a control's event through its protected On... method, as a user's action would.</summary>
        public void Raise(object control, string onMethod, params object[] args)
        {
            Ui(() => control.GetType().GetMethods(All).First(m => m.Name == onMethod && m.GetParameters().Length == args.Length).Invoke(control, args));
        }

        /// <summary>The rows of a grid, each as its cells joined by "|".</summary>
        public string[] Rows(string grid)
        {
            var g = Get<DataGridView>(grid);
            return Ui(() => g.Rows.Cast<DataGridViewRow>().Select(r => string.Join("|", r.Cells.Cast<DataGridViewCell>().Select(c => c.Value))).ToArray());
        }

        public void Click(string menuItem)
        {
            // A user's click raises the item's Click and its menu's ItemClicked.
            var item = Get<ToolStripMenuItem>(menuItem);
            Ui(() => item.PerformClick());
            Raise(item.Owner, "OnItemClicked", new ToolStripItemClickedEventArgs(item));
        }

        public void SelectRow(string grid, int index)
        {
            var g = Get<DataGridView>(grid);
            Ui(() =>
            {
                g.ClearSelection();
                g.Rows[index].Selected = true;
            });
        }

        public void WaitFor(Func<bool> condition, int seconds = 15)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!Ui(condition))
            {
                Assert.True(DateTime.Now < end, "timed out waiting");
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            // A search still running would fill the grid of a closed window from its pool thread.
            var box = Get<Control>("txtSearch");
            WaitFor(() => box.Enabled);
            Ui(() => Form.Close());
            _ui.Join(10000);
            _closer.Dispose();
        }
    }
}
