using System.Collections.Generic;

namespace CC.FlexiKey
{
    /// <summary>
    /// One profile: its settings and the keys assigned in it.
    /// </summary>
    public class ProfileInfo
    {
        public int ProfileIndex { get; set; }
        public string ProfileName { get; set; }
        public bool IsSelected { get; set; }
        public int CurrentDevice { get; set; }
        public bool IsKbEnable { get; set; }
        public bool IsMouseEnable { get; set; }
        public string ProfileIconPath { get; set; }
        public List<KeyInfo> profileData { get; set; } = new List<KeyInfo>();
    }
}
