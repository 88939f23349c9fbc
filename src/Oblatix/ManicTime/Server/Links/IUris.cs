namespace Oblatix.ManicTime.Server.Links;

using Microsoft.Extensions.Options;
using Oblatix.ManicTime.Server.Authentication.ManicTime.Ropcg;

public interface IUris
{
	string Token();
}

public class Uris(IHttpContextAccessor httpContextAccessor, IOptions<RopcgOptions> ropcgOptions) : IUris
{
	public string Token()
	{
		var request = httpContextAccessor.HttpContext!.Request;
		return $"{request.Scheme}://{request.Host}{request.PathBase}{ropcgOptions.Value.TokenPath}";
	}
}
