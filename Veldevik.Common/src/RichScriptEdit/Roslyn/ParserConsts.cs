/*
 * Holds one static, writable flag that starts as true and is shared process-wide.
 */
namespace Veldevik.Common.RichScriptEdit.Roslyn
{
    public class ParserConsts
    {
        public static bool ProcessEmbeddedScriptDocuments = true;
    }
}
