namespace Oblatix.ManicTime.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat.ApiKeyProvider;

/// <summary>
/// The key with which the server asks the WebCat categorisation service; null when there is none.
/// </summary>
public interface IWebCatApiKeyProvider
{
	Task<string> GetApiKeyAsync();
}
