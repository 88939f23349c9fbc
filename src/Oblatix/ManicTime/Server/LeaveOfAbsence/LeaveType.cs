namespace Oblatix.ManicTime.Server.LeaveOfAbsence;

using Oblatix.ManicTime.Shared.Storage;

public record LeaveType(int Id, string Name, string Color, string SpecialType, bool IsAccruedVacation = false,
	decimal? DefaultQuantityPerYear = null, decimal? DefaultLeaveAccumulationRate = null)
{
	public static LeaveType CreateNew(string name, string color)
	{
		return new LeaveType(0, name, color, null);
	}
}

public class LeaveTypeDatabase(SqliteRecordStore store)
{
	public const string Table = "LeaveTypes";

	public Task<LeaveType> GetAsync(int id, CancellationToken cancellationToken)
	{
		return Task.FromResult(store.Get<LeaveType>(Table, id));
	}

	public Task<LeaveType> SaveAsync(LeaveType leaveType, CancellationToken cancellationToken)
	{
		return Task.FromResult(leaveType.Id == 0
			? store.Insert(Table, id => leaveType with { Id = id })
			: store.Save(Table, leaveType.Id, leaveType));
	}

	public Task<LeaveType[]> GetAllAvailableAsync(CancellationToken cancellationToken)
	{
		return Task.FromResult(store.GetAll<LeaveType>(Table));
	}

	public Task DeleteAsync(int id, CancellationToken cancellationToken)
	{
		store.Delete(Table, id);
		return Task.CompletedTask;
	}
}
