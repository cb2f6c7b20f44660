/*
 * Registers the add-on's services with the EPiServer container and maps the route to its editor
 * controller. ConfigureContainer builds one MediebankOptions and one HttpClient set up from it.
 * That client is wrapped in a singleton IMediebankHttpClient, while the service is transient, so
 * settings are read from configuration once at startup. Initialize then maps {action} under the
 * CMS UI path to the Mediebank controller, defaulting to Index.
 */
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.ServiceLocation;
using EPiServer.Web;
using Mediebank.Optimizely.Core;
using System;
using System.Net.Http;
using System.Web.Mvc;
using System.Web.Routing;

namespace Mediebank.Optimizely
{
    [ModuleDependency(typeof(InitializationModule))]
    public class MediebankInitialization : IConfigurableModule, IInitializableModule
    {
        public void ConfigureContainer(ServiceConfigurationContext context)
        {
            var mediebankOptions = new MediebankOptions();
            context.Services.AddSingleton(mediebankOptions);
            var httpClient = new HttpClient();
            ConfigureHttpClient(httpClient, mediebankOptions);            
            context.Services.AddSingleton<IMediebankHttpClient>(new MediebankHttpClient(httpClient));
            context.Services.AddTransient<IMediebankService, MediebankService>();
        }

        public void Initialize(InitializationEngine context)
        {
            // The '~' and slashes are stripped so the path fits between fixed slashes; e.g.
            // '~/episerver/' becomes 'episerver', giving
            // 'episerver/Mediebank.Optimizely/{action}'.
            var uiUrl = EPiServer.Configuration.Settings.Instance.UIUrl.OriginalString
                .TrimStart('~')
                .TrimStart('/')
                .TrimEnd('/');
            RouteTable.Routes.MapRoute(
                "Mediebank.Optimizely",
                $"{uiUrl}/Mediebank.Optimizely/{{action}}",
                new { controller = "Mediebank", action = "Index" });
        }

        public void Uninitialize(InitializationEngine context)
        {
        }

        public static void ConfigureHttpClient(HttpClient httpClient, MediebankOptions mediebankOptions)
        {
            // Every request sent through this client carries the secret header, and relative
            // request URIs resolve against BaseAddress.
            httpClient.DefaultRequestHeaders.Add("X-API-Secret", mediebankOptions.ClientSecretValue);
            httpClient.BaseAddress = new Uri(mediebankOptions.BaseAddress);
        }
    }
}
