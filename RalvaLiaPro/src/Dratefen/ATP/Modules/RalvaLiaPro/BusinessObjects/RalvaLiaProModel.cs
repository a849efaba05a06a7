namespace Dratefen.ATP.Modules.RalvaLiaPro.BusinessObjects
{
    /// <summary>
    /// Whether the program was found, and where.
    /// </summary>
    public class RalvaLiaProModel
    {
        public bool IsInstalled { get; set; }

        public string WLPExecutablePath { get; set; }
    }
}
