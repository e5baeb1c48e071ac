/*
 * Maps each request path of up to three segments onto a controller, action and optional id,
 * filling any missing segment from these defaults.
 */
using System.Web.Mvc;
using System.Web.Routing;

namespace MoviesWebApp {
  public class MvcApplication : System.Web.HttpApplication {
    protected void Application_Start() {
      //Default route: Home/Index
      RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}",
        new { controller = "Home", action = "Index", id = UrlParameter.Optional });
    }
  }
}
