/*
 * Signs users in through two GET flows that share a one-time code. With txtid and txtpwd,
 * AjaxCallBack checks the credentials through the two-argument SignOn and writes a plain-text
 * reply. The reply is an error message, a change-password URL, a select list of system kinds, or
 * "true_<code>_<kind>" once a code has been stored in SYS_CONFIRM. The session is then cleared.
 * With txtid, code and from, doLogIn matches and deletes the code, confirms the account exists
 * through the one-argument SignOn, logs the user in and redirects. The SignOn overloads report
 * failure text through the shared sError field.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using System.Web.UI;
using System.Data;

/// <summary>
///  自訂用來【登入系統模組】的Page類別
/// </summary>
public partial class Common_UserControls_loginModule : ProjBasePage
{
    #region Define Key Word

    private string m_KeyId;
    private string m_KeyPwd;
    private string m_KeySelect;// 2013/07/19 增加從主功能表 登入系統時
    private string m_KeyCode;
    private string m_KeyFrom;
    /// <summary>
    /// Set by both SignOn overloads just before they return "break"; AjaxCallBack and doLogIn read
    /// it afterwards to show the reason.
    /// </summary>
    private string sError = "";
    #endregion
    #region Private Method

    /// <summary>
    /// 處理 Request 物件傳入的變數
    /// </summary>
    private void GetRequestValue()
    {
        m_KeyId = base.GetQueryString<string>("txtid", "", false);
        m_KeyPwd = base.GetQueryString<string>("txtpwd", "", false);
        m_KeySelect = base.GetQueryString<string>("select", "", false);
        m_KeyCode = base.GetQueryString<string>("code", "", false);
        m_KeyFrom = base.GetQueryString<string>("from", "", true);
    }

    #endregion
    #region Override Property

    protected override bool IsCheckLogin
    {
        get
        {
            return false;
        }
    }

    #endregion
    #region Event Handler

    protected void Page_Load(object sender, EventArgs e)
    {
        GetRequestValue();

        // The credential check runs first and ends the response, so when both flows' parameters
        // are present, the code-based login is never reached.
        if (!IsPostBack)
        {
            // 第一次登入
            if (m_KeyId != "" && m_KeyPwd != "")
            {
                // The reply replaces the page entirely; the client parses this plain string, not
                // HTML.
                Response.Clear();
                Response.Write(AjaxCallBack(m_KeyId, m_KeyPwd, m_KeySelect));
                Response.End();
            }
            // 若有 從MAIN重登，直接導向目的頁面 2013/07/19
            if (m_KeyId != "" && m_KeyCode != "" && m_KeyFrom != "")
            {
                doLogIn(m_KeyId, m_KeyCode, m_KeyFrom, m_KeySelect);
            }
        }
    }

    #endregion

    /// <summary>
    /// The steps after a successful check are ordered, and each one runs only while sResult is
    /// still "", so the first matching outcome wins.
    /// </summary>
    private string AjaxCallBack(string userId, string password, string sSelect)
    {
        string sResult = "";
        
        //帳號密碼驗證
        switch (SignOn(BaseClass.Text.SecureText(userId), BaseClass.Text.SecureText(password)))
        {
            //驗證成功
            case "true":
                //將登入紀錄寫入session中
                UserInfo.UserLogin(BaseClass.Text.SecureText(userId), sSelect);
                
                // The comparison ignores case, e.g. id "abc" with password "ABC" returns
                // "changePWD," + a ShowModalDialog URL wrapping ChangePwd.aspx for that user, with
                // the inner URL encoded inside the outer one.
                if (sResult == "" && userId.ToUpper() == password.ToUpper())
                {
                    // 系統帳號密碼一致，叫出變更密碼視窗 
                    string gotoURL = ProjSettings.ResoveURL(string.Format("Modules/Main/ShowModalDialog.aspx?url={0}", UrlEncode(ProjSettings.ResoveURL(string.Format("Modules/Main/dw/ChangePwd.aspx?st_no={0}", UrlEncode(BaseClass.Text.SecureText(userId))), Page))), Page);
                    sResult = "changePWD," + gotoURL;
                }
                //判斷是否權限只有一個系統性質
                // 2013/04/07 多個環境的系統權限
                if (sResult == "" && UserInfo.GetCurrent().login_SysType.Contains(',') && sSelect == "")
                {
                    //有多個系統則顯示選單
                    sResult = "<select  id='ddlSystype'>" +
                          "<option value=''></option>";
                    // Reached when login_SysType holds several comma-separated kinds and none was
                    // chosen; the select lists only SYS_INI rows whose INI_SYSTYPE is in the
                    // user's list, after a blank first option.
                    BaseClass.Data.DB db = BaseClass.Data.DB.CreateDB(ProjSettings.GetOdbcConnSettings(ProjSettings.DsnKinds.Default));
                    DataTable dt;
                    string SQL = "";
                    SQL += " select ";
                    SQL += " INI_SYSTYPE ,INI_SYSNAME";
                    SQL += " from SYS_INI ";
                    SQL += " order by INI_SYSTYPE ";
                    //----------性質OPTION------------
                    dt = new DataTable();
                    if (db.Query(ref dt, SQL, null))
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            // Each SYS_INI row is matched against every kind in the user's list,
                            // so options appear in INI_SYSTYPE order, not in the user's order.
                            foreach (string item in UserInfo.GetCurrent().login_SysType.Split(','))
                            {
                                if (item == dr["INI_SYSTYPE"].ToString())
                                {
                                    sResult = sResult + "<option value='" + dr["INI_SYSTYPE"].ToString() + "'>" + dr["INI_SYSNAME"].ToString() + "</option>";
                                }
                            }
                        }
                    }
                    //----------性質OPTION------------
                    sResult = sResult + "</select>";
                }
                // With several kinds and one already chosen, the chosen value is echoed back, e.g.
                // "true_" + 20-character code + "_" + sSelect.
                if (sResult == "" && UserInfo.GetCurrent().login_SysType.Contains(',') && sSelect != "")
                { sResult = "true_" + GiveConfirmCode(userId)+"_"+sSelect; }
                // With a single kind, that kind itself closes the reply.
                if (sResult == "" && !UserInfo.GetCurrent().login_SysType.Contains(','))
                { sResult = "true_" + GiveConfirmCode(userId)+"_"+UserInfo.GetCurrent().login_SysType; }
                break;
            //用戶檔中無此用戶
            case "break":
                // No session is written on this path; the reply is just the reason text SignOn
                // left in sError.
                sResult = sError;
                break;
        }
        // Runs for every outcome, so the session written by UserLogin above does not survive this
        // request; the lasting login is made later by doLogIn.
        Session.Clear();
        return sResult;
    }
    /// <summary>
    /// Checks existence, password, start date and end date in that order and stops at the first
    /// failure; it returns "true" or "break", never "false".
    /// </summary>
    private string SignOn(string userId, string password)
    {
        try
        {
            BaseClass.Data.DB db = BaseClass.Data.DB.CreateDB(ProjSettings.GetOdbcConnSettings(ProjSettings.DsnKinds.Default));
            BaseClass.Data.DBParams @params;
            string SQL;
            DataRow UserDataRow = null;
            //取出用戶資料
            SQL = "";
            SQL += " select ";
            SQL += " UB_PWD as PASSWORD,UB_STARTDATE as STARTDATE, UB_ENDDATE as ENDDATE";
            SQL += " from SYS_USERBASE";
            // The collation makes the account id match case-sensitively.
            SQL += " where UB_USERID collate Chinese_Taiwan_Stroke_CS_AS=? ";//帳號有大小寫區別
            @params = new BaseClass.Data.DBParams();
            @params.Add(new BaseClass.Data.DBParam("@UR_ID", userId));
            // A false result means either a database error or no matching row; db.Exception tells
            // them apart.
            if (!db.Query(ref UserDataRow, SQL, @params.ToArray()))
            {
                //有錯誤
                if (db.Exception != null)
                {
                    // Rethrown so the catch below logs it and turns it into a "break" with the
                    // general error text.
                    throw new Exception(db.Exception.Message);
                }
                //沒資料
                else
                {
                    sError = "查無此帳號！";
                    return "break";
                }
            }

            //密碼檢查(解密比對)
            if (BaseClass.Text.Encryption.AESDecode(UserDataRow["PASSWORD"].ToString(), ProjSettings.SystemEncryptkey) != password)
            {
                // The stored password is decrypted with the system key and compared exactly, so
                // the password check is case-sensitive.
                sError = "密碼錯誤！";
                return "break";
            }

            //帳號啟用期間檢查
            if (Convert.ToInt32(BaseClass.Date.GetCurrentRocDate()) < BaseClass.Convert.ChangeType<int>(UserDataRow["STARTDATE"].ToString(), 0) || BaseClass.Convert.ChangeType<int>(UserDataRow["STARTDATE"].ToString(), 0) == 0)
            {
                // Dates are compared as integers; a STARTDATE that is empty or does not convert
                // becomes 0 and counts as not yet enabled.
                sError = "您的帳號尚未啟用！";
                return "break";
            }
            // An ENDDATE that is empty or does not convert becomes 0, so every current date
            // exceeds it and the account reads as expired.
            if (Convert.ToInt32(BaseClass.Date.GetCurrentRocDate()) > BaseClass.Convert.ChangeType<int>(UserDataRow["ENDDATE"].ToString(), 0))
            {
                sError = "您的帳號已超過有效期限！";
                return "break";
            }
            //驗證成功
            return "true";
        }
        catch (Exception ex)
        {
            // The "@" in ProjSettings.ErrorMsg is replaced by the exception text.
            sError = "登入失敗！<br/>" + ProjSettings.ErrorMsg.Replace("@", ex.Message);
            WriteErrorLog(ex);
            return "break";
        }
    }

    /// <summary>
    /// Each successful check adds another row for the user; rows pile up until doLogIn deletes all
    /// rows for that user. The ExecuteSQL result is not checked, so the code is returned even if
    /// the insert fails.
    /// </summary>
    private string GiveConfirmCode(string userId)
    {
        string code = GetRandomString(20);
        var db = BaseClass.Data.DB.CreateDB(ProjSettings.GetOdbcConnSettings(ProjSettings.DsnKinds.Default));
        var sql = "";
        sql += " insert into SYS_CONFIRM ( CF_USERID, CF_RADOM  ) values (?,?)";
        var @params = new BaseClass.Data.DBParams();
        @params.Add(new BaseClass.Data.DBParam("@CF_USERID", userId));
        @params.Add(new BaseClass.Data.DBParam("@CF_RADOM", code));
        db.ExecuteSQL(sql, @params.ToArray(), true);
        return code;
    }

    /// <summary>
    /// Each character first picks one of three classes, then a digit 0–9, an uppercase letter
    /// (codes 65–90) or a lowercase letter (codes 97–122).
    /// </summary>
    private string GetRandomString(int length)
    {
        using (RandomNumberGenerator rd = RandomNumberGenerator.Create())
        {
            string Code = "";
            for (int i = 0; i < length; i++)
            {
                switch (NextRandom(rd, 0, 3))
                {
                    case 0:
                        // Appending an int adds its decimal text, one digit here.
                        Code += NextRandom(rd, 0, 10);
                        break;
                    case 1:
                        Code += ((char)NextRandom(rd, 65, 91));
                        break;
                    case 2:
                        Code += ((char)NextRandom(rd, 97, 123));
                        break;
                }
            }
            return Code;
        }
    }

    private static int NextRandom(RandomNumberGenerator rng, int minValue, int maxValue)
    {
        byte[] buffer = new byte[4];
        rng.GetBytes(buffer);
        // Four random bytes form a uint, reduced modulo the range width; maxValue is exclusive,
        // e.g. (65, 91) has width 26 and yields 65–90, and maxValue must exceed minValue or the
        // modulo divides by zero.
        return minValue + (int)(BitConverter.ToUInt32(buffer, 0) % (uint)(maxValue - minValue));
    }


    private void doLogIn(string userId, string code, string url, string sSelect)
    {
        string gotoURL = "";
        string requestUrl = Request.Url.ToString();
        BaseClass.Data.DBParams @params;
        BaseClass.Data.DB db;
        string SQL, SignOnResult;

        Uri target;
        if (Uri.TryCreate(url, UriKind.Absolute, out target)
            && (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps)
            && string.Equals(target.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase)
            && requestUrl.Split('/')[3] == url.Split('/').ElementAtOrDefault(3))
        {
            // A login.aspx target is swapped for default.htm; any other target gets first=true
            // appended unless already present, e.g. "…/a.aspx?x=1" becomes
            // "…/a.aspx?x=1&first=true".
            gotoURL = url.ToLower().Contains("login.aspx") ? ProjSettings.ResoveURL("default.htm", this.Page) : url.Contains("first=true") ? url : url + (url.Contains("?") ? "&" : "?") + "first=true";
        }
        //因為公式系統的登入位置不同了
        else
        {
            gotoURL = ProjSettings.ResoveURL("default.htm", this.Page);
        }

        db = BaseClass.Data.DB.CreateDB(ProjSettings.GetOdbcConnSettings(ProjSettings.DsnKinds.Default));
        SQL = "";
        SQL += " select CF_USERID from SYS_CONFIRM where CF_USERID=? and CF_RADOM=?";
        @params = new BaseClass.Data.DBParams();
        @params.Add(new BaseClass.Data.DBParam("@CF_USERID", userId));
        @params.Add(new BaseClass.Data.DBParam("@CF_RADOM", code));
        // Response.Redirect(string) ends the response, so a code that does not match stops the
        // flow here before anything is deleted.
        if (!db.Query(SQL, @params.ToArray()))
        {
            Response.Redirect(ProjSettings.ResoveURL("Modules/Main/Error.aspx?msg=", this.Page) + UrlEncode("驗證失敗<br/>請重新登入系統"));
        }
        //刪除確認碼
        SQL = "";
        // Deleting every code for the user makes this code single-use and voids any other pending
        // codes for the same account.
        SQL += " delete from SYS_CONFIRM where CF_USERID=? ";
        @params = new BaseClass.Data.DBParams();
        @params.Add(new BaseClass.Data.DBParam("@CF_USERID", userId));
        db.ExecuteSQL(SQL, @params.ToArray(), true);

        // Only existence is checked here; the password was verified when the code was issued.
        SignOnResult = SignOn(BaseClass.Text.SecureText(userId));
        switch (SignOnResult)
        {
            //驗證成功
            case "true":
                //將登入紀錄寫入session中
                
                UserInfo.UserLogin(BaseClass.Text.SecureText(userId), sSelect);
                //寫入登入記錄 ----20130717  增加
                UserInfo.WriteLog();
                //紀錄登入系統
                ProjMasterPage.SetLoginSystem(BaseClass.Text.SecureText(userId));

                // gotoURL was fixed before the code check, so a rejected "from" value still leads
                // to default.htm after a successful login.
                Response.Redirect(gotoURL);
                break;
            //驗證失敗
            case "break":
                Response.Redirect(ProjSettings.ResoveURL("Modules/Main/Error.aspx?msg=", this.Page) + UrlEncode(sError));
                break;
        }
    }

    /// <summary>
    /// Returns "true" if the id exists, "false" if no row matches, and "break" on a database error
    /// with sError set. In doLogIn, "false" matches neither case, so no login or redirect happens
    /// there.
    /// </summary>
    private string SignOn(string userId)
    {
        try
        {
            BaseClass.Data.DBParams @params;
            BaseClass.Data.DB db = BaseClass.Data.DB.CreateDB(ProjSettings.GetOdbcConnSettings(ProjSettings.DsnKinds.Default));
            string SQL = "";
            SQL += " select ";
            SQL += " UB_USERID";
            SQL += " from SYS_USERBASE";
            SQL += " where UB_USERID collate Chinese_Taiwan_Stroke_CS_AS=? ";
            @params = new BaseClass.Data.DBParams();
            @params.Add(new BaseClass.Data.DBParam("@UB_USERID", userId));
            if (!db.Query(SQL, @params.ToArray()))
            {
                //有錯誤
                if (db.Exception != null)
                {
                    throw new Exception(db.Exception.Message);
                }
                //沒資料
                else
                {
                    return "false";
                }
            }
            else
            {
                return "true";
            }
        }
        catch (Exception ex)
        {
            sError = "登入失敗！<br/>" + ProjSettings.ErrorMsg.Replace("@", ex.Message);
            WriteErrorLog(ex);
            return "break";
        }
    }
}
