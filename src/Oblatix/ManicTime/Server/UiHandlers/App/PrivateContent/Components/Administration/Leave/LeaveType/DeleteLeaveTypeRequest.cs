/*
 * Request to delete the leave type with the given Id, along with every leave of that type.
 */
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Ui;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.Leave.LeaveType;

[UiRequest(UiRequestAccess.Normal)]
public record DeleteLeaveTypeRequest(int Id) : IRequest<Unit>;
