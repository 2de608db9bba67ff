using System.Configuration;
using System.Web.UI;

/// <summary>
/// The site's settings, from the appSettings and connectionStrings of web.config.
/// </summary>
public static class ProjSettings
{
    /// <summary>
    /// The names of the connection strings.
    /// </summary>
    public enum DsnKinds { Default, MAIN }

    public static string SystemKind { get { return ConfigurationManager.AppSettings["SystemKind"]; } }
    public static string SystemProjectName { get { return ConfigurationManager.AppSettings["SystemProjectName"]; } }
    public static string SystemProjectTitle { get { return ConfigurationManager.AppSettings["SystemProjectTitle"]; } }
    public static string Theme { get { return ConfigurationManager.AppSettings["Theme"]; } }
    /// <summary>
    /// The error message; "@" is the slot for the exception text.
    /// </summary>
    public static string ErrorMsg { get { return ConfigurationManager.AppSettings["ErrorMsg"]; } }
    public static bool ClientDebugMode { get { return bool.Parse(ConfigurationManager.AppSettings["ClientDebugMode"]); } }
    public static string SystemEncryptkey { get { return ConfigurationManager.AppSettings["SystemEncryptkey"]; } }

    /// <summary>
    /// The ODBC connection string of that name.
    /// </summary>
    public static string GetOdbcConnSettings(DsnKinds kind)
    {
        return ConfigurationManager.ConnectionStrings[kind.ToString()].ConnectionString;
    }

    /// <summary>
    /// The URL a browser follows for a path under the site root: with the site at /backend,
    /// "default.htm" gives /backend/default.htm.
    /// </summary>
    public static string ResoveURL(string url, Page page)
    {
        return page.Request.ApplicationPath.TrimEnd('/') + "/" + url;
    }
}
