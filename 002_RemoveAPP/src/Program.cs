/*
 * Removes or reinstalls an ACPI device driver and its related app packages by running pnputil and
 * PowerShell as child processes, with the console window hidden. Main picks the path from the
 * first argument. Update reinstalls an INF from the ControlCenter folder; otherwise the driver is
 * found by device instance ID and deleted, and then per-user and provisioned Appx packages
 * matching name patterns are removed. Delete_CLV0002 is a separate removal path that finds the
 * published INF name through a temporary text file. Most steps start a command, wait on it (often
 * with a timeout) and sleep a fixed delay before the next one. WriteDbgLog2Outlog records progress
 * and errors.
 */
using System;
using System.Linq;

// 刪除CLV0002 driver, Uninstall CLV0002 Driver時，先enum devices取得oem inf名稱，uninstall 時用全名uninstall driver

namespace RemoveAPP
{
    class Program
    {
        const int SW_HIDE = 0;
        const int SW_SHOW = 5;

        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        static extern IntPtr GetConsoleWindow();

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        static void Main(string[] args)
        {
            // The window is hidden before any output, so the Console.WriteLine messages below are
            // not visible to the user.
            var handle = GetConsoleWindow();


            // Hide
            ShowWindow(handle, SW_HIDE);

            // Only the first argument is checked. Because it is lowercased and then searched with
            // Contains, any argument holding -u or -U selects update, and running with no
            // arguments falls through to uninstall.
            if (args.Length > 0 && args[0].ToLower().Contains("-u"))
            {
                Console.WriteLine("Update...");
                Update_CLV0002();
            }
            else
            {
                Console.WriteLine("Uninstall Control center 3.0 ALL APP");
                // Remove_CLV0002 has no try/catch, so an exception there ends the program before
                // RemoveUWP runs.
                Remove_CLV0002();
                RemoveUWP();
                
            }
        }

        public static void RemoveUWP()
        {
            try
            {
                var removePackageProcess = new System.Diagnostics.Process()
                {
                    StartInfo = new System.Diagnostics.ProcessStartInfo()
                    {
                        FileName = "powershell.exe",
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        Arguments = "get-appxpackage GARNELIA* | Remove-AppxPackage"
                    }

                };
                removePackageProcess.Start();
                // The per-user package removal is awaited and followed by a short pause before the
                // provisioned packages are removed from the running image (-online).
                removePackageProcess.WaitForExit();
                System.Threading.Thread.Sleep(500);

                var removeProvisionedProcess = new System.Diagnostics.Process()
                {
                    StartInfo = new System.Diagnostics.ProcessStartInfo()
                    {
                        FileName = "powershell.exe",
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        Arguments = "Get-Appxprovisionedpackage -online | where-object {$_.packagename -like 'CLEVOCO*'} | Remove-Appxprovisionedpackage -online"
                    }

                };
                // This process is started but not awaited, so Main can return while it is still
                // running.
                removeProvisionedProcess.Start();
            }
            catch (Exception ex)
            {
                // The error is recorded only when both event logs exist; otherwise it is dropped.
                WriteDbgLog2Outlog("Error, Msg=" + ex.Message);
            }

        }

