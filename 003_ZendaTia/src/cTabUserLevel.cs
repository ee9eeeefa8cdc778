namespace ZendaTia
{
    /// <summary>
    /// A user level and its text: the level's name for the User Level menu, or the tab position
    /// that needs that level.
    /// </summary>
    public class cTabUserLevel
    {
        public int _UserLevel;
        public string _strTab;

        public cTabUserLevel(int MyUserLevel, string strTab)
        {
            _UserLevel = MyUserLevel;
            _strTab = strTab;
        }
    }
}
