/*
 * Plain data holder for a watch list: a name, an ID and position strings, starting empty.
 */
using System.Collections.Generic;
using System.Net.Security;

namespace RalvaLia.DataProviders
{
    public class DratefenWatchList
    {
        public string Name { get; set; }
        public string ID { get; set; }
        public List<string> WLPositions { get; set; } = new List<string>();
    }
}
