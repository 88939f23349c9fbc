/*
 * Counts the leaves assigned to the requested leave type for a confirmation step before deletion,
 * by loading every leave and filtering on LeaveTypeId.
 */
using Oblatix.ManicTime.Server.LeaveOfAbsence;
using Oblatix.ManicTime.Shared.Mediator;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.Leave.LeaveType;

public class ConfirmDeleteLeavesForLeaveTypeRequestHandler : IRequestHandler<ConfirmDeleteLeavesForLeaveTypeRequest, ConfirmDeleteLeavesForLeaveTypeResponse>
{
	private readonly LeaveService _leaveService;

	public ConfirmDeleteLeavesForLeaveTypeRequestHandler(LeaveService leaveService)
	{
		_leaveService = leaveService;
	}

	public async Task<ConfirmDeleteLeavesForLeaveTypeResponse> Handle(ConfirmDeleteLeavesForLeaveTypeRequest request, CancellationToken cancellationToken)
	{
		var allLeaves = await _leaveService.GetAllAsync(cancellationToken).ConfigureAwait(false);

		// Uses the same filter as DeleteLeaveTypeRequestHandler, so this is the number of leaves
		// that the delete would remove; an unknown Id gives 0.
		var leaveCount = allLeaves.Count(a => a.LeaveTypeId == request.Id);

		return new ConfirmDeleteLeavesForLeaveTypeResponse(leaveCount);
	}
}
