namespace Oblatix.ManicTime.Server.LeaveOfAbsence;

using Oblatix.ManicTime.Shared.Storage;

public record AnnualLeave(int UserId, int LeaveTypeId, decimal? LeaveAccumulationRate, bool IsAvailable, DateTime? LeaveEndDate);

public class AnnualLeaveDatabase(SqliteRecordStore store)
{
	public const string Table = "AnnualLeaves";

	public static string Key(int userId, int leaveTypeId) => $"{userId}/{leaveTypeId}";

	public Task<AnnualLeave> GetOneOrNullAsync(int userId, int leaveTypeId, CancellationToken cancellationToken)
	{
		return Task.FromResult(store.Get<AnnualLeave>(Table, Key(userId, leaveTypeId)));
	}

	public async Task<AnnualLeave> GetOneLeaveEndDateOnlyAsync(int userId, int leaveTypeId, CancellationToken cancellationToken)
	{
		var annualLeave = await GetOneOrNullAsync(userId, leaveTypeId, cancellationToken).ConfigureAwait(false);
		return annualLeave == null ? null : new AnnualLeave(userId, leaveTypeId, null, false, annualLeave.LeaveEndDate);
	}
}
