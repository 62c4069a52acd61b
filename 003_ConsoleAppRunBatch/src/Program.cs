/*
 * At start, the program reads a PCI product ID and, for certain IDs, sets a registry flag. It then
 * reads a feature bitmask through the DCHU wrapper and runs the matching batch scripts found under
 * the working directory, one at a time. After the scripts, it opens an app through a custom URI
 * and creates an empty settings file if the CPU bit is set. Finally it writes the bitmask bytes
 * back through WriteAppSettings. Fixed sleeps separate the steps, and launch, registry and
 * native-write failures are printed or swallowed rather than thrown.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Windows.System;
using Windows.Foundation;
using System.Management.Automation;
using Microsoft.Win32;
using System.Management.Automation.Runspaces;
using System.Text;
using System.Threading;
using static ConsoleApp_RunBatch.DCHU;

namespace ConsoleApp_RunBatch
{
    class Program
    {
        /// <summary>
        /// Filled once in Main by a recursive *.bat search relative to the current working
        /// directory. GetBatchPath reads it and throws NullReferenceException if called before it
        /// is filled.
        /// </summary>
        private static string[] filePaths = null;

        [DllImport("GetProductdll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetProductID_PCI();
       
        static void Main(string[] args)
        {
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            FileVersionInfo fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(assembly.Location);
            string version = fileVersionInfo.FileVersion;
            System.Console.WriteLine("RunAutoInstall Version=" + version);
            int wPID = GetProductID_PCI();
            // The four listed decimal IDs set the registry flag and print nothing here. Any other
            // ID is printed in hex; for example, 4660 prints ProductID=0x1234.
            switch (wPID)
            {
                case(31249):
                    SetPG_DISABLED();
                    break;
                case (31252):
                    SetPG_DISABLED();
                    break;
                case (31265):
                    SetPG_DISABLED();
                    break;
                case (31268):
                    SetPG_DISABLED();
                    break;
                default:
                    System.Console.WriteLine("ProductID=0x" + wPID.ToString("X"));
                    break;
            }
            System.Threading.Thread.Sleep(3000);
            int command = 0;
            int data = 0;
            GetDCHU_Data(70, ref command);
            GetDCHU_Data(16, ref data);
            System.Console.WriteLine("WMI16 = " + data);
            // BitConverter follows the machine's byte order, so on little-endian Windows
            // byteArray[0] holds the low 8 bits and byteArray[1] the next 8. Example: data 0x1A2
            // gives bytes A2 01 00 00, so indices 0, 1, 5, 7 and 8 are set below.
            byte[] byteArray = BitConverter.GetBytes(data);
            // Each index maps to a name through GetAppName, and a value of 1 means that app's
            // script runs. Indices 2 and 4 are never set in this method.
            int[] _bitArray = new int[10];
         
            // Index 0 depends on the whole value rather than a single bit, so any nonzero bitmask
            // selects it.
            if (data != 0)
                _bitArray[0] = 1; //CC3.0

            if ((byteArray[0] & 0x2) != 0)
                _bitArray[1] = 1; //Flexikey

            // Either of these two bits selects the same index.
            if ((byteArray[0] & 0x8) != 0 || (byteArray[0] & 0x10) != 0)
                _bitArray[3] = 1; //Keyboard

            if ((byteArray[0] & 0x20) != 0)
                _bitArray[5] = 1; //GPU

            if ((byteArray[0] & 0x40) != 0)
                _bitArray[6] = 1; //CPU

            if ((byteArray[0] & 0x80) != 0)
                _bitArray[7] = 1; //Fan

            if ((byteArray[1] & 0x1) != 0)
                _bitArray[8] = 1; //EnergySave

            if ((byteArray[1] & 0x2) != 0)
                _bitArray[9] = 1; //BatteryUtility

            //get batch file path
            filePaths = Directory.GetFiles(".\\", "*.bat", SearchOption.AllDirectories);

            //Run FnKey BAT
            string fnKeyBatchPath = GetBatchPath("FnKey");
            // The FnKey script always runs before any feature script. If no script matches,
            // GetBatchPath returns an empty path, and LaunchFile reports it as missing.
            LaunchFile(fnKeyBatchPath);
            System.Threading.Thread.Sleep(2000);

            // Scripts run in ascending index order. LaunchFile waits for each one to exit, and a
            // 2-second pause follows each.
            for (int i = 0; i < _bitArray.Length; i++)
            {
                if (_bitArray[i] == 1)
                {
                    string appName = GetAppName(i);
                    string appBatchPath = GetBatchPath(appName);
                    LaunchFile(appBatchPath);
                    System.Threading.Thread.Sleep(2000);
                }
            }
            //Launch FnKey app through its URI
            LaunchFNKey();
            // LaunchFNKey is async void and is not awaited, so Main continues as soon as the
            // launch call yields. This pause follows without waiting for the launch result.
            System.Threading.Thread.Sleep(3000);
            if (_bitArray[6] == 1)
            {
                System.Console.WriteLine("Create XTU Ini File.");
                CreateXTUIniFile();
            }
                
            System.Threading.Thread.Sleep(1000);
            // Writes the 4 bytes of the bitmask, as counted by Count() on an int's bytes, to page
            // 0 at offset 0xFC. The return value is ignored.
            WriteAppSettings(0, 0xFC, byteArray.Count(), byteArray);

            System.Console.WriteLine("Done");
            System.Threading.Thread.Sleep(3000);
        }
        /// <summary>
        /// Creates an empty file at a fixed path only when none exists; an existing file is left
        /// untouched. CreateDirectory builds any missing parent folders, and Close releases the
        /// handle that File.Create opens, so the file is not left locked.
        /// </summary>
        private static void CreateXTUIniFile()
        {
            string filePath = @"C:\ComboKey";
            string configFile = "XTU.ini";
            string strPath = filePath + "\\" + configFile;
            if (File.Exists(strPath) == false)
            {
                DirectoryInfo Dir = new DirectoryInfo(filePath);
                if (Dir.Exists == false)
                {
                    System.IO.Directory.CreateDirectory(filePath);
                }
                File.Create(strPath).Close();
            }         
        }
        /// <summary>
        /// Runs one file with no window and with its output redirected, then blocks until it exits.
        /// A missing or empty path only prints a message. Any exception is printed and not
        /// rethrown, so Main moves on to the next script.
        /// </summary>
        public static void LaunchFile(string file, string arguments = null)
        {
            Process process = new Process();
            try
            {
                System.Console.WriteLine("Launch " + file + " start.");
                if (!File.Exists(file))
                {
                    System.Console.WriteLine("CopyFile Not Exist, file: " + file);
                    return;
                }
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.FileName = file;
                if (arguments != null)
                {
                    process.StartInfo.Arguments = arguments;
                }
                process.Start();
                // Both redirected streams are drained, so a script that writes a lot of output
                // cannot block on a full pipe.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // Waits for each script in turn, so scripts never overlap.
                process.WaitForExit();
                process.Dispose();
            }
            catch (Exception errMsg)
            {
                Console.WriteLine("The process failed: {0}", errMsg.ToString());
            }
            finally
            {
                if (process != null)
                    process.Close();
            }
        }
        /// <summary>
        /// Returns the last path in filePaths whose text contains appName, matched case-sensitively
        /// anywhere in the relative path, including folder names. With no match it returns an empty
        /// string.
        /// </summary>
        public static string GetBatchPath(string appName)
        {
            string batchPath = "";
            for (int i = 0; i < filePaths.Length; i++)
            {
                if (filePaths[i].Contains(appName))
                {
                    batchPath = filePaths[i];
                }
            }
            return batchPath;
        }
        /// <summary>
        /// Opens the app registered for the custom URI scheme through the Windows Launcher. The
        /// bool result of LaunchUriAsync is discarded, so a scheme with no registered handler goes
        /// unreported.
        /// </summary>
        public static async void LaunchFNKey()
        {
            Uri uri = new Uri("clevofnkey:");

            // Launch the URI.
            var options = new LauncherOptions();
            options.IgnoreAppUriHandlers = true;

            await Launcher.LaunchUriAsync(uri, options);
        }
        /// <summary>
        /// Maps a _bitArray index to the name searched for in batch paths. Indices 3 and 4 both
        /// give Keyboard, and any index outside 0–9 returns an error text.
        /// </summary>
        public static string GetAppName(int arrayPosition)
        {
            string appName = "";
            switch (arrayPosition)
            {
                case 0:
                    appName = "CC3.0";
                    break;

                case 1:
                    appName = "Flexikey";
                    break;

                case 2:
                    appName = "FlexiAccess";
                    break;

                case 3:
                    appName = "Keyboard";
                    break;

                case 4:
                    appName = "Keyboard";
                    break;

                case 5:
                    appName = "GPU";
                    break;
                 
                case 6:
                    appName = "CPU";
                    break;
   
                case 7:
                    appName = "Fan";
                    break;

                case 8:
                    appName = "EnergySave";
                    break;

                case 9:
                    appName = "BatteryUtility";
                    break;

                default:
                    appName = "Error arrayPosition";
                    break;
            }

            return appName;
        }
        /// <summary>
        /// Sets the DWORD PG_DISABLED to 1 under a service's Parameters key in HKLM. The key is
        /// opened in the registry view that matches the OS bitness rather than the process's.
        /// Writing needs administrator rights; a denied write throws, is caught and printed, and
        /// the base key is still closed in finally.
        /// </summary>
        public static void SetPG_DISABLED()
        {    
            // Determine if the OS is 64-bit
            RegistryKey rKeyLM;
            if (System.Environment.Is64BitOperatingSystem)
            {
                // Specify 64-bit view
                rKeyLM = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            }
            else
            {
                // Specify 32-bit view
                rKeyLM = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            }


            // Trying to open the SubKey 
            try
            {
                // Returns null if the key is missing; the resulting exception on SetValue is
                // reported below, leaving the setting unchanged.
                RegistryKey rKey = rKeyLM.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\MEIx64\Parameters", true);
                rKey.SetValue("PG_DISABLED", 1, RegistryValueKind.DWord);
     
                // Clean up
                rKey.Close();
            }
            // Catching exception  
            catch (Exception Ex)
            {
                Console.WriteLine("SetPG_DISABLED failed: {0}", Ex.Message);
            }
            finally
            {
                rKeyLM.Close();
            }
        }
        /// <summary>
        /// Runs the install command as script text, so its relative path resolves against the
        /// PowerShell session's current location. Errors written to the error stream are printed
        /// after Invoke returns. A terminating error is thrown from Invoke instead and is not
        /// caught here.
        /// </summary>
        public static void InstallCC30FromPowerShell()
        {
            // create Powershell runspace
            using (PowerShell PowerShellInstance = PowerShell.Create())
            {
                System.Console.WriteLine(@"add-appxpackage CC3.0\CC30.appxbundle");
                PowerShellInstance.AddScript(@"add-appxpackage CC3.0\CC30.appxbundle");

                // invoke execution on the pipeline (collecting output)
                PowerShellInstance.Invoke();

                var ErrorStreamObjects = PowerShellInstance.Streams.Error;
                if (ErrorStreamObjects != null && ErrorStreamObjects.Count > 0)
                {
                    foreach (ErrorRecord item in PowerShellInstance.Streams.Error)
                    {
                        System.Console.WriteLine(@"InstallCC30FromPowerShell, Error: {0}", item.ToString());
                    }
                }
            }
        }
        /// <summary>
        /// Follows the same flow as InstallCC30FromPowerShell but passes file as the Path parameter
        /// of Add-AppxPackage. Spaces or special characters in the path are therefore not parsed as
        /// script.
        /// </summary>
        public static void InstallAppxFromPowerShell(string file)
        {
            // create Powershell runspace
            using (PowerShell PowerShellInstance = PowerShell.Create())
            {
                System.Console.WriteLine(@"add-appxpackage " + file);
                PowerShellInstance.AddCommand("Add-AppxPackage").AddParameter("Path", file);

                // invoke execution on the pipeline (collecting output)
                PowerShellInstance.Invoke();

                var ErrorStreamObjects = PowerShellInstance.Streams.Error;
                if (ErrorStreamObjects != null && ErrorStreamObjects.Count > 0)
                {
                    foreach (ErrorRecord item in PowerShellInstance.Streams.Error)
                    {
                        System.Console.WriteLine(@"InstallAppxFromPowerShell, Error: {0}", item.ToString());
                    }
                }
            }
        }
    }
}
