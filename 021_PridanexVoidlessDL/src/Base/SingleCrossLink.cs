namespace Pridanex.Base
{
    /// <summary>
    /// One cross-link: the recipe (_name) and the profile it is linked to.
    /// </summary>
    public class SingleCrossLink
    {
        public string _name;
        public string _guid;
        public string _profileName;
        public string _profileBoard;
        public string _profileComponent;
    }
}
