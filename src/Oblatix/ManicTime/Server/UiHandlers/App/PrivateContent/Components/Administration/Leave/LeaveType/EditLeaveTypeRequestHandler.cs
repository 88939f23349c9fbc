/*
 * Creates or updates a leave type after checking edit permission and that the name and color are
 * non-empty. A null Id saves a new type built by LeaveType.CreateNew. Otherwise the stored type is
 * loaded and refused if it is missing or has a SpecialType, then saved again with only Name and
 * Color replaced.
 */
using System.ComponentModel.DataAnnotations;
using Oblatix.ManicTime.Server.LeaveOfAbsence;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Security;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.Leave.LeaveType;

public class EditLeaveTypeRequestHandler : IRequestHandler<EditLeaveTypeRequest, Unit>
{
	private readonly LeaveTypeDatabase _leaveTypeDatabase;
	private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;

	public EditLeaveTypeRequestHandler(LeaveTypeDatabase leaveTypeDatabase, IAuthorizationTokenAccessor authorizationTokenAccessor)
	{
		_leaveTypeDatabase = leaveTypeDatabase;
		_authorizationTokenAccessor = authorizationTokenAccessor;
	}

	public async Task<Unit> Handle(EditLeaveTypeRequest request, CancellationToken cancellationToken)
	{
		_authorizationTokenAccessor.Token
			.AssertAuthorized(Operation.LeaveTypesEdit);

		// IsNullOrEmpty rejects only null and "", so a name or color made only of whitespace gets
		// through.
		if (string.IsNullOrEmpty(request.TypeName))
		{
			throw new ValidationException("Name cannot be empty");
		}

		if (string.IsNullOrEmpty(request.Color))
		{
			throw new ValidationException("Color cannot be empty");
		}

		if (!request.Id.HasValue)
		{
			// create new
			await _leaveTypeDatabase.SaveAsync(LeaveOfAbsence.LeaveType.CreateNew(request.TypeName, request.Color), cancellationToken).ConfigureAwait(false);
		}
		else
		{
			// update existing
			var typeToUpdate = await _leaveTypeDatabase.GetAsync(request.Id.Value, cancellationToken).ConfigureAwait(false);

			// Unlike in DeleteLeaveTypeRequestHandler, a missing Id is an error here rather than a
			// no-op.
			if (typeToUpdate == null)
			{
				throw new NotFoundException($"Leave type with ID {request.Id} was not found");
			}

			if (typeToUpdate.SpecialType != null)
			{
				throw new OperationValidationException($"Cannot update leave type {request.Id}");
			}

			// The with expression copies the record and keeps every other field, such as Id and
			// SpecialType.
			typeToUpdate = typeToUpdate with
			{
				Name = request.TypeName,
				Color = request.Color
			};

			await _leaveTypeDatabase.SaveAsync(typeToUpdate, cancellationToken).ConfigureAwait(false);
		}

		return Unit.Value;
	}
}
