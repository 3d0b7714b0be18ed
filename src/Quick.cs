/*
 * Lists the boot builds found on the device's storage card and launches the chosen one. The
 * constructor either boots a given path at once, or finds the card, fills androidBuilds through
 * detectNewBuilds and, when more than one build is found, adds a column of buttons plus Cancel. A
 * click stores the button's text in execLocation and calls bootAndroid. bootAndroid turns
 * storagePath and execLocation into an executable path, starts CLRCAD.exe first when present, then
 * the HaRET executable, and exits the application. storagePath, execLocation and androidBuilds are
 * the state these steps share, so the card must be found and the builds detected before any button
 * exists.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.IO;
using System.Diagnostics;

namespace EBL
{
    public class Quick : NonFullscreenForm
    {
        /// <summary>
        /// Folder names have this marker removed when listed, and bootAndroid appends it back when
        /// the plain-named folder does not exist, so a renamed folder still boots under its plain
        /// name.
        /// </summary>
        internal const string PREFIX = "TEMPRENAME";
        /// <summary>
        /// Any folder whose listed name contains this text is left out of the build list.
        /// </summary>
        internal const string TEMP_FOLDER = "temp_loader_files";
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MainMenu mnuMain;
        private string storagePath;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.mnuMain = new System.Windows.Forms.MainMenu();
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(192F, 192F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.CenterFormOnScreen = true;
            this.ClientSize = new System.Drawing.Size(331, 359);
            this.ControlBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Location = new System.Drawing.Point(0, 0);
            this.MinimizeBox = false;
            this.Name = "Quick";
            this.Text = "Select your Build(s)";
            this.TopMost = true;
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Maps integer keys, counted up from 1 without gaps, to build names; key 1 is "Root" when
        /// the card root holds a matching executable.
        /// </summary>
        Hashtable androidBuilds = new Hashtable();
        string execLocation = "";
        public Quick(String path)
        {
            // A non-empty path skips the layout and card lookup and boots that build right away.
            if (!String.IsNullOrEmpty(path))
            {
                this.execLocation = path;
                bootAndroid();
                return;
            }
            else
            {
                InitializeComponent();
                storagePath = GetStorageCardFolder();
                if (string.IsNullOrEmpty(storagePath))
                {
                    MessageBox.Show("No Storage Card detected.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                    Application.Exit();
                    return;
                }
                detectNewBuilds();
                // With zero or one build no list is shown, and the entry at key 1, if any, is
                // booted directly.
                if (androidBuilds.Count > 1)
                {
                    int startX = 60;
                    int startY = 21;
                    int btnWidth = 200;
                    int btnHeight = 50;
                    Size btnSize = new Size(btnWidth, btnHeight);
                    // Reads keys 1 through Count, which matches only because detectNewBuilds
                    // numbers its entries without gaps.
                    for (int i = 1; i <= androidBuilds.Count; i++)
                    {
                        string btnTxt = androidBuilds[i].ToString();
                        Button tempBtn = new Button();
                        tempBtn.Text = btnTxt;
                        tempBtn.Size = btnSize;
                        tempBtn.Location = new Point(startX, startY);
                        tempBtn.Click += new EventHandler(btnHandler_Click);
                        tempBtn.Name = "btn_" + btnTxt;
                        this.Controls.Add(tempBtn);
                        // Each button sits 20 pixels below the previous one, so rows are 70 pixels
                        // apart starting at y = 21.
                        startY = startY + btnHeight + 20;
                    }
                    Button btnCancel = new Button();
                    btnCancel.Text = "Cancel";
                    btnCancel.Size = btnSize;
                    btnCancel.Location = new Point(startX, startY);
                    btnCancel.Click += new EventHandler(btnHandler_Click);
                    this.Controls.Add(btnCancel);
                    // Height covers every build row and the Cancel row with a margin; for three
                    // builds, 3*50 + 3*20 = 210, then 210 + 50 + 40 = 300.
                    this.Height = (androidBuilds.Count * btnHeight) + (androidBuilds.Count * 20);
                    this.Height = this.Height + btnCancel.Height + 40;

                }
                else
                {
                    // boot the android build 
                    this.execLocation = Convert.ToString(androidBuilds[1]);
                    bootAndroid();
                    Application.Exit();
                }
            }
        }

        /// <summary>
        /// Get the button pressed, to get the build path 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnHandler_Click(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            if (btn.Text != "Cancel")
            {
                // The button text is the build name, which bootAndroid also treats as the folder
                // name under the card.
                execLocation = btn.Text;
                bootAndroid();
            }
            Application.Exit();
        }

        #region build detector methods

        /// <summary>
        /// Gets the SD Card path of the device
        /// </summary>
        /// <returns> string value of the storage card of the device  </returns>
        private string GetStorageCardFolder()
        {
            // Off the phone no folder carries the Temporary attribute: EBL_STORAGE_CARD names the card.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                return Environment.GetEnvironmentVariable("EBL_STORAGE_CARD") ?? string.Empty;
            string sdCardFolder = string.Empty;

            // This specifies that the directory paths
            // contained in the returned array are relative
            // to the root folder (\)
            string[] dirs = Directory.GetDirectories(@"\");
            DirectoryInfo di;

            // Each directory's attributes is checked.  Any directory with the
            // temporary attribute is an SD card.
            foreach (string dir in dirs)
            {
                di = new DirectoryInfo(dir);
                // When more than one directory carries the attribute, the last one enumerated
                // wins.
                if ((di.Attributes & FileAttributes.Temporary) == FileAttributes.Temporary)
                {
                    sdCardFolder = dir;
                }
            }
            return sdCardFolder;
        }
        private void detectNewBuilds()
        {

            DirectoryInfo storage = new DirectoryInfo(this.storagePath);
            // The pattern matches both haret.exe and zharet.exe.
            FileInfo[] files = storage.GetFiles("*aret.exe");
            if (files.Length > 0)
            {
                this.androidBuilds[1] = "Root";
            }
            // Numbering starts after the Root entry when it exists, keeping the keys contiguous.
            int index = this.androidBuilds.Count > 0 ? 2 : 1;
            string[] folders = Directory.GetDirectories(this.storagePath);
            foreach (string folder in folders)
            {
                DirectoryInfo tempInfo = new DirectoryInfo(folder);
                FileInfo[] tempFile = tempInfo.GetFiles("*aret.exe");
                // A folder holding haret.exe, zharet.exe or both is one entry.
                if (tempFile.Length > 0)
                {
                    // Splits on both separators to take the last path segment; for example,
                    // \Storage Card\froyoTEMPRENAME becomes froyo.
                    string[] tFolder = folder.Split('\\', '/');
                    string finalName = tFolder[tFolder.Length - 1].Replace(PREFIX, "");
                    if (finalName.IndexOf(TEMP_FOLDER) < 0)
                    {
                        androidBuilds[index] = finalName;
                        index++;
                    }
                }
            }
        }

        #endregion

        #region Boot Android Methods
        /// <summary>
        /// Boot the android build path.
        /// </summary>
        private void bootAndroid()
        {
            try
            {
                string execPath = "";
                string clrPath = "";
                // An execLocation containing "ubuntu" takes its executable name from the card's
                // ubuntu folder and leaves clrPath empty, so CLRCAD is not started for it.
                if (isUsingUbuntuFolder())
                {
                    execPath = storagePath + @"\" + execLocation + @"\" + getUbuntuExec();
                }
                else
                {
                    // The "Root" build boots from the card's root.
                    string folder = (execLocation.ToLower() == "root") ? storagePath : storagePath + @"\" + execLocation;
                    // A folder renamed with the PREFIX suffix is listed under its plain name.
                    if (!Directory.Exists(folder))
                        folder += PREFIX;
                    // haret.exe is preferred; zharet.exe is used only when haret.exe is missing
                    // and zharet.exe exists.
                    execPath = folder + @"\haret.exe";
                    if (!File.Exists(execPath))
                    {
                        if (File.Exists(folder + @"\zharet.exe"))
                        {
                            execPath = folder + @"\zharet.exe";
                        }
                    }
                    clrPath = folder + @"\CLRCAD.exe";
                }
                // When no executable exists, nothing is launched and the application exits without
                // a message.
                if (File.Exists(execPath))
                {
                    // CLRCAD is started before HaRET, and only when it exists in the same folder.
                    if (File.Exists(clrPath))
                    {
                        Process clrcad = new Process();
                        clrcad.StartInfo.FileName = clrPath;
                        clrcad.Start();
                    }
                    Process exec = new Process();
                    exec.StartInfo.FileName = execPath;
                    exec.Start();

                }
                Application.Exit();
            }
            catch (Exception)
            {
                // Any exception while resolving or starting, such as a missing ubuntu folder in
                // getUbuntuExec, is reported with the build name and ends the application.
                MessageBox.Show("CLRCAD or HaRET can't be found on your Storage Card.\n"+execLocation, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                Application.Exit();
            }
        }
        #endregion

        #region Ubuntu support
        private bool isUsingUbuntuFolder()
        {
            return this.execLocation.IndexOf("ubuntu") >= 0;
        }
        private String getUbuntuExec()
        {
            // Reads the card's ubuntu folder whatever execLocation names, and returns the first
            // .exe enumerated whose name contains "haret". If none is found it returns an empty
            // string, which leaves execPath ending in a separator, so nothing is launched.
            DirectoryInfo tempInfo = new DirectoryInfo(this.storagePath + @"\ubuntu");
            FileInfo[] tempFiles = tempInfo.GetFiles("*.exe");
            foreach (FileInfo tempFile in tempFiles)
            {
                if (tempFile.Name.IndexOf("haret") >= 0)
                {
                    return tempFile.Name;
                }
            }
            return "";
        }
        #endregion
        private void button3_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }
    }
}
