namespace Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves;

using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Users;

public class AssignmentUpdaterFactory(GlobalAppSettings appSettings, IUserDatabase userDatabase)
{
	public AssignmentSettingUpdater CreateDefaultAssignmentSettingUpdater() => new("default", appSettings, userDatabase);

	public AssignmentSettingUpdater CreateAccruedVacationAssignmentSettingUpdater() => new("accruedVacation", appSettings, userDatabase);

	public AssignmentSettingUpdater CreateLeaveEndDateAssignmentSettingUpdater() => new("leaveEndDate", appSettings, userDatabase);

	public AssignmentSettingUpdater CreateLeaveTypeAssignmentSettingUpdater() => new("leaveTypes", appSettings, userDatabase);

	public AssignmentSettingUpdater CreateWorkingRestDaysAssignmentSettingUpdater() => new("workingRestDays", appSettings, userDatabase);
}

public class AssignmentSettingUpdater(string setting, GlobalAppSettings appSettings, IUserDatabase userDatabase)
{
	public Task<bool> IsEnabledAsync(CancellationToken cancellationToken)
	{
		return Task.FromResult(appSettings.GetSnapshot().Get<bool>($"leaves.assignments.{setting}.enabled"));
	}

	public async Task<bool> IsUserAssignedToAnotherTeamAsync(int userId, int? primaryTeamId, CancellationToken cancellationToken)
	{
		var assignedTeams = appSettings.GetSnapshot().Get<int[]>($"leaves.assignments.{setting}.teams") ?? [];
		int? AssignmentOf(int? teamId) => teamId != null && assignedTeams.Contains(teamId.Value) ? teamId : null;

		var user = await userDatabase.GetOneAsync(userId, cancellationToken).ConfigureAwait(false);
		return AssignmentOf(user?.PrimaryTeamId) != AssignmentOf(primaryTeamId);
	}
}
