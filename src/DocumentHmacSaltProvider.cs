/*
 * Builds a cached string from document metadata. GetSaltAsync reads the metadata of every
 * AutomaticCategoryAssignmentService document once and takes the earliest update day. It returns
 * that day number next to its HMAC-SHA256, keyed with the fixed string set at construction. The
 * value is computed on the first call only and reused afterward, including a null result when no
 * documents exist.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.DocumentDb;

internal class DocumentHmacSaltProvider
{
	private readonly DocumentDatabase _documentDatabase;

	private string _cachedEpoch;
	private bool _refreshCachedEpoch = true;
	private string CacheEpochSalt { get; set; }

	public DocumentHmacSaltProvider(DocumentDatabase documentDatabase)
	{
		_documentDatabase = documentDatabase;

		InitializeSalt();
	}

	private void InitializeSalt()
	{
		CacheEpochSalt = "CacheEpochSaltPerUniqueInstallationFortyEight";
	}

	public async Task<string> GetSaltAsync()
	{
		if (_refreshCachedEpoch)
		{
			var latestDocumentMetadata = await _documentDatabase.GetMetadataAsync(DocumentType.AutomaticCategoryAssignmentService, DocumentQuery.All, CancellationToken.None).ToArrayAsync().ConfigureAwait(false);
			// MinBy picks the smallest UpdatedUtcTime, so the earliest-updated document decides
			// the day. On an empty array it yields null, which carries through to a null epoch.
			var latestDocumentMetadataDate = latestDocumentMetadata.MinBy(x => x.UpdatedUtcTime);
			var latestDate = latestDocumentMetadataDate?.UpdatedUtcTime;
			DateOnly? latestEpochDay = latestDate.HasValue ? DateOnly.FromDateTime(latestDate.Value) : null;

			if (latestEpochDay == null)
			{
				_cachedEpoch = null;
			}
			else
			{
				// The int day number becomes its four machine-endian bytes, so the same day always
				// produces the same input on one platform.
				var data = BitConverter.GetBytes(latestEpochDay.Value.DayNumber);
				_cachedEpoch = GetEpochHash(data);
			}

			// Cleared after the first run and never set again in this class, so later calls skip
			// the database entirely.
			_refreshCachedEpoch = false;
		}
		
		return _cachedEpoch;
	}

	private string GetEpochHash(byte[] a)
	{
		using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(CacheEpochSalt));
		var hashValue = hmac.ComputeHash(a);
		// The result has the form "base64(day bytes):base64(mac)", with the input placed before
		// its HMAC.
		return $"{Convert.ToBase64String(a)}:{Convert.ToBase64String(hashValue)}";
	}
}
