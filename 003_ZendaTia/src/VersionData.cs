namespace ZendaTia
{
    /// <summary>
    /// One firmware, sample or help entry of the update server's Upgrades.xml.
    /// </summary>
    public class VersionData
    {
        public string strName;
        public string strLevel;
        public string strVersion;
        public string strUrl;

        public VersionData(string Name, string Level, string Version, string Url)
        {
            strName = Name;
            strLevel = Level;
            strVersion = Version;
            strUrl = Url;
        }
    }
}
