namespace Oblatix.ManicTime.Shared;

using Newtonsoft.Json;

public static class JsonExtensions
{
	public static string ToJson(this object value)
	{
		return JsonConvert.SerializeObject(value);
	}
}
