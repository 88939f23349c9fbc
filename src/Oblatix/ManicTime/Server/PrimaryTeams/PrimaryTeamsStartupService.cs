/*
 * Starts primary-team upkeep when the server starts. It schedules a first update ten seconds out
 * and then begins listening for team saves. On shutdown it unsubscribes and then awaits the
 * scheduler's stop. StartAsync always reports success, and neither cancellation token is passed
 * on.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.StartupServices;
using Oblatix.ManicTime.Shared.Teams;

namespace Oblatix.ManicTime.Server.PrimaryTeams
{
	public class PrimaryTeamsStartupService : IStartupService
	{
		private readonly PrimaryTeamUpdaterScheduler _primaryTeamUpdaterScheduler;
		private readonly PrimaryTeamSavedObserver _primaryTeamSavedObserver;

		public PrimaryTeamsStartupService(PrimaryTeamUpdaterScheduler primaryTeamUpdaterScheduler, PrimaryTeamSavedObserver primaryTeamSavedObserver)
		{
			_primaryTeamUpdaterScheduler = primaryTeamUpdaterScheduler;
			_primaryTeamSavedObserver = primaryTeamSavedObserver;
		}

		public Task<StartupServiceStartResult> StartAsync(System.Threading.CancellationToken cancellationToken)
		{
			_primaryTeamUpdaterScheduler.Schedule(TimeSpan.FromSeconds(10));

			// Subscribing after the initial schedule means saves only add further schedules on top
			// of the startup run.
			_primaryTeamSavedObserver.Start();

			return Task.FromResult(StartupServiceStartResult.Success);
		}

		public async Task StopAsync(System.Threading.CancellationToken cancellationToken)
		{
			// The observer stops first so that no new save can schedule work while the scheduler
			// is shutting down.
			_primaryTeamSavedObserver.Stop();

			await _primaryTeamUpdaterScheduler.StopAsync();
		}
	}
}
