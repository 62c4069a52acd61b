/*
 * Demonstrates the XmlRW round trip: it builds two profiles in memory, saves them to the path
 * given as the sole argument, reads that file back and prints every loaded profile, then prints
 * the one LoadActiveProfile picks. The save must come before both loads, since they read only what
 * it wrote. Exit code 1 means a wrong argument count or a failed load, and 0 means a full run.
 */
using System;
using System.Collections.Generic;
using CC.FlexiKey;

namespace Example
{
    /// <summary>
    /// Saves two profiles to the file named on the command line, loads them back and prints
    /// them, then prints the active one.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("Usage: Example.exe PROFILE_FILE.xml");
                return 1;
            }

            // Game is not selected, so Office, the only profile with IsSelected set, is the one
            // reported as active.
            var game = new ProfileInfo { ProfileIndex = 0, ProfileName = "Game", IsKbEnable = true, ProfileIconPath = "game.png" };
            var copy = new KeyInfo { ActionType = KeyGlobal.KeyActionType.keypress, KeyCode = 112, KeyName = "F1", KeyDisplay = "F1", Tip = "Copy", CheckBoxName = "cbF1" };
            // Macro steps play in list order, so the Ctrl make comes first and its break last,
            // pressing Ctrl+C; Print shows this as Ctrl+ C+ C- Ctrl-.
            copy.MacroKey.Add(new MacrokeyContent { KeyCode = 17, KeyMakeBreak = KeyGlobal.MakeBreak.KeyMake, KeyDisplay = "Ctrl" });
            copy.MacroKey.Add(new MacrokeyContent { KeyCode = 67, KeyMakeBreak = KeyGlobal.MakeBreak.KeyMake, KeyDisplay = "C" });
            copy.MacroKey.Add(new MacrokeyContent { KeyCode = 67, KeyMakeBreak = KeyGlobal.MakeBreak.KeyBreak, KeyDisplay = "C" });
            copy.MacroKey.Add(new MacrokeyContent { KeyCode = 17, KeyMakeBreak = KeyGlobal.MakeBreak.KeyBreak, KeyDisplay = "Ctrl" });
            game.profileData.Add(copy);
            game.profileData.Add(new KeyInfo { ActionType = KeyGlobal.KeyActionType.launch, KeyCode = 113, KeyName = "F2", KeyDisplay = "F2", Tip = "Notepad", CheckBoxName = "cbF2", AppPath = @"C:\Windows\notepad.exe", AppEventId = 7 });

            var office = new ProfileInfo { ProfileIndex = 1, ProfileName = "Office", IsSelected = true, IsKbEnable = true, IsMouseEnable = true, ProfileIconPath = "office.png" };
            office.profileData.Add(new KeyInfo { ActionType = KeyGlobal.KeyActionType.text, KeyCode = 114, KeyName = "F3", KeyDisplay = "F3", Tip = "Greeting", CheckBoxName = "cbF3", TextContent = "Best regards" });

            XmlRW.Save2Xml(new List<ProfileInfo> { game, office }, args[0]);

            // A false return ends the run with code 1 before anything is printed.
            if (!XmlRW.LoadXml(args[0], out List<ProfileInfo> loaded))
            {
                Console.WriteLine("Could not load " + args[0]);
                return 1;
            }
            foreach (ProfileInfo profile in loaded)
                Print(profile);

            Console.Write("Active: ");
            Print(XmlRW.LoadActiveProfile(args[0]));
            return 0;
        }

        static void Print(ProfileInfo profile)
        {
            // For the Game profile this line reads Profile 0 "Game" selected=False keys=2.
            Console.WriteLine("Profile " + profile.ProfileIndex + " \"" + profile.ProfileName + "\" selected=" + profile.IsSelected + " keys=" + profile.profileData.Count);
            foreach (KeyInfo key in profile.profileData)
            {
                Console.Write("  " + key.KeyDisplay + ": " + key.ActionType);
                // An UnAssigned key matches no case, so only its display name and type are
                // written.
                switch (key.ActionType)
                {
                    case KeyGlobal.KeyActionType.keypress:
                        foreach (MacrokeyContent step in key.MacroKey)
                            Console.Write(" " + step.KeyDisplay + (step.KeyMakeBreak == KeyGlobal.MakeBreak.KeyMake ? "+" : "-"));
                        break;
                    case KeyGlobal.KeyActionType.launch:
                        Console.Write(" " + key.AppPath);
                        break;
                    case KeyGlobal.KeyActionType.text:
                        Console.Write(" \"" + key.TextContent + "\"");
                        break;
                }
                Console.WriteLine();
            }
        }
    }
}
