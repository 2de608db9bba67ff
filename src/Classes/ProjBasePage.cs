using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;

/// <summary>
/// Base of the site's pages: the sign-in check, query strings, URL encoding and the error log.
/// </summary>
public class ProjBasePage : System.Web.UI.Page
{
    /// <summary>
    /// True sends a visitor with no signed-in user to the error page before the page runs.
    /// </summary>
    protected virtual bool IsCheckLogin { get { return true; } }

    protected override void OnPreInit(EventArgs e)
    {
        if (IsCheckLogin && UserInfo.GetCurrent() == null)
        {
            Response.Redirect(ProjSettings.ResoveURL("Modules/Main/Error.aspx?msg=", this) + UrlEncode("請先登入系統"));
        }
        base.OnPreInit(e);
    }

    /// <summary>
    /// The query-string value, or sDefault when it is absent.
    /// </summary>
    public string GetQueryString(string key, string sDefault)
    {
        return Request.QueryString[key] ?? sDefault;
    }

    /// <summary>
    /// The query-string value as T, or tDefault when it is absent or cannot be converted; unless
    /// bAsGiven, the value first passes through BaseClass.Text.SecureText.
    /// </summary>
    public T GetQueryString<T>(string key, T tDefault, bool bAsGiven)
    {
        string value = GetQueryString(key, null);
        if (value == null)
        {
            return tDefault;
        }
        return BaseClass.Convert.ChangeType<T>(bAsGiven ? value : BaseClass.Text.SecureText(value), tDefault);
    }

    /// <summary>
    /// The text URL-encoded as UTF-8.
    /// </summary>
    public string UrlEncode(string text)
    {
        return HttpUtility.UrlEncode(text, Encoding.UTF8);
    }

    /// <summary>
    /// Appends the error with its time to App_Data/ErrorLog.txt.
    /// </summary>
    public void WriteErrorLog(Exception ex)
    {
        string folder = Server.MapPath("~/App_Data");
        Directory.CreateDirectory(folder);
        File.AppendAllText(Path.Combine(folder, "ErrorLog.txt"), DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss ") + ex + Environment.NewLine);
    }

    /// <summary>
    /// The group ids, each quoted and comma-separated, for an IN (...) list of SQL; sGroups comma-separated,
    /// or "" for the signed-in user's groups.
    /// </summary>
    public static string GetAuthorityQueryString(string sGroups)
    {
        if (sGroups == "")
        {
            sGroups = UserInfo.GetCurrent().login_Group;
        }
        return string.Join(",", sGroups.Split(',').Select(group => "'" + group.Replace("'", "''") + "'"));
    }
}
