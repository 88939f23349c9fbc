namespace Oblatix.ManicTime.Shared.DocumentDb;

using Oblatix.ManicTime.Shared.Storage;

public enum DocumentType
{
	AutomaticCategoryAssignmentService
}

public record DocumentQuery
{
	public static readonly DocumentQuery All = new();
}

public record DocumentMetadata(DocumentType Type, string Key, DateTime UpdatedUtcTime);

public record Document(DocumentMetadata Metadata, string Content);

/// <summary>
/// Documents of the server's services, each kept under its type and key.
/// </summary>
public class DocumentDatabase(SqliteRecordStore store)
{
	private const string Table = "Documents";

	public IAsyncEnumerable<DocumentMetadata> GetMetadataAsync(DocumentType type, DocumentQuery query, CancellationToken cancellationToken)
	{
		return GetAll(type).Select(a => a.Metadata).ToAsyncEnumerable();
	}

	public Task SaveAsync(DocumentType type, string key, string content, CancellationToken cancellationToken)
	{
		store.Save(Table, $"{type}/{key}", new Document(new DocumentMetadata(type, key, DateTime.UtcNow), content));
		return Task.CompletedTask;
	}

	public Task DeleteAllAsync(DocumentType type, CancellationToken cancellationToken)
	{
		foreach (var document in GetAll(type))
		{
			store.Delete(Table, $"{type}/{document.Metadata.Key}");
		}

		return Task.CompletedTask;
	}

	private IEnumerable<Document> GetAll(DocumentType type)
	{
		return store.GetAll<Document>(Table).Where(a => a.Metadata.Type == type);
	}
}
