namespace CC.FlexiKey
{
    /// <summary>
    /// One make or break step of a keypress macro, or of a text action's StartKey or SendKey list.
    /// </summary>
    public class MacrokeyContent
    {
        public int KeyCode { get; set; }
        public int KeysGroup { get; set; }
        public KeyGlobal.MakeBreak KeyMakeBreak { get; set; }
        public int KeyDelay { get; set; }
        public string KeyDisplay { get; set; }
    }
}
