namespace Oblatix.ManicTime.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat;

/// <summary>
/// How the WebCat categorisation service fares: the last error, if any.
/// </summary>
public class WebCatServiceStatus
{
	public string Error { get; set; }
}
