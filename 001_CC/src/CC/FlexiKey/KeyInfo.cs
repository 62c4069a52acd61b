/*
 * Key assignment data for the profile model. The three step lists start empty rather than null, so
 * callers can add steps straight away. Only the fields matching ActionType are read when printing.
 */
using System.Collections.Generic;

namespace CC.FlexiKey
{
    /// <summary>
    /// One key of a profile and the action assigned to it.
    /// </summary>
    public class KeyInfo
    {
        public KeyGlobal.DeviceType Device { get; set; }
        public KeyGlobal.KeyActionType ActionType { get; set; }
        public int KeyCode { get; set; }
        public string KeyName { get; set; }
        public string KeyDisplay { get; set; }
        public bool IsKeypressDelay { get; set; }
        public string Tip { get; set; }
        public string CheckBoxName { get; set; }

        // keypress
        public List<MacrokeyContent> MacroKey { get; set; } = new List<MacrokeyContent>();

        // launch
        public string AppPath { get; set; }
        /// <summary>
        /// AppEventId is kept next to AppPath and comes back unchanged after a save and load; the
        /// tests use 9.
        /// </summary>
        public int AppEventId { get; set; }

        // text
        public List<MacrokeyContent> StartKey { get; set; } = new List<MacrokeyContent>();
        public string TextContent { get; set; }
        public List<MacrokeyContent> SendKey { get; set; } = new List<MacrokeyContent>();
    }
}
