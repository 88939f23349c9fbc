/*
 * Deletes a leave type and the leaves that use it, after checking that the caller may delete leave
 * types. A missing type is a silent no-op, and a type with a SpecialType is refused. Leaves are
 * removed one at a time through LeaveService before the type itself is deleted, so no leave is
 * left pointing at a deleted type.
 */
using Oblatix.ManicTime.Server.LeaveOfAbsence;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Security;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.Leave.LeaveType;

public class DeleteLeaveTypeRequestHandler : IRequestHandler<DeleteLeaveTypeRequest, Unit>
{
	private readonly LeaveTypeDatabase _leaveTypeDatabase;
	private readonly LeaveService _leaveService;
	private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;

	public DeleteLeaveTypeRequestHandler(LeaveTypeDatabase leaveTypeDatabase, LeaveService leaveService, IAuthorizationTokenAccessor authorizationTokenAccessor)
	{
		_leaveTypeDatabase = leaveTypeDatabase;
		_leaveService = leaveService;
		_authorizationTokenAccessor = authorizationTokenAccessor;
	}

	public async Task<Unit> Handle(DeleteLeaveTypeRequest request, CancellationToken cancellationToken)
	{
		_authorizationTokenAccessor.Token
			.AssertAuthorized(Operation.LeaveTypesDelete);

		var leaveType = await _leaveTypeDatabase.GetAsync(request.Id, cancellationToken).ConfigureAwait(false);

		// Returning without an error makes repeated deletes of the same Id harmless.
		if (leaveType == null)
		{
			// do not delete, if it was not found
			return Unit.Value;
		}

		// Any type with a SpecialType set is protected from deletion, and
		// EditLeaveTypeRequestHandler refuses to edit such types too.
		if (leaveType.SpecialType != null)
		{
			throw new OperationValidationException($"Cannot delete leave type {request.Id}");
		}

		var allLeaves = await _leaveService.GetAllAsync(cancellationToken).ConfigureAwait(false);

		var leavesToDelete = allLeaves
			.Where(a => a.LeaveTypeId == request.Id)
			.Select(a => a.Id)
			.ToArray();

		foreach (var leaveIdToDelete in leavesToDelete)
		{
			await _leaveService.ForceDeleteAsync(leaveIdToDelete, cancellationToken).ConfigureAwait(false);
		}

		await _leaveTypeDatabase.DeleteAsync(request.Id, cancellationToken).ConfigureAwait(false);
		return Unit.Value;
	}
}
