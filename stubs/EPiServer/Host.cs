/*
 * Stand-in for the CMS host (EPiServer CMS 11): its start-up, container, menu and settings, with
 * only the members the add-on calls. InitializationEngine.Start does the host's part at start: it
 * finds the initialization modules and menu providers, and sets the container as MVC's resolver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Mvc;
using System.Web.Routing;
using EPiServer.Framework.Blobs;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Navigation;

namespace EPiServer.Framework
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ModuleDependencyAttribute : Attribute
    {
        /// <summary>
        /// The dependency is ignored in this stub. The CMS initializes a module only after the
        /// modules it names, while Start here runs them in the order they are found.
        /// </summary>
        public ModuleDependencyAttribute(Type dependency)
        {
        }
    }
}

namespace EPiServer.Framework.Initialization
{
    public interface IInitializableModule
    {
        void Initialize(InitializationEngine context);
        void Uninitialize(InitializationEngine context);
    }

    public class InitializationEngine
    {
        public ServiceContainer Services { get; } = new ServiceContainer();
        public List<MenuItem> MenuItems { get; } = new List<MenuItem>();

        public void Start(IEnumerable<Assembly> assemblies, string blobFolder)
        {
            Services.AddSingleton<IContentRepository>(new ContentRepository());
            Services.AddSingleton<IBlobFactory>(new FileBlobFactory(blobFolder));
            var host = typeof(InitializationEngine).Assembly.GetName().Name;
            var types = assemblies.Where(a => a.GetReferencedAssemblies().Any(r => r.Name == host))
                .SelectMany(a => a.GetTypes()).Where(t => t.IsClass && !t.IsAbstract).ToList();
            var modules = types.Where(typeof(IInitializableModule).IsAssignableFrom)
                .Select(t => (IInitializableModule)Activator.CreateInstance(t)).ToList();
            foreach (var module in modules.OfType<IConfigurableModule>())
            {
                module.ConfigureContainer(new ServiceConfigurationContext { Services = Services });
            }
            modules.ForEach(module => module.Initialize(this));
            MenuItems.AddRange(types.Where(t => t.IsDefined(typeof(MenuProviderAttribute)))
                .SelectMany(t => ((IMenuProvider)Activator.CreateInstance(t)).GetMenuItems()));
            DependencyResolver.SetResolver(Services);
        }
    }
}

namespace EPiServer.ServiceLocation
{
    public interface IConfigurableModule : Framework.Initialization.IInitializableModule
    {
        void ConfigureContainer(ServiceConfigurationContext context);
    }

    public class ServiceConfigurationContext
    {
        public ServiceContainer Services { get; set; }
    }

    /// <summary>
    /// Serves registered singletons and transients, and builds other classes from their largest
    /// constructor; null for an unregistered interface or abstract class.
    /// </summary>
    public class ServiceContainer : IDependencyResolver
    {
        private readonly Dictionary<Type, Func<object>> _factories = new Dictionary<Type, Func<object>>();

        public void AddSingleton<T>(T instance) => _factories[typeof(T)] = () => instance;
        public void AddTransient<TService, TImplementation>() where TImplementation : TService => _factories[typeof(TService)] = () => Create(typeof(TImplementation));

        public object GetService(Type serviceType)
        {
            return _factories.TryGetValue(serviceType, out var factory) ? factory()
                : serviceType.IsAbstract || serviceType.IsInterface ? null : Create(serviceType);
        }

        public IEnumerable<object> GetServices(Type serviceType) => Enumerable.Empty<object>();

        private object Create(Type type)
        {
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            return constructor.Invoke(constructor.GetParameters().Select(p => GetService(p.ParameterType)).ToArray());
        }
    }
}

namespace EPiServer.Web
{
    public class InitializationModule
    {
    }
}

namespace EPiServer.Configuration
{
    public class Settings
    {
        public static Settings Instance { get; } = new Settings();
        public Uri UIUrl { get; } = new Uri("~/episerver/", UriKind.Relative);
    }
}

namespace EPiServer.Shell.Navigation
{
    [AttributeUsage(AttributeTargets.Class)]
    public class MenuProviderAttribute : Attribute
    {
    }

    public interface IMenuProvider
    {
        IEnumerable<MenuItem> GetMenuItems();
    }

    public class MenuItem
    {
        public MenuItem(string text, string path, string url)
        {
            Text = text;
            Path = path;
            Url = url;
        }

        public string Text { get; }
        public string Path { get; }
        public string Url { get; }
        public Func<RequestContext, bool> IsAvailable { get; set; }
        public int SortIndex { get; set; }
    }

    public class UrlMenuItem : MenuItem
    {
        public UrlMenuItem(string text, string path, string url) : base(text, path, url)
        {
        }
    }
}
