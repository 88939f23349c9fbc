using Autofac;
using Oblatix.ManicTime.Server.Links;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Users.Caching;

namespace Oblatix.ManicTime.Server.Authentication.ManicTime
{
    public class ManicTimeAuthenticationModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<XmlFileKeyRepository>().SingleInstance();
            builder.RegisterType<HttpContextAccessor>().As<IHttpContextAccessor>().SingleInstance();
            builder.RegisterType<PasswordHasher>().SingleInstance();
            builder.RegisterType<UserCache>().SingleInstance();
            builder.RegisterType<Uris>().As<IUris>().InstancePerLifetimeScope();
            builder.RegisterType<AuthorizationTokenAccessor>().As<IAuthorizationTokenAccessor>().InstancePerLifetimeScope();
        }
    }
}
