using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Ui;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.Productivity;

[UiRequest(UiRequestAccess.Normal)]
public record SaveEnableAutomaticCategoriesRequest(bool Enable) : IRequest<Unit>;
