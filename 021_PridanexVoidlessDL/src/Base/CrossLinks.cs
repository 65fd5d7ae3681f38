using System.Collections.Generic;

namespace Pridanex.Base
{
    /// <summary>
    /// A cross-link table: which recipe belongs to which profile.
    /// </summary>
    public class CrossLinks
    {
        public string _name;

        public readonly List<SingleCrossLink> _listOfCrossLinks = new List<SingleCrossLink>();
    }
}
