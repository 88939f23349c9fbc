/*
 * Turns automatic category assignment on or off and resets the related data. While the assignment
 * scheduler is paused, it deletes and commits all existing assignments. It then writes the enabled
 * flag, removes automatic categories when disabling, and removes custom categories in both cases.
 * After the pause ends, enabling schedules a run one second later, while disabling stops the
 * scheduler for the tenant.
 */
using Oblatix.ManicTime.Server.ProductivityAndCategories.AutomaticCategoryAssignment;
using Oblatix.ManicTime.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Multitenancy;
using Oblatix.ManicTime.Shared.ProductivityAndCategories.Settings;
using Oblatix.ManicTime.Shared.Security;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.Productivity;

public class SaveEnableAutomaticCategoriesRequestHandler : IRequestHandler<SaveEnableAutomaticCategoriesRequest, Unit>
{
	private readonly GlobalAppSettings _appSettings;
	private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
	private readonly CategoriesAutomaticAssignmentScheduler _scheduler;
	private readonly IMultitenancySettings _multitenancySettings;
	private readonly AssignmentUpdaterFactory _assignmentUpdaterFactory;
	private readonly WebCatServiceStatus _webCatServiceStatus;

	public SaveEnableAutomaticCategoriesRequestHandler(
		GlobalAppSettings appSettings,
		IAuthorizationTokenAccessor authorizationTokenAccessor,
		CategoriesAutomaticAssignmentScheduler scheduler,
		IMultitenancySettings multitenancySettings,
		AssignmentUpdaterFactory assignmentUpdaterFactory,
		WebCatServiceStatus webCatServiceStatus)
	{
		_appSettings = appSettings;
		_authorizationTokenAccessor = authorizationTokenAccessor;
		_scheduler = scheduler;
		_multitenancySettings = multitenancySettings;
		_assignmentUpdaterFactory = assignmentUpdaterFactory;
		_webCatServiceStatus = webCatServiceStatus;
	}

	/// <inheritdoc/>
	public async Task<Unit> Handle(SaveEnableAutomaticCategoriesRequest request, CancellationToken cancellationToken)
	{
		_authorizationTokenAccessor.Token
			.AssertAuthorized(Operation.DatabaseMerge);

		// Clears any stored WebCat error before the setting changes.
		_webCatServiceStatus.Error = null;

		// The pause lasts until this block ends, so no scheduled run can see the assignments
		// deleted while the settings are not yet updated.
		using (await _scheduler.PauseAsync().ConfigureAwait(false))
		{
			using (var assignmentUpdater = await _assignmentUpdaterFactory.CreateAsync(cancellationToken).ConfigureAwait(false))
			{
				assignmentUpdater.DeleteAll();
				await assignmentUpdater.CommitAsync(cancellationToken).ConfigureAwait(false);
			}

			// With multitenancy on, the settings are written for the current tenant; otherwise
			// they go to the global scope.
			using (var updater =
				_multitenancySettings.Enabled
					? await _appSettings.GetUpdaterAsync(cancellationToken).ConfigureAwait(false)
					: await _appSettings.GetUpdaterForGlobalScopeAsync(cancellationToken).ConfigureAwait(false))
			{
				updater.SetAutomaticCategoriesEnabled(request.Enable);
				if (!request.Enable)
				{
					updater.DeleteAutomaticCategories();
				}
				updater.DeleteCustomCategories();
				await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
			}
		}

		// This runs after the pause is released, so the pause does not block the new run or the
		// stop.
		if (request.Enable)
		{
			_scheduler.Schedule(TimeSpan.FromSeconds(1));
		}
		else
		{
			await _scheduler.StopForTenantAsync();
		}

		return Unit.Value;
	}
}
