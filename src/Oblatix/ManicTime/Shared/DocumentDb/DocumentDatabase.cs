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

public class DocumentDatabase(SqliteRecordStore store)
{
	public const string Table = "Documents";

	public IAsyncEnumerable<DocumentMetadata> GetMetadataAsync(DocumentType type, DocumentQuery query, CancellationToken cancellationToken)
	{
		return GetAll(type).Select(a => a.Metadata).ToAsyncEnumerable();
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
