namespace Server.Shell;

using Autofac;
using Autofac.Extensions.DependencyInjection;
using Oblatix.ManicTime.Server.ActiveDirectory;
using Oblatix.ManicTime.Server.Authentication.ManicTime;
using Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.MyTimelines;
using Oblatix.ManicTime.Server.LeaveOfAbsence;
using Oblatix.ManicTime.Server.Notifications;
using Oblatix.ManicTime.Server.Plugins.TagCombinationsStore;
using Oblatix.ManicTime.Server.PrimaryTeams;
using Oblatix.ManicTime.Server.ProductivityAndCategories.AutomaticCategoryAssignment;
using Oblatix.ManicTime.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat;
using Oblatix.ManicTime.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat.ApiKeyProvider;
using Oblatix.ManicTime.Server.Screenshots;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Server.Users;
using Oblatix.ManicTime.Server.Web;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.DocumentDb;
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Multitenancy;
using Oblatix.ManicTime.Shared.Runtime;
using Oblatix.ManicTime.Shared.Screenshots;
using Oblatix.ManicTime.Shared.ServerTagging;
using Oblatix.ManicTime.Shared.StartupServices;
using Oblatix.ManicTime.Shared.Storage;
using Oblatix.ManicTime.Shared.Tagging;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Timelines.Locking;
using Oblatix.ManicTime.Shared.Users;

public static class AutofacConfiguratorFactory
{
	public static AutofacConfigurator Create(GlobalAppSettings appSettings, ServerStartupArguments startupArguments, ServerRuntimeContext runtimeContext)
	{
		return new AutofacConfigurator(appSettings, startupArguments, runtimeContext);
	}
}

public class AutofacConfigurator(GlobalAppSettings appSettings, ServerStartupArguments startupArguments, ServerRuntimeContext runtimeContext)
{
	public IServiceProvider Configure()
	{
		var builder = new ContainerBuilder();
		builder.Populate(new ServiceCollection().AddLogging());

		builder.RegisterInstance(appSettings);
		builder.RegisterInstance(startupArguments);
		builder.RegisterInstance(runtimeContext);
		builder.Register(c => c.Resolve<GlobalAppSettings>().GetSnapshot()).As<IGlobalAppSettingsSnapshot>();

		builder.RegisterType<WebHost>().As<IWebHost>().SingleInstance();
		builder.RegisterType<StartupServiceController>().SingleInstance();
		builder.RegisterType<SqliteRecordStore>().SingleInstance();
		builder.RegisterType<StorageConfigurationStartupService>().As<IStartupService>().SingleInstance();
		builder.RegisterType<ScreenshotStorageConfigurationService>().As<IStartupService>().SingleInstance();
		builder.RegisterType<UserDatabase>().As<IUserDatabase>().SingleInstance();
		builder.RegisterType<ServerRoleDatabase>().SingleInstance();
		builder.RegisterType<DocumentDatabase>().SingleInstance();
		builder.RegisterType<LeaveTypeDatabase>().SingleInstance();
		builder.RegisterType<LeaveService>().SingleInstance();
		builder.RegisterType<AnnualLeaveDatabase>().SingleInstance();
		builder.RegisterType<Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves.AssignmentUpdaterFactory>().SingleInstance();
		builder.RegisterType<MultitenancySettings>().As<IMultitenancySettings>().SingleInstance();
		builder.RegisterType<TeamDatabase>().SingleInstance();
		builder.Register(c => c.Resolve<TeamDatabase>().Saved).As<IObservable<TeamSaved>>();
		builder.RegisterType<TimelineService>().As<ITimelineService>().SingleInstance();
		builder.RegisterType<ServerTagTimelineService>().SingleInstance();
		builder.RegisterType<TagImportService>().SingleInstance();
		builder.RegisterType<TimelineLockService>().SingleInstance();
		builder.RegisterModule<MyTimelinesModule>();
		builder.RegisterPrimaryTeams();
		builder.RegisterType<PrimaryTeamsStartupService>().As<IStartupService>().SingleInstance();

		builder.RegisterInstance(TimeProvider.System);
		builder.RegisterType(typeof(WindowsUserFinder)).As<IWindowsUserFinder>().SingleInstance();
		builder.RegisterType<UserContextScopeFactory>().As<IUserContextScopeFactory>().SingleInstance();
		builder.RegisterType<TokenGenerator>().SingleInstance();
		builder.RegisterType<NotificationService>().SingleInstance();
		builder.RegisterType<ScreenshotsDiagnosticsService>().SingleInstance();
		builder.RegisterType<TagCombinationListDatabase>().SingleInstance();
		builder.RegisterType<UserService>().AsSelf().As<IUserService>().SingleInstance();

		builder.RegisterType<Mediator>().InstancePerLifetimeScope();
		builder.RegisterAssemblyTypes(typeof(Mediator).Assembly).AsClosedTypesOf(typeof(IRequestHandler<,>)).InstancePerLifetimeScope();

		builder.RegisterType<LicenseDataProvider>().SingleInstance();
		builder.RegisterType<LicenseProvider>().SingleInstance();
		builder.RegisterType<LicenseWriter>().SingleInstance();
		builder.RegisterType<DocumentHmacSaltProvider>();
		builder.RegisterType<CloudWebCatApiKeyProvider>().SingleInstance();
		builder.RegisterType<HashedWebCatApiKeyProvider>().SingleInstance();
		builder.Register<IWebCatApiKeyProvider>(c =>
				c.Resolve<GlobalAppSettings>().GetSnapshot().Get<string>("automaticCategoryAssignment.apiKey") != null
					? c.Resolve<CloudWebCatApiKeyProvider>()
					: c.Resolve<HashedWebCatApiKeyProvider>())
			.SingleInstance();
		builder.RegisterType<WebCatServiceStatus>().SingleInstance();
		builder.RegisterType<CategoriesAutomaticAssignmentScheduler>().SingleInstance();
		builder.RegisterType<AssignmentUpdaterFactory>().SingleInstance();

		builder.RegisterModule<ManicTimeAuthenticationModule>();
		builder.RegisterActiveDirectory();

		IContainer container = null;
		builder.Register(_ => container).As<IContainer>().ExternallyOwned();
		container = builder.Build();
		return new AutofacServiceProvider(container);
	}
}
