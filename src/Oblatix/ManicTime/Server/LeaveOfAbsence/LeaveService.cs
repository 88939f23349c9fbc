namespace Oblatix.ManicTime.Server.LeaveOfAbsence;

using Oblatix.ManicTime.Shared.Storage;

/// <summary>A user's leave of one leave type.</summary>
public record Leave(int Id, int UserId, int LeaveTypeId);

public class LeaveService(SqliteRecordStore store)
{
	public const string Table = "Leaves";

	public Task<Leave[]> GetAllAsync(CancellationToken cancellationToken)
	{
		return Task.FromResult(store.GetAll<Leave>(Table));
	}

	/// <summary>Deletes the leave whatever its state.</summary>
	public Task ForceDeleteAsync(int id, CancellationToken cancellationToken)
	{
		store.Delete(Table, id);
		return Task.CompletedTask;
	}
}
