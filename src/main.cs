/*
 * Finds bootable builds on the storage card, shows them on a full-screen touch form, and starts
 * the chosen one through a haret or zharet executable, or exits so the phone's own system keeps
 * running. The constructor locates the card, scans it into androidBuilds, loads saved settings
 * through ConfigRW, creates the controls and, when autoboot is on, starts a one-second countdown
 * timer. Button handlers change settings through updateSettings, which saves each value and copies
 * it into the matching field that later handlers and the timer read. Tapping a region of the
 * background image calls the same handlers as the matching button. Booting starts CLRCAD.exe when
 * present, then the haret executable, and closes the application.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;

namespace EBL
{
    /// <summary>
    /// Keeps the scan results, the loaded settings and the countdown state in fields shared by the
    /// constructor, the click handlers and the timer tick.
    /// </summary>
    public class main : Form
    {

        /// <summary>
        /// Keys are ints starting at 1 and values are folder names, or "Root" for the card's own
        /// root. For example, a root with haret.exe plus folders Android and ubuntu that each hold
        /// haret.exe gives {1:"Root", 2:"Android", 3:"ubuntu"}, with the folders in directory
        /// listing order.
        /// </summary>
        private Hashtable androidBuilds = new Hashtable();
        /// <summary>
        /// "1" turns autoboot on and "0" turns it off; it is compared as a string, in the form it
        /// was read from settings.
        /// </summary>
        private string AutoBoot = "0";
        /// <summary>
        /// "1" makes autoboot start the selected build and "0" makes it exit to the phone's own
        /// system.
        /// </summary>
        private string AutoBootOS = "0";
        /// <summary>
        /// Countdown length in seconds and the progress bar maximum. The timer bar can set 3, 6, 10
        /// or 15, and an autoboot_bar_N.jpg image is loaded for whatever value is stored.
        /// </summary>
        private int BootTimer = 10;
        /// <summary>
        /// Names of the files that cleanUp moves back from the renamed backup folder.
        /// </summary>
        private string[] files = { "haret.exe", "zharet.exe", "data.img", "CLRCAD.exe", "initrd.gz", "rootfs.img", "startup.txt", "system.ext2", "zImage" };
        internal const int ON = 1;
        internal const int OFF = 0;
        /// <summary>
        /// Text drawn over btnAndroid, which is the selected build's folder name with a leading
        /// backslash.
        /// </summary>
        private string curLabelMain = "";
        /// <summary>
        /// Text drawn over btnMore, which shows how many other builds a tap can cycle through.
        /// </summary>
        private string curLabelMore = "";
        internal const string SHORTCUT_NAME = "QuickLaunch";
        internal const string ERR_NO_BUILD = "No Android build(s) detected on your storage card.";
        /// <summary>
        /// When true, each step shows a message box, and errors that would otherwise be ignored are
        /// shown too.
        /// </summary>
        private bool debug = false;
        /// <summary>
        /// Folder name of the selected build relative to the card, or "Root" or "ubuntu". An empty
        /// value means no location is saved.
        /// </summary>
        private string execLocation = "";

        public main()
        {


            // Every scan and path below is built from storagePath, so the card has to be found
            // first.
            storagePath = GetStorageCardFolder();
            if (string.IsNullOrEmpty(storagePath))
            {
                MessageBox.Show("No Storage Card detected.","Error",MessageBoxButtons.OK,MessageBoxIcon.Exclamation,MessageBoxDefaultButton.Button1);
                // Application.Exit returns normally, so the return is what stops the constructor
                // from scanning a card that is missing.
                Application.Exit();
                return;
            }

            // Builds are scanned before ubuntu, so an ubuntu entry that is only added by
            // detectUbuntu gets the key after the last folder build.
            detectNewBuilds();
            detectUbuntu();
            // Settings are loaded before the controls exist, because the image choices below
            // depend on AutoBoot, AutoBootOS and BootTimer.
            updateInfo();
            InitializeComponent();


            // The bar runs from 1 to BootTimer, and countdown_Tick adds one to it each second.
            progress.Minimum = 1;
            progress.Maximum = BootTimer;
            // btnTimer gets MouseDown rather than Click because the tap's X position picks the
            // timer length.
            mainBox.MouseDown += new MouseEventHandler(mainBox_MouseDown);
            btnTimer.MouseDown += new MouseEventHandler(btnTimer_MouseDown);
            btnMore.Paint += new PaintEventHandler(paintHandlerMore);
            btnAndroid.Paint += new PaintEventHandler(paintHandlerAndroid);
            btnLabelBS.Paint += new PaintEventHandler(paintHandlerLabel);

            btnBaseROM.Image = ResourceImagehandler.getImage("boot_1.jpg");
            btnCancel.Image = ResourceImagehandler.getImage("cancel_boot_button.jpg");
            btnAndroid.Image = ResourceImagehandler.getImage("winrom_mainbuild_button.jpg");
            btnTimer.Image = ResourceImagehandler.getImage("autoboot_bar_disabled.jpg");
            btnMore.Image = ResourceImagehandler.getImage("extended_build_button.jpg");
            btnLabelBS.Image = ResourceImagehandler.getImage("extended_build_button.jpg");

            // The checkbox image reflects the saved BacklightScaling value.
            if (_backlightScaling == ON)
                btnBacklit.Image = ResourceImagehandler.getImage("checked.jpg");
            else
                btnBacklit.Image = ResourceImagehandler.getImage("unchecked.jpg");

            // With no builds, backlightScaling(ON) writes 1 to the three backlight registry values
            // before the application exits.
            if (androidBuilds.Count <= 0)
            {
                MessageBox.Show(ERR_NO_BUILD, "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                backlightScaling(ON);
                Application.Exit();
                return;
            }

            // If autoboot into a build is on but the saved location no longer resolves to an
            // executable, autoboot is turned off. AutoBoot then reads "0", so the countdown below
            // does not start.
            if (!isValidLocationReg() && AutoBootOS == "1" && AutoBoot == "1")
            {
                MessageBox.Show("Android executable(s) not set or location no longer valid. Please update your settings.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                updateSettings("AutoBoot", "0");
            }

            try
            {
                // With no saved location, key 1 becomes the selection. Key 1 always exists here
                // because the scans number entries from 1 and Count is above zero.
                if (string.IsNullOrEmpty(execLocation))
                {
                    curLabelMain = "\\" + androidBuilds[1];
                    execLocation = Convert.ToString(androidBuilds[1]);
                    if (debug)
                        MessageBox.Show("setting exec location");
                }
                else
                    curLabelMain = "\\" + execLocation;

                btnAndroid.Refresh();
                if (debug)
                    MessageBox.Show("done btn refresh");
            }
            catch (Exception ex)
            {
                if (debug)
                    MessageBox.Show(ex.Message);
            }

            if (debug)
                MessageBox.Show("passed checking of android builds");

            // curItem works out to 1, so the first tap on btnMore shows key 1. For example, with 3
            // builds the label reads "[2] more found. TAP".
            if (androidBuilds.Count > 1)
            {
                curItem = androidBuilds.Count - (androidBuilds.Count - 1);
                curLabelMore = "[" + (androidBuilds.Count - 1) + "] more found. TAP";
                btnMore.Refresh();
            }
            else
            {
                curLabelMore = "N/A";
                btnMore.Refresh();
                btnMore.Enabled = false;
                btnMore.Visible = false;
                // With a single build, that build replaces any saved location, so only that build
                // can be booted.
                execLocation = androidBuilds[1].ToString();
            }

            if (debug)
                MessageBox.Show("autoboot dynamics");
            //autoboot dynamics

            if (AutoBoot == "0")
            {
                // The check for "ubuntu" is case-sensitive, so a folder named "Ubuntu" gets the
                // Android background.
                if (execLocation.IndexOf("ubuntu") < 0)
                    mainBox.Image = ResourceImagehandler.getImage("base_bg.jpg");
                else
                    mainBox.Image = ResourceImagehandler.getImage("ubuntu_selected.jpg");

                btnAndroidAuto.Image = ResourceImagehandler.getImage("autoboot_bar_disabled.jpg");
                // The chained assignment gives both autoboot buttons autoboot_disabled.jpg, which
                // replaces the image set on the line above.
                btnWinAuto.Image = btnAndroidAuto.Image = ResourceImagehandler.getImage("autoboot_disabled.jpg");
            }
            else
            {
                if (AutoBootOS == "1")
                {
                    if (execLocation.IndexOf("ubuntu") < 0)
                        mainBox.Image = ResourceImagehandler.getImage("base_bg_selected_android.jpg");
                    else
                        mainBox.Image = ResourceImagehandler.getImage("ubuntu_selected.jpg");

                    btnAndroidAuto.Image = ResourceImagehandler.getImage("autoboot_enabled.jpg");
                    btnWinAuto.Image = ResourceImagehandler.getImage("autoboot_disabled.jpg");
                    if (androidBuilds.Count > 1)
                        btnMore.Image = ResourceImagehandler.getImage("extended_build_button.jpg");
                }
                else
                {
                    // When AutoBootOS is "0", autoboot leads to the phone's own system, so that
                    // side is shown as selected.
                    mainBox.Image = ResourceImagehandler.getImage("base_bg_selected_winmo_or_android_notfound.jpg");
                    btnAndroidAuto.Image = ResourceImagehandler.getImage("autoboot_disabled.jpg");
                    btnWinAuto.Image = ResourceImagehandler.getImage("autoboot_enabled.jpg");
                }


                if (debug)
                    MessageBox.Show("done autoboot dynamics");

                // countdownTimer was already set to BootTimer by updateInfo. With a 1000 ms
                // interval the countdown lasts about BootTimer seconds.
                progress.Maximum = BootTimer;
                btnCancel.Visible = true;
                progress.Visible = true;
                btnTimer.Image = ResourceImagehandler.getImage("autoboot_bar_" + BootTimer + ".jpg");
                countdown.Enabled = true;

            }


        }


        /// <summary>
        /// Stops the countdown and resets the bar without changing saved settings, so autoboot
        /// still counts down on the next launch.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            try
            {
                countdown.Enabled = false;
                countdownTimer = BootTimer;
                btnTimer.Enabled = true;
                progress.Visible = btnCancel.Visible = false;
                progress.Value = 1;
                countdownTimer = BootTimer;
                return;
            }
            catch (Exception)
            {
                // If resetting the controls fails, the backlight values are restored before the
                // application exits.
                backlightScaling(ON);
                Application.Exit();
                return;
            }
        }

        /// <summary>
        /// The label is worked out again on every repaint from whether the shortcut file exists, so
        /// btnLabelBS.Refresh after a toggle shows the new action.
        /// </summary>
        private void paintHandlerLabel(object sender, PaintEventArgs e)
        {
            string checkpath = ConfigRW.GetFolderPath(Environment.SpecialFolder.Programs) + "\\" + SHORTCUT_NAME + ".lnk";
            string label = (File.Exists(checkpath)) ? " Delete Quicklaunch" : " Create QuickLaunch";
            Brush drawbrush = new SolidBrush(Color.White);
            Font drawfont = new Font("Verdana", 8, FontStyle.Regular);
            // The 205x29 bounds fit inside the 206x30 button, starting one pixel in from its
            // corner.
            Rectangle drawbounds = new Rectangle(1, 1, 205, 29);
            e.Graphics.DrawString(label, drawfont, drawbrush, drawbounds);
            drawbrush.Dispose();
            drawfont.Dispose();
        }

        private void paintHandlerMore(object sender, PaintEventArgs e)
        {
            Brush drawbrush = new SolidBrush(Color.White);
            Font drawfont = new Font("Verdana", 8, FontStyle.Regular);
            Rectangle drawbounds = new Rectangle(1, 1, 205, 29);
            e.Graphics.DrawString(curLabelMore, drawfont, drawbrush, drawbounds);
            drawbrush.Dispose();
            drawfont.Dispose();
        }

        private void paintHandlerAndroid(object sender, PaintEventArgs e)
        {
            Brush drawbrush = new SolidBrush(Color.White);
            Font drawfont = new Font("Verdana", 8, FontStyle.Regular);
            // The text starts at (5,17) inside the 206x63 button, which leaves the top of the
            // button image clear.
            Rectangle drawbounds = new Rectangle(5, 17, 201, 58);
            e.Graphics.DrawString(curLabelMain, drawfont, drawbrush, drawbounds);
            drawbrush.Dispose();
            drawfont.Dispose();
        }

        /// <summary>
        /// The tap's X position picks one of four segments of the 446-pixel bar. For example, X=150
        /// selects 6 seconds, which is saved and shown as autoboot_bar_6.jpg. X values of 1 or
        /// less, or above 418, keep the default of 10.
        /// </summary>
        private void btnTimer_MouseDown(object sender, MouseEventArgs e)
        {
            int time = 10;
            if(e.X > 1 && e.X <= 105)
                time = 3;
            else if(e.X > 105 && e.X <= 208)
                time = 6;
            else if (e.X > 208 && e.X <= 313)
                time = 10;
            else if (e.X > 313 && e.X <= 418)
                time = 15;

            updateSettings("BootTimer", time.ToString());
            btnTimer.Image = ResourceImagehandler.getImage("autoboot_bar_" + time + ".jpg");
        }


        /// <summary>
        /// Exiting without starting anything is how the phone's own system is chosen.
        /// </summary>
        private void btnBaseROM_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }

        /// <summary>
        /// Turns autoboot into the selected build on or off. If it is currently on for some other
        /// target, the click switches it to the build.
        /// </summary>
        private void btnAndroidAuto_Click(object sender, EventArgs e)
        {
            if (AutoBoot == "1" && AutoBootOS == "1")
            {
                btnAndroidAuto.Image = ResourceImagehandler.getImage("autoboot_disabled.jpg");
                if (execLocation.IndexOf("ubuntu") >= 0)
                    mainBox.Image = ResourceImagehandler.getImage("ubuntu_selected.jpg");
                else
                    mainBox.Image = ResourceImagehandler.getImage("base_bg.jpg");

                updateSettings("AutoBoot", "0");
                btnTimer.Image = ResourceImagehandler.getImage("autoboot_bar_disabled.jpg");
                btnTimer.Enabled = false;
            }
            else
            {

                btnAndroidAuto.Image = ResourceImagehandler.getImage("autoboot_enabled.jpg");
                btnWinAuto.Image = ResourceImagehandler.getImage("autoboot_disabled.jpg");
                if (execLocation.IndexOf("ubuntu") >= 0)
                    mainBox.Image = ResourceImagehandler.getImage("ubuntu_selected.jpg");
                else
                    mainBox.Image = ResourceImagehandler.getImage("base_bg_selected_android.jpg");

                updateSettings("AutoBoot", "1");
                btnTimer.Enabled = true;
                btnTimer.Image = ResourceImagehandler.getImage("autoboot_bar_" + BootTimer + ".jpg");
            }

            //checkfolder
            string folder = ConfigRW.GetFolderPath(Environment.SpecialFolder.Startup);
            string appPath = ConfigRW.getAppPath();

            if (AutoBoot == "1")
            {
                // Any old link is deleted before a new one is created, so an existing EBL.lnk in
                // the Startup folder is replaced. The link makes the launcher run when the device
                // starts.
                ConfigRW.deleteShortcut(folder + "\\EBL.lnk");
                ConfigRW.CreateLink(appPath + "\\EBL.exe", folder + "\\EBL.lnk", "");
            }
            else
                ConfigRW.deleteShortcut(folder + "\\EBL.lnk");
            

            // AutoBootOS becomes "1" in both branches, so turning autoboot off still leaves the
            // build as the selected target.
            updateSettings("AutoBootOS", "1");
            updateSettings("BootTimer", BootTimer.ToString());
        }

        /// <summary>
        /// Works like btnAndroidAuto_Click, but for exiting to the phone's own system.
        /// </summary>
        private void btnWinAuto_Click(object sender, EventArgs e)
        {
            if (AutoBoot == "1" && AutoBootOS == "0")
            {
                btnWinAuto.Image = ResourceImagehandler.getImage("autoboot_disabled.jpg");
                btnAndroidAuto.Image = ResourceImagehandler.getImage("autoboot_disabled.jpg");
                mainBox.Image = ResourceImagehandler.getImage("base_bg.jpg");
                updateSettings("AutoBoot", "0");
                btnTimer.Image = ResourceImagehandler.getImage("autoboot_bar_disabled.jpg");
                btnTimer.Enabled = false;
            }
            else
            {
                btnWinAuto.Image = ResourceImagehandler.getImage("autoboot_enabled.jpg");
                btnAndroidAuto.Image = ResourceImagehandler.getImage("autoboot_disabled.jpg");
                mainBox.Image = ResourceImagehandler.getImage("base_bg_selected_winmo_or_android_notfound.jpg");
                updateSettings("AutoBoot", "1");
                btnTimer.Enabled = true;
                btnTimer.Image = ResourceImagehandler.getImage("autoboot_bar_" + BootTimer + ".jpg");
            }

            // AutoBootOS becomes "0" in both branches, so the phone's own system stays the
            // selected target.
            updateSettings("AutoBootOS", "0");
        }

        /// <summary>
        /// Shows the next build in key order and saves it as the selected location. For example,
        /// with 3 builds a tap shows key 1 and moves curItem to 2. After key 3 is shown, curItem is
        /// 4, which wraps back to 1 on the next tap. The button is only visible when there are two
        /// or more builds, and in that case the constructor set curItem to 1.
        /// </summary>
        private void btnMore_Click(object sender, EventArgs e)
        {
            if (curItem > androidBuilds.Count)
                curItem = 1;


            string buildName = androidBuilds[curItem].ToString();
            curLabelMain = "\\" + buildName;
            // Because updateSettings copies HaretLocation into execLocation, the next boot uses
            // this build.
            updateSettings("HaretLocation", androidBuilds[curItem].ToString());
            

            if (buildName.IndexOf("ubuntu") >= 0)
                mainBox.Image = ResourceImagehandler.getImage("ubuntu_selected.jpg");
            else
                mainBox.Image = ResourceImagehandler.getImage("base_bg_selected_android.jpg");

            btnAndroid.Refresh();
            curItem++;
        }

        private void btnAndroid_Click(object sender, EventArgs e)
        {
            // With autoboot into a build on, a tap starts the visible countdown instead of booting
            // at once, so the user can still cancel.
            updateSettings("HaretLocation", execLocation);
            // The timer bar is disabled while a countdown or boot is under way.
            btnTimer.Enabled = false;
            progress.Visible = btnCancel.Visible = true;
            progress.Minimum = 1;
            progress.Value = 1;
            progress.Maximum = BootTimer;
            // The countdown runs the length that is chosen now.
            countdownTimer = BootTimer;

            if (AutoBoot == "1" && AutoBootOS == "1")
                countdown.Enabled = true;
            else
                bootAndroid();

            // bootAndroid has already called Application.Exit, which returns, so this line still
            // runs. With one build it saves that build as the location.
            if (androidBuilds.Count <= 1)
                updateSettings("HaretLocation", androidBuilds[1].ToString());
        }

        /// <summary>
        /// While countdownTimer is above 1, each tick moves the bar on by one step. For example,
        /// with BootTimer 10 the counter goes from 10 down to 1 over nine ticks as the bar goes
        /// from 1 to 10. The tenth tick then boots or exits, depending on AutoBootOS.
        /// </summary>
        private void countdown_Tick(object sender, EventArgs e)
        {
            if (countdownTimer <= 1)
            {
                if (AutoBootOS == "0")
                {
                    countdown.Enabled = false;
                    Application.Exit();
                }
                else
                {
                    bootAndroid();
                    countdown.Enabled = false;
                    Application.Exit();
                }
            }
            else
            {
                progress.Value += 1;
                countdownTimer--;
            }
        }


        /// <summary>
        /// Only changes the saved BacklightScaling value and the checkbox image. The registry
        /// values are written by backlightScaling. The control is created hidden.
        /// </summary>
        private void btnBacklit_Click(object sender, EventArgs e)
        {
            if (_backlightScaling == ON)
            {
                btnBacklit.Image = ResourceImagehandler.getImage("unchecked.jpg");
                updateSettings("BacklightScaling", "0");
            }
            else
            {
                btnBacklit.Image = ResourceImagehandler.getImage("checked.jpg");
                updateSettings("BacklightScaling", "1");
            }
        }

        /// <summary>
        /// Two tap regions on the 480x800 background sit between y=275 and y=505. The left column
        /// (x 14 to 235) exits and the right column (x 244 to 460) acts like btnAndroid. For
        /// example, a tap at (100,400) exits.
        /// </summary>
        private void mainBox_MouseDown(object sender, MouseEventArgs e)
        {

            bool checkWinRom = (e.X >= 14 && e.X <= 235 && e.Y >= 275 && !(e.Y > 505));
            bool checkAndroid = (e.X >= 244 && e.X <= 460 && e.Y >= 275 && !(e.Y > 505));


            if (checkWinRom)
                btnBaseROM_Click(this, EventArgs.Empty);
            else if (checkAndroid)
                btnAndroid_Click(this, EventArgs.Empty);

        }

        /// <summary>
        /// Deletes the QuickLaunch shortcut in the Programs folder if it exists, and creates it
        /// otherwise. Only errors during creation are caught and reported.
        /// </summary>
        private void btnLabelBS_Click(object sender, EventArgs e)
        {
            string programsFolder = ConfigRW.GetFolderPath(Environment.SpecialFolder.Programs);
            if (File.Exists(programsFolder + "\\" + SHORTCUT_NAME + ".lnk"))
            {
                ConfigRW.deleteShortcut(ConfigRW.GetFolderPath(Environment.SpecialFolder.Programs) + "\\" + SHORTCUT_NAME + ".lnk");
                MessageBox.Show("Quicklaunch shortcut deleted.");
            }
            else
            {
                try
                {
                    string folder = ConfigRW.GetFolderPath(Environment.SpecialFolder.Programs);
                    string appPath = ConfigRW.getAppPath();
                    bool isCreated = ConfigRW.CreateLink(appPath + "\\EBL.exe", folder + "\\" + SHORTCUT_NAME + ".lnk", "quick");
                    if (isCreated)
                        MessageBox.Show("Quick launch shortcut created.");
                }
                catch (Exception)
                {
                    MessageBox.Show("Unable to create shortcut.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                }
            }
            // A repaint makes paintHandlerLabel check the file again and show the opposite action.
            btnLabelBS.Refresh();
        }

        #region internals

        /// <summary>
        /// Added to the end of a folder name when that folder is renamed. The scan and the path
        /// lookups remove or add it so the folder is known by its plain name.
        /// </summary>
        internal const string PREFIX = "TEMPRENAME";
        /// <summary>
        /// Folders whose names contain this text are skipped by the scan and removed by cleanUp.
        /// </summary>
        internal const string TEMP_FOLDER = "temp_loader_files";
        internal const string TEMP_FILE = "_donotdelete_.tmp";

        private int _backlightScaling = OFF;
        /// <summary>
        /// Key of the build that the next btnMore tap will show.
        /// </summary>
        private int curItem = 0;
        /// <summary>
        /// Seconds left on the countdown. It starts at BootTimer and counts down to 1.
        /// </summary>
        private int countdownTimer = 0;
        private string storagePath;

        /// <summary>
        /// Returns the first *.exe in the ubuntu folder whose name contains "haret"
        /// (case-sensitive), in listing order, or "" if there is none. An empty result leaves the
        /// path pointing at the folder, so the File.Exists checks on it fail.
        /// </summary>
        private string getUbuntuExec()
        {
            DirectoryInfo ubuntu_dir = new DirectoryInfo(storagePath + "\\ubuntu");
            FileInfo[] exe_files = ubuntu_dir.GetFiles("*.exe");
            foreach (FileInfo exe_file in exe_files)
            {
                if (exe_file.Name.IndexOf("haret") >= 0)
                    return exe_file.Name;
            }
            return "";
        }


        /// <summary>
        /// Writes the same number to all three backlight values, 1 for ON and 0 for OFF. Registry
        /// errors are ignored unless debug is set.
        /// </summary>
        private void backlightScaling(int type)
        {
            try
            {
                string path = "HKEY_CURRENT_USER\\ControlPanel\\Backlight";
                Microsoft.Win32.Registry.SetValue(path, "LightDetectOn", type);
                Microsoft.Win32.Registry.SetValue(path, "ACTimeout", type);
                Microsoft.Win32.Registry.SetValue(path, "BatteryTimeout", type);
            }
            catch (Exception e)
            {
                if (debug)
                    MessageBox.Show(e.Message);
            }
        }

        private string GetStorageCardFolder()
        {
            // Off the phone no folder carries the Temporary attribute: EBL_STORAGE_CARD names the card.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                return Environment.GetEnvironmentVariable("EBL_STORAGE_CARD") ?? string.Empty;
            string storagePath = string.Empty;
            // On the device, the card is a root folder with the Temporary attribute. If several
            // folders match, the last one listed is used, and if none match the result is empty.
            foreach (string dir in Directory.GetDirectories(@"\"))
            {
                var dirInfo = new DirectoryInfo(dir);
                if ((dirInfo.Attributes & FileAttributes.Temporary) == FileAttributes.Temporary)
                    storagePath = dir;
            }
            return storagePath;
        }

        /// <summary>
        /// Keys are consecutive integers from 1, which the cycling and Count-based code depend on.
        /// A folder holding any *aret.exe gets one entry.
        /// </summary>
        private void detectNewBuilds()
        {

            // The Root entry comes first so it always takes key 1, and folder builds then count up
            // from 2.
            DirectoryInfo rootInfo = new DirectoryInfo(storagePath);
            FileInfo[] rootFiles = rootInfo.GetFiles("*aret.exe");
            if (rootFiles.Length > 0)
                androidBuilds[1] = "Root";
            int count = (androidBuilds.Count > 0) ? 2 : 1;

            foreach (string s in Directory.GetDirectories(storagePath))
            {

                DirectoryInfo di = new DirectoryInfo(s);
                FileInfo[] files = di.GetFiles("*aret.exe");
                if (files.Length > 0)
                {
                    // Splitting on both separators takes the last path segment as the name. For
                    // example, "\Storage Card\AndroidTEMPRENAME" becomes "Android".
                    string[] userSplit = s.Split('\\', '/');
                    string buildName = userSplit[userSplit.Length - 1].Replace(PREFIX, "");
                    if (debug)
                        MessageBox.Show(buildName);
                    // The temp folder also holds haret files, so it is skipped and keys stay in
                    // sequence.
                    if (buildName.IndexOf(TEMP_FOLDER) < 0)
                    {
                        androidBuilds[count] = buildName;
                        count++;
                    }
                }
            }
        }

        private void detectUbuntu()
        {
            // An ubuntu folder counts if it holds any .exe, even without one matching *aret.exe.
            if (Directory.Exists(storagePath + "\\ubuntu"))
            {

                DirectoryInfo ubuntuInfo = new DirectoryInfo(storagePath + "\\ubuntu");
                FileInfo[] ubuntuFiles = ubuntuInfo.GetFiles("*.exe");
                // Count + 1 is the next free key only because the earlier keys run without gaps.
                // The folder scan has already listed an ubuntu folder that holds *aret.exe.
                if (ubuntuFiles.Length > 0 && !androidBuilds.ContainsValue("ubuntu"))
                    androidBuilds[(androidBuilds.Count + 1)] = "ubuntu";
            }
        }

        private bool isUsingAndroidFolder()
        {
            return execLocation.IndexOf("Android") >= 0;
        }

        private bool isUsingUbuntuFolder()
        {
            return execLocation.IndexOf("ubuntu") >= 0;
        }

        /// <summary>
        /// Works out the haret path the same way as isValidLocationReg, starts it, and always
        /// closes the application.
        /// </summary>
        private void bootAndroid()
        {
            // The timer is stopped first so another tick cannot call bootAndroid again.
            countdown.Enabled = false;
            try
            {
                string haret = "";
                string clrcad = "";

                if (isUsingUbuntuFolder())
                    haret = storagePath + "\\" + execLocation + "\\" + getUbuntuExec();
                else
                {
                    // The "Root" build boots from the card's root, as isValidLocationReg checks it.
                    string folder = (execLocation.ToLower() == "root") ? storagePath : storagePath + "\\" + execLocation;
                    // A folder renamed with the PREFIX suffix is listed under its plain name.
                    if (!Directory.Exists(folder))
                        folder += PREFIX;
                    // haret.exe is preferred, and zharet.exe is used only when haret.exe is
                    // missing.
                    haret = folder + "\\haret.exe";

                    if (!File.Exists(haret))
                        if (File.Exists(folder + "\\zharet.exe"))
                            haret = folder + "\\zharet.exe";

                    clrcad = folder + "\\CLRCAD.exe";
                }



                if (debug)
                    MessageBox.Show(haret);

                // If no haret executable exists, nothing is started, but the application still
                // exits.
                if (File.Exists(haret))
                {
                    // CLRCAD.exe is started first, and the code does not wait for it before
                    // starting haret.
                    if (File.Exists(clrcad))
                    {
                        Process p1 = new Process();
                        p1.StartInfo.FileName = clrcad;
                        p1.Start();
                    }

                    Process p = new Process();
                    p.StartInfo.FileName = haret;
                    p.Start();
                }

                Application.Exit();
            }
            catch (Exception)
            {
                // Any exception from the path checks or from starting a process ends here, and the
                // failing location is shown.
                MessageBox.Show("CLRCAD or HaRET can't be found on your Storage Card.\n" + execLocation, "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);

                Application.Exit();
            }
        }

        /// <summary>
        /// Defaults are autoboot off, target 0, 10 seconds, backlight 1 and an empty location. They
        /// are written through writeValue, not writeValueXML.
        /// </summary>
        private void writeDefaultRegValues()
        {
            ConfigRW.writeValue("AutoBoot", "0");
            ConfigRW.writeValue("AutoBootOS", "0");
            ConfigRW.writeValue("BootTimer", "10");

            ConfigRW.writeValue("BacklightScaling", "1");
            ConfigRW.writeValue("BootTimer", "10");
            ConfigRW.writeValue("HaretLocation", "");
        }

        /// <summary>
        /// Loads the fields from the saved settings and starts countdownTimer at BootTimer.
        /// Convert.ToInt32 gives 0 for null and throws on text that is not a number. A stored
        /// "none" means no location.
        /// </summary>
        private void updateInfo()
        {
            AutoBoot = ConfigRW.readValueXML("AutoBoot");
            AutoBootOS = ConfigRW.readValueXML("AutoBootOS");
            countdownTimer = BootTimer = Convert.ToInt32(ConfigRW.readValueXML("BootTimer"));
            _backlightScaling = Convert.ToInt32(ConfigRW.readValueXML("BacklightScaling"));

            string holdVal = ConfigRW.readValueXML("HaretLocation");
            execLocation = (holdVal == "none") ? "" : holdVal;
        }

        /// <summary>
        /// The value is saved first, then copied into its field so later checks read the new value.
        /// Keys not listed in the switch are only saved. A numeric key with text that is not a
        /// number throws after the value has already been saved.
        /// </summary>
        private void updateSettings(string key, string value)
        {
            ConfigRW.writeValueXML(key, value);
            switch (key)
            {
                case "AutoBoot":
                    AutoBoot = value;
                    break;
                case "AutoBootOS":
                    AutoBootOS = value;
                    break;
                case "BootTimer":
                    BootTimer = Convert.ToInt32(value);
                    break;
                case "HaretLocation":
                    execLocation = value;
                    break;
                case "BacklightScaling":
                    _backlightScaling = Convert.ToInt32(value);
                    break;
            }

            if (debug)
                MessageBox.Show(key + " - " + value);
        }

        /// <summary>
        /// Resolves the saved location the way bootAndroid does, and returns true if haret.exe or
        /// zharet.exe exists there. With an empty location the folder is the card itself, so the
        /// card's root is checked.
        /// </summary>
        private bool isValidLocationReg()
        {
            string haretPath = "";
            string zharetPath = "";

            if (execLocation.ToLower() == "root")
            {
                if (File.Exists(storagePath + "\\haret.exe"))
                    haretPath = storagePath + "\\haret.exe";
                else if (File.Exists(storagePath + "\\zharet.exe"))
                    haretPath = storagePath + "\\zharet.exe";
            }
            else
            {
                // The ubuntu location has no zharet fallback, so only the name from getUbuntuExec
                // is checked.
                if (isUsingUbuntuFolder())
                    haretPath = storagePath + "\\" + execLocation + "\\" + getUbuntuExec();
                else
                {
                    string folder = storagePath + "\\" + execLocation;
                    if (!Directory.Exists(folder))
                        folder += PREFIX;
                    haretPath = folder + "\\haret.exe";
                    zharetPath = folder + "\\zharet.exe";
                }
            }

            return (File.Exists(haretPath) || File.Exists(zharetPath));
        }

        /// <summary>
        /// Puts the files from the renamed Android backup folder back, then removes the temp file
        /// and temp folder. One try block covers every step, so the first exception skips all the
        /// steps after it.
        /// </summary>
        private void cleanUp()
        {
            //clean up exe conflict
            try
            {
                if (Directory.Exists(storagePath + "\\android" + PREFIX))
                {
                    if (!Directory.Exists(storagePath + "\\android"))
                    {
                        // If no Android folder exists, renaming the backup restores it in one
                        // step.
                        Directory.Move(storagePath + "\\android" + PREFIX, storagePath + "\\Android");

                    }
                    else
                    {
                        for (int x = 0; x < files.Length; x++)
                        {
                            string backupPath = storagePath + "\\Android" + PREFIX;
                            string oriPath = storagePath + "\\Android";


                            if (files[x].IndexOf("zImage") >= 0)
                            {
                                if (File.Exists(backupPath + "\\" + files[x]))
                                {
                                    // zImage is copied and then deleted, while the other files are
                                    // moved. Both File.Copy and File.Move throw if the file
                                    // already exists in the Android folder.
                                    File.Copy(backupPath + "\\" + files[x], oriPath + "\\" + files[x]);
                                    File.Delete(backupPath + "\\" + files[x]);
                                }
                            }
                            else
                            {
                                if (File.Exists(backupPath + "\\" + files[x]))
                                    File.Move(backupPath + "\\" + files[x], oriPath + "\\" + files[x]);
                            }
                        }

                        // The backup folder and anything left in it are deleted once the listed
                        // files have been moved out.
                        if (Directory.Exists(storagePath + "\\Android" + PREFIX))
                            Directory.Delete(storagePath + "\\Android" + PREFIX, true);

                    }
                }

                if (File.Exists(storagePath + "\\" + TEMP_FILE))
                    File.Delete(storagePath + "\\" + TEMP_FILE);

                if (Directory.Exists(storagePath + "\\" + TEMP_FOLDER))
                {
                    DirectoryInfo di = new DirectoryInfo(storagePath + "\\" + TEMP_FOLDER);
                    // This local array hides the files field inside this block.
                    FileInfo[] files = di.GetFiles("*.*");
                    foreach (FileInfo fi in files)
                        File.Delete(storagePath + "\\" + TEMP_FOLDER + "\\" + fi.Name);
                    Directory.Delete(storagePath + "\\" + TEMP_FOLDER);
                }
            }
            catch (Exception)
            {
                //ignore any access denied errors.
            }
        }

        /// <summary>
        /// Clears the attributes so read-only entries can be deleted. Children are deleted first,
        /// because deleting a directory without the recursive option throws when it is not empty.
        /// </summary>
        private static void DeleteFileSystemInfo(FileSystemInfo fsi)
        {
            fsi.Attributes = FileAttributes.Normal;

            DirectoryInfo di = fsi as DirectoryInfo;

            if (di != null)
            {
                foreach (FileSystemInfo dirInfo in di.GetFileSystemInfos())
                    DeleteFileSystemInfo(dirInfo);
            }

            fsi.Delete();
        }

        #endregion

        #region designer

        private IContainer components = null;
        private MainMenu mainMenu1;
        private PictureBox mainBox;
        private PictureBox btnBaseROM;
        private PictureBox btnWinAuto;
        private PictureBox btnTimer;
        private PictureBox btnAndroid;
        private PictureBox btnCancel;
        private PictureBox btnAndroidAuto;
        private PictureBox btnMore;
        private ProgressBar progress;
        /// <summary>
        /// Ticks every 1000 ms once enabled, and each tick runs countdown_Tick.
        /// </summary>
        private Timer countdown;
        private PictureBox btnBacklit;
        private PictureBox btnLabelBS;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out a 480x800 form at 192 DPI. mainBox is added last, so it sits behind the buttons
        /// it shares the screen with. btnTimer has no Click handler, because its MouseDown handler
        /// is attached in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu1 = new MainMenu();
            this.mainBox = new PictureBox();
            this.btnBaseROM = new PictureBox();
            this.btnWinAuto = new PictureBox();
            this.btnTimer = new PictureBox();
            this.btnAndroid = new PictureBox();
            this.btnCancel = new PictureBox();
            this.btnAndroidAuto = new PictureBox();
            this.btnMore = new PictureBox();
            this.progress = new ProgressBar();
            this.countdown = new Timer();
            this.btnBacklit = new PictureBox();
            this.btnLabelBS = new PictureBox();
            this.SuspendLayout();
            // 
            // mainBox
            // 
            this.mainBox.Dock = DockStyle.Fill;
            this.mainBox.Location = new Point(0, 0);
            this.mainBox.Name = "mainBox";
            this.mainBox.Size = new Size(480, 800);
            // 
            // btnBaseROM
            // 
            this.btnBaseROM.Location = new Point(17, 537);
            this.btnBaseROM.Name = "btnBaseROM";
            this.btnBaseROM.Size = new Size(206, 63);
            this.btnBaseROM.Click += new EventHandler(this.btnBaseROM_Click);
            // 
            // btnWinAuto
            // 
            this.btnWinAuto.Location = new Point(17, 667);
            this.btnWinAuto.Name = "btnWinAuto";
            this.btnWinAuto.Size = new Size(206, 30);
            this.btnWinAuto.Click += new EventHandler(this.btnWinAuto_Click);
            // 
            // btnTimer
            // 
            this.btnTimer.Location = new Point(17, 749);
            this.btnTimer.Name = "btnTimer";
            this.btnTimer.Size = new Size(446, 31);
            // 
            // btnAndroid
            // 
            this.btnAndroid.Location = new Point(254, 537);
            this.btnAndroid.Name = "btnAndroid";
            this.btnAndroid.Size = new Size(206, 63);
            this.btnAndroid.Click += new EventHandler(this.btnAndroid_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new Point(406, 135);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(41, 34);
            this.btnCancel.Visible = false;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // btnAndroidAuto
            // 
            this.btnAndroidAuto.Location = new Point(254, 667);
            this.btnAndroidAuto.Name = "btnAndroidAuto";
            this.btnAndroidAuto.Size = new Size(206, 30);
            this.btnAndroidAuto.Click += new EventHandler(this.btnAndroidAuto_Click);
            // 
            // btnMore
            // 
            this.btnMore.Location = new Point(254, 614);
            this.btnMore.Name = "btnMore";
            this.btnMore.Size = new Size(206, 30);
            this.btnMore.Click += new EventHandler(this.btnMore_Click);
            // 
            // progress
            // 
            this.progress.Location = new Point(29, 135);
            this.progress.Name = "progress";
            this.progress.Size = new Size(371, 34);
            this.progress.Visible = false;
            // 
            // countdown
            // 
            this.countdown.Interval = 1000;
            this.countdown.Tick += new EventHandler(this.countdown_Tick);
            // 
            // btnBacklit
            // 
            this.btnBacklit.Location = new Point(17, 703);
            this.btnBacklit.Name = "btnBacklit";
            this.btnBacklit.Size = new Size(33, 33);
            this.btnBacklit.Visible = false;
            this.btnBacklit.Click += new EventHandler(this.btnBacklit_Click);
            // 
            // btnLabelBS
            // 
            this.btnLabelBS.Location = new Point(17, 614);
            this.btnLabelBS.Name = "btnLabelBS";
            this.btnLabelBS.Size = new Size(206, 30);
            this.btnLabelBS.Click += new EventHandler(this.btnLabelBS_Click);
            // 
            // main
            // 
            this.AutoScaleDimensions = new SizeF(192F, 192F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new Size(480, 800);
            this.ControlBox = false;
            this.Controls.Add(this.btnLabelBS);
            this.Controls.Add(this.btnBacklit);
            this.Controls.Add(this.progress);
            this.Controls.Add(this.btnMore);
            this.Controls.Add(this.btnAndroidAuto);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnAndroid);
            this.Controls.Add(this.btnTimer);
            this.Controls.Add(this.btnWinAuto);
            this.Controls.Add(this.btnBaseROM);
            this.Controls.Add(this.mainBox);
            this.FormBorderStyle = FormBorderStyle.None;
            this.KeyPreview = true;
            this.Location = new Point(0, 0);
            this.MinimizeBox = false;
            this.Name = "main";
            this.Text = "main";
            this.WindowState = FormWindowState.Maximized;
            this.ResumeLayout(false);
        }

        #endregion
    }
}
