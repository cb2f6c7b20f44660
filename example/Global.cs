/*
 * The example site's start, doing the CMS host's part and no more: it starts the CMS stand-in,
 * creates the asset folder, lists the CMS menu on the home page, and, standing in for the CMS's
 * sign-in, makes each request an editor.
 */
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Web;
using System.Web.Compilation;
using System.Web.Mvc;
using System.Web.Routing;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Framework.Initialization;
using EPiServer.Security;

namespace Example
{
    public class Global : HttpApplication
    {
        public static InitializationEngine Engine { get; } = new InitializationEngine();

        protected void Application_Start()
        {
            GlobalFilters.Filters.Add(new RestoreHttpContextFilter());
            RouteTable.Routes.MapRoute("Home", "", new { controller = "Home", action = "Index" });
            Engine.Start(BuildManager.GetReferencedAssemblies().Cast<Assembly>(), Server.MapPath("~/App_Data/blobs"));
            var contentRepository = (IContentRepository)Engine.Services.GetService(typeof(IContentRepository));
            contentRepository.Save(new ContentFolder { Name = "Mediebank" }, SaveAction.Publish, AccessLevel.NoAccess);
        }

        protected void Application_AuthenticateRequest()
        {
            Context.User = new GenericPrincipal(new GenericIdentity("editor"), new[] { "WebEditors" });
        }
    }

    /// <summary>
    /// Mono's ASP.NET sets no synchronization context, so an async action's result runs without
    /// HttpContext.Current, which finding the view needs; this gives the request's context back.
    /// </summary>
    public class RestoreHttpContextFilter : ActionFilterAttribute
    {
        public override void OnResultExecuting(ResultExecutingContext filterContext)
        {
            HttpContext.Current = filterContext.HttpContext.ApplicationInstance.Context;
        }
    }

    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            return Content(string.Concat(Global.Engine.MenuItems.Select(item => $"<a href=\"{item.Url}\">{item.Text}</a>")), "text/html");
        }
    }
}
