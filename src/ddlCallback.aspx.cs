/*
 * Answers client-side requests for dependent drop-down lists by writing a bare fragment of HTML
 * option elements instead of a rendered page. Page_Load reads the type, value and select query
 * parameters into fields through GetRequestValue and, when a type is given, hands them to
 * ddlCallBack. ddlCallBack picks a source by type. For "pgm" it builds an indented program tree
 * through GetPgmSource and the recursive GetRecursiveChild, and for "modtype" it lists link names
 * through GetModtypeSource. For "cpym" and "coym" it queries the distinct year-months in the
 * page-count and user-count tables. The option whose value equals the select parameter is marked
 * selected.
 */
using System;
using System.Data;

public partial class Common_UserControls_ddlCallback : ProjBasePage
{
    #region Define Key Word

    /// <summary>
    /// Filled once per request by GetRequestValue; m_KeyType chooses the list, m_KeyValue reaches
    /// only the "pgm" and "modtype" sources as their system kind, and m_KeySelect names the option
    /// to mark selected.
    /// </summary>
    private string m_KeyType;
    private string m_KeyValue;
    private string m_KeySelect;
    #endregion
    #region Private Method

    /// <summary>
    /// 處理 Request 物件傳入的變數
    /// </summary>
    private void GetRequestValue()
    {
        m_KeyType = base.GetQueryString<string>("type", "", false);
        m_KeyValue = base.GetQueryString<string>("value", "", false);
        m_KeySelect = base.GetQueryString<string>("select", "", false);
    }
    #endregion
    #region Override Property

    /// <summary>
    /// 登入檢查
    /// </summary>
    protected override bool IsCheckLogin
    {
        get
        {
            // Reports false to the base page's login check, so these list callbacks answer
            // requests that carry no login.
            return false;
        }
    }
    #endregion
    #region Event Handler

    protected void Page_Load(object sender, EventArgs e)
    {
        GetRequestValue();

        // Runs only on a first GET that names a type; postbacks and requests without a type fall
        // through to normal page rendering.
        if (!IsPostBack && m_KeyType != "")
        {
            // Clear drops any buffered output so the body is only the option fragment, and End
            // stops the page lifecycle right after writing it.
            Response.Clear();
            Response.Write(ddlCallBack(m_KeyType, m_KeyValue, m_KeySelect));
            Response.End();
        }
    }

    #endregion

