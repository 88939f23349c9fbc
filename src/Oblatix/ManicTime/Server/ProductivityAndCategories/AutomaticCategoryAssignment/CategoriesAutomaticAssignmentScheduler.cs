namespace Oblatix.ManicTime.Server.ProductivityAndCategories.AutomaticCategoryAssignment;

using Oblatix.ManicTime.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat;
using Oblatix.ManicTime.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat.ApiKeyProvider;
using Oblatix.ManicTime.Shared.Scheduling;

/// <summary>
/// Runs the automatic category assignment pass. A pass needs the WebCat API key; without one it records that in
/// <see cref="WebCatServiceStatus.Error"/>. The WebCat categorisation service itself is not part of this source.
/// </summary>
public class CategoriesAutomaticAssignmentScheduler(
	IWebCatApiKeyProvider apiKeyProvider,
	WebCatServiceStatus webCatServiceStatus,
	ILogger<CategoriesAutomaticAssignmentScheduler> logger) : PassScheduler
{
	public Task StopForTenantAsync()
	{
		return StopAsync();
	}

	protected override async Task RunPassAsync()
	{
		if (string.IsNullOrEmpty(await apiKeyProvider.GetApiKeyAsync().ConfigureAwait(false)))
		{
			webCatServiceStatus.Error = "WebCat API key is not available.";
			logger.LogWarning(webCatServiceStatus.Error);
		}
	}
}
