/*
 * Result of the delete confirmation: how many leaves use the leave type.
 */
namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.Leave.LeaveType;

public record ConfirmDeleteLeavesForLeaveTypeResponse(int LeaveCount);
