/*
 * Node in a GICS classification tree holding a name, a code, a comma-separated string of symbols
 * and its child nodes. GicsManager creates sector, industry group, industry and sub-industry nodes
 * and appends symbols to sub-industries.
 */
using System.Collections.Generic;

namespace RalvaLia.DataProviders
{
    // Hierarchy of GICS classifications.   Sectors are the top-level, 
    // followed by industry group, industry, and then sub-industry.
    public class GicsClassification
    {
        string _name;
        string _gicsCode;
        /// <summary>
        /// Starts as an empty string, not null, so callers can append symbols without a null check.
        /// </summary>
        string _symbols = "";
        List<GicsClassification> _children = new List<GicsClassification>();

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string GicsCode
        {
            get { return _gicsCode; }
            set { _gicsCode = value; }
        }

        public string SymbolString
        {
            get { return _symbols; }
            set { _symbols = value; }
        }

        public IList<GicsClassification> Children
        {
            // Has no setter, so callers add children to the returned list.
            get { return _children; }
        }
    }

}
