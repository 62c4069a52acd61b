/*
 * Tests XmlRW's saving and loading of profiles against a temporary file that each test instance
 * creates and Dispose deletes. xUnit makes a new instance per test, so tests don't share a file.
 * Profiles builds the fixture: a Game profile with a keypress, an UnAssigned and a launch key, and
 * a selected Office profile with one text key. The tests show what loading adds or drops:
 * UnAssigned keys and keys with a bad number are left out, and text keys come back with default
 * StartKey and SendKey steps.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CC.FlexiKey;
using System;
using Xunit;

namespace Tests
{
    public class XmlRWTests : IDisposable
    {
        /// <summary>
        /// Path.GetTempFileName creates the file empty, so tests that write to it replace its whole
        /// contents.
        /// </summary>
        readonly string file = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(file);
        }

        static List<ProfileInfo> Profiles()
        {
            var first = new ProfileInfo { ProfileIndex = 0, ProfileName = "Game", CurrentDevice = 1, IsKbEnable = true, ProfileIconPath = "game.png" };
            var press = new KeyInfo { ActionType = KeyGlobal.KeyActionType.keypress, Device = (KeyGlobal.DeviceType)1, KeyCode = 112, KeyName = "F1", KeyDisplay = "F1", IsKeypressDelay = true, Tip = "tip", CheckBoxName = "cb1" };
            press.MacroKey.Add(new MacrokeyContent { KeyCode = 17, KeysGroup = 2, KeyMakeBreak = KeyGlobal.MakeBreak.KeyMake, KeyDelay = 30, KeyDisplay = "Ctrl" });
            press.MacroKey.Add(new MacrokeyContent { KeyCode = 17, KeysGroup = 2, KeyMakeBreak = KeyGlobal.MakeBreak.KeyBreak, KeyDelay = 0, KeyDisplay = "Ctrl" });
            first.profileData.Add(press);
            // This UnAssigned key is saved but is not expected back after loading.
            first.profileData.Add(new KeyInfo { ActionType = KeyGlobal.KeyActionType.UnAssigned, KeyDisplay = "F2", Tip = "", CheckBoxName = "" });
            first.profileData.Add(new KeyInfo { ActionType = KeyGlobal.KeyActionType.launch, KeyCode = 114, KeyName = "F3", KeyDisplay = "F3", Tip = "", CheckBoxName = "cb3", AppPath = @"C:\a.exe", AppEventId = 9 });

            var second = new ProfileInfo { ProfileIndex = 1, ProfileName = "Office", IsSelected = true, IsMouseEnable = true, ProfileIconPath = "office.png" };
            second.profileData.Add(new KeyInfo { ActionType = KeyGlobal.KeyActionType.text, KeyCode = 115, KeyName = "F4", KeyDisplay = "F4", Tip = "", CheckBoxName = "cb4", TextContent = "Hello" });
            return new List<ProfileInfo> { first, second };
        }

        [Fact]
        public void Save2XmlThenLoadXmlGivesBackEveryAssignedKey()
        {
            XmlRW.Save2Xml(Profiles(), file);

            Assert.True(XmlRW.LoadXml(file, out List<ProfileInfo> loaded));
            Assert.Equal(2, loaded.Count);
            ProfileInfo game = loaded[0];
            Assert.Equal(new object[] { 0, "Game", false, 1, true, false, "game.png" },
                new object[] { game.ProfileIndex, game.ProfileName, game.IsSelected, game.CurrentDevice, game.IsKbEnable, game.IsMouseEnable, game.ProfileIconPath });
            // F2 is absent here because its key is UnAssigned.
            Assert.Equal(new[] { "F1", "F3" }, game.profileData.Select(k => k.KeyDisplay));

            KeyInfo press = game.profileData[0];
            Assert.Equal(new object[] { (KeyGlobal.DeviceType)1, 112, "F1", true, "tip", "cb1" },
                new object[] { press.Device, press.KeyCode, press.KeyName, press.IsKeypressDelay, press.Tip, press.CheckBoxName });
            Assert.Equal(new[] { "17 2 KeyMake 30 Ctrl", "17 2 KeyBreak 0 Ctrl" }, Steps(press.MacroKey));

            KeyInfo launch = game.profileData[1];
            Assert.Equal(KeyGlobal.KeyActionType.launch, launch.ActionType);
            Assert.Equal(@"C:\a.exe", launch.AppPath);
            Assert.Equal(9, launch.AppEventId);

            KeyInfo text = Assert.Single(loaded[1].profileData);
            Assert.Equal("Hello", text.TextContent);
            // Saved with empty StartKey and SendKey lists, the text key loads with a make step and
            // a break step in each, both with KeyCode 0 and an empty KeyDisplay.
            Assert.Equal(new[] { "0 0 KeyMake 0 ", "0 0 KeyBreak 0 " }, Steps(text.StartKey));
            Assert.Equal(new[] { "0 0 KeyMake 0 ", "0 0 KeyBreak 0 " }, Steps(text.SendKey));
        }

        static IEnumerable<string> Steps(List<MacrokeyContent> steps)
        {
            // Flattens a step to "KeyCode KeysGroup MakeBreak KeyDelay KeyDisplay", for example 17
            // 2 KeyMake 30 Ctrl, so a whole list compares as one array.
            return steps.Select(s => s.KeyCode + " " + s.KeysGroup + " " + s.KeyMakeBreak + " " + s.KeyDelay + " " + s.KeyDisplay);
        }

        [Fact]
        public void LoadActiveProfileReturnsTheSelectedProfileWithItsKeys()
        {
            XmlRW.Save2Xml(Profiles(), file);

            // Office is the only profile with IsSelected set, so it is the one returned, together
            // with its single key.
            ProfileInfo active = XmlRW.LoadActiveProfile(file);

            Assert.Equal("Office", active.ProfileName);
            Assert.Equal(1, active.ProfileIndex);
            Assert.Equal("Hello", Assert.Single(active.profileData).TextContent);
        }

        [Fact]
        public void ReadLanguageReturnsTheAttributeOrReadError()
        {
            File.WriteAllText(file, "<root><Language Title=\"Hello\" /></root>");

            Assert.Equal("Hello", XmlRW.ReadLanguage(file, "Title"));
            // An attribute missing from the Language element gives the text Read Error. instead of
            // an exception.
            Assert.Equal("Read Error.", XmlRW.ReadLanguage(file, "Missing"));
        }

        [Fact]
        public void LoadXmlFailsOnUnreadableFilesAndDropsOnlyBrokenKeys()
        {
            Assert.False(XmlRW.LoadXml(file + ".missing", out _));
            // An unclosed element makes the file unreadable as XML, which LoadXml also reports as
            // false.
            File.WriteAllText(file, "<root><Profile_0");
            Assert.False(XmlRW.LoadXml(file, out _));

            XmlRW.Save2Xml(Profiles(), file);
            // Changing F1's KeyCode to x keeps the document well formed but makes that one key
            // unparseable; the load still succeeds and keeps F3 and the Office key.
            string xml = File.ReadAllText(file).Replace("KeyCode=\"112\"", "KeyCode=\"x\"");
            File.WriteAllText(file, xml);

            Assert.True(XmlRW.LoadXml(file, out List<ProfileInfo> loaded));
            Assert.Equal(new[] { "F3" }, loaded[0].profileData.Select(k => k.KeyDisplay));
            Assert.Single(loaded[1].profileData);
        }
    }
}
