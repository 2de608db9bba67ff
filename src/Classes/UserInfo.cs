using System;
using System.Data;
using System.Web;
using BaseClass.Data;

/// <summary>
/// The signed-in user, kept in the session.
/// </summary>
public class UserInfo
{
    public string login_ID;
    /// <summary>
    /// The system chosen at sign-in, else the user's systems, comma-separated.
    /// </summary>
    public string login_SysType;
    /// <summary>
    /// The user's groups, comma-separated.
    /// </summary>
    public string login_Group;

    /// <summary>
    /// The signed-in user, or null.
    /// </summary>
    public static UserInfo GetCurrent()
    {
        return HttpContext.Current.Session["UserInfo"] as UserInfo;
    }

    /// <summary>
    /// Keeps the user, with the systems and groups stored for it, in the session.
    /// </summary>
    public static void UserLogin(string userId, string sSysType)
    {
        DB db = DB.CreateDB(ProjSettings.GetOdbcConnSettings(ProjSettings.DsnKinds.Default));
        DataRow dr = null;
        DBParams @params = new DBParams();
        @params.Add(new DBParam("@UB_USERID", userId));
        if (!db.Query(ref dr, "select UB_SYSTYPE, UB_GROUP from SYS_USERBASE where UB_USERID=?", @params.ToArray()))
        {
            throw db.Exception ?? new Exception("查無此帳號！");
        }
        HttpContext.Current.Session["UserInfo"] = new UserInfo
        {
            login_ID = userId,
            login_SysType = sSysType != "" ? sSysType : dr["UB_SYSTYPE"].ToString(),
            login_Group = dr["UB_GROUP"].ToString()
        };
    }

    /// <summary>
    /// Records the signed-in user's sign-in: user, system and time.
    /// </summary>
    public static void WriteLog()
    {
        DBParams @params = new DBParams();
        @params.Add(new DBParam("@LOG_USERID", GetCurrent().login_ID));
        @params.Add(new DBParam("@LOG_SYSTYPE", GetCurrent().login_SysType));
        DB.CreateDB(ProjSettings.GetOdbcConnSettings(ProjSettings.DsnKinds.Default))
            .ExecuteSQL("insert into SYS_LOGINLOG (LOG_USERID, LOG_SYSTYPE) values (?,?)", @params.ToArray(), true);
    }
}
