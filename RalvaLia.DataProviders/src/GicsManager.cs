using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Drawing;
using RalvaLia.DataProviders.Properties;
using RalvaLia.DataProviders;
using System.Text;

namespace RalvaLia.DataProviders
{
    // This class writes the Gics.xml file from the embedded
    // resources and builds the GICS classification tree,
    // assigning symbols to their sub-industries.
	[ToolboxBitmap(typeof(GicsManager), "GicsManager")]
    public class GicsManager : Component
    {
        static bool gotData;
        string _dataPath;
        List<GicsClassification> _sectors = new List<GicsClassification>();
        Dictionary<string, string> _symbols = new Dictionary<string, string>();
        Dictionary<string, string> _descriptions = new Dictionary<string, string>();
        private System.ComponentModel.IContainer components;

        public GicsManager()
        {
            InitializeComponent();
        }

        public GicsManager(IContainer container)
        {
            container.Add(this);
            InitializeComponent();
        }

        // Where the Gics.XML file should live
        public string DataPath
        {
            get
            {
                return _dataPath;
            }
            set
            {
                // Null or a single character is stored as given; longer paths get a trailing
                // backslash so GicsFileName can append the file name directly.
                if (value != null && value.Length > 1)
                {
                    if (value[value.Length - 1] != '\\')
                    {
                        value = value + "\\";
                    }
                }

                _dataPath = value;
            }
        }

        public bool GicsXmlFileExists
        {
            get
            {
                // With no data path the file name would be the empty string, so this reports false
                // instead.
                if (_dataPath == null) return false;
                return File.Exists(GicsFileName);
            }
        }

        public DateTime GicsFileDateTime
        {
            get
            {
                // Returns DateTime.MinValue when the file is absent or no path is set.
                if (!GicsXmlFileExists) return DateTime.MinValue;
                return File.GetLastWriteTime(GicsFileName);
            }
        }

        [Browsable(false)]
        public IList<GicsClassification> Sectors
        {
            get { return _sectors; }
        }

        // Returns the # of symbols in the database.
        public int SymbolCount
        {
            // Counts the symbol-to-code map that LoadGicsData fills.
            get { return _symbols.Count; }
        }

        public void DownloadGicsFile()
        {
            // Overwrites any existing file. With no data path the name is empty and
            // File.WriteAllText throws.
            File.WriteAllText(GicsFileName, Resources.Gics, Encoding.Default);
        }

        protected void OnRequestCompleted(string message)
        {
        }

        // Hard-coded GICS data contained in the assembly's resources.
        // This function builds the classification tree from the GICS code
        // Sector: YY
        // Industry Group: YY00
        // Industry: YY0000
        // Sub-Industry YY000000
        public void LoadGicsData()
        {
            LoadGicsData(false);
        }

        /// <summary>
        /// Each call rebuilds Sectors and the symbol and description maps.
        /// </summary>
        public void LoadGicsData(bool saveTables)
        {
            _sectors.Clear();
            Dictionary<string, GicsClassification> classifications =
                new Dictionary<string, GicsClassification>();
            GicsClassification sector = null;
            GicsClassification industryGroup = null;
            GicsClassification subIndustry = null;
            GicsClassification industry = null;
            // Splitting on both CR and LF leaves an empty entry between them on CRLF data; those
            // are skipped below.
            foreach (string line in Resources.GicsMaster.Split(new char[] { '\n', '\r' }))
            {
                if (line.Trim() == "") continue;
                // Expects at least five comma-separated fields: code, then the sub-industry,
                // industry, industry group and sector names. Fewer fields throw
                // IndexOutOfRangeException.
                string[] pieces = line.Split(new char[] { ',' });
                string gicsCode = pieces[0];
                string sectorDesc = pieces[4];
                string industryGroupDesc = pieces[3];
                string industryDesc = pieces[2];
                string subIndDesc = pieces[1];
                // A new node starts only when the name changes from the previous line, so the rows
                // must be grouped by sector, then industry group, then industry. A name that
                // reappears later becomes a second node.
                if (sector == null || sector.Name != sectorDesc)
                {
                    sector = new GicsClassification();
                    sector.Name = sectorDesc;
                    // Needs a code of at least six characters for these substrings, e.g.
                    // "45102010" gives "45", "4510" and "451020".
                    sector.GicsCode = gicsCode.Substring(0, 2);
                    _descriptions[sector.GicsCode] = sectorDesc;
                    _sectors.Add(sector);
                }
                if (industryGroup == null || industryGroup.Name != industryGroupDesc)
                {
                    industryGroup = new GicsClassification();
                    industryGroup.Name = industryGroupDesc;
                    industryGroup.GicsCode = gicsCode.Substring(0, 4);
                    _descriptions[industryGroup.GicsCode] = industryGroupDesc;
                    sector.Children.Add(industryGroup);
                }
                if (industry == null || industry.Name != industryDesc)
                {
                    industry = new GicsClassification();
                    industry.Name = industryDesc;
                    industry.GicsCode = gicsCode.Substring(0, 6);
                    _descriptions[industry.GicsCode] = industryDesc;
                    industryGroup.Children.Add(industry);
                }
                subIndustry = new GicsClassification();
                subIndustry.Name = subIndDesc;
                subIndustry.GicsCode = gicsCode;
                _descriptions[gicsCode] = subIndDesc;
                industry.Children.Add(subIndustry);
                // Keyed by the second field, not the full code. A repeated key keeps only the last
                // node, but all nodes remain in the tree.
                classifications[subIndDesc] = subIndustry;
            }
            foreach (string line in Resources.GicsSymbolCodes.Split(new char[] { '\n', '\r' }))
            {
                if (line.Trim() == "") continue;
                string[] pieces = line.Split(new char[] { ',' });
                string symbol = pieces[0];
                // The fourth field is matched against the same keys the first pass stored; symbols
                // with unknown codes are silently dropped.
                string subIndDesc = pieces[3];
                if (classifications.ContainsKey(subIndDesc))
                {
                    subIndustry = classifications[subIndDesc];
                    _symbols[symbol] = subIndustry.GicsCode;
                    if (subIndustry.SymbolString == null || subIndustry.SymbolString.Trim() == "")
                    {
                        subIndustry.SymbolString = symbol;
                    }
                    else
                    {
                        subIndustry.SymbolString = subIndustry.SymbolString + "," + symbol;
                    }
                }
            }
        }

        public string GetGicsDesc(string gicsCode)
        {
            // Throws KeyNotFoundException for an unknown code.
            return _descriptions[gicsCode];
        }

        public string GetGicsCode(string symbol)
        {
            return _symbols[symbol];
        }

        string GicsFileName
        {
            get
            {
                if (_dataPath == null) return "";
                return _dataPath + "Gics.xml";
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }
}
