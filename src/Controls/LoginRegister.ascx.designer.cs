#pragma warning disable 1591

namespace ASP {
    
    
    /// <summary>
    /// controls_loginregister_ascx 的类
    /// </summary>
    /// <remarks>
    /// 从用户控件 '~/controls/loginregister.ascx' 自动生成。
    /// </remarks>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Compilation.WebDirectoryCompiler", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public partial class controls_loginregister_ascx {
        
        /// <summary>
        /// form1 控件。
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        
        /// <summary>
        /// HiddenShowModalDialogBool 控件。
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.WebControls.HiddenField HiddenShowModalDialogBool;
    }
}
