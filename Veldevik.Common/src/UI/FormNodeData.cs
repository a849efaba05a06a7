namespace Veldevik.Common.UI
{
	public enum FormOpenMode
	{
		Code,
		Design,
	}

	/// <summary>
	/// Tag of a form's tree node: the form's main file, the file the node opens and how.
	/// </summary>
	public class FormNodeData
	{
		public FormNodeData(string formId, string fileName, FormOpenMode openMode)
		{
			FormId = formId;
			FileName = fileName;
			OpenMode = openMode;
		}

		public string FormId { get; }

		public string FileName { get; }

		public FormOpenMode OpenMode { get; }
	}
}
