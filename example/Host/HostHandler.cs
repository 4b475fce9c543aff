// The example's stand-in for SharePoint's admin tools: /_admin/host.ashx installs, activates,
// deactivates and uninstalls features and runs timer jobs now.
//   ?action=install&feature=<folder>[&force=true], ?action=uninstall&feature=<folder>
//   ?action=activate|deactivate&feature=<folder>&url=<url of the farm, web application, site or web>
//   ?action=runjob&job=<job name>&url=<web application url>
using System;
using System.Linq;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Example.Host
{
    /// <summary>
    /// Runs one farm action per request and reports "OK" with the action and feature or job, or
    /// status 500 with the error message, as plain text.
    /// </summary>
    public class HostHandler : IHttpHandler
    {
        /// <summary>
        /// The handler keeps no per-request state in fields, so one instance can serve every
        /// request.
        /// </summary>
        public bool IsReusable { get { return true; } }

        public void ProcessRequest(HttpContext context)
        {
            string action = context.Request["action"], folder = context.Request["feature"], url = context.Request["url"];
            context.Response.ContentType = "text/plain";
            try
            {
                SPFarm farm = SPFarm.Local;
                // The definition is looked up before the switch for every action, though only
                // uninstall, activate and deactivate use it.
                SPFeatureDefinition definition = folder == null ? null : farm.FeatureDefinitions[folder];
                switch (action)
                {
                    case "install":
                        // Force applies only when the parameter is exactly "true".
                        farm.FeatureDefinitions.Add(folder, Guid.Empty, context.Request["force"] == "true");
                        break;
                    case "uninstall":
                        farm.FeatureDefinitions.Remove(definition.Id);
                        break;
                    case "activate":
                        // The definition's scope picks which feature collection at url receives
                        // the feature.
                        SPHost.FeaturesAt(definition.Scope, url).Add(definition.Id);
                        break;
                    case "deactivate":
                        SPHost.FeaturesAt(definition.Scope, url).Remove(definition.Id);
                        break;
                    case "runjob":
                        // First throws when no job has the given name; the catch below turns that
                        // into a 500 response.
                        SPWebApplication.Lookup(new Uri(url)).JobDefinitions.First(j => j.Name == context.Request["job"]).RunNow();
                        break;
                    default:
                        throw new ArgumentException("Unknown action: " + action);
                }
                // Without a feature folder, the job name is echoed instead.
                context.Response.Write(string.Format("OK {0} {1}", action, folder ?? context.Request["job"]));
            }
            catch (Exception ex)
            {
                context.Response.StatusCode = 500;
                // The inner exception's message is preferred, since it usually explains a wrapped
                // failure.
                context.Response.Write(string.Format("ERROR {0}: {1}", action, (ex.InnerException ?? ex).Message));
            }
        }
    }
}
