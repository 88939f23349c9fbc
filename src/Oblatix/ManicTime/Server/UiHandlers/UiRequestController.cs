using System.Reflection;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Ui;

namespace Oblatix.ManicTime.Server.UiHandlers;

[Route("ui-api/request")]
public class UiRequestController(Mediator mediator) : Controller
{
	private static readonly Dictionary<string, (Type Type, UiRequestAttribute Attribute)> RequestTypes = typeof(UiRequestController).Assembly
		.GetTypes()
		.Select(type => (Type: type, Attribute: type.GetCustomAttribute<UiRequestAttribute>()))
		.Where(a => a.Attribute != null)
		.ToDictionary(a => a.Type.Name, a => (a.Type, a.Attribute));

	[HttpPost("{name}")]
	public async Task<IActionResult> Send(string name, [FromBody] JObject body, CancellationToken cancellationToken)
	{
		if (!RequestTypes.TryGetValue(name, out var request))
		{
			return NotFound();
		}

		if (request.Attribute.Access == UiRequestAccess.Normal && User.Identity?.IsAuthenticated != true)
		{
			return Challenge();
		}

		return Json(await mediator.SendAsync((body ?? new JObject()).ToObject(request.Type)!, cancellationToken));
	}
}
