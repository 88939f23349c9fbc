namespace Oblatix.ManicTime.Server.LeaveOfAbsence;

using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Storage;

public enum LeaveStatus
{
	Pending,
	Approved
}

public enum LeaveApplicationType
{
	None
}

public record Leave(int Id, int UserId, int LeaveTypeId, LeaveStatus LeaveStatus = LeaveStatus.Approved, DateTime FromDate = default,
	DateTime ToDate = default, LeaveDay[] LeaveDays = null);

public record LeaveDay(int LeaveTypeId, decimal AppliedLeaveDays, decimal? RemainingLeaveDays);

public class LeaveDaysForType
{
	public int LeaveTypeId { get; init; }
	public decimal AppliedLeaveDays { get; init; }
	public decimal? RemainingLeaveDays { get; init; }
}

public record LeaveBalance(LeaveType LeaveType, decimal? AccumulatedLeaveDays);

public record DayProperty(DayOfWeek Day, bool IsWorkingDay);

public record WorkingDays(DayProperty[] DayProperties);

public class LeaveService(SqliteRecordStore store, GlobalAppSettings appSettings, TimeProvider timeProvider)
{
	public const string Table = "Leaves";

	public Task<Leave[]> GetAllAsync(CancellationToken cancellationToken)
	{
		return Task.FromResult(store.GetAll<Leave>(Table));
	}

	public Task ForceDeleteAsync(int id, CancellationToken cancellationToken)
	{
		store.Delete(Table, id);
		return Task.CompletedTask;
	}

	public Task<Leave[]> GetAppliedForUserAsync(int userId, int year, bool includePending, int leaveTypeId, CancellationToken cancellationToken)
	{
		return Task.FromResult(store.GetAll<Leave>(Table)
			.Where(a => a.UserId == userId && a.FromDate.Year == year && (leaveTypeId == 0 || a.LeaveTypeId == leaveTypeId)
				&& (a.LeaveStatus == LeaveStatus.Approved || (includePending && a.LeaveStatus == LeaveStatus.Pending)))
			.ToArray());
	}

	public Task<Leave[]> GetLeaveApplicationsAsync(DateTimeOffset fromDate, DateTimeOffset toDate, int userId, bool approvedOnly, bool pendingOnly,
		bool startingInRangeOnly, bool endingInRangeOnly, LeaveApplicationType applicationType, CancellationToken cancellationToken)
	{
		return Task.FromResult(store.GetAll<Leave>(Table)
			.Where(a => a.UserId == userId && a.FromDate <= toDate.UtcDateTime && a.ToDate >= fromDate.UtcDateTime
				&& (!approvedOnly || a.LeaveStatus == LeaveStatus.Approved) && (!pendingOnly || a.LeaveStatus == LeaveStatus.Pending)
				&& (!startingInRangeOnly || a.FromDate >= fromDate.UtcDateTime) && (!endingInRangeOnly || a.ToDate <= toDate.UtcDateTime))
			.ToArray());
	}

	public Task<LeaveBalance[]> GetAccumulatedLeaveDaysAsync(int userId, CancellationToken cancellationToken)
	{
		var now = timeProvider.GetUtcNow();
		var yearElapsed = (decimal)now.DayOfYear / (DateTime.IsLeapYear(now.Year) ? 366 : 365);
		return Task.FromResult(store.GetAll<LeaveType>(LeaveTypeDatabase.Table)
			.Where(a => a.IsAccruedVacation)
			.Select(leaveType => new LeaveBalance(leaveType,
				(store.Get<AnnualLeave>(AnnualLeaveDatabase.Table, AnnualLeaveDatabase.Key(userId, leaveType.Id))?.LeaveAccumulationRate
					?? leaveType.DefaultLeaveAccumulationRate) * yearElapsed))
			.ToArray());
	}

	public Task<WorkingDays> GetWorkingDaysAsync(int userId, bool fallBackToGlobal, CancellationToken cancellationToken)
	{
		var settings = appSettings.GetSnapshot();
		return Task.FromResult(new WorkingDays(settings.Get<DayProperty[]>($"leaves.workingDays.users.{userId}")
			?? (fallBackToGlobal ? settings.Get<DayProperty[]>("leaves.workingDays.global") : null) ?? []));
	}
}
