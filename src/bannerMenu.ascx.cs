/*
 * Builds a nested drop-down menu from SYS_PGM rows the user's groups may see. Page_Load fetches
 * the top-level programs with GetRootTable. For each one it fetches the children with GetTreeTable
 * and hands them to MakeTree, which recurses through GetRecursiveChild with one query per node.
 * The finished list goes into a single cell of tableBannerMenu, and SetJQueryMenuScript supplies
 * the client script that turns the list into a superfish menu. A failed query stores its message
 * in _sError, and that text is shown as a menu item.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;
using BaseClass;
using BaseClass.Data;
using System.IO.Compression;

public class Common_UserControls_bannerMenu : System.Web.UI.UserControl
{
    /// <summary>
    /// Stays "" until a query fails; each failure overwrites it with the settings message, with "@"
    /// replaced by the exception text, so the last failure wins.
    /// </summary>
    private string _sError = "";
    public string sID { set { _sID = value; } }
    private string _sID;

    /// <summary>
    /// Only the exact value "administrator" drops the PGM_KIND=1 filter from both queries. If it is
    /// left unset it is null, so the filter applies.
    /// </summary>
    public string sGroup { set { _sGroup = value; } }
    private string _sGroup;

    /// <summary>
    /// Created and assigned during framework initialization, before Page_Load adds the menu row.
    /// </summary>
    protected HtmlTable tableBannerMenu;

    protected void Page_Load(object sender, EventArgs e)
    {
        #region 產生作業清單
        // Null means the query failed; an empty table means it succeeded with no rows.
        DataTable dt = this.GetRootTable();

        HtmlGenericControl ul = new HtmlGenericControl();
        ul.TagName = "ul";
        // Page_Load sets these classes, and the client script selects ul.sf-menu by them.
        ul.Attributes["class"] = "sf-menu sf-navbar";


        if (dt != null)
        {
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    HtmlGenericControl li = new HtmlGenericControl();
                    li.TagName = "li";
                    
                    // Runs one child query for every root row.
                    DataTable t = this.GetTreeTable(row["PGM_ID"].ToString());

                    if (t != null)
                    {
                        // A root with children gets a link that goes nowhere and opens a submenu.
                        // A root with neither children nor a PGM_URL is never added to the list.
                        if (t.Rows.Count > 0)
                        {
                            HtmlGenericControl lis = new HtmlGenericControl();
                            lis.TagName = "ul";
                            foreach (DataRow rows in t.Rows)
                            {
                                // Child links use PGM_SITEMAPURL, while a childless root links to
                                // PGM_URL.
                                this.MakeTree(rows["PGM_NAME"].ToString(), rows["PGM_ID"].ToString(),
                                              rows["PGM_SITEMAPURL"].ToString(), rows["PGM_OPEN"].ToString(), lis);
                            }

                            HtmlAnchor anchor = new HtmlAnchor();
                            anchor.InnerText = row["PGM_NAME"].ToString();
                            anchor.HRef = "javascript: void(0);";
                            li.Controls.Add(anchor);
                            li.Controls.Add(lis);
                            ul.Controls.Add(li);
                        }
                        else
                        {
                            //沒有 sons，判斷是否沒有子節點但又是該項作業本身，例如契約項目作業
                            if (row["PGM_URL"].ToString() != "")
                            {
                                HtmlAnchor anchor = new HtmlAnchor();
                                anchor.InnerText = row["PGM_NAME"].ToString();
                                anchor.HRef = ProjSettings.ResoveURL(row["PGM_URL"].ToString(), this.Page);
                                li.Controls.Add(anchor);
                                ul.Controls.Add(li);
                            }
                        }
                    }
                    else
                    {
                        // The child query failed, so the item shows the error text.
                        HtmlAnchor anchor = new HtmlAnchor();
                        anchor.InnerText = _sError;
                        anchor.HRef = "javascript: void(0);";
                        li.Controls.Add(anchor);
                        ul.Controls.Add(li);
                    }
                }

            }
            else
            {
                // The root query succeeded but returned no rows, so _sError is still "" and this
                // item has empty text.
                HtmlGenericControl li = new HtmlGenericControl();
                li.TagName = "li";
                HtmlAnchor anchor = new HtmlAnchor();
                anchor.InnerText = _sError;
                anchor.HRef = "javascript: void(0);";
                li.Controls.Add(anchor);
                ul.Controls.Add(li);
            }
        }
        else
        {
            // The root query failed, so the item shows the error message set in GetRootTable.
            HtmlGenericControl li = new HtmlGenericControl();
            li.TagName = "li";
            HtmlAnchor anchor = new HtmlAnchor();
            anchor.InnerText = _sError;
            anchor.HRef = "javascript: void(0);";
            li.Controls.Add(anchor);
            ul.Controls.Add(li);
        }



        // The whole menu sits in one row with one cell.
        HtmlTableRow cR = new HtmlTableRow();
        HtmlTableCell tCell = new HtmlTableCell();
        tCell.Controls.Add(ul);
        cR.Controls.Add(tCell);
        tableBannerMenu.Controls.Add(cR);

        #endregion
    }

    #region 主遞規副程式

    /// <summary>
    /// Returns the top-level menu programs ordered by PGM_ORDER, or null on failure.
    /// </summary>
    private DataTable GetRootTable()
    {
        DataTable dt = new DataTable();
        DB db = DB.CreateDB(ProjSettings.GetOdbcConnSettings(ProjSettings.DsnKinds.MAIN));
        string sSql = "";
        sSql += " select ";
        sSql += " PGM_ID, PGM_NAME, PGM_URL,PGM_SITEMAPURL ";
        sSql += " from SYS_PGM A";
        sSql += " where PGM_SYSTYPE=?";
        // A root has an empty or null parent, or is its own parent.
        sSql += " and (PGM_PARENT='' or PGM_PARENT is null or PGM_PARENT is NULL or PGM_ID=PGM_PARENT)";
        if (_sGroup != "administrator")
        {
            sSql += " and PGM_KIND=1  ";
        }
        sSql += " and PGM_INMENU='y'";
        sSql += " and PGM_ENABLED='y'";
        // Programs marked for testing are hidden unless client debug mode is on.
        if (!ProjSettings.ClientDebugMode)
        {
            sSql += " and PGM_TESTING='0'";
        }

        // The group list is joined into the SQL text, not bound as a parameter. The two parameters
        // below fill the two ? marks in order: PGM_SYSTYPE, then PG_SYSTYPE.
        sSql += " and PGM_ID in (select PG_PGMID from SYS_PGMGRP where PG_SYSTYPE = ? and PG_GRPID in (" + ProjBasePage.GetAuthorityQueryString("") + "))";

        sSql += " order by PGM_ORDER";
        DBParams dbParams = new DBParams();
        dbParams.Add(new DBParam("@PGM_SYSTYPE", ProjSettings.SystemKind));
        dbParams.Add(new DBParam("@PG_SYSTYPE", ProjSettings.SystemKind));

        try
        {
            // A false result with an exception is rethrown so the catch can record _sError. A
            // false result without one returns null and leaves _sError unchanged.
            if (!db.Query(ref dt, sSql, dbParams.ToArray()))
            {
                if (db.Exception != null)
                {
                    throw new Exception(db.Exception.Message);
                }
                return null;
            }
            else
            {
                return dt;
            }
        }
        catch (Exception ex)
        {
            _sError = ProjSettings.ErrorMsg.Replace("@", ex.Message);
            return null;
        }
    }

    private DataTable GetTreeTable(string sRoot)
    {
        DataTable dt = new DataTable();
        DB db = DB.CreateDB(ProjSettings.GetOdbcConnSettings(ProjSettings.DsnKinds.MAIN));
        string sSql = "";
        sSql += " select ";
        sSql += " PGM_ID, PGM_NAME, PGM_URL,PGM_PARENT,PGM_OPEN,PGM_SITEMAPURL ";
        sSql += " from SYS_PGM A";
        sSql += " where PGM_SYSTYPE=?";
        sSql += " and PGM_PARENT=?";
        // Leaving out self-parented rows keeps roots from appearing as their own children and
        // stops recursion on them.
        sSql += " and PGM_ID != PGM_PARENT";
        if (_sGroup != "administrator")
        {
            sSql += " and PGM_KIND=1  ";
        }
        sSql += " and PGM_INMENU='y'";
        sSql += " and PGM_ENABLED='y'";
        if (!ProjSettings.ClientDebugMode)
        {
            sSql += " and PGM_TESTING='0'";
        }
        sSql += " and PGM_ID in (select PG_PGMID from SYS_PGMGRP where PG_SYSTYPE = ? and PG_GRPID in (" + ProjBasePage.GetAuthorityQueryString("") + "))";
        sSql += " order by PGM_ORDER";
        DBParams dbParams = new DBParams();
        dbParams.Add(new DBParam("@PGM_SYSTYPE", ProjSettings.SystemKind));
        // Added in the order of the ? marks: system kind, parent, group system kind.
        dbParams.Add(new DBParam("@PGM_PARENT", sRoot));
        dbParams.Add(new DBParam("@PG_SYSTYPE", ProjSettings.SystemKind));
        try
        {
            if (!db.Query(ref dt, sSql, dbParams.ToArray()))
            {
                if (db.Exception != null)
                {
                    throw new Exception(db.Exception.Message);
                }
                return null;
            }
            else
            {
                return dt;
            }
        }
        catch (Exception ex)
        {
            _sError = ProjSettings.ErrorMsg.Replace("@", ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Adds one item for a child program to the given list. The link opens in a new window when
    /// Open is "1" and in the top frame otherwise. The item's own descendants are attached below
    /// it.
    /// </summary>
    private void MakeTree(string Name, string ID, string Url, string Open, HtmlGenericControl ul)
    {
        HtmlGenericControl li = new HtmlGenericControl();
        li.TagName = "li";

        HtmlAnchor anchor = new HtmlAnchor();
        anchor.InnerText = Name;
        anchor.HRef = ProjSettings.ResoveURL(Url, this.Page);
        anchor.Target = (Open == "1" ? "_blank" : "_top");

        li.Controls.Add(anchor);

        // GetTreeTable(ID) already limits rows to PGM_PARENT = ID, so the filter in
        // GetRecursiveChild keeps them all.
        this.GetRecursiveChild(ID, li, this.GetTreeTable(ID));

        ul.Controls.Add(li);
    }

    private void GetRecursiveChild(string sNode, HtmlGenericControl parentLi, DataTable dt)
    {
        if (dt != null)
        {
            // Single quotes are doubled so the node ID stays a valid string literal in the
            // DataTable filter.
            DataRow[] tempRows = dt.Select("[PGM_PARENT] = '" + (sNode ?? "").Replace("'", "''") + "'");
            HtmlGenericControl parentUl = new HtmlGenericControl();
            parentUl.TagName = "ul";
            for (int i = 0; i < tempRows.Length; i++)
            {
                HtmlGenericControl li = new HtmlGenericControl();
                li.TagName = "li";

                HtmlAnchor anchor = new HtmlAnchor();
                anchor.InnerText = tempRows[i]["PGM_NAME"].ToString();
                anchor.HRef = ProjSettings.ResoveURL(tempRows[i]["PGM_SITEMAPURL"].ToString(), this.Page);
                anchor.Target = (tempRows[i]["PGM_OPEN"].ToString() == "1" ? "_blank" : "_top");
                li.Controls.Add(anchor);


                // Each level queries again until a node has no children, so parent links must not
                // form a cycle longer than one step.
                this.GetRecursiveChild(tempRows[i]["PGM_ID"].ToString(), li, this.GetTreeTable(tempRows[i]["PGM_ID"].ToString()));

                parentUl.Controls.Add(li);
            }

            // An empty list is not attached, so leaf items carry no submenu.
            if (tempRows.Length > 0)
            {
                parentLi.Controls.Add(parentUl);
            }
        }
    }

    #endregion


    /// <summary>
    /// Returns the script that runs on document ready. On the first run in the top window, it
    /// copies the background settings of a temporary ui-widget-overlay div into attributes of a
    /// hidden bgParams input, then removes the div. It then starts superfish on ul.sf-menu, with
    /// callbacks that style each submenu, equalize item widths and adjust the body height.
    /// </summary>
    protected string SetJQueryMenuScript()
    {
        StringBuilder sb = new StringBuilder(1024);
        sb.AppendLine(@"<script type='text/javascript'>");
        sb.AppendLine(@"    $(document).ready(function(){");
        // The hidden input stays in the top window, so this copy step runs only once per top
        // window.
        sb.AppendLine(@"      if(top.$('#bgParams').length==0){");
        sb.AppendLine(@"          top.$('body').append('<input id=""bgParams"" type=""hidden"" />');");
        sb.AppendLine(@"          top.$('body').append('<div id=""tempDiv"" class=""ui-widget-overlay""></div>');");
        sb.AppendLine(@"          top.$('#bgParams').attr('bgColor',top.$('#tempDiv').css('backgroundColor'));");
        sb.AppendLine(@"          top.$('#bgParams').attr('bgImage',top.$('#tempDiv').css('backgroundImage'));");
        sb.AppendLine(@"          top.$('#bgParams').attr('bgPositionX',top.$('#tempDiv').css('backgroundPositionX'));");
        sb.AppendLine(@"          top.$('#bgParams').attr('bgPositionY',top.$('#tempDiv').css('backgroundPositionY'));");
        sb.AppendLine(@"          top.$('#bgParams').attr('bgRepeat',top.$('#tempDiv').css('backgroundRepeat'));");
        sb.AppendLine(@"          top.$('#bgParams').attr('bgFilter',top.$('#tempDiv').css('filter').replace('Alpha(Opacity=','').replace(')',''));");
        // A filter of "Alpha(Opacity=50)" is trimmed to "50" and becomes 0.5. A value that does
        // not parse gives the string '0.5'.
        sb.AppendLine(@"          top.$('#bgParams').attr('bgOpacity',parseInt(top.$('#bgParams').attr('bgFilter'))+''=='NaN' ? '0.5' : parseInt(top.$('#bgParams').attr('bgFilter'))*1/100 );");
        sb.AppendLine(@"          top.$('body').find('#tempDiv').remove();");
        sb.AppendLine(@"      }");
        sb.AppendLine(@"           $('ul.sf-menu').superfish({");
        sb.AppendLine(@"                  speed:'fast',");
        sb.AppendLine(@"                  delay:1000,");
        sb.AppendLine(@"                  autoArrows:false,");
        sb.AppendLine(@"                  onBeforeShow: function(){");
        sb.AppendLine(@"                      $(this).children('ul').hide();");
        sb.AppendLine(@"                      if(browserType() == 'ie6'){$(this).children('li').css({ backgroundColor:  '#252527',  backgroundImage: top.$('#bgParams').attr('bgImage'), backgroundPositionX: top.$('#bgParams').attr('bgPositionX'), backgroundPositionY: top.$('#bgParams').attr('bgPositionY'), backgroundRepeat:top.$('#bgParams').attr('bgRepeat'),opacity:0.8 });}");
        // The ie8 test starts a separate if/else, so ie6 also runs the else branch after its own
        // styling.
        sb.AppendLine(@"                      if(browserType() == 'ie8'){$(this).css({ backgroundImage: 'url(" + ResolveClientUrl("~/Common/Css/JQueryMenu/shadow1.png") + ")' });}");
        sb.AppendLine(@"                      else{$(this).css({ backgroundColor: '#252527',  backgroundPositionX: top.$('#bgParams').attr('bgPositionX'), backgroundPositionY: top.$('#bgParams').attr('bgPositionY'), backgroundRepeat:top.$('#bgParams').attr('bgRepeat'),opacity:0.8 });}");
        // Every item in the submenu is set to the widest item's width plus 1, so the items line
        // up.
        sb.AppendLine(@"                      var iMaxWidth=0;");
        sb.AppendLine(@"                      $(this).find('li').each(function(){  if($(this).width()>iMaxWidth){iMaxWidth=$(this).width();}  });");
        sb.AppendLine(@"                      $(this).find('li').width(iMaxWidth+1);");
        sb.AppendLine(@"                  },");
        sb.AppendLine(@"                  onShow: function(){");
        sb.AppendLine(@"                      $(this).parent().children('ul').slideDown();");
        // In Chrome the body is stretched to reach the bottom of the opened submenu, and onHide
        // sets it back to 100%.
        sb.AppendLine(@"                      if(browserType()=='chrome')$('body').height($(this).parent().children('ul').height()+$(this).offset().top);");
        sb.AppendLine(@"                  },");
        sb.AppendLine(@"                  onHide: function(){");
        sb.AppendLine(@"                      if(browserType()=='chrome'){$('body').height('100%');}");
        sb.AppendLine(@"                  }");
        sb.AppendLine(@"          }).find('ul').bgIframe({opacity:true});  ");
        sb.AppendLine(@"    });");
        sb.AppendLine(@"</script>");
        
        return sb.ToString();
    }
}
