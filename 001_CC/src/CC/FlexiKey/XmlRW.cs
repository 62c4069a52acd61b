using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace CC.FlexiKey
{
    /// <summary>
    /// Reads and writes profile files whose element names carry indexes: Profile_N under root,
    /// Set_N under each profile, and Index_N, StartKey, Text and SendKey under each Set_N.
    /// </summary>
    public class XmlRW
    {
        /// <summary>
        /// Writes every profile to filename, replacing the file. Text actions with an empty
        /// StartKey or SendKey list get a placeholder make/break pair added to the caller's own
        /// list, so the passed-in objects are changed.
        /// </summary>
        public static void Save2Xml(List<ProfileInfo> _profileInfo, string filename)
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xdMyXmlDeclaration = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", "yes");

            xmlDoc.AppendChild(xdMyXmlDeclaration);
            XmlElement root = xmlDoc.CreateElement("root");

            xmlDoc.AppendChild(root);

            foreach (ProfileInfo obj in _profileInfo)
            {
                XmlElement filter = null;
                Console.WriteLine("Save2Xml Profile_" + obj.ProfileIndex);
                // The element name carries the ProfileIndex, but the loaders ignore the name and
                // number profiles by their order in the file, so indexes that are not 0, 1, 2...
                // in list order come back renumbered.
                filter = xmlDoc.CreateElement("Profile_" + obj.ProfileIndex.ToString());          
                filter.SetAttribute("Name", obj.ProfileName);
                filter.SetAttribute("IsSelected", Convert.ToInt32(obj.IsSelected).ToString());

                //儲存最近選擇Profile的位置
                if (obj.IsSelected == true)
                    root.SetAttribute("Active", obj.ProfileIndex.ToString());

                filter.SetAttribute("CurrentDevice", obj.CurrentDevice.ToString());
                filter.SetAttribute("IsKbEnable", Convert.ToInt32(obj.IsKbEnable).ToString());
                filter.SetAttribute("IsMouseEnable", Convert.ToInt32(obj.IsMouseEnable).ToString());
                filter.SetAttribute("Icon", obj.ProfileIconPath);
                root.AppendChild(filter);

                int count = 0;
                int groupNumber = 0;
                foreach (var objKeyInfo in obj.profileData)
                {
                    // Counted before the UnAssigned skip, so Set_ numbers follow the position in
                    // profileData and have gaps where keys are unassigned; for example, with keys
                    // 1 and 3 assigned the elements are Set_1 and Set_3.
                    count++;

                    if (objKeyInfo.ActionType == KeyGlobal.KeyActionType.UnAssigned)
                        continue;

                    XmlElement filter2 = null;
                    filter2 = xmlDoc.CreateElement("Set_" + count);
                    filter2.SetAttribute("Device", Convert.ToString((int)objKeyInfo.Device));
                    filter2.SetAttribute("KeyCode", objKeyInfo.KeyCode.ToString());
                    filter2.SetAttribute("UiName", objKeyInfo.KeyName);
                    filter2.SetAttribute("KeyDisplay", objKeyInfo.KeyDisplay);

                    filter2.SetAttribute("Action", Convert.ToString((int)objKeyInfo.ActionType));//根據不同的Action決定儲存不同的資訊

                    filter2.SetAttribute("IsKeypressDelay", Convert.ToInt32(objKeyInfo.IsKeypressDelay).ToString());

                    filter2.SetAttribute("Tip", objKeyInfo.Tip);
                    filter2.SetAttribute("CheckBoxName", objKeyInfo.CheckBoxName);

                    filter.AppendChild(filter2);



                    switch (objKeyInfo.ActionType)
                    {
                        case KeyGlobal.KeyActionType.keypress:
                            {
                                // Restarts at zero for each key, so the macro steps of every Set_
                                // are numbered Index_0, Index_1, and so on.
                                groupNumber = 0;

                                foreach (MacrokeyContent obj2 in objKeyInfo.MacroKey)
                                {
                                    XmlElement filter3 = null;
                                    filter3 = xmlDoc.CreateElement("Index_" + groupNumber);
                                    filter3.SetAttribute("KeyCode", obj2.KeyCode.ToString());
                                    filter3.SetAttribute("KeysGroup", obj2.KeysGroup.ToString());
                                    filter3.SetAttribute("KeyMakeBreak", obj2.KeyMakeBreak.ToString());
                                    filter3.SetAttribute("KeyDelay", obj2.KeyDelay.ToString());
                                    filter3.SetAttribute("KeyDisplay", obj2.KeyDisplay);
                                    ++groupNumber;
                                    filter2.AppendChild(filter3);
                                }

                                break;
                            }

                        case KeyGlobal.KeyActionType.launch:
                            {
                                // A launch action always writes exactly one child, Index_0.
                                groupNumber = 0;

                                {
                                    XmlElement filter3 = null;
                                    filter3 = xmlDoc.CreateElement("Index_" + groupNumber);
                                    filter3.SetAttribute("AppPath", objKeyInfo.AppPath);
                                    filter3.SetAttribute("AppEventId", objKeyInfo.AppEventId.ToString());
                                    filter2.AppendChild(filter3);
                                }

                                break;
                            }



                        case KeyGlobal.KeyActionType.text:
                            {
                                groupNumber = 0;

                                // An empty list gets a KeyMake and a KeyBreak entry with code 0,
                                // so a text action always saves at least two StartKey elements.
                                if (objKeyInfo.StartKey.Count == 0)
                                {
                                    MacrokeyContent keyInfo = new MacrokeyContent();
                                    keyInfo.KeyCode = 0;
                                    keyInfo.KeyDelay = 0;
                                    keyInfo.KeyDisplay = "";
                                    keyInfo.KeyMakeBreak = KeyGlobal.MakeBreak.KeyMake;
                                    keyInfo.KeysGroup = 0;
                                    objKeyInfo.StartKey.Add(keyInfo);

                                    MacrokeyContent keyInfo2 = new MacrokeyContent();
                                    keyInfo2.KeyCode = 0;
                                    keyInfo2.KeyDelay = 0;
                                    keyInfo2.KeyDisplay = "";
                                    keyInfo2.KeyMakeBreak = KeyGlobal.MakeBreak.KeyBreak;
                                    keyInfo2.KeysGroup = 0;
                                    objKeyInfo.StartKey.Add(keyInfo2);
                                }

                                foreach (MacrokeyContent obj2 in objKeyInfo.StartKey)
                                {
                                    XmlElement filter3 = null;
                                    filter3 = xmlDoc.CreateElement("StartKey");
                                    filter3.SetAttribute("KeyCode", obj2.KeyCode.ToString());
                                    filter3.SetAttribute("KeyMakeBreak", obj2.KeyMakeBreak.ToString());
                                    filter3.SetAttribute("KeyDelay", obj2.KeyDelay.ToString());
                                    filter3.SetAttribute("KeyDisplay", obj2.KeyDisplay);
                                    filter2.AppendChild(filter3);
                                    groupNumber++;
                                }

                                {
                                    XmlElement filter3 = null;
                                    // The order StartKey, Text, SendKey is the order the loaders
                                    // meet the children in, but they sort the children by name,
                                    // not by position.
                                    filter3 = xmlDoc.CreateElement("Text");
                                    filter3.SetAttribute("TextContent", objKeyInfo.TextContent);

                                    filter2.AppendChild(filter3);
                                }

                                groupNumber = 0;

                                if (objKeyInfo.SendKey.Count == 0)
                                {
                                    MacrokeyContent keyInfo = new MacrokeyContent();
                                    keyInfo.KeyCode = 0;
                                    keyInfo.KeyDelay = 0;
                                    keyInfo.KeyDisplay = "";
                                    keyInfo.KeyMakeBreak = KeyGlobal.MakeBreak.KeyMake;
                                    keyInfo.KeysGroup = 0;
                                    objKeyInfo.SendKey.Add(keyInfo);

                                    MacrokeyContent keyInfo2 = new MacrokeyContent();
                                    keyInfo2.KeyCode = 0;
                                    keyInfo2.KeyDelay = 0;
                                    keyInfo2.KeyDisplay = "";
                                    keyInfo2.KeyMakeBreak = KeyGlobal.MakeBreak.KeyBreak;
                                    keyInfo2.KeysGroup = 0;
                                    objKeyInfo.SendKey.Add(keyInfo2);
                                }

                                foreach (MacrokeyContent obj2 in objKeyInfo.SendKey)
                                {
                                    XmlElement filter3 = null;
                                    filter3 = xmlDoc.CreateElement("SendKey");
                                    filter3.SetAttribute("KeyCode", obj2.KeyCode.ToString());
                                    filter3.SetAttribute("KeyMakeBreak", obj2.KeyMakeBreak.ToString());
                                    filter3.SetAttribute("KeyDelay", obj2.KeyDelay.ToString());
                                    filter3.SetAttribute("KeyDisplay", obj2.KeyDisplay);
                                    filter2.AppendChild(filter3);
                                    groupNumber++;
                                }

                                break;
                            }
                    }

                }


            }
            // Nothing is written to disk until the whole document is built, so an exception above
            // leaves the old file as it was.
            xmlDoc.Save(filename);
        }					

        /// <summary>
        /// Returns false if the file cannot be read or a profile element is missing one of its
        /// attributes; profiles read before the failure are still left in _profileInfo. A Set_
        /// element that fails to parse is dropped and its siblings are still loaded.
        /// </summary>
        public static bool LoadXml(string filename, out List<ProfileInfo> _profileInfo)
        {
            _profileInfo = new List<ProfileInfo>();
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(filename);
                // A well-formed XML document has only one root element, so this loop runs at most
                // once.
                XmlNodeList rootList = xmlDoc.SelectNodes("root");
                for (int i = 0, j = rootList.Count; i < j; i++)
                {
                    int index = 0;
                    foreach (XmlNode obj in rootList.Item(i).ChildNodes)
                    {
                        ProfileInfo profilePraremeter = new ProfileInfo();
                        profilePraremeter.ProfileName = obj.Attributes["Name"].Value;
                        profilePraremeter.IsSelected = Convert.ToBoolean(Convert.ToInt32(obj.Attributes["IsSelected"].Value));

                        profilePraremeter.CurrentDevice = Convert.ToInt32(obj.Attributes["CurrentDevice"].Value);
                        profilePraremeter.IsKbEnable = Convert.ToBoolean(Convert.ToInt32(obj.Attributes["IsKbEnable"].Value));
                        profilePraremeter.IsMouseEnable = Convert.ToBoolean(Convert.ToInt32(obj.Attributes["IsMouseEnable"].Value));
                        profilePraremeter.ProfileIconPath = obj.Attributes["Icon"].Value;
                        // The index comes from the element's position among root's children, not
                        // from the number in its Profile_ name.
                        profilePraremeter.ProfileIndex = index;
                        index++;
                        Console.WriteLine("LoadXml prfile index=" + profilePraremeter.ProfileIndex);
                        
                        foreach (XmlNode obj2 in obj.ChildNodes)
                        {
                            // Other child nodes are skipped. This includes comments and whitespace
                            // when whitespace is preserved.
                            if (obj2.Name.Contains("Set_"))
                            {
                                try
                                {
                                    // The key's position in profileData is not restored from the
                                    // Set_ number. Keys that were UnAssigned on save are absent,
                                    // so later keys move up.
                                    KeyInfo keyObj = new KeyInfo();
                                    keyObj.Device = (KeyGlobal.DeviceType)Convert.ToInt32(obj2.Attributes["Device"].Value);
                                    keyObj.ActionType = (KeyGlobal.KeyActionType)Convert.ToInt32(obj2.Attributes["Action"].Value);
                                    keyObj.KeyCode = Convert.ToInt32(obj2.Attributes["KeyCode"].Value);
                                    keyObj.KeyDisplay = obj2.Attributes["KeyDisplay"].Value;
                                    keyObj.KeyName = obj2.Attributes["UiName"].Value;
                                    keyObj.Tip = obj2.Attributes["Tip"].Value;
                                    keyObj.IsKeypressDelay = Convert.ToBoolean(Convert.ToInt32(obj2.Attributes["IsKeypressDelay"].Value));
                                    keyObj.CheckBoxName = obj2.Attributes["CheckBoxName"].Value;


                                    foreach (XmlNode obj3 in obj2.ChildNodes)
                                    {
                                        // Each child element is read according to the parent's
                                        // Action. With a launch action, a later child overwrites
                                        // the values from an earlier one.
                                        switch (keyObj.ActionType)
                                        {
                                            case KeyGlobal.KeyActionType.keypress:
                                                {
                                                    keyObj.MacroKey = AddMacroKeyData(obj3, keyObj.MacroKey, KeyGlobal.KeyActionType.keypress);
                                                    break;
                                                }

                                            case KeyGlobal.KeyActionType.launch:
                                                {
                                                    keyObj.AppPath = obj3.Attributes["AppPath"].Value;
                                                    keyObj.AppEventId = Convert.ToInt32(obj3.Attributes["AppEventId"].Value);
                                                    break;
                                                }

                                            case KeyGlobal.KeyActionType.text:
                                                {
                                                    // The name tests use Contains, so an element named
                                                    // Text matches only the TextContent branch, and
                                                    // StartKey or SendKey does not match "Text".
                                                    if (obj3.Name.Contains("StartKey"))
                                                        keyObj.StartKey = AddMacroKeyData(obj3, keyObj.StartKey, KeyGlobal.KeyActionType.text);

                                                    if (obj3.Name.Contains("Text"))
                                                        keyObj.TextContent = obj3.Attributes["TextContent"].Value;

                                                    if (obj3.Name.Contains("SendKey"))
                                                        keyObj.SendKey = AddMacroKeyData(obj3, keyObj.SendKey, KeyGlobal.KeyActionType.text);

                                                    break;
                                                }
                                        }
                                    }
                                    // Added only after every attribute and child has parsed; any
                                    // exception in between is swallowed by the empty catch and the
                                    // key is dropped.
                                    profilePraremeter.profileData.Add(keyObj);
                                }
                                catch
                                {

                                }

                            }

                        }

                        _profileInfo.Add(profilePraremeter);
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the first profile marked IsSelected, with its position-based index. If none is
        /// marked, an empty ProfileInfo is returned. Load and parse errors are not caught and reach
        /// the caller.
        /// </summary>
        public static ProfileInfo LoadActiveProfile(string filename)
        {
            ProfileInfo profileInfo = new ProfileInfo();
            
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(filename);
            XmlNodeList rootList = xmlDoc.SelectNodes("root");
            for (int i = 0, j = rootList.Count; i < j; i++)
            {
                #region profile
                int index = 0;
                foreach (XmlNode obj in rootList.Item(i).ChildNodes)
                {
                    // Counts every profile, including unselected ones, so the index matches the
                    // one LoadXml assigns.
                    int profileIndex = index++;
                    bool isSelected = Convert.ToBoolean(Convert.ToInt32(obj.Attributes["IsSelected"].Value));
                    if (isSelected == false)
                        continue;

                    profileInfo.ProfileName = obj.Attributes["Name"].Value;
                    profileInfo.IsSelected = isSelected;
                    profileInfo.ProfileIconPath = obj.Attributes["Icon"].Value;
                    profileInfo.ProfileIndex = profileIndex;
                    Console.WriteLine("LoadActiveProfile prfile index=" + profileInfo.ProfileIndex);
                    profileInfo.CurrentDevice = Convert.ToInt32(obj.Attributes["CurrentDevice"].Value);
                    profileInfo.IsKbEnable = Convert.ToBoolean(Convert.ToInt32(obj.Attributes["IsKbEnable"].Value));
                    profileInfo.IsMouseEnable = Convert.ToBoolean(Convert.ToInt32(obj.Attributes["IsMouseEnable"].Value));

                    // Unlike LoadXml, every child is treated as a key entry, with no Set_ name
                    // check and no per-key catch. A malformed or non-element child throws out of
                    // the method. Device, UiName and CheckBoxName are not read.
                    foreach (XmlNode obj2 in obj.ChildNodes)
                    {
                        KeyInfo keyInfo = new KeyInfo();

                        keyInfo.ActionType = (KeyGlobal.KeyActionType)Convert.ToInt32(obj2.Attributes["Action"].Value);
                        keyInfo.IsKeypressDelay = Convert.ToBoolean(Convert.ToInt32(obj2.Attributes["IsKeypressDelay"].Value));
                        keyInfo.KeyCode = Convert.ToInt32(obj2.Attributes["KeyCode"].Value);
                        keyInfo.KeyDisplay = obj2.Attributes["KeyDisplay"].Value;
                        keyInfo.Tip = obj2.Attributes["Tip"].Value;

                        foreach (XmlNode obj3 in obj2.ChildNodes)
                        {
                            switch (keyInfo.ActionType)
                            {
                                case KeyGlobal.KeyActionType.keypress:
                                    {
                                        keyInfo.MacroKey = AddMacroKeyData(obj3, keyInfo.MacroKey, KeyGlobal.KeyActionType.keypress);
                                        break;
                                    }

                                case KeyGlobal.KeyActionType.launch:
                                    {
                                        keyInfo.AppPath = obj3.Attributes["AppPath"].Value;
                                        keyInfo.AppEventId = Convert.ToInt32(obj3.Attributes["AppEventId"].Value);
                                        break;
                                    }

                                case KeyGlobal.KeyActionType.text:
                                    {
                                        // Matches "Start" rather than "StartKey", so any child
                                        // name containing "Start" is parsed as a start key.
                                        if (obj3.Name.Contains("Start"))
                                            keyInfo.StartKey = AddMacroKeyData(obj3, keyInfo.StartKey, KeyGlobal.KeyActionType.text);

                                        if (obj3.Name.Contains("Text"))
                                            keyInfo.TextContent = obj3.Attributes["TextContent"].Value;

                                        if (obj3.Name.Contains("SendKey"))
                                            keyInfo.SendKey = AddMacroKeyData(obj3, keyInfo.SendKey, KeyGlobal.KeyActionType.text);

                                        break;
                                    }
                            }
                        }

                        profileInfo.profileData.Add(keyInfo);                        
                    }
                    // Stops at the first selected profile; any later selected profiles are
                    // ignored.
                    return profileInfo;
                }

                #endregion
            }

            return profileInfo;
        }

        /// <summary>
        /// Parses one macro step from data and appends it to MacroKey, which is changed in place
        /// and also returned. The list must not be null.
        /// </summary>
        private static List<MacrokeyContent> AddMacroKeyData(XmlNode data, List<MacrokeyContent> MacroKey, KeyGlobal.KeyActionType action)
        {
            MacrokeyContent keyData = new MacrokeyContent();
       
            keyData.KeyCode = Convert.ToInt32(data.Attributes["KeyCode"].Value);

            // Compares the strings Save2Xml writes from the enum name. Any other value leaves
            // KeyMakeBreak at the type's default.
            if (data.Attributes["KeyMakeBreak"].Value == "KeyMake")
                keyData.KeyMakeBreak = KeyGlobal.MakeBreak.KeyMake;
            else if (data.Attributes["KeyMakeBreak"].Value == "KeyBreak")
                keyData.KeyMakeBreak = KeyGlobal.MakeBreak.KeyBreak;

            keyData.KeyDelay = Convert.ToInt32(data.Attributes["KeyDelay"].Value);
            keyData.KeyDisplay = data.Attributes["KeyDisplay"].Value;

            // KeysGroup is written only for keypress steps, so text StartKey and SendKey elements
            // have none to read.
            if(action == KeyGlobal.KeyActionType.keypress)
                keyData.KeysGroup = Convert.ToInt32(data.Attributes["KeysGroup"].Value);

            MacroKey.Add(keyData);
            return MacroKey;
        }

        /// <summary>
        /// Returns the strKey attribute of the last child of root. A missing file or attribute ends
        /// in a NullReferenceException and the literal "Read Error." Other exceptions, such as a
        /// parse error, propagate. Without children the result is an empty string.
        /// </summary>
        public static string ReadLanguage(string filename, string strKey)
        {
            string value = "";
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(filename);
                XmlNodeList rootList = xmlDoc.SelectNodes("root");
                foreach (XmlNode obj in rootList.Item(0).ChildNodes)
                {
                    value = obj.Attributes[strKey].Value;
                }
            }
            catch (NullReferenceException)
            {
                return "Read Error.";
            }
            return value;
        }


    }
}