        public static void Update_CLV0002()
        {
            try
            {
                System.Diagnostics.Process process = new System.Diagnostics.Process();
                process.StartInfo.FileName = "powershell.exe";
                // pnputil is run through powershell here, which strips double quotes from its
                // command line, so the INF path is in single quotes to keep the spaces and
                // parentheses of Program Files (x86) inside one literal.
                process.StartInfo.Arguments = "pnputil /add-driver 'C:\\Program Files (x86)\\ControlCenter\\AcpiBridge1.inf' /install";

                process.Start();
                // The wait is capped at one second and the two-second sleep adds more time, but
                // the method returns whether or not pnputil has finished.
                process.WaitForExit(1000);
                WriteDbgLog2Outlog("Update CLV0002 Driver");
                System.Threading.Thread.Sleep(2000);
            }
            catch (Exception ex)
            {
                WriteDbgLog2Outlog("Error, Msg=" + ex.Message);
                return;
            }
        }
        public static void Remove_CLV0002()
        {
            // If no output token matches below, infName stays empty and the delete command is
            // built with no package name.
            string infName = "";
            //enum-devices / instanceid "ACPI\CLV0002\1"
            System.Diagnostics.Process enumProcess = new System.Diagnostics.Process();
            enumProcess.StartInfo.FileName = "pnputil";
            enumProcess.StartInfo.CreateNoWindow = true;
            enumProcess.StartInfo.UseShellExecute = false;
            enumProcess.StartInfo.RedirectStandardOutput = true;
            enumProcess.StartInfo.Arguments = "/enum-devices /instanceid \"ACPI\\CLV0002\\1\"";

            enumProcess.Start();

            // The output is read to the end before WaitForExit, so the child process cannot block
            // on a full redirected pipe. Tokens are split on spaces only, and each token
            // containing oem overwrites infName, so the last match wins.
            foreach (var token in enumProcess.StandardOutput.ReadToEnd().Split(' '))
            {
                if (token.ToLower().Contains("oem"))
                {
                    // Everything after the first dot is dropped and .inf is re-added. For example,
                    // a token oem12.inf followed by a line break becomes oem12 and then oem12.inf.
                    infName = token.Split('.')[0] + ".inf";
                }
            }

            enumProcess.WaitForExit();
            System.Threading.Thread.Sleep(300);

            System.Diagnostics.Process deleteProcess = new System.Diagnostics.Process()
            {
                StartInfo = new System.Diagnostics.ProcessStartInfo()
                {
                    FileName = "pnputil",
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    Arguments = "/delete-driver " + infName + " /uninstall /force"
                }

            };
            // The deletion is started without waiting, and its redirected output is not read.
            deleteProcess.Start();
        }
        public static void Delete_CLV0002()
        {
            string oemInf = "";
            try
            {
                System.Diagnostics.Process process = new System.Diagnostics.Process();
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.UseShellExecute = false;

                // enum oem driver
                process.StartInfo.FileName = "powershell.exe";
                // The > redirect is done by PowerShell and writes into the current directory.
                // ReadAllLines below uses the same relative path.
                process.StartInfo.Arguments = "pnputil -e > .\\oemInf.txt";
                process.Start();
                process.WaitForExit(3000);
                WriteDbgLog2Outlog("enum OEM driver to oem.txt");
                // The three-second wait plus a four-second sleep gives pnputil time to finish
                // writing the file before it is read.
                System.Threading.Thread.Sleep(4000);

                string[] oemInfLineArray = System.IO.File.ReadAllLines(".\\oemInf.txt");
                int lineIndex = 0;
                foreach (var oemInfLine in oemInfLineArray)
                {
                    // If the match is on the first line, lineIndex - 1 is -1 and the indexing
                    // throws. Control then goes to the catch, which skips the file cleanup.
                    if (oemInfLine.Contains("GARNELIA"))
                    {
                        // The published name is taken from the line just above the one that
                        // contains GARNELIA. Split(':')[1] keeps the text after the first colon,
                        // so "Published name : oem7.inf" gives "oem7.inf".
                        oemInf = oemInfLineArray[lineIndex - 1];
                        oemInf = oemInf.Split(':')[1].Trim();
                        WriteDbgLog2Outlog("CLV0002 oem inf: " + oemInf);
                        break;
                    }
                    lineIndex++;
                }
                // An empty oemInf means no line matched. The device steps are skipped, but the
                // temporary file and folder are still removed.
                if (oemInf.Length == 0)
                {
                    WriteDbgLog2Outlog("CLV0002 oem inf not found");
                }
                else
                {
                    //remove device
                    process.StartInfo.FileName = "powershell.exe";
                    // The device is removed before its driver package is force-deleted, and a
                    // rescan follows. The same Process object is reused, so each Start launches a
                    // new process with the updated StartInfo.
                    process.StartInfo.Arguments = "pnputil /remove-device \"ACPI\\CLV0002\\1\"";
                    process.Start();
                    process.WaitForExit(1000);
                    WriteDbgLog2Outlog("Remove CLV0002 Device");
                    System.Threading.Thread.Sleep(2000);

                    //remove driver
                    process.StartInfo.FileName = "powershell.exe";
                    // Single quotes inside the name are doubled, which keeps it one PowerShell
                    // single-quoted literal.
                    process.StartInfo.Arguments = "pnputil -f -d '" + oemInf.Replace("'", "''") + "'";
                    process.Start();
                    process.WaitForExit(1000);
                    WriteDbgLog2Outlog("Remove CLV0002 Device");
                    System.Threading.Thread.Sleep(2000);

                    //scan devices
                    process.StartInfo.FileName = "powershell.exe";
                    process.StartInfo.Arguments = "pnputil /scan-devices";
                    process.Start();
                    process.WaitForExit(1000);
                    WriteDbgLog2Outlog("Rescan Devices");
                    System.Threading.Thread.Sleep(2000);
                }

                //delete oem inf
                process.StartInfo.FileName = "powershell.exe";
                process.StartInfo.Arguments = "Remove-Item -Path .\\oemInf.txt";
                process.Start();
                process.WaitForExit(1000);
                WriteDbgLog2Outlog("Delete oem.txt.");
                System.Threading.Thread.Sleep(2000);

                //Remove DCHU
                process.StartInfo.FileName = "powershell.exe";
                // The path is relative to the current directory, so this removes a DCHU folder one
                // level above it, along with its contents.
                process.StartInfo.Arguments = "Remove-Item  -Recurse \"..\\DCHU\"";
                process.Start();
                process.WaitForExit(1000);
                WriteDbgLog2Outlog("Delete DCHU, Done");
                System.Threading.Thread.Sleep(2000);
            }
            catch (Exception ex)
            {
                WriteDbgLog2Outlog("Error, Msg=" + ex.Message);
                return;
            }
        }
        /// <summary>
        /// Returns true only when the entry was written. Returns false, writing nothing, if either
        /// the OutLog or PowerBiosServerLog event log is missing.
        /// </summary>
        public static bool WriteDbgLog2Outlog(string log)
        {
            //如果指定的OutLog及PowerBiosServerLog不存在，則return
            if (!System.Diagnostics.EventLog.Exists("OutLog") || !System.Diagnostics.EventLog.Exists("PowerBiosServerLog"))
                return false;

            System.Diagnostics.EventLog eventLog = new System.Diagnostics.EventLog();
            eventLog.Source = "PowerBIOSServer_Out";
            eventLog.Log = "OutLog";
            eventLog.WriteEntry(log);

            return true;
        }

    }
}
