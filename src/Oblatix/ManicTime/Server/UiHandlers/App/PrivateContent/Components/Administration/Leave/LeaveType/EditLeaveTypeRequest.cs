/*
 * Request to save a leave type: a null Id creates a new type; otherwise the existing type gets the
 * new name and color.
 */
using Oblatix.ManicTime.Server.LeaveOfAbsence;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Ui;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.Leave.LeaveType;

[UiRequest(UiRequestAccess.Normal)]
public record EditLeaveTypeRequest(int? Id, string TypeName, string Color) : IRequest<Unit>;
