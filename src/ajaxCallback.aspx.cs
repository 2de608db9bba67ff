/*
 * Answers jQuery asynchronous calls with plain text instead of a rendered page. Page_Load reads
 * the type, value and select query keys; on a first request with a non-empty type, it clears the
 * response, writes what ajaxCallBack returns and ends the response. ajaxCallBack chooses by type:
 * the project name or title from settings, a block of visitor counts built from GetTotal and
 * ShowCounter, the URL-encoded value, or a URL to a clipboard dialog. GetTotal reads SYS_COUNT for
 * the current system kind. ShowCounter turns each digit of a count into an image tag.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using BaseClass;
using BaseClass.Data;
using Convert = System.Convert;

/// <summary>
/// 執行Ajax機制之副程式
/// </summary>
public class Common_UserControls_ajaxCallback : ProjBasePage
{
    //[1].Ajax機制使用變數
    private string m_KeyType;               //功能別
    private string m_KeyValue;              //主鍵值
    private string m_KeySelect;             //選單別

    protected HtmlForm form1;


    /// <summary>
    /// 1.取得http request值，以進行資料內容取
    /// </summary>
    private void GetRequestValue()
    {
        // Missing keys default to "", not null, which the m_KeyType != "" test in Page_Load relies
        // on.
        m_KeyType = GetQueryString("type", "");
        m_KeyValue = GetQueryString("value", "");
        m_KeySelect = GetQueryString("select", "");
    }
    
    /// <summary>
    /// Turning the login check off lets pages call this endpoint before or without a login.
    /// </summary>
    protected override bool IsCheckLogin { get { return false; } }

    protected void Page_Load(object sender, EventArgs e)
    {

        GetRequestValue();

        if (!IsPostBack)
        {
            // Without a type, the page goes on to render normally.
            if (m_KeyType != "")
            {
                Response.Clear();
                Response.Write(ajaxCallBack(m_KeyType, m_KeyValue, m_KeySelect));
                // Ending the response keeps any page markup out of the reply, so the caller
                // receives only the callback text.
                Response.End();            
            }
        }

    }

    /// <summary>
    /// 2.執行CallBack(jQuery非同步呼叫)函式
    /// </summary>
    /// <param name="sType"></param>
    /// <param name="sVal"></param>
    /// <param name="sSelect"></param>
    /// <returns></returns>
    private string ajaxCallBack(string sType, string sVal, string sSelect)
    {
        // An unknown type matches no case and returns "".
        string sResult = "";
        switch (sType)
        {
            case "projectname":
                sResult += ProjSettings.SystemProjectName;
                break;
            case "projecttitle":
                sResult += ProjSettings.SystemProjectTitle;
                break;
            case "counter":
                // "counter" waits, checking once a second, until the total changes or 30 seconds
                // have passed, then answers the counts as they stand.
                string sStartTotal = GetTotal("total").PadLeft(8, '0');
                // The decrement runs before the comparison, so the loop sleeps at most 30 times.
                // If GetTotal fails, it returns "", which pads to "00000000" on both sides, so the
                // full 30 seconds pass.
                int iWait = 30;
                do
                {
                    System.Threading.Thread.Sleep(1000);
                } while (--iWait > 0 && sStartTotal == GetTotal("total").PadLeft(8, '0'));

                // Each count is padded to eight characters before it is drawn, so "123" becomes
                // "00000123" and produces eight images. Longer values are not cut. Every line
                // after the first begins with a comma.
                sResult += "線上人數：" + ShowCounter(GetTotal("online").PadLeft(8, '0')) + "<br/>";
                sResult += ",今日累計：" + ShowCounter(GetTotal("today").PadLeft(8, '0')) + "<br/>";
                sResult += ",本週累計：" + ShowCounter(GetTotal("week").PadLeft(8, '0')) + "<br/>";
                sResult += ",本月累計：" + ShowCounter(GetTotal("month").PadLeft(8, '0')) + "<br/>";
                sResult += ",開站至今：" + ShowCounter(GetTotal("total").PadLeft(8, '0')) + "<br/>";
                break;
            case "dospecial":
                // Reads the field, which holds the same value Page_Load passes in as sVal.
                sResult += UrlEncode(m_KeyValue);
                break;
            case "getClipboardUrl":
                // The inner ZeroClipboard URL carries the encoded text. That URL is resolved and
                // then encoded again, so it stays a single url parameter of the ShowModalDialog
                // page.
                sResult = ProjSettings.ResoveURL(string.Format("Modules/Main/ShowModalDialog.aspx?url={0}&scroll=no", UrlEncode(ProjSettings.ResoveURL(string.Format("Modules/Main/dw/ZeroClipboard.aspx?text={0}", UrlEncode(m_KeyValue)), this.Page))), this.Page);
                break;
        }

        return sResult;
    }

    /// <summary>
    /// Returns one count for the given type as a string. When the query yields "0" (also its
    /// default when no row comes back), the result is reported as "1". An unknown type returns "",
    /// and so does any exception, after it is written to the error log.
    /// </summary>
    public string GetTotal(string type)
    {
        string strSql;
        DBParams dParams;

        try
        {
            // Opens a new DB object on each call; the counter case calls this method at least
            // seven times per request.
            DB db = DB.CreateDB(ProjSettings.GetOdbcConnSettings(ProjSettings.DsnKinds.MAIN));

            string sRtn = "";

            switch (type)
            {
                case "online":
                    strSql = "";
                    strSql += " select ";
                    strSql += " COUNT_ONLINE ";
                    strSql += " from SYS_COUNT ";
                    strSql += " where COUNT_SYSTYPE=? ";
                    strSql += " and COUNT_DATE=?";
                    dParams = new DBParams();
                    dParams.Add(new DBParam("@COUNT_SYSTYPE", ProjSettings.SystemKind));
                    dParams.Add(new DBParam("@COUNT_DATE", Date.GetCurrentAdDate()));
                    // The query runs once to test for "0" and a second time to get the value it
                    // returns.
                    sRtn = db.QueryFld<string>(strSql, dParams.ToArray(), "0") == "0" ? "1" : db.QueryFld<string>(strSql, dParams.ToArray(), "0");
                    break;
                case "today":
                    strSql = "";
                    strSql += " select ";
                    strSql += " COUNT_TODAYTOTAL ";
                    strSql += " from SYS_COUNT ";
                    strSql += " where COUNT_SYSTYPE=? ";
                    strSql += " and COUNT_DATE=?";
                    dParams = new DBParams();
                    dParams.Add(new DBParam("@COUNT_SYSTYPE", ProjSettings.SystemKind));
                    dParams.Add(new DBParam("@COUNT_DATE", Date.GetCurrentAdDate()));
                    sRtn = db.QueryFld<string>(strSql, dParams.ToArray(), "0") == "0" ? "1" : db.QueryFld<string>(strSql, dParams.ToArray(), "0");
                    break;
                case "week":
                    // DayOfWeek counts from Sunday as 0, so the range runs from Sunday to
                    // Saturday. On a Wednesday (3), for example, the offsets are -3 and +3.
                    int iDayOfWeek = Convert.ToInt32(DateTime.Now.DayOfWeek);
                    int iSDay = -1 * iDayOfWeek;
                    int iEDay = 6 - iDayOfWeek;

                    string sSDate = DateTime.Now.AddDays(iSDay).Date.ToString("yyyyMMdd");
                    string sEDate = DateTime.Now.AddDays(iEDay).Date.ToString("yyyyMMdd");
                    strSql = "";
                    strSql += " select ";
                    strSql += " isnull(sum(COUNT_TODAYTOTAL),0) ";
                    strSql += " from SYS_COUNT ";
                    strSql += " where COUNT_SYSTYPE=? ";
                    strSql += " and COUNT_DATE>=?";
                    strSql += " and COUNT_DATE<=?";
                    dParams = new DBParams();
                    dParams.Add(new DBParam("@COUNT_SYSTYPE", ProjSettings.SystemKind));
                    // The ? marks are filled in the order the parameters are added: system kind,
                    // then start date, then end date. The repeated name does not matter, but the
                    // order must follow the SQL.
                    dParams.Add(new DBParam("@COUNT_DATE", Convert.ToInt32(sSDate)));
                    dParams.Add(new DBParam("@COUNT_DATE", sEDate));
                    sRtn = db.QueryFld<string>(strSql, dParams.ToArray(), "0") == "0" ? "1" : db.QueryFld<string>(strSql, dParams.ToArray(), "0");
                    break;
                case "month":
                    strSql = "";
                    strSql += " select ";
                    strSql += " isnull(sum(COUNT_TODAYTOTAL),0) ";
                    strSql += " from SYS_COUNT ";
                    strSql += " where COUNT_SYSTYPE=? ";
                    strSql += " and COUNT_DATE>=?";
                    strSql += " and COUNT_DATE<=?";
                    dParams = new DBParams();
                    dParams.Add(new DBParam("@COUNT_SYSTYPE", ProjSettings.SystemKind));
                    // Appending 01 and 31 to the current year-month gives a range that covers
                    // every day of any month, because days past a month's end have no rows.
                    dParams.Add(new DBParam("@COUNT_DATE", Convert.ToInt32(Date.GetCurrentAdYM() + "01")));
                    dParams.Add(new DBParam("@COUNT_DATE", Convert.ToInt32(Date.GetCurrentAdYM() + "31")));
                    sRtn = db.QueryFld<string>(strSql, dParams.ToArray(), "0") == "0" ? "1" : db.QueryFld<string>(strSql, dParams.ToArray(), "0");
                    break;
                case "total":
                    strSql = "";
                    strSql += " select ";
                    strSql += " COUNT_TOTAL ";
                    strSql += " from SYS_COUNT ";
                    strSql += " where COUNT_SYSTYPE=? ";
                    // Finds the latest COUNT_DATE on or before today for this system and reads
                    // COUNT_TOTAL from that row. The min wrapper narrows the result to a single
                    // date. The three system-kind parameters come before the date, matching the
                    // order of the ? marks.
                    strSql += " and COUNT_DATE=( select min(COUNT_DATE) from SYS_COUNT where COUNT_SYSTYPE=? and COUNT_DATE in (select max(COUNT_DATE) from SYS_COUNT where COUNT_SYSTYPE=? and COUNT_DATE <= ? ))";
                    dParams = new DBParams();
                    dParams.Add(new DBParam("@COUNT_SYSTYPE", ProjSettings.SystemKind));
                    dParams.Add(new DBParam("@COUNT_SYSTYPE", ProjSettings.SystemKind));
                    dParams.Add(new DBParam("@COUNT_SYSTYPE", ProjSettings.SystemKind));
                    dParams.Add(new DBParam("@COUNT_DATE", Date.GetCurrentAdDate()));
                    sRtn = db.QueryFld<string>(strSql, dParams.ToArray(), "0") == "0" ? "1" : db.QueryFld<string>(strSql, dParams.ToArray(), "0");
                    break;
            }
            return sRtn;
        }
        catch (Exception ex)
        {
            // Callers pad the "" to "00000000", so a failure shows as zeros.
            WriteErrorLog(ex);
            return "";
        }
    }

    /// <summary>
    /// Produces one 15px-high image per character: digits 1 to 9 map to their own image, and any
    /// other character falls to 0.gif. An empty input gives "".
    /// </summary>
    protected string ShowCounter(string theValue)
    {
        string sRtn = "";
        for (int i = 0; i < theValue.Length; i++)
        {
            switch (theValue.Substring(i, 1))
            {
                case "1":
                    sRtn += "<img src='" + ResolveClientUrl("~/Themes/" + ProjSettings.Theme) + "/Images/1.gif' height='15px'/>";
                    break;
                case "2":
                    sRtn += "<img src='" + ResolveClientUrl("~/Themes/" + ProjSettings.Theme) + "/Images/2.gif' height='15px'/>";
                    break;
                case "3":
                    sRtn += "<img src='" + ResolveClientUrl("~/Themes/" + ProjSettings.Theme) + "/Images/3.gif' height='15px'/>";
                    break;
                case "4":
                    sRtn += "<img src='" + ResolveClientUrl("~/Themes/" + ProjSettings.Theme) + "/Images/4.gif' height='15px'/>";
                    break;
                case "5":
                    sRtn += "<img src='" + ResolveClientUrl("~/Themes/" + ProjSettings.Theme) + "/Images/5.gif' height='15px'/>";
                    break;
                case "6":
                    sRtn += "<img src='" + ResolveClientUrl("~/Themes/" + ProjSettings.Theme) + "/Images/6.gif' height='15px'/>";
                    break;
                case "7":
                    sRtn += "<img src='" + ResolveClientUrl("~/Themes/" + ProjSettings.Theme) + "/Images/7.gif' height='15px'/>";
                    break;
                case "8":
                    sRtn += "<img src='" + ResolveClientUrl("~/Themes/" + ProjSettings.Theme) + "/Images/8.gif' height='15px'/>";
                    break;
                case "9":
                    sRtn += "<img src='" + ResolveClientUrl("~/Themes/" + ProjSettings.Theme) + "/Images/9.gif' height='15px'/>";
                    break;
                default:
                    sRtn += "<img src='" + ResolveClientUrl("~/Themes/" + ProjSettings.Theme) + "/Images/0.gif' height='15px'/>";
                    break;
            }
        }

        return sRtn;
    }
}
