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
            var handle = GetConsoleWindow();


            // Hide
            ShowWindow(handle, SW_HIDE);

            // Any first argument that contains "-u" in any letter case selects the install path.
            // No arguments, or any other first argument, runs the full removal.
            if (args.Length > 0 && args[0].ToLower().Contains("-u"))
            {
                Console.WriteLine("Update...");
                Update_CLV0002();
            }
            else
            {
                Console.WriteLine("Uninstall Control center 3.0 ALL APP");
                Remove_CLV0002();
                // Store apps are removed after the driver, and this call does not wait for the
                // provisioned-package removal it starts.
                RemoveUWP();
                
            }
        }

        public static void RemoveUWP()
        {
            try
            {
                var process1 = new System.Diagnostics.Process()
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
                process1.Start();
                process1.WaitForExit();
                // The short pause separates the per-user removal from the provisioned-package
                // removal, which is run online against the current image.
                System.Threading.Thread.Sleep(500);

                var process2 = new System.Diagnostics.Process()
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
                process2.Start();
            }
            catch (Exception ex)
            {
                WriteDbgLog2Outlog("Error, Msg=" + ex.Message);
            }

        }

        public static void Update_CLV0002()
        {
            try
            {
                System.Diagnostics.Process process4 = new System.Diagnostics.Process();
                process4.StartInfo.FileName = "powershell.exe";
                // pnputil is run through powershell here, which strips double quotes from its
                // command line, so the INF path is in single quotes to keep the spaces and
                // parentheses of Program Files (x86) inside one literal.
                process4.StartInfo.Arguments = "pnputil /add-driver 'C:\\Program Files (x86)\\ControlCenter\\AcpiBridge1.inf' /install";

                process4.Start();
                // This waits at most one second, then logs and pauses whether or not the install
                // has finished.
                process4.WaitForExit(1000);
                WriteDbgLog2Outlog("Update CLV0002 Driver");
                System.Threading.Thread.Sleep(2000);
            }
            catch (Exception ex)
            {
                WriteDbgLog2Outlog("Error, Msg=" + ex.Message);
                return;
            }
        }
        /// <summary>
        /// Driver removal runs in two stages: it first finds the OEM INF bound to ACPI\CLV0002\1,
        /// then deletes that INF with uninstall and force.
        /// </summary>
        public static void Remove_CLV0002()
        {
            string infName = "";
            //enum-devices / instanceid "ACPI\CLV0002\1"
            System.Diagnostics.Process process5 = new System.Diagnostics.Process();
            process5.StartInfo.FileName = "pnputil";
            process5.StartInfo.CreateNoWindow = true;
            process5.StartInfo.UseShellExecute = false;
            process5.StartInfo.RedirectStandardOutput = true;
            process5.StartInfo.Arguments = "/enum-devices /instanceid \"ACPI\\CLV0002\\1\"";

            process5.Start();

            // Every space-separated token of the pnputil output that contains "oem" overwrites
            // infName, so the last match wins. "oem12.inf" becomes "oem12" + ".inf". With no match
            // infName stays empty and the delete command gets no INF name.
            foreach (var i in process5.StandardOutput.ReadToEnd().Split(' '))
            {
                if (i.ToLower().Contains("oem"))
                {
                    infName = i.Split('.')[0] + ".inf";
                }
            }

            process5.WaitForExit();
            System.Threading.Thread.Sleep(300);

            // This runs only after the enumeration process has exited, because the published INF
            // name has to be known before pnputil can delete it by its full name.
            System.Diagnostics.Process process6 = new System.Diagnostics.Process()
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
            process6.Start();
        }
        public static void Delete_CLV0002()
        {
            // An empty string means no matching OEM INF was found in the enumeration.
            string oemInf = "";
            try
            {
                System.Diagnostics.Process process4 = new System.Diagnostics.Process();
                process4.StartInfo.CreateNoWindow = true;
                process4.StartInfo.RedirectStandardOutput = true;
                process4.StartInfo.UseShellExecute = false;

                // enum oem driver
                process4.StartInfo.FileName = "powershell.exe";
                process4.StartInfo.Arguments = "pnputil -e > .\\oemInf.txt";
                process4.Start();
                process4.WaitForExit(3000);
                WriteDbgLog2Outlog("enum OEM driver to oem.txt");
                System.Threading.Thread.Sleep(4000);

                // This reads a file written by the redirect in the shell command, relative to the
                // current directory. It relies on the fixed wait above having given powershell
                // time to finish writing.
                string[] oemInfLineArray = System.IO.File.ReadAllLines(".\\oemInf.txt");
                int lineIndex = 0;
                foreach (var oemInfLine in oemInfLineArray)
                {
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
                // When no INF is found, device and driver removal are skipped, but the temp file
                // and the DCHU folder are still deleted.
                if (oemInf.Length == 0)
                {
                    WriteDbgLog2Outlog("CLV0002 oem inf not found");
                }
                else
                {
                    //remove device
                    process4.StartInfo.FileName = "powershell.exe";
                    process4.StartInfo.Arguments = "pnputil /remove-device \"ACPI\\CLV0002\\1\"";
                    process4.Start();
                    process4.WaitForExit(1000);
                    WriteDbgLog2Outlog("Remove CLV0002 Device");
                    System.Threading.Thread.Sleep(2000);

                    //remove driver
                    process4.StartInfo.FileName = "powershell.exe";
                    // The name is wrapped in single quotes for powershell, and each embedded quote
                    // is doubled so it stays inside the literal.
                    process4.StartInfo.Arguments = "pnputil -f -d '" + oemInf.Replace("'", "''") + "'";
                    process4.Start();
                    process4.WaitForExit(1000);
                    WriteDbgLog2Outlog("Remove CLV0002 Device");
                    System.Threading.Thread.Sleep(2000);

                    //scan devices
                    process4.StartInfo.FileName = "powershell.exe";
                    process4.StartInfo.Arguments = "pnputil /scan-devices";
                    process4.Start();
                    process4.WaitForExit(1000);
                    WriteDbgLog2Outlog("Rescan Devices");
                    System.Threading.Thread.Sleep(2000);
                }

                //delete oem inf
                process4.StartInfo.FileName = "powershell.exe";
                process4.StartInfo.Arguments = "Remove-Item -Path .\\oemInf.txt";
                process4.Start();
                process4.WaitForExit(1000);
                WriteDbgLog2Outlog("Delete oem.txt.");
                System.Threading.Thread.Sleep(2000);

                //Remove DCHU
                process4.StartInfo.FileName = "powershell.exe";
                process4.StartInfo.Arguments = "Remove-Item  -Recurse \"..\\DCHU\"";
                process4.Start();
                process4.WaitForExit(1000);
                WriteDbgLog2Outlog("Delete DCHU, Done");
                System.Threading.Thread.Sleep(2000);
            }
            catch (Exception ex)
            {
                WriteDbgLog2Outlog("Error, Msg=" + ex.Message);
                return;
            }
        }
        public static bool WriteDbgLog2Outlog(string log)
        {
            //如果指定的OutLog及PowerBiosServerLog不存在，則return
            if (!System.Diagnostics.EventLog.Exists("OutLog") || !System.Diagnostics.EventLog.Exists("PowerBiosServerLog"))
                return false;

            // Entries are written under the PowerBIOSServer_Out source to OutLog, which must
            // already be registered for the write to succeed.
            System.Diagnostics.EventLog eventLog4 = new System.Diagnostics.EventLog();
            eventLog4.Source = "PowerBIOSServer_Out";
            eventLog4.Log = "OutLog";
            eventLog4.WriteEntry(log);

            return true;
        }

    }
}
