using Oblatix.ManicTime.Shared.DocumentDb;

namespace Oblatix.ManicTime.Server.ProductivityAndCategories.AutomaticCategoryAssignment
{
	public class AssignmentUpdaterFactory(DocumentDatabase documentDatabase)
	{
		private readonly SemaphoreSlim _updaterLock = new(1, 1);

		public async Task<AssignmentUpdater> CreateAsync(CancellationToken cancellationToken)
		{
			await _updaterLock.WaitAsync(cancellationToken).ConfigureAwait(false);
			return new AssignmentUpdater(documentDatabase, _updaterLock);
		}
	}

	public sealed class AssignmentUpdater(DocumentDatabase documentDatabase, SemaphoreSlim updaterLock) : IDisposable
	{
		private bool _deleteAll;
		private bool _disposed;

		public void DeleteAll()
		{
			_deleteAll = true;
		}

		public async Task CommitAsync(CancellationToken cancellationToken)
		{
			if (_deleteAll)
			{
				await documentDatabase.DeleteAllAsync(DocumentType.AutomaticCategoryAssignmentService, cancellationToken).ConfigureAwait(false);
				_deleteAll = false;
			}
		}

		public void Dispose()
		{
			if (!_disposed)
			{
				_disposed = true;
				updaterLock.Release();
			}
		}
	}
}
