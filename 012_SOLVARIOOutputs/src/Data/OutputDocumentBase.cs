/*
 * Empty common base type for output documents such as OutputArticleV2.
 */
namespace SOLVARIO.Outputs.Data
{
	public class OutputDocumentBase
	{
		public OutputDocumentBase()
		{
		}
	}
}
