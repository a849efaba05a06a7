/*
 * Classes matching the JSON of the member-ID response. GetMID reads visitorIdentification.cvi.p2
 * and throws NullReferenceException if either level is missing.
 */
namespace RalvaLia.DataProviders
{
    public class MIDModel
    {
        public MIDModelVisitorIdentification visitorIdentification { get; set; }

        public string GetMID()
        {
            return visitorIdentification.cvi.p2;
        }
    }

    public class MIDModelVisitorIdentification
    {
        public MIDModelCVI cvi { get; set; }
    }

    public class MIDModelCVI
    {
        public string p2 { get; set; }
    }
}
