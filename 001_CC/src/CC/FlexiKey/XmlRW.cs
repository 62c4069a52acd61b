/*
 * Converts a list of key-mapping profiles to and from an XML file and reads single attributes from
 * a language file. Save2Xml builds the whole document in memory under a root element: one Profile_
 * element per profile, one Set_ element per assigned key, and child elements whose shape depends
 * on the key's action type. LoadXml walks the same tree back into ProfileInfo and KeyInfo objects.
 * LoadActiveProfile reads only the first selected profile. Both loaders pass each macro child
 * element through AddMacroKeyData, which turns the attribute strings back into MacrokeyContent
 * values, so the attribute names written and read have to stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace CC.FlexiKey
{
    /// <summary>
    /// Has no fields; each method builds or loads its own XmlDocument, so calls share nothing but
    /// the file on disk and can run in any order.
    /// </summary>
    public class XmlRW
    {
        /// <summary>
        /// Overwrites the file at filename with every profile in the list, in list order. Only
        /// keypress, launch and text actions get child elements; any other assigned action type is
        /// stored with its base attributes alone.
        /// </summary>
        public static void Save2Xml(List<ProfileInfo> _profileInfo, string filename)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // Writes the declaration as version 1.0, UTF-8, standalone yes ahead of the single
            // root element.
            XmlDeclaration xmlDeclaration = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", "yes");

            xmlDoc.AppendChild(xmlDeclaration);
            XmlElement root = xmlDoc.CreateElement("root");

            xmlDoc.AppendChild(root);

            foreach (ProfileInfo profile in _profileInfo)
            {
                Console.WriteLine("Save2Xml Profile_" + profile.ProfileIndex);
                // The element name carries the stored ProfileIndex. The loaders ignore this name
                // and renumber profiles by document position, so saved indices 3 and 5 come back
                // as 0 and 1.
                XmlElement profileElement = xmlDoc.CreateElement("Profile_" + profile.ProfileIndex);
                profileElement.SetAttribute("Name", profile.ProfileName);
                // Booleans are stored as 0 or 1 and read back through Convert.ToInt32. The root's
                // Active attribute is overwritten by each selected profile, so with two selected
                // profiles it holds the later one's index. Neither loader here reads Active.
                profileElement.SetAttribute("IsSelected", Convert.ToInt32(profile.IsSelected).ToString());

                //儲存最近選擇Profile的位置
                if (profile.IsSelected == true)
                    root.SetAttribute("Active", profile.ProfileIndex.ToString());

                profileElement.SetAttribute("CurrentDevice", profile.CurrentDevice.ToString());
                profileElement.SetAttribute("IsKbEnable", Convert.ToInt32(profile.IsKbEnable).ToString());
                profileElement.SetAttribute("IsMouseEnable", Convert.ToInt32(profile.IsMouseEnable).ToString());
                profileElement.SetAttribute("Icon", profile.ProfileIconPath);
                root.AppendChild(profileElement);

                // count is the 1-based position in profileData and is not reset for skipped keys.
                // For entries [keypress, UnAssigned, launch] the elements are Set_1 and Set_3,
                // leaving a gap where the unassigned key was.
                int count = 0;
                int groupNumber = 0;
                foreach (var objKeyInfo in profile.profileData)
                {
                    // Incremented before the UnAssigned check so that element numbers track list
                    // positions rather than the number of saved keys.
                    count++;

                    if (objKeyInfo.ActionType == KeyGlobal.KeyActionType.UnAssigned)
                        continue;

                    XmlElement keyElement = xmlDoc.CreateElement("Set_" + count);
                    keyElement.SetAttribute("Device", Convert.ToString((int)objKeyInfo.Device));
                    keyElement.SetAttribute("KeyCode", objKeyInfo.KeyCode.ToString());
                    keyElement.SetAttribute("UiName", objKeyInfo.KeyName);
                    keyElement.SetAttribute("KeyDisplay", objKeyInfo.KeyDisplay);

                    // The action type is stored as its integer value, and the loaders cast it
                    // straight back to KeyActionType.
                    keyElement.SetAttribute("Action", Convert.ToString((int)objKeyInfo.ActionType));//根據不同的Action決定儲存不同的資訊

                    keyElement.SetAttribute("IsKeypressDelay", Convert.ToInt32(objKeyInfo.IsKeypressDelay).ToString());

                    keyElement.SetAttribute("Tip", objKeyInfo.Tip);
                    keyElement.SetAttribute("CheckBoxName", objKeyInfo.CheckBoxName);

                    profileElement.AppendChild(keyElement);



                    // The order of children written here is the order the loaders see them in. For
                    // text keys that order is StartKey entries, then one Text element, then
                    // SendKey entries.
                    switch (objKeyInfo.ActionType)
                    {
                        case KeyGlobal.KeyActionType.keypress:
                            {
                                // Macro steps are named Index_0, Index_1 and so on in MacroKey
                                // order. Only document order matters on load, because the names
                                // are not parsed.
                                groupNumber = 0;

                                foreach (MacrokeyContent keyContent in objKeyInfo.MacroKey)
                                {
                                    XmlElement childElement = xmlDoc.CreateElement("Index_" + groupNumber);
                                    childElement.SetAttribute("KeyCode", keyContent.KeyCode.ToString());
                                    childElement.SetAttribute("KeysGroup", keyContent.KeysGroup.ToString());
                                    // Enum ToString writes the member name, such as KeyMake, which
                                    // is the exact string AddMacroKeyData compares against when
                                    // loading.
                                    childElement.SetAttribute("KeyMakeBreak", keyContent.KeyMakeBreak.ToString());
                                    childElement.SetAttribute("KeyDelay", keyContent.KeyDelay.ToString());
                                    childElement.SetAttribute("KeyDisplay", keyContent.KeyDisplay);
                                    ++groupNumber;
                                    keyElement.AppendChild(childElement);
                                }

                                break;
                            }

                        case KeyGlobal.KeyActionType.launch:
                            {
                                groupNumber = 0;

                                {
                                    // A launch key always gets exactly one child, Index_0, holding
                                    // the application path and event id.
                                    XmlElement childElement = xmlDoc.CreateElement("Index_" + groupNumber);
                                    childElement.SetAttribute("AppPath", objKeyInfo.AppPath);
                                    childElement.SetAttribute("AppEventId", objKeyInfo.AppEventId.ToString());
                                    keyElement.AppendChild(childElement);
                                }

                                break;
                            }



                        case KeyGlobal.KeyActionType.text:
                            {
                                groupNumber = 0;

                                // An empty StartKey list is filled in place with a zero make/break
                                // pair, so this save changes the caller's KeyInfo. A text key with
                                // no start keys reloads with these two zero entries instead of an
                                // empty list.
                                if (objKeyInfo.StartKey.Count == 0)
                                {
                                    MacrokeyContent keyMake = new MacrokeyContent();
                                    keyMake.KeyCode = 0;
                                    keyMake.KeyDelay = 0;
                                    keyMake.KeyDisplay = "";
                                    keyMake.KeyMakeBreak = KeyGlobal.MakeBreak.KeyMake;
                                    keyMake.KeysGroup = 0;
                                    objKeyInfo.StartKey.Add(keyMake);

                                    MacrokeyContent keyBreak = new MacrokeyContent();
                                    keyBreak.KeyCode = 0;
                                    keyBreak.KeyDelay = 0;
                                    keyBreak.KeyDisplay = "";
                                    keyBreak.KeyMakeBreak = KeyGlobal.MakeBreak.KeyBreak;
                                    keyBreak.KeysGroup = 0;
                                    objKeyInfo.StartKey.Add(keyBreak);
                                }

                                foreach (MacrokeyContent keyContent in objKeyInfo.StartKey)
                                {
                                    // StartKey and SendKey elements carry no KeysGroup attribute.
                                    // AddMacroKeyData only reads KeysGroup for keypress actions
                                    // for this reason.
                                    XmlElement childElement = xmlDoc.CreateElement("StartKey");
                                    childElement.SetAttribute("KeyCode", keyContent.KeyCode.ToString());
                                    childElement.SetAttribute("KeyMakeBreak", keyContent.KeyMakeBreak.ToString());
                                    childElement.SetAttribute("KeyDelay", keyContent.KeyDelay.ToString());
                                    childElement.SetAttribute("KeyDisplay", keyContent.KeyDisplay);
                                    keyElement.AppendChild(childElement);
                                    groupNumber++;
                                }

                                {
                                    // A single Text element holds the whole text, stored as the
                                    // TextContent attribute.
                                    XmlElement childElement = xmlDoc.CreateElement("Text");
                                    childElement.SetAttribute("TextContent", objKeyInfo.TextContent);

                                    keyElement.AppendChild(childElement);
                                }

                                groupNumber = 0;

                                // Same placeholder rule as StartKey: an empty SendKey list gets
                                // the zero make/break pair added to the caller's object before it
                                // is written.
                                if (objKeyInfo.SendKey.Count == 0)
                                {
                                    MacrokeyContent keyMake = new MacrokeyContent();
                                    keyMake.KeyCode = 0;
                                    keyMake.KeyDelay = 0;
                                    keyMake.KeyDisplay = "";
                                    keyMake.KeyMakeBreak = KeyGlobal.MakeBreak.KeyMake;
                                    keyMake.KeysGroup = 0;
                                    objKeyInfo.SendKey.Add(keyMake);

                                    MacrokeyContent keyBreak = new MacrokeyContent();
                                    keyBreak.KeyCode = 0;
                                    keyBreak.KeyDelay = 0;
                                    keyBreak.KeyDisplay = "";
                                    keyBreak.KeyMakeBreak = KeyGlobal.MakeBreak.KeyBreak;
                                    keyBreak.KeysGroup = 0;
                                    objKeyInfo.SendKey.Add(keyBreak);
                                }

                                foreach (MacrokeyContent keyContent in objKeyInfo.SendKey)
                                {
                                    XmlElement childElement = xmlDoc.CreateElement("SendKey");
                                    childElement.SetAttribute("KeyCode", keyContent.KeyCode.ToString());
                                    childElement.SetAttribute("KeyMakeBreak", keyContent.KeyMakeBreak.ToString());
                                    childElement.SetAttribute("KeyDelay", keyContent.KeyDelay.ToString());
                                    childElement.SetAttribute("KeyDisplay", keyContent.KeyDisplay);
                                    keyElement.AppendChild(childElement);
                                    groupNumber++;
                                }

                                break;
                            }
                    }

                }


            }
            // Nothing above catches exceptions, so a failure to write the file reaches the caller
            // and leaves no partial result in memory.
            xmlDoc.Save(filename);
        }					

        /// <summary>
        /// Returns false on any error it does not handle per key. The out list may then already
        /// hold the profiles read before the failure, because each profile is added as soon as it
        /// is complete.
        /// </summary>
        public static bool LoadXml(string filename, out List<ProfileInfo> _profileInfo)
        {
            // Assigned before the try so the caller always gets a non-null list, even when Load
            // throws.
            _profileInfo = new List<ProfileInfo>();
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(filename);
                // The XPath name is relative to the document node, so it matches the document
                // element only if that element is named root. Any other file yields an empty list
                // and a true result.
                XmlNodeList rootList = xmlDoc.SelectNodes("root");
                for (int i = 0, j = rootList.Count; i < j; i++)
                {
                    int index = 0;
                    // Every child of root is treated as a profile. A child that lacks any of the
                    // attributes read below throws NullReferenceException, which ends the whole
                    // load with false.
                    foreach (XmlNode profileNode in rootList.Item(i).ChildNodes)
                    {
                        ProfileInfo profile = new ProfileInfo();
                        profile.ProfileName = profileNode.Attributes["Name"].Value;
                        profile.IsSelected = Convert.ToBoolean(Convert.ToInt32(profileNode.Attributes["IsSelected"].Value));

                        profile.CurrentDevice = Convert.ToInt32(profileNode.Attributes["CurrentDevice"].Value);
                        profile.IsKbEnable = Convert.ToBoolean(Convert.ToInt32(profileNode.Attributes["IsKbEnable"].Value));
                        profile.IsMouseEnable = Convert.ToBoolean(Convert.ToInt32(profileNode.Attributes["IsMouseEnable"].Value));
                        profile.ProfileIconPath = profileNode.Attributes["Icon"].Value;
                        // The index comes from document position, not from the Profile_ element
                        // name, so loaded profiles are always numbered 0, 1, 2 and so on.
                        profile.ProfileIndex = index;
                        index++;
                        Console.WriteLine("LoadXml prfile index=" + profile.ProfileIndex);
                        
                        foreach (XmlNode keyNode in profileNode.ChildNodes)
                        {
                            // Only children whose name contains Set_ become keys; other child
                            // elements of a profile are skipped silently.
                            if (keyNode.Name.Contains("Set_"))
                            {
                                // A key with a missing or non-numeric attribute throws inside this
                                // try. That key is dropped before it reaches profileData, and the
                                // other keys and profiles still load.
                                try
                                {
                                    KeyInfo keyObj = new KeyInfo();
                                    keyObj.Device = (KeyGlobal.DeviceType)Convert.ToInt32(keyNode.Attributes["Device"].Value);
                                    keyObj.ActionType = (KeyGlobal.KeyActionType)Convert.ToInt32(keyNode.Attributes["Action"].Value);
                                    keyObj.KeyCode = Convert.ToInt32(keyNode.Attributes["KeyCode"].Value);
                                    keyObj.KeyDisplay = keyNode.Attributes["KeyDisplay"].Value;
                                    keyObj.KeyName = keyNode.Attributes["UiName"].Value;
                                    keyObj.Tip = keyNode.Attributes["Tip"].Value;
                                    keyObj.IsKeypressDelay = Convert.ToBoolean(Convert.ToInt32(keyNode.Attributes["IsKeypressDelay"].Value));
                                    keyObj.CheckBoxName = keyNode.Attributes["CheckBoxName"].Value;


                                    // The switch runs once per child element, so each child adds
                                    // one macro entry or overwrites one set of fields. Action
                                    // types outside these three cases keep no child data.
                                    foreach (XmlNode childNode in keyNode.ChildNodes)
                                    {
                                        switch (keyObj.ActionType)
                                        {
                                            case KeyGlobal.KeyActionType.keypress:
                                                {
                                                    // Each Index_ child appends one MacrokeyContent, so
                                                    // macro steps come back in document order.
                                                    keyObj.MacroKey = AddMacroKeyData(childNode, keyObj.MacroKey, KeyGlobal.KeyActionType.keypress);
                                                    break;
                                                }

                                            case KeyGlobal.KeyActionType.launch:
                                                {
                                                    // Only one launch child is written. If several were
                                                    // present, the last one's values would remain.
                                                    keyObj.AppPath = childNode.Attributes["AppPath"].Value;
                                                    keyObj.AppEventId = Convert.ToInt32(childNode.Attributes["AppEventId"].Value);
                                                    break;
                                                }

                                            case KeyGlobal.KeyActionType.text:
                                                {
                                                    // Children are sorted into StartKey, Text and
                                                    // SendKey lists by substring match on the element
                                                    // name.
                                                    if (childNode.Name.Contains("StartKey"))
                                                        keyObj.StartKey = AddMacroKeyData(childNode, keyObj.StartKey, KeyGlobal.KeyActionType.text);

                                                    if (childNode.Name.Contains("Text"))
                                                        keyObj.TextContent = childNode.Attributes["TextContent"].Value;

                                                    if (childNode.Name.Contains("SendKey"))
                                                        keyObj.SendKey = AddMacroKeyData(childNode, keyObj.SendKey, KeyGlobal.KeyActionType.text);

                                                    break;
                                                }
                                        }
                                    }
                                    profile.profileData.Add(keyObj);
                                }
                                catch
                                {

                                }

                            }

                        }

                        // Added only after all its keys are read, so a profile that fails midway
                        // never appears in the list.
                        _profileInfo.Add(profile);
                    }
                }
            }
            catch
            {
                // Covers file-not-found, malformed XML and missing profile attributes alike; the
                // caller cannot tell which occurred.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the first profile whose IsSelected is 1, or a freshly constructed ProfileInfo if
        /// none is selected or the root is missing. It has no try, so load and parse errors reach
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
                foreach (XmlNode profileNode in rootList.Item(i).ChildNodes)
                {
                    // The index is taken before the selection check, so it counts unselected
                    // profiles too. If the third child is the selected one, its ProfileIndex is 2,
                    // matching what LoadXml assigns.
                    int profileIndex = index++;
                    bool isSelected = Convert.ToBoolean(Convert.ToInt32(profileNode.Attributes["IsSelected"].Value));
                    if (isSelected == false)
                        continue;

                    profileInfo.ProfileName = profileNode.Attributes["Name"].Value;
                    profileInfo.IsSelected = isSelected;
                    profileInfo.ProfileIconPath = profileNode.Attributes["Icon"].Value;
                    profileInfo.ProfileIndex = profileIndex;
                    Console.WriteLine("LoadActiveProfile prfile index=" + profileInfo.ProfileIndex);
                    profileInfo.CurrentDevice = Convert.ToInt32(profileNode.Attributes["CurrentDevice"].Value);
                    profileInfo.IsKbEnable = Convert.ToBoolean(Convert.ToInt32(profileNode.Attributes["IsKbEnable"].Value));
                    profileInfo.IsMouseEnable = Convert.ToBoolean(Convert.ToInt32(profileNode.Attributes["IsMouseEnable"].Value));

                    // Unlike LoadXml, every child is read as a key without a Set_ name check or
                    // per-key try. One bad key element makes the whole call throw.
                    foreach (XmlNode keyNode in profileNode.ChildNodes)
                    {
                        // Reads fewer fields than LoadXml: Device, UiName and CheckBoxName are
                        // left as a new KeyInfo has them.
                        KeyInfo keyInfo = new KeyInfo();

                        keyInfo.ActionType = (KeyGlobal.KeyActionType)Convert.ToInt32(keyNode.Attributes["Action"].Value);
                        keyInfo.IsKeypressDelay = Convert.ToBoolean(Convert.ToInt32(keyNode.Attributes["IsKeypressDelay"].Value));
                        keyInfo.KeyCode = Convert.ToInt32(keyNode.Attributes["KeyCode"].Value);
                        keyInfo.KeyDisplay = keyNode.Attributes["KeyDisplay"].Value;
                        keyInfo.Tip = keyNode.Attributes["Tip"].Value;

                        foreach (XmlNode childNode in keyNode.ChildNodes)
                        {
                            switch (keyInfo.ActionType)
                            {
                                case KeyGlobal.KeyActionType.keypress:
                                    {
                                        keyInfo.MacroKey = AddMacroKeyData(childNode, keyInfo.MacroKey, KeyGlobal.KeyActionType.keypress);
                                        break;
                                    }

                                case KeyGlobal.KeyActionType.launch:
                                    {
                                        keyInfo.AppPath = childNode.Attributes["AppPath"].Value;
                                        keyInfo.AppEventId = Convert.ToInt32(childNode.Attributes["AppEventId"].Value);
                                        break;
                                    }

                                case KeyGlobal.KeyActionType.text:
                                    {
                                        // Matches on Start rather than StartKey. With the element
                                        // names Save2Xml writes, it sorts the children the same
                                        // way as LoadXml.
                                        if (childNode.Name.Contains("Start"))
                                            keyInfo.StartKey = AddMacroKeyData(childNode, keyInfo.StartKey, KeyGlobal.KeyActionType.text);

                                        if (childNode.Name.Contains("Text"))
                                            keyInfo.TextContent = childNode.Attributes["TextContent"].Value;

                                        if (childNode.Name.Contains("SendKey"))
                                            keyInfo.SendKey = AddMacroKeyData(childNode, keyInfo.SendKey, KeyGlobal.KeyActionType.text);

                                        break;
                                    }
                            }
                        }

                        profileInfo.profileData.Add(keyInfo);                        
                    }
                    // Returns inside the loop, so any later profile marked selected is never
                    // looked at.
                    return profileInfo;
                }

                #endregion
            }

            return profileInfo;
        }

        /// <summary>
        /// Parses one macro-step element and appends it to the given list. It returns that same
        /// list, so the assignment at each call site keeps the same reference.
        /// </summary>
        private static List<MacrokeyContent> AddMacroKeyData(XmlNode data, List<MacrokeyContent> MacroKey, KeyGlobal.KeyActionType action)
        {
            MacrokeyContent keyData = new MacrokeyContent();
       
            // A missing attribute throws NullReferenceException and a non-numeric value throws
            // FormatException. Both reach the caller.
            keyData.KeyCode = Convert.ToInt32(data.Attributes["KeyCode"].Value);

            // Only the exact strings KeyMake and KeyBreak are recognised. Any other value leaves
            // KeyMakeBreak as the new MacrokeyContent has it.
            if (data.Attributes["KeyMakeBreak"].Value == "KeyMake")
                keyData.KeyMakeBreak = KeyGlobal.MakeBreak.KeyMake;
            else if (data.Attributes["KeyMakeBreak"].Value == "KeyBreak")
                keyData.KeyMakeBreak = KeyGlobal.MakeBreak.KeyBreak;

            keyData.KeyDelay = Convert.ToInt32(data.Attributes["KeyDelay"].Value);
            keyData.KeyDisplay = data.Attributes["KeyDisplay"].Value;

            // KeysGroup is read only for keypress steps. StartKey and SendKey elements have no
            // such attribute, and reading it for them would throw.
            if(action == KeyGlobal.KeyActionType.keypress)
                keyData.KeysGroup = Convert.ToInt32(data.Attributes["KeysGroup"].Value);

            // The step is appended, so calling this once per child element builds the list in
            // document order.
            MacroKey.Add(keyData);
            return MacroKey;
        }

        /// <summary>
        /// Returns the strKey attribute of the last child of the first root element. It returns an
        /// empty string if root has no children, or "Read Error." on a NullReferenceException.
        /// </summary>
        public static string ReadLanguage(string filename, string strKey)
        {
            string value = "";
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(filename);
                XmlNodeList rootList = xmlDoc.SelectNodes("root");
                // Each child overwrites value, so only the last child's attribute is returned. A
                // missing root makes Item(0) null, which raises the handled exception.
                foreach (XmlNode node in rootList.Item(0).ChildNodes)
                {
                    value = node.Attributes[strKey].Value;
                }
            }
            catch (NullReferenceException)
            {
                // Also returned when any child lacks the strKey attribute. Other failures, such as
                // a missing file or malformed XML, are not caught here and reach the caller.
                return "Read Error.";
            }
            return value;
        }


    }
}
