namespace LiveViewViewer {
  using System;
  using System.Web;
  using System.Web.Routing;

  public class Global : HttpApplication {

    /// <summary>
    /// Routes are registered once per application start, before any request is routed.
    /// </summary>
    void Application_Start(object sender, EventArgs e) {
      // Code that runs on application startup
      RegisterRoutes(RouteTable.Routes);
    }

    /// <summary>
    /// Custom routing for default page, but NOT the wiki
    /// </summary>
    private static void RegisterRoutes(RouteCollection routes) {
      // Ignore the wiki
      routes.Ignore("{resource}.axd/{*pathInfo}");

      // Doesn't have a $ at the end, so doesn't match
      // request parameters appended to url by wiki
      routes.AppendTrailingSlash = true;

      // Any single-segment URL lands on Default.aspx with ViewName set to that segment; the site
      // root gets "NoneSpecified". Existing physical files are served directly and never reach
      // this route.
      routes.MapPageRoute("ViewRoute",
                          "{ViewName}",
                          "~/Default.aspx",
                          true, // check physical url exists
                          new RouteValueDictionary { { "ViewName", "NoneSpecified" } });
    }
    void Application_End(object sender, EventArgs e) {
      //  Code that runs on application shutdown

    }

    void Application_Error(object sender, EventArgs e) {
      // Code that runs when an unhandled error occurs

    }

    /// <summary>
    /// Timeout is in minutes: 4320 minutes is 72 hours.
    /// </summary>
    void Session_Start(object sender, EventArgs e) {
      // Session times out after 72 hours (only if something is not-backed-up in the session).

      // Normally the session ends when user closes out all browser windows and
      // there is an automatic cleanup of the session 20 minutes later. If any
      // data has been accessed by the client like, clientWorksheets.GetCellSat(row, col).Text
      // then the session will remain indefinitely, until the browser is closed.
      Session.Timeout = 4320;
    }

    void Session_End(object sender, EventArgs e) {
      // Code that runs when a session ends.
      // Note: The Session_End event is raised only when the sessionstate mode
      // is set to InProc in the Web.config file. If session mode is set to StateServer
      // or SQLServer, the event is not raised.

    }

  }

}
