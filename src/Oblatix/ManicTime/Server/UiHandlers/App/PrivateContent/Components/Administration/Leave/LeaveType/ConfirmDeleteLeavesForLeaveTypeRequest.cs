/*
 * Request that asks how many leaves use the leave type with the given Id before that type is
 * deleted.
 */
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Ui;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.Leave.LeaveType;

[UiRequest(UiRequestAccess.Normal)]
public record ConfirmDeleteLeavesForLeaveTypeRequest(int Id) : IRequest<ConfirmDeleteLeavesForLeaveTypeResponse>;