    /// <summary>
    /// Builds the whole option list as one string; an unrecognised sType matches no case and
    /// returns "", so the caller writes an empty body.
    /// </summary>
    private string ddlCallBack(string sType, string sVal, string sSelect)
    {
        // One DataTable serves every case; "pgm" and "modtype" replace it with a fresh table,
        // while "cpym" and "coym" have db.Query fill it through ref.
        DataTable dt = new DataTable();
        BaseClass.Data.DB db;
        BaseClass.Data.DBParams @params;
        string SQL;
        string result = "";
        switch (sType)
        {
            // 系統性質連動作業項目
            case "pgm":
                try
                {
                    dt = GetPgmSource(sVal);
                    // The empty-value placeholder is selected only when no selection was
                    // requested, e.g. select="" yields selected='selected' on 請選擇... and on no
                    // other option.
                    result = "<option " + (sSelect == ""?"selected='selected'":"") + " value=''>請選擇...</option>";
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Value and text are trimmed before output and the comparison uses the
                        // trimmed value, so a stored "A01 " is selected by select=A01.
                        result = result + "<option " + (sSelect == dr["value"].ToString().Trim() ? "selected='selected'" : "") + " value='" + dr["value"].ToString().Trim() + "'>" + dr["text"].ToString().Trim() + "</option>";
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while building the list replaces the whole result with one
                    // selected option showing the exception message, and the error is logged.
                    result = "<option selected='selected'>" + ex.Message + "</option>";
                    WriteErrorLog(ex);
                }
                break;
            // 系統性質連動維護主檔
            case "modtype":
                try
                {
                    dt = GetModtypeSource(sVal);
                    result = "<option " + (sSelect == "" ? "selected='selected'" : "") + " value=''>請選擇...</option>";
                    foreach (DataRow dr in dt.Rows)
                    {
                        result = result + "<option " + (sSelect == dr["value"].ToString().Trim() ? "selected='selected'" : "") + " value='" + dr["value"].ToString().Trim() + "'>" + dr["text"].ToString().Trim() + "</option>";
                    }
                }
                catch (Exception ex)
                {
                    result = "<option selected='selected'>" + ex.Message + "</option>";
                    WriteErrorLog(ex);
                }
                break;
            // 頁數統計的年月
            case "cpym":
                // Unlike the two cases above, this branch has no try/catch, and its placeholder
                // never carries the selected attribute.
                db = BaseClass.Data.DB.CreateDB(ProjSettings.GetOdbcConnSettings(ProjSettings.DsnKinds.Default));
                result += "<option value=''>請選擇...</option>";

                SQL = "";
                SQL += " select ";
                SQL += " distinct(CP_YM)";
                SQL += " from SYS_COUNTPAGE";
                // The system kind comes from ProjSettings.SystemKind, not from the value
                // parameter, so m_KeyValue has no effect on this list.
                SQL += " where CP_SYSTYPE = ?";
                SQL += " order by CP_YM desc";
                @params = new BaseClass.Data.DBParams();
                @params.Add(new BaseClass.Data.DBParam("@CP_SYSTYPE", ProjSettings.SystemKind));
                // The boolean result is not checked; if the query returns no rows, only the
                // placeholder is written.
                db.Query(ref dt, SQL, @params.ToArray());
                foreach (DataRow dr in dt.Rows)
                {
                    // The value is the raw CP_YM string, untrimmed, while the visible text is
                    // passed through BaseClass.Convert.ConvAdYM; rows arrive newest first because
                    // of the descending order.
                    result = result + "<option " + (sSelect == dr["CP_YM"].ToString() ? "selected='selected'" : "") + " value='" + dr["CP_YM"].ToString() + "'>" + BaseClass.Convert.ConvAdYM(dr["CP_YM"].ToString()) + "</option>";
                }
                break;
            // 使用者統計的年月
            case "coym":
                // Same construction as "cpym", run against SYS_COUNTOUTER and CO_YM.
                db = BaseClass.Data.DB.CreateDB(ProjSettings.GetOdbcConnSettings(ProjSettings.DsnKinds.Default));
                result += "<option value=''>請選擇...</option>";
                SQL = "";
                SQL += " select ";
                SQL += " distinct(CO_YM)";
                SQL += " from SYS_COUNTOUTER";
                SQL += " where CO_SYSTYPE = ?";
                SQL += " order by CO_YM desc";
                @params = new BaseClass.Data.DBParams();
                @params.Add(new BaseClass.Data.DBParam("@CO_SYSTYPE", ProjSettings.SystemKind));
                db.Query(ref dt, SQL, @params.ToArray());
                foreach (DataRow dr in dt.Rows)
                {
                    result = result + "<option " + (sSelect == dr["CO_YM"].ToString() ? "selected='selected'" : "") + " value='" + dr["CO_YM"].ToString() + "'>" + BaseClass.Convert.ConvAdYM(dr["CO_YM"].ToString()) + "</option>";
                }
                break;
        }
        return result;
    }
    /// <summary>
    /// 功能表選單式樣
    /// <param name="sSysType">系統性質</summary>
    /// <returns>功能表選單</returns>
    private DataTable GetPgmSource(string sSysType)
    {
        // The value/text column pair is exactly what ddlCallBack reads; if the root query fails,
        // the table is returned with these columns and no rows.
        DataTable dt = new DataTable();
        dt.Columns.Add("value");
        dt.Columns.Add("text");

        DataTable dt1 = new DataTable();
        BaseClass.Data.DBParams @params;
        BaseClass.Data.DB db = BaseClass.Data.DB.CreateDB(ProjSettings.GetOdbcConnSettings(ProjSettings.DsnKinds.Default));
        string SQL = "";
        SQL += " select ";
        SQL += " PGM_SYSTYPE, PGM_ID, PGM_PARENT, PGM_KIND, PGM_NAME, ";
        SQL += " PGM_URL, PGM_ENABLED, PGM_ORDER";
        SQL += " from SYS_PGM";
        SQL += " where PGM_SYSTYPE = ?";
        // Roots are programs with an empty or null parent, or whose parent is themselves.
        SQL += " and (PGM_PARENT='' or PGM_PARENT is null or PGM_PARENT is NULL or PGM_ID=PGM_PARENT)  ";
        SQL += " order by PGM_ORDER";
        @params = new BaseClass.Data.DBParams();
        @params.Add(new BaseClass.Data.DBParam("@PGM_SYSTYPE", sSysType));
        if (db.Query(ref dt1, SQL, @params.ToArray()))
        {
            foreach (DataRow dr in dt1.Rows)
            {
                // Each root is added at level 1 and its descendants are inserted right after it,
                // depth-first, so the flat list reads as an outline in PGM_ORDER at every level.
                dt.Rows.Add(dr["PGM_ID"].ToString(), BaseClass.Text.StrTo2Char(1) + "階─" + dr["PGM_ID"].ToString() + "(" + dr["PGM_NAME"].ToString() + ")");
                GetRecursiveChild(sSysType, dr["PGM_ID"].ToString(), dt, 2);
            }
        }
        return dt;
    }

