namespace Oblatix.ManicTime.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat
{
	public class WebCatServiceStatus
	{
		public string Error { get; set; }
	}
}
