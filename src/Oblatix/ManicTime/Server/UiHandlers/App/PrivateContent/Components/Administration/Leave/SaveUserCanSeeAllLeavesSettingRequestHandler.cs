/*
 * Saves the global setting that lets users see other users' leaves, and requires the permission to
 * edit other persons' leaves as an admin.
 */
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Security;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.Leave;

public class SaveUserCanSeeAllLeavesSettingRequestHandler : IRequestHandler<SaveUserCanSeeAllLeavesSettingRequest, Unit>
{
	private readonly GlobalAppSettings _appSettings;
	private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;

	public SaveUserCanSeeAllLeavesSettingRequestHandler(
		GlobalAppSettings appSettings,
		IAuthorizationTokenAccessor authorizationTokenAccessor)
	{
		_appSettings = appSettings;
		_authorizationTokenAccessor = authorizationTokenAccessor;
	}

	public async Task<Unit> Handle(SaveUserCanSeeAllLeavesSettingRequest request, CancellationToken cancellationToken)
	{
		_authorizationTokenAccessor.Token
			.AssertAuthorized(Operation.OtherPersonsLeavesEditAsAdmin);

		// The updater always works on the global scope, whatever the tenant, and is disposed when
		// Handle returns.
		using var updater = await _appSettings.GetUpdaterForGlobalScopeAsync(cancellationToken);

		updater.SetUsersCanSeeOtherUsersLeaves(request.Enabled);

		// Commit gets CancellationToken.None, so if the caller cancels after this point, the save
		// still goes ahead.
		await updater.CommitAsync(CancellationToken.None);
		return Unit.Value;
	}
}
