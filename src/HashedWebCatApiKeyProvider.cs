/*
 * Supplies the WebCat API key from license validation. It returns null when validation fails and
 * an MD5 of the credential value when the credential type is non-default. Otherwise it returns the
 * string from DocumentHmacSaltProvider.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Oblatix.ManicTime.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat.ApiKeyProvider;
using Microsoft.Extensions.DependencyInjection;

internal class HashedWebCatApiKeyProvider : IWebCatApiKeyProvider
{
	private readonly LicenseProvider _licenseProvider;
	private readonly DocumentHmacSaltProvider _documentHmacSaltProvider;
	/// <summary>
	/// Created once per provider and reused for every hash this instance computes.
	/// </summary>
	private readonly HashAlgorithm _hashAlgorithm = MD5.Create();

	public HashedWebCatApiKeyProvider(IServiceProvider serviceProvider)
	{
		_licenseProvider = serviceProvider.GetRequiredService<LicenseProvider>();
		_documentHmacSaltProvider = serviceProvider.GetRequiredService<DocumentHmacSaltProvider>();
	}

	public async Task<string> GetApiKeyAsync()
	{
		var credentialResult = _licenseProvider.Validate();
		// A null result and an invalid state both yield null before the credential is read.
		if (credentialResult == null || credentialResult.State.IsInvalid)
			return null;
		if (credentialResult.Credential.Type != default)
			return Convert.ToBase64String(_hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(credentialResult.Credential.Value)));
		
		// Reached only for the default credential type, and it can itself be null when no
		// documents exist.
		return await _documentHmacSaltProvider.GetSaltAsync();
	}
}
