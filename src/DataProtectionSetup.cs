/*
 * Registers ASP.NET Core data protection on non-Windows hosts only, with a null XML encryptor and
 * a key repository taken from the Autofac container; on Windows, nothing is configured here.
 */
using System;
using Autofac;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.DependencyInjection;

internal static class DataProtectionSetup
{
    public static void UseAutofacKeyRepository(this Microsoft.Extensions.DependencyInjection.IServiceCollection services, Autofac.IContainer container)
    {
        if (!OperatingSystem.IsWindows())
        {
            services.AddDataProtection()
                .AddKeyManagementOptions(options =>
                {
                    options.XmlEncryptor = new Microsoft.AspNetCore.DataProtection.XmlEncryption.NullXmlEncryptor();

                    // This lambda runs when the key management options are first built, not at
                    // registration, so the container must already hold XmlFileKeyRepository by
                    // then.
                    options.XmlRepository = container.Resolve<XmlFileKeyRepository>();
                });
        }
    }
}
