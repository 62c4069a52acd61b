namespace CC.FlexiKey
{
    /// <summary>
    /// Enums shared by the profile model; XmlRW stores each value as its number.
    /// </summary>
    public class KeyGlobal
    {
        public enum KeyActionType
        {
            UnAssigned,
            keypress,
            launch,
            text
        }

        public enum MakeBreak
        {
            KeyMake,
            KeyBreak
        }

        /// <summary>
        /// The device a key belongs to, saved and loaded as its number.
        /// </summary>
        public enum DeviceType
        {
        }
    }
}
