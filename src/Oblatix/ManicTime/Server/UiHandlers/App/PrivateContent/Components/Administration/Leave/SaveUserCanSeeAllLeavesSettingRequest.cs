/*
 * Request to turn on or off whether users can see other users' leaves, stored as a global setting.
 */
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Ui;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.Leave;

[UiRequest(UiRequestAccess.Normal)]
public record SaveUserCanSeeAllLeavesSettingRequest(bool Enabled) : IRequest<Unit>;