    /// <summary>
    /// 抓取作業項目的子項目
    /// </summary>
    /// <param name="sSysType">系統性質</param>
    /// <param name="sNode">項目名稱</param>
    /// <param name="dt">DataTable</param>
    /// <param name="level">層級</param>
    private void GetRecursiveChild(string sSysType, string sNode, DataTable dt, int level)
    {
        // 減號
        string SQL, start = "";
        // The prefix holds level-1 dashes, e.g. level 3 gives "──", so deeper entries are indented
        // further.
        for (int i = 1; i < level; i++)
        {
            start = start + "─";
        }

        // A new connection and query are made for every node visited, so building the list costs
        // one query per program entry plus one.
        BaseClass.Data.DB db = BaseClass.Data.DB.CreateDB(ProjSettings.GetOdbcConnSettings(ProjSettings.DsnKinds.Default));
        BaseClass.Data.DBParams @params;
        DataTable dt2 = new DataTable();
        SQL = "";
        SQL += " select ";
        SQL += " PGM_SYSTYPE, PGM_ID, PGM_PARENT, PGM_KIND, PGM_NAME, ";
        SQL += " PGM_URL, PGM_ENABLED, PGM_ORDER";
        SQL += " from SYS_PGM";
        SQL += " where PGM_SYSTYPE = ?";
        SQL += " and PGM_PARENT=?";
        // Excluding self-parented rows keeps a root, which may list itself as its parent, from
        // being found again as its own child and recursing on itself.
        SQL += " and PGM_ID != PGM_PARENT";
        SQL += " order by PGM_ORDER ";
        @params = new BaseClass.Data.DBParams();
        @params.Add(new BaseClass.Data.DBParam("@PGM_SYSTYPE", sSysType));
        @params.Add(new BaseClass.Data.DBParam("@PGM_PARENT", sNode));
        if (db.Query(ref dt2, SQL, @params.ToArray()))
        {
            foreach (DataRow dr in dt2.Rows)
            {
                // For example, a level-2 child text is "─" + StrTo2Char(2) + "階─" + id + "(" +
                // name + ")", followed by its own children at level 3.
                dt.Rows.Add(dr["PGM_ID"].ToString(), start + BaseClass.Text.StrTo2Char(level) + "階─" + dr["PGM_ID"].ToString() + "(" + dr["PGM_NAME"].ToString() + ")");
                GetRecursiveChild(sSysType, dr["PGM_ID"].ToString(), dt, level + 1);
            }
        }
    }

    /// <summary>
    /// 【公用元件庫】
    /// 維護主檔選單式樣
    /// <param name="sSysType">系統性質</param>
    /// <returns>功能表選單</returns>
    private DataTable GetModtypeSource(string sSysType)
    {
        DataTable dt = new DataTable();
        dt.Columns.Add("value");
        dt.Columns.Add("text");
        // This fixed "title" entry comes first and is present even when the query fails or finds
        // nothing.
        dt.Rows.Add("title", "<標題>");

        DataTable dt2 = new DataTable();
        BaseClass.Data.DBParams @params;
        BaseClass.Data.DB db = BaseClass.Data.DB.CreateDB(ProjSettings.GetOdbcConnSettings(ProjSettings.DsnKinds.Default));
        string SQL = "";
        SQL += " select ";
        SQL += " URL_LINKNAME";
        SQL += " from SYS_URL";
        SQL += " where URL_SYSTYPE = ?";
        SQL += " and URL_MODNAME=?  ";
        SQL += " order by URL_ORDER";
        @params = new BaseClass.Data.DBParams();
        @params.Add(new BaseClass.Data.DBParam("@URL_SYSTYPE", sSysType));
        // The module name is fixed to "title"; only the system kind comes from the caller.
        @params.Add(new BaseClass.Data.DBParam("@URL_MODNAME", "title"));
        if (db.Query(ref dt2, SQL, @params.ToArray()))
        {
            foreach (DataRow dr in dt2.Rows)
            {
                // Each link name serves as both the option value and the visible text.
                dt.Rows.Add(dr["URL_LINKNAME"].ToString(), dr["URL_LINKNAME"].ToString());
            }
        }
        return dt;
    }
}
