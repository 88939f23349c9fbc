/*
 * Serves the WebCat API key from global app settings and caches it under a lock. The setting is
 * reread only after a settings-change notification marks the cache stale. Key changes are logged,
 * and Dispose ends the settings subscription.
 */
using System;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Users;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Oblatix.ManicTime.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat.ApiKeyProvider
{
	public class CloudWebCatApiKeyProvider : IWebCatApiKeyProvider, IDisposable
	{
		private readonly GlobalAppSettings _appSettings;
		private readonly ILogger<CloudWebCatApiKeyProvider> _logger;
		private readonly IDisposable _appSettingsSubscription;

		private string _apiKey;
		private readonly object _syncRoot = new();
		/// <summary>
		/// Starts true so that the first GetApiKeyAsync call reads the setting.
		/// </summary>
		private bool _refreshApiKey = true;

		public CloudWebCatApiKeyProvider(GlobalAppSettings appSettings, ILogger<CloudWebCatApiKeyProvider> logger)
		{
			_appSettings = appSettings;
			_logger = logger;
			
			_appSettingsSubscription = _appSettings.Subscribe(OnAppSettingsChanged);
		}

		public Task<string> GetApiKeyAsync()
		{
			lock (_syncRoot)
			{
				if (_refreshApiKey)
				{
					// Comparing with the previous value means only actual changes are logged,
					// including the first read moving away from null.
					var oldApiKey = _apiKey;
					_apiKey = _appSettings.GetSnapshot().Get<string>("automaticCategoryAssignment.apiKey");
					if (_apiKey != oldApiKey)
					{
						// Only an empty string is reported as not set.
						_logger.LogInformation(_apiKey == "" ? "WebCat API key is not set" : "WebCat API key has been set");
					}
					_refreshApiKey = false;
				}
				
				return Task.FromResult(_apiKey);
			}
		}

		public void Dispose()
		{
			_appSettingsSubscription.Dispose();
		}

		private void OnAppSettingsChanged(IGlobalAppSettingsSnapshot a)
		{
			lock (_syncRoot)
			{
				// This only marks the cache stale. The reread happens on the next GetApiKeyAsync,
				// under the same lock.
				_refreshApiKey = true;
			}
		}
	}
}
