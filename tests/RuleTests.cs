/*
 * Checks the rules the menu jobs depend on: which folders count as builds and how they are keyed,
 * and which bootloader file each build starts. It also covers the messages for a missing card or
 * build, tap areas of the picture, countdown branches, and the build list's cancel and
 * single-build paths. ConfigRW is reached by reflection to test shortcut lines and the config.xml
 * store directly.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace EBL.Tests
{
    /// <summary>
    /// The rules, branches and error paths that the jobs rest on.
    /// </summary>
    public class RuleTests : Phone
    {
        /// <summary>
        /// ConfigRW is looked up by name, and its static methods are called through Call.
        /// </summary>
        static readonly Type ConfigRW = typeof(main).Assembly.GetType("EBL.ConfigRW");

        [Fact]
        public void NoCardOrNoBuildIsSaidAndEndsTheProgram()
        {
            // A folder with no bootloader makes no build, so the menu reports none and posts a
            // quit.
            NewCard("Android/readme.txt");
            Assert.Equal("No Android build(s) detected on your storage card.", Answer(() => Menu()));
            Assert.True(Ended());
            // Clearing the variable makes the card missing for both the menu and the build list.
            Environment.SetEnvironmentVariable("EBL_STORAGE_CARD", null);
            Assert.Equal("No Storage Card detected.", Answer(() => Menu()));
            Assert.True(Ended());
            Assert.Equal("No Storage Card detected.", Answer(() => new Quick("")));
            Assert.True(Ended());
            NewCard("Android/readme.txt");
            // No Answer wraps this, so the build list is expected to end without a box when the
            // card has no build.
            new Quick("");
            Assert.True(Ended());
            Assert.Empty(Launched(0));
        }

        [Fact]
        public void BuildsAreKeyedFromOneWithoutGaps()
        {
            // AndroidTEMPRENAME counts as the Android build, temp_loader_files and Data count as
            // none, and Both counts once for its two bootloaders.
            NewCard("haret.exe", "AndroidTEMPRENAME/haret.exe", "temp_loader_files/haret.exe", "Data/readme.txt",
                "Both/haret.exe", "Both/zharet.exe", "ubuntu/haret-ubuntu.exe");
            Settings("0", "0", 10, "none");
            Hashtable builds = Get<Hashtable>(Menu(), "androidBuilds");
            // Keys run 1 to 4 with no gap. Root takes 1 and ubuntu takes 4, while Android and Both
            // may take 2 and 3 in either order.
            Assert.Equal(Enumerable.Range(1, 4).Cast<object>().OrderBy(key => key), builds.Keys.Cast<object>().OrderBy(key => key));
            Assert.Equal("Root", builds[1]);
            Assert.Equal(new[] { "Android", "Both" }, new[] { (string)builds[2], (string)builds[3] }.OrderBy(name => name));
            Assert.Equal("ubuntu", builds[4]);
        }

        [Theory]
        [InlineData("Froyo", "Froyo/zharet.exe")]
        [InlineData("Both", "Both/haret.exe")]
        [InlineData("ubuntu", "ubuntu/haret-ubuntu.exe")]
        [InlineData("Android", "AndroidTEMPRENAME/haret.exe")]
        public void BootStartsTheBuildsBootloader(string build, string bootloader)
        {
            // Only one bootloader per build starts: Both starts haret.exe but not zharet.exe, and
            // ubuntu starts haret-ubuntu.exe without CLRCAD.exe.
            NewCard("AndroidTEMPRENAME/haret.exe", "Froyo/zharet.exe", "Both/haret.exe", "Both/zharet.exe", "ubuntu/CLRCAD.exe", "ubuntu/haret-ubuntu.exe");
            Settings("0", "0", 10, build);
            Click(Menu(), "btnAndroid");
            Assert.Equal(new[] { bootloader }, Launched(1));
        }

        [Theory]
        [InlineData(100, 300, true, 0)]
        [InlineData(300, 300, true, 1)]
        [InlineData(300, 600, false, 0)]
        public void TapAreasOfThePicture(int x, int y, bool ends, int boots)
        {
            NewCard("Android/haret.exe");
            Settings("0", "0", 10, "none");
            // Of the three taps, the first ends without booting, the second ends and boots one
            // file, and the third does neither.
            Tap(Menu(), "mainBox", x, y);
            Assert.Equal(ends, Ended());
            Assert.Equal(boots, Launched(boots).Length);
        }

        [Fact]
        public void CountdownIntoThePhonesSystemEndsWithoutBootingButATapOnTheBuildBoots()
        {
            NewCard("Android/haret.exe");
            // AutoBootOS 0 makes the countdown end into the phone's own system instead of booting.
            Settings("1", "0", 3, "Android");
            main menu = Menu();
            for (int second = 0; second < 3; second++)
                Tick(menu);
            Assert.True(Ended());
            Assert.Empty(Launched(0));
            // Ended consumed the quit, so a new menu can still boot the build by hand.
            Click(Menu(), "btnAndroid");
            Assert.Equal(new[] { "Android/haret.exe" }, Launched(1));
        }

        [Fact]
        public void AutobootIntoALostBuildWarnsAndTurnsOff()
        {
            NewCard("Android/haret.exe");
            Settings("1", "1", 3, "Gone");
            main menu = null;
            // menu is set inside the job because Answer runs it while the warning box is open.
            Assert.Equal("Android executable(s) not set or location no longer valid. Please update your settings.", Answer(() => menu = Menu()));
            // The warning also writes AutoBoot 0 and leaves the countdown stopped.
            Assert.Equal("0", Setting("AutoBoot"));
            Assert.False(Get<Timer>(menu, "countdown").Enabled);
        }

        [Fact]
        public void CountdownFromTheBuildButtonRunsTheLengthChosenNow()
        {
            NewCard("Android/haret.exe");
            Settings("0", "1", 10, "Android");
            main menu = Menu();
            // The tap at x 50 picks 3 seconds, so three ticks suffice instead of the 10 stored
            // before.
            Tap(menu, "btnTimer", 50, 15);
            Click(menu, "btnAndroidAuto");
            Click(menu, "btnAndroid");
            for (int second = 0; second < 3; second++)
                Tick(menu);
            Assert.Equal(new[] { "Android/haret.exe" }, Launched(1));
            Assert.True(Ended());
        }

        [Fact]
        public void BuildListCancelsOrBootsItsOnlyBuildAtOnce()
        {
            NewCard("haret.exe", "Android/haret.exe");
            // Cancel is the last button; clicking it ends the program and starts nothing.
            Click(new Quick("").Controls.Cast<Control>().Last());
            Assert.True(Ended());
            Assert.Empty(Launched(0));
            NewCard("haret.exe", "CLRCAD.exe");
            // With a single build, quick mode boots it at once and ends by itself.
            Assert.True(Start("quick"));
            Assert.Equal(new[] { "CLRCAD.exe", "haret.exe" }, Launched(2));
            NewCard("Both/haret.exe", "Both/zharet.exe");
            Assert.True(Start("quick"));
            Assert.Equal(new[] { "Both/haret.exe" }, Launched(1));
            NewCard("AndroidTEMPRENAME/haret.exe");
            Assert.True(Start("quick"));
            Assert.Equal(new[] { "AndroidTEMPRENAME/haret.exe" }, Launched(1));
        }

        [Fact]
        public void ShortcutLineQuotesAPathWithSpaces()
        {
            string link = Path.GetTempFileName();
            // The path holds a space, so it is quoted. The count 24 is its 21 characters, plus
            // one, plus the 2 of -q.
            Assert.True(Call<bool>(ConfigRW, "CreateLink", BindingFlags.Static, "\\Storage Card\\EBL.exe", link, "-q"));
            Assert.Equal("24#\"\\Storage Card\\EBL.exe\" -q", File.ReadAllText(link).Trim());
            // A null target gives false.
            Assert.False(Call<bool>(ConfigRW, "CreateLink", BindingFlags.Static, null, link, "-q"));
        }

        [Fact]
        public void SettingsStoreRewritesItsElementsOnly()
        {
            Settings("0", "0", 10, "none");
            // An existing element is rewritten and reads back the new value.
            Assert.True(Call<bool>(ConfigRW, "writeValueXML", BindingFlags.Static, "HaretLocation", "Froyo"));
            Assert.Equal("Froyo", Call<string>(ConfigRW, "readValueXML", BindingFlags.Static, "HaretLocation"));
            Assert.False(Call<bool>(ConfigRW, "writeValueXML", BindingFlags.Static, "Missing", "1"));
            // Writing a missing element returns false, while reading one throws, which reflection
            // wraps in TargetInvocationException.
            Assert.Throws<TargetInvocationException>(() => Call<string>(ConfigRW, "readValueXML", BindingFlags.Static, "Missing"));
        }
    }
}
