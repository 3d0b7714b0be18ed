using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Xunit;
using Timer = System.Windows.Forms.Timer;

// The tests share config.xml beside EBL.exe and the thread's message queue.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EBL.Tests
{
    /// <summary>
    /// Stands a test-made card, device root and settings around EBL, and drives its forms through
    /// the handlers that they wire up.
    /// </summary>
    public abstract class Phone : IDisposable
    {
        const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;
        protected static readonly string Bin = Path.GetDirectoryName(typeof(Phone).Assembly.Location);
        readonly List<main> menus = new List<main>();
        protected string Card, Device, Log;

        /// <summary>
        /// Makes a card that holds these files, each a copy of the bootloader stand-in, and a device
        /// root with its Programs and Startup folders, and points EBL at both.
        /// </summary>
        protected void NewCard(params string[] files)
        {
            string root = Path.Combine(Path.GetTempPath(), "ebl-" + Guid.NewGuid().ToString("N"));
            Card = Path.Combine(root, "card");
            Device = Path.Combine(root, "device");
            Log = Path.Combine(root, "launch.log");
            Directory.CreateDirectory(Card);
            Directory.CreateDirectory(Path.Combine(Device, "Windows/Start Menu/Programs"));
            Directory.CreateDirectory(Path.Combine(Device, "Windows/StartUp"));
            foreach (string file in files)
            {
                string path = Path.Combine(Card, file);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.Copy(Path.Combine(Bin, "bootloader.exe"), path);
            }
            Environment.SetEnvironmentVariable("EBL_STORAGE_CARD", Card);
            Environment.SetEnvironmentVariable("EBL_DEVICE_ROOT", Device);
            Environment.SetEnvironmentVariable("EBL_LAUNCH_LOG", Log);
        }

        protected static void Settings(string autoBoot, string autoBootOS, int bootTimer, string haretLocation)
        {
            File.WriteAllText(Path.Combine(Bin, "config.xml"), "<config><AutoBoot>" + autoBoot + "</AutoBoot><AutoBootOS>" + autoBootOS +
                "</AutoBootOS><BootTimer>" + bootTimer + "</BootTimer><BacklightScaling>1</BacklightScaling><HaretLocation>" +
                haretLocation + "</HaretLocation></config>");
        }

        protected static string Setting(string name)
        {
            XmlDocument config = new XmlDocument();
            config.Load(Path.Combine(Bin, "config.xml"));
            return config.GetElementsByTagName(name)[0].InnerText;
        }

        protected main Menu()
        {
            main menu = new main();
            menus.Add(menu);
            return menu;
        }

        /// <summary>
        /// Runs Program.Main and tells whether it ended by itself; a watchdog ends it otherwise.
        /// </summary>
        protected static bool Start(params string[] args)
        {
            bool stopped = false;
            using (Timer watchdog = new Timer())
            {
                watchdog.Interval = 5000;
                watchdog.Tick += delegate { stopped = true; Application.Exit(); };
                watchdog.Start();
                Call<object>(typeof(main).Assembly.GetType("EBL.Program"), "Main", BindingFlags.Static, (object)args);
            }
            return !stopped;
        }

        /// <summary>
        /// The card's files that were started, in the order they started: the stand-in writes its
        /// process id before its path.
        /// </summary>
        protected string[] Launched(int expected)
        {
            for (int waited = 0; waited < (expected > 0 ? 5000 : 300); waited += 50)
            {
                if (expected > 0 && File.Exists(Log) && File.ReadAllLines(Log).Length >= expected)
                    break;
                Thread.Sleep(50);
            }
            if (!File.Exists(Log))
                return new string[0];
            return File.ReadAllLines(Log).OrderBy(line => int.Parse(line.Split(' ')[0]))
                .Select(line => line.Substring(line.IndexOf(' ') + 1 + Card.Length + 1)).ToArray();
        }

        /// <summary>
        /// True when the program was told to end: Application.Exit leaves a quit message that ends
        /// the next message loop at once, as it ends Application.Run in Program.Main.
        /// </summary>
        protected static bool Ended()
        {
            bool ranOn = false;
            using (Form probe = new Form())
            using (Timer timer = new Timer())
            {
                timer.Interval = 300;
                timer.Tick += delegate { ranOn = true; probe.Close(); };
                timer.Start();
                Application.Run(probe);
            }
            return !ranOn;
        }

        /// <summary>
        /// Runs a job that shows a message box, closes the box and returns what it said.
        /// </summary>
        protected static string Answer(Action job)
        {
            string said = null;
            using (Timer timer = new Timer())
            {
                timer.Interval = 50;
                timer.Tick += delegate
                {
                    foreach (Form box in Application.OpenForms)
                        if (box.GetType().Name == "MessageBoxForm")
                        {
                            said = (string)box.GetType().GetField("msgbox_text", Hidden).GetValue(box);
                            timer.Stop();
                            box.Close();
                            return;
                        }
                };
                timer.Start();
                job();
            }
            return said;
        }

        protected static T Get<T>(object form, string field)
        {
            return (T)form.GetType().GetField(field, Hidden).GetValue(form);
        }

        /// <summary>
        /// Calls a method that EBL or Windows Forms keeps from outside callers.
        /// </summary>
        protected static T Call<T>(object target, string method, BindingFlags kind, params object[] args)
        {
            Type type = target as Type ?? target.GetType();
            return (T)type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | kind).Invoke(target is Type ? null : target, args);
        }

        protected static void Click(Control control)
        {
            Call<object>(control, "OnClick", BindingFlags.Instance, EventArgs.Empty);
        }

        protected static void Click(object form, string control)
        {
            Click(Get<Control>(form, control));
        }

        protected static void Tap(object form, string control, int x, int y)
        {
            Call<object>(Get<Control>(form, control), "OnMouseDown", BindingFlags.Instance, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        }

        /// <summary>
        /// One second of the countdown.
        /// </summary>
        protected static void Tick(main menu)
        {
            Call<object>(Get<Timer>(menu, "countdown"), "OnTick", BindingFlags.Instance, EventArgs.Empty);
        }

        /// <summary>
        /// A countdown left running would tick into a later test's message loop, and a quit message
        /// left behind would end it.
        /// </summary>
        public void Dispose()
        {
            foreach (main menu in menus)
                if (Get<Timer>(menu, "countdown") != null)
                    Get<Timer>(menu, "countdown").Enabled = false;
            while (Ended()) { }
        }
    }
}
