/*
 * Runs RemoveAPP.exe under Mono against a temporary machine. Machine points the driver store, the
 * app package store and the event log at folders inside the run folder. Each test fills those
 * folders, runs the program and checks which files were removed or added. The program may finish
 * its work in processes it does not wait for, so each test polls with Eventually before asserting.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    public class RemoveAPPTests
    {
        /// <summary>
        /// On Unix this path has no leading slash, so Path.Combine keeps it under the run folder,
        /// which is the program's working directory.
        /// </summary>
        const string Inf = @"C:/Program Files (x86)/ControlCenter/AcpiBridge1.inf";

        static MonoRun Machine()
        {
            var run = new MonoRun();
            run.StartInfo.EnvironmentVariables["DRIVER_STORE"] = run.PathOf("store");
            run.StartInfo.EnvironmentVariables["APPX_STORE"] = run.PathOf("appx");
            run.StartInfo.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + run.PathOf("eventlog");
            Directory.CreateDirectory(run.PathOf("store"));
            // Both log folders exist before the run; the update test reads what lands under
            // OutLog.
            Directory.CreateDirectory(run.PathOf("eventlog/OutLog"));
            Directory.CreateDirectory(run.PathOf("eventlog/PowerBiosServerLog"));
            return run;
        }

        static string[] Names(MonoRun run, string folder)
        {
            return Directory.GetFiles(run.PathOf(folder)).Select(Path.GetFileName).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void WithoutArgumentsRemovesTheDeviceDriverAndTheMatchingApps()
        {
            using (MonoRun run = Machine())
            {
                // Only oem4.inf carries the CLV0002 hardware ID, so it is the one expected to go
                // while oem1.inf stays.
                run.Write("store/oem1.inf", "[Strings]\nHWID=\"ACPI\\PNP0C09\"\n");
                run.Write("store/oem4.inf", "[Strings]\nHWID=\"ACPI\\CLV0002\"\n");
                // Names differing only in case, GARNELIA and garnelia, CLEVOCO and clevoco, are
                // all expected gone, while Other.App must survive in both folders.
                foreach (string app in new[] { "installed/GARNELIA.Keys", "installed/garnelia.fan", "installed/Other.App",
                                               "provisioned/CLEVOCO.Keys_1.0", "provisioned/clevoco.fan_2.0", "provisioned/Other.App_1.0" })
                    run.Write("appx/" + app, "");

                run.Run("RemoveAPP.exe");

                MonoRun.Eventually(() => Names(run, "appx/provisioned").Length == 1 && Names(run, "store").Length == 1);
                Assert.Equal(new[] { "Other.App_1.0" }, Names(run, "appx/provisioned"));
                Assert.Equal(new[] { "Other.App" }, Names(run, "appx/installed"));
                Assert.Equal(new[] { "oem1.inf" }, Names(run, "store"));
            }
        }

        [Fact]
        public void UpdateAddsTheDriverAndLogsIt()
        {
            using (MonoRun run = Machine())
            {
                string inf = run.Write(Inf, "[Strings]\nHWID=\"ACPI\\CLV0002\"\n");

                run.Run("RemoveAPP.exe", "-u");

                string[] stored = null;
                // stored is set inside the condition, so after the wait it holds the last listing,
                // which the asserts below check.
                MonoRun.Eventually(() => (stored = Directory.GetFiles(run.PathOf("store"))).Length == 1 && File.ReadAllText(stored[0]) == File.ReadAllText(inf));
                Assert.Matches(@"^oem\d+\.inf$", Path.GetFileName(Assert.Single(stored)));
                Assert.Equal(File.ReadAllText(inf), File.ReadAllText(stored[0]));
                string log = string.Concat(Directory.GetFiles(run.PathOf("eventlog/OutLog"), "*", SearchOption.AllDirectories).Select(File.ReadAllText));
                Assert.Contains("Update CLV0002 Driver", log);
            }
        }
    }
}
