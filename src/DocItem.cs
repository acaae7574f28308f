/*
 * Plain document record; the constructor starts all five string fields as empty strings, not null.
 */
namespace TeamMSN.v3.Standand
{
	/// <summary>
	/// 文档类
	/// </summary>
	public class DocItem
	{
		public string Title;
		public string Content;
		public string KeyWord;
		public string DocType;
		public string FileName;
		public DocItem() {
			Title = "";
			Content = "";
			KeyWord = "";
			DocType = "";
			FileName = "";
		}
	}
}
