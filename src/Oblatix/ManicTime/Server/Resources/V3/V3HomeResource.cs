namespace Oblatix.ManicTime.Server.Resources.V3;

public class V3HomeResource
{
	public V3Link[] Links { get; set; }
}

public class V3Link
{
	public string Rel { get; set; }

	public string Href { get; set; }

	public static V3Link Create(string rel, string href)
	{
		return new V3Link { Rel = rel, Href = href };
	}
}
