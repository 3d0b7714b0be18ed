/*
 * Drives each job of the main menu and the build list from its start, through the Phone base
 * class. Each test makes a fresh card with NewCard and writes config.xml with Settings. It then
 * clicks, taps or ticks the form and checks config.xml, the launch log, the shortcut files and
 * whether a quit was posted. Pictures are compared by their top-left pixel. The QuickLaunch label
 * is compared by the PNG bytes its paint handler draws, against a reference drawn with the same
 * font and rectangle.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace EBL.Tests
{
    /// <summary>
    /// One test for each job of the main menu and the build list, run from its start.
    /// </summary>
    public class JobTests : Phone
    {
        [Fact]
        public void OpenTheMenu()
        {
            // Four folders hold a bootloader (root, Android, Froyo, ubuntu). With Froyo selected,
            // the second label counts the other three.
            NewCard("haret.exe", "Android/haret.exe", "Froyo/zharet.exe", "ubuntu/haret-ubuntu.exe");
            Settings("0", "0", 10, "Froyo");
            main menu = Menu();
            Assert.Equal("\\Froyo", Get<string>(menu, "curLabelMain"));
            Assert.Equal("[3] more found. TAP", Get<string>(menu, "curLabelMore"));
        }

        [Fact]
        public void BootTheSelectedBuild()
        {
            // With HaretLocation "none", the click boots the first build, Root, and saves it. Both
            // root files start, and the log's process ids put CLRCAD.exe first.
            NewCard("haret.exe", "CLRCAD.exe", "Android/haret.exe");
            Settings("0", "0", 10, "none");
            Click(Menu(), "btnAndroid");
            Assert.Equal(new[] { "CLRCAD.exe", "haret.exe" }, Launched(2));
            Assert.Equal("Root", Setting("HaretLocation"));
            Assert.True(Ended());
        }

        [Fact]
        public void StayInThePhonesOwnSystem()
        {
            NewCard("Android/haret.exe");
            Settings("0", "0", 10, "none");
            // The phone's own system button ends the program and starts nothing; Launched(0) only
            // waits 300 ms for a log that should not appear.
            Click(Menu(), "btnBaseROM");
            Assert.True(Ended());
            Assert.Empty(Launched(0));
        }

        [Fact]
        public void StepThroughTheBuilds()
        {
            NewCard("haret.exe", "ubuntu/haret-ubuntu.exe");
            Settings("0", "0", 10, "none");
            main menu = Menu();
            // From "none" the first click lands on Root, and the third wraps back to Root after
            // the last build; each step is saved at once.
            foreach (string build in new[] { "Root", "ubuntu", "Root" })
            {
                Click(menu, "btnMore");
                Assert.Equal("\\" + build, Get<string>(menu, "curLabelMain"));
                Assert.Equal(build, Setting("HaretLocation"));
                // Only the top-left pixel is compared, which is enough to tell the ubuntu picture
                // from the default one.
                Assert.Equal(Picture(build == "ubuntu" ? "ubuntu_selected.jpg" : "base_bg_selected_android.jpg"), Picture(Get<PictureBox>(menu, "mainBox").Image));
            }
        }

        [Fact]
        public void AutobootIntoTheBuild()
        {
            NewCard("Android/haret.exe");
            Settings("0", "0", 6, "none");
            main menu = Menu();
            string link = Path.Combine(Device, "Windows/StartUp/EBL.lnk");
            string exe = Bin + "\\EBL.exe";
            Click(menu, "btnAndroidAuto");
            // The click turns on autoboot into the build and keeps the stored length of 6.
            Assert.Equal(new[] { "1", "1", "6" }, new[] { Setting("AutoBoot"), Setting("AutoBootOS"), Setting("BootTimer") });
            // The shortcut line is a count, '#', then the target. The count is the target's length
            // plus one plus the argument's length; with no argument it is exe.Length + 1.
            Assert.Equal((exe.Length + 1) + "#" + exe, File.ReadAllText(link).Trim());
            // A second click turns AutoBoot off but leaves AutoBootOS at 1, and removes the
            // startup shortcut.
            Click(menu, "btnAndroidAuto");
            Assert.Equal(new[] { "0", "1" }, new[] { Setting("AutoBoot"), Setting("AutoBootOS") });
            Assert.False(File.Exists(link));
        }

        [Fact]
        public void AutobootIntoThePhonesOwnSystem()
        {
            NewCard("Android/haret.exe");
            Settings("0", "1", 10, "none");
            main menu = Menu();
            // Starting from AutoBootOS 1, the click sets it to 0; the second click clears only
            // AutoBoot.
            Click(menu, "btnWinAuto");
            Assert.Equal(new[] { "1", "0" }, new[] { Setting("AutoBoot"), Setting("AutoBootOS") });
            Click(menu, "btnWinAuto");
            Assert.Equal(new[] { "0", "0" }, new[] { Setting("AutoBoot"), Setting("AutoBootOS") });
        }

        [Fact]
        public void CountdownBootsTheBuild()
        {
            NewCard("Android/haret.exe");
            Settings("1", "1", 3, "Android");
            main menu = Menu();
            // AutoBoot 1 starts the countdown in the constructor. Tick raises one tick directly,
            // so no real time passes.
            Assert.True(Get<Timer>(menu, "countdown").Enabled);
            Tick(menu);
            Tick(menu);
            // After two of the three ticks the bar reads 3 and nothing has started; the third tick
            // boots and ends the program.
            Assert.Equal(3, Get<ProgressBar>(menu, "progress").Value);
            Assert.Empty(Launched(0));
            Tick(menu);
            Assert.Equal(new[] { "Android/haret.exe" }, Launched(1));
            Assert.True(Ended());
        }

        [Fact]
        public void CancelTheCountdown()
        {
            NewCard("Android/haret.exe");
            Settings("1", "1", 6, "Android");
            main menu = Menu();
            Tick(menu);
            Click(menu, "btnCancel");
            Assert.False(Get<Timer>(menu, "countdown").Enabled);
            Assert.Equal(1, Get<ProgressBar>(menu, "progress").Value);
            // Cancelling stops the timer and freezes the bar, while countdownTimer still holds the
            // full length of 6.
            Assert.Equal(6, Get<int>(menu, "countdownTimer"));
        }

        [Theory]
        [InlineData(50, "3")]
        [InlineData(150, "6")]
        [InlineData(250, "10")]
        [InlineData(350, "15")]
        [InlineData(440, "10")]
        public void ChooseTheCountdownsLength(int x, string seconds)
        {
            NewCard("Android/haret.exe");
            Settings("0", "0", 6, "none");
            // Only x differs between the cases, so the length is picked by where along the button
            // the tap falls.
            Tap(Menu(), "btnTimer", x, 15);
            Assert.Equal(seconds, Setting("BootTimer"));
        }

        [Fact]
        public void QuickLaunchShortcut()
        {
            NewCard("Android/haret.exe");
            Settings("0", "0", 10, "none");
            main menu = Menu();
            string link = Path.Combine(Device, "Windows/Start Menu/Programs/QuickLaunch.lnk");
            string exe = Bin + "\\EBL.exe";
            // The click shows a modal box, so it runs inside Answer, which closes the box and
            // returns its text.
            Assert.Equal("Quick launch shortcut created.", Answer(() => Click(menu, "btnLabelBS")));
            // With the argument quick, the count is exe.Length + 1 + 5.
            Assert.Equal((exe.Length + 6) + "#" + exe + " quick", File.ReadAllText(link).Trim());
            // The label text is painted rather than held in a property, so the drawn pixels are
            // compared.
            Assert.Equal(Label(" Delete Quicklaunch"), Label(menu));
            Assert.Equal("Quicklaunch shortcut deleted.", Answer(() => Click(menu, "btnLabelBS")));
            Assert.False(File.Exists(link));
            Assert.Equal(Label(" Create QuickLaunch"), Label(menu));
        }

        [Fact]
        public void BuildList()
        {
            NewCard("haret.exe", "Android/haret.exe", "Android/CLRCAD.exe");
            Quick list = new Quick("");
            // One button per build in key order, then Cancel last.
            Assert.Equal(new[] { "Root", "Android", "Cancel" }, list.Controls.Cast<Control>().Select(button => button.Text));
            // Clicking the Android button starts both of that folder's files.
            Click(list.Controls[1]);
            Assert.Equal(new[] { "Android/CLRCAD.exe", "Android/haret.exe" }, Launched(2));
            Assert.True(Ended());
        }

        [Fact]
        public void DirectBoot()
        {
            NewCard("Android/haret.exe", "Android/CLRCAD.exe");
            // Main, given "x" and a folder path, boots that folder's files and quits by itself
            // before the 5-second watchdog fires.
            Assert.True(Start("x", Card.TrimStart('/') + "/Android"));
            Assert.Equal(new[] { "Android/CLRCAD.exe", "Android/haret.exe" }, Launched(2));
        }

        static Color Picture(string name)
        {
            // Takes the top-left pixel of the image that ResourceImagehandler returns for the
            // name.
            return Picture(ResourceImagehandler.getImage(name));
        }

        static Color Picture(Image image)
        {
            return ((Bitmap)image).GetPixel(0, 0);
        }

        /// <summary>
        /// The QuickLaunch label as its paint handler draws it.
        /// </summary>
        static byte[] Label(main menu)
        {
            // The handler is invoked with a null sender and an empty clip rectangle, drawing onto
            // the 206 by 30 bitmap.
            return Drawn(graphics => Call<object>(menu, "paintHandlerLabel", BindingFlags.Instance, null, new PaintEventArgs(graphics, Rectangle.Empty)));
        }

        static byte[] Label(string text)
        {
            // The reference draws the same text in Verdana 8, white, in the box at 1,1 sized 205
            // by 29.
            return Drawn(graphics => graphics.DrawString(text, new Font("Verdana", 8, FontStyle.Regular), Brushes.White, new Rectangle(1, 1, 205, 29)));
        }

        static byte[] Drawn(System.Action<Graphics> draw)
        {
            // Both sides draw on a new 206 by 30 bitmap, so equal PNG bytes mean equal pixels.
            using (Bitmap bitmap = new Bitmap(206, 30))
            using (MemoryStream png = new MemoryStream())
            {
                // The Graphics is disposed before Save, so its drawing is in the bitmap.
                using (Graphics graphics = Graphics.FromImage(bitmap))
                    draw(graphics);
                bitmap.Save(png, ImageFormat.Png);
                return png.ToArray();
            }
        }
    }
}
