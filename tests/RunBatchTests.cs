/*
 * Runs ConsoleApp_RunBatch.exe under Mono in a prepared install folder and checks which app
 * installers it ran, in what order, and what it wrote back. InstallFolder passes the product ID
 * and two DCHU values through environment variables and sends the Mono registry to a folder of its
 * own. It also gives each app an Install.bat shell script that appends the app's name to ran.txt.
 * Ran reads that file and gives an empty list when no installer ran.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    public class RunBatchTests
    {
        const string Parameters = "registry/LocalMachine/system/currentcontrolset/services/meix64/parameters";

        /// <summary>
        /// An install folder laid out as the README says: a folder per app holding a batch file
        /// that records its run, and the folder named .\ linking to each.
        /// </summary>
        static MonoRun InstallFolder(string productId, string value16)
        {
            var run = new MonoRun();
            run.StartInfo.EnvironmentVariables["PRODUCT_ID"] = productId;
            run.StartInfo.EnvironmentVariables["DCHU_70"] = "1";
            run.StartInfo.EnvironmentVariables["DCHU_16"] = value16;
            run.StartInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = run.PathOf("registry");
            Directory.CreateDirectory(run.PathOf(Parameters));
            // On Unix the backslash is an ordinary name character, so this makes a real folder
            // named .\ whose entries are links back to the app folders.
            Directory.CreateDirectory(run.PathOf(".\\"));
            foreach (string app in new[] { "FnKey", "CC3.0", "Flexikey", "Keyboard", "GPU", "CPU", "Fan", "EnergySave", "BatteryUtility" })
            {
                run.Write(app + "/Install.bat", "#!/bin/sh\necho " + app + " >> ran.txt\n", true);
                System.Diagnostics.Process.Start("ln", "-s '../" + app + "' '" + run.PathOf(".\\/" + app) + "'").WaitForExit();
            }
            // The handlers folder is on PATH in every MonoRun, so a URI with the scheme clevofnkey
            // starts this script, which records its arguments.
            run.Write("handlers/clevofnkey", "#!/bin/sh\necho \"$@\" > launched.txt\n", true);
            return run;
        }

        static string[] Ran(MonoRun run)
        {
            return File.Exists(run.PathOf("ran.txt")) ? File.ReadAllLines(run.PathOf("ran.txt")) : new string[0];
        }

        [Fact]
        public void InstallRunsTheEnabledAppsAndWritesTheMaskBack()
        {
            using (MonoRun run = InstallFolder("31252", "0x24A"))
            {
                // A script whose output is larger than a pipe holds, on both streams.
                run.Write("CPU/Install.bat", "#!/bin/sh\necho CPU >> ran.txt\nseq 50000\nseq 50000 >&2\n", true);
                string output = run.Run("ConsoleApp_RunBatch.exe");

                Assert.Equal(new[] { "FnKey", "CC3.0", "Flexikey", "Keyboard", "CPU", "BatteryUtility" }, Ran(run));
                Assert.Equal("clevofnkey:", File.ReadAllText(run.PathOf("launched.txt")).Trim());
                Assert.True(File.Exists(run.PathOf(@"C:\ComboKey\XTU.ini")));
                XElement value = XElement.Load(run.PathOf(Parameters + "/values.xml")).Elements("value").Single(v => (string)v.Attribute("name") == "PG_DISABLED");
                Assert.Equal("1", value.Value);
                byte[] page = File.ReadAllBytes(run.PathOf("DCHU_page0.bin"));
                // The mask 0x24A comes back as its four little-endian bytes 4A 02 00 00 at offset
                // 0xFC; since Skip leaves exactly four bytes, the page is 0x100 bytes long.
                Assert.Equal(new byte[] { 0x4A, 0x02, 0, 0 }, page.Skip(0xFC).ToArray());
                Assert.EndsWith("Done", output.TrimEnd());
            }
        }

        [Fact]
        public void OtherProductLeavesTheRegistryAndEmptyMaskRunsOnlyFnKey()
        {
            using (MonoRun run = InstallFolder("0x1234", "0"))
            {
                string output = run.Run("ConsoleApp_RunBatch.exe");

                Assert.Contains("ProductID=0x1234", output);
                // With this product ID no values.xml is created, so the parameters key stays
                // empty.
                Assert.Empty(Directory.GetFiles(run.PathOf(Parameters)));
                Assert.Equal(new[] { "FnKey" }, Ran(run));
                Assert.False(File.Exists(run.PathOf(@"C:\ComboKey\XTU.ini")));
            }
        }
    }
}
