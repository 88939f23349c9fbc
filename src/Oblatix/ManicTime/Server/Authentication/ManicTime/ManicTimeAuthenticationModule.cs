namespace Oblatix.ManicTime.Server.Authentication.ManicTime;

using Autofac;

/// <summary>
/// Registers the parts of ManicTime authentication.
/// </summary>
public class ManicTimeAuthenticationModule : Module
{
	protected override void Load(ContainerBuilder builder)
	{
		builder.RegisterType<XmlFileKeyRepository>().SingleInstance();
	}
}
