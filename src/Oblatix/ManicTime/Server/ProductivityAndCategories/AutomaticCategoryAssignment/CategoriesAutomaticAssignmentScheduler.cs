using Oblatix.ManicTime.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat;
using Oblatix.ManicTime.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat.ApiKeyProvider;
using Oblatix.ManicTime.Shared.Scheduling;

namespace Oblatix.ManicTime.Server.ProductivityAndCategories.AutomaticCategoryAssignment
{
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
}
