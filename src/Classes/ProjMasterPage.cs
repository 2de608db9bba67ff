using BaseClass.Data;

/// <summary>
/// Base of the site's master pages.
/// </summary>
public class ProjMasterPage : System.Web.UI.MasterPage
{
    /// <summary>
    /// Records on the user's row the system signed into.
    /// </summary>
    public static void SetLoginSystem(string userId)
    {
        DBParams @params = new DBParams();
        @params.Add(new DBParam("@UB_LOGINSYS", ProjSettings.SystemKind));
        @params.Add(new DBParam("@UB_USERID", userId));
        DB.CreateDB(ProjSettings.GetOdbcConnSettings(ProjSettings.DsnKinds.Default))
            .ExecuteSQL("update SYS_USERBASE set UB_LOGINSYS=? where UB_USERID=?", @params.ToArray(), true);
    }
}
