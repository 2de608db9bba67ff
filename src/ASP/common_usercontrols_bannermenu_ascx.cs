/*
 * Builds the control tree for the banner menu user control. During FrameworkInitialize it creates
 * one HtmlTable with ID tableBannerMenu, stores it in the inherited field, adds it as the
 * control's child and installs a render delegate. At render time that delegate writes the table, a
 * line break, and the script text returned by SetJQueryMenuScript. The table is created before
 * Page_Load runs, so the base class can fill it with rows.
 */
namespace ASP {
    using System.Web;
    using System.Web.Caching;
    using System.Web.DynamicData;
    using System.Web.Mail;
    using System.Web.Profile;
    using System.Web.Security;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    
    
    [System.Runtime.CompilerServices.CompilerGlobalScopeAttribute()]
    public class common_usercontrols_bannermenu_ascx : global::Common_UserControls_bannerMenu {
        
        /// <summary>
        /// Set to true by the first construction; nothing else in this class reads it.
        /// </summary>
        private static bool @__initialized;
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public common_usercontrols_bannermenu_ascx() {
            this.AppRelativeVirtualPath = "~/Common/UserControls/bannerMenu.ascx";
            if ((global::ASP.common_usercontrols_bannermenu_ascx.@__initialized == false)) {
                global::ASP.common_usercontrols_bannermenu_ascx.@__initialized = true;
            }
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.HtmlControls.HtmlTable @__BuildControltableBannerMenu() {
            System.Web.UI.HtmlControls.HtmlTable @__ctrl;
            @__ctrl = new System.Web.UI.HtmlControls.HtmlTable();
            // Storing the table in the inherited field is what gives Page_Load a table to add its
            // menu row to.
            this.tableBannerMenu = @__ctrl;
            @__ctrl.ID = "tableBannerMenu";
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void @__BuildControlTree(global::ASP.common_usercontrols_bannermenu_ascx @__ctrl) {
            System.Web.UI.HtmlControls.HtmlTable @__ctrl1;
            @__ctrl1 = this.@__BuildControltableBannerMenu();
            System.Web.UI.IParserAccessor @__parser;
            @__parser = ((System.Web.UI.IParserAccessor)(@__ctrl));
            @__parser.AddParsedSubObject(@__ctrl1);
            // The delegate takes over rendering, so the output order is fixed: the table first,
            // then the script that initializes the menu inside it.
            @__ctrl.SetRenderMethodDelegate(new System.Web.UI.RenderMethod(this.@__Render__control1));
        }
        
        private void @__Render__control1(System.Web.UI.HtmlTextWriter @__w, System.Web.UI.Control parameterContainer) {
            // Index 0 is the table added above, which is the only child added during tree
            // building.
            parameterContainer.Controls[0].RenderControl(@__w);
            @__w.Write("\r\n");
            @__w.Write(this.SetJQueryMenuScript());
            @__w.Write("\r\n\r\n");
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override void FrameworkInitialize() {
            base.FrameworkInitialize();
            // The tree is built after the base initialization and before Page_Load, so
            // tableBannerMenu is never null there.
            this.@__BuildControlTree(this);
        }
    }
}
