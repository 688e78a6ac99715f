<%@ Control Language="C#" %>
<%@ Register TagPrefix="cms" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Host.Stubs" %>
<%@ Register TagPrefix="sec" Namespace="Telerik.Security.WebControls" Assembly="Telerik.Host.Stubs" %>
<%-- The rights of each role on the forums of this provider. --%>
<cms:MessageControl ID="message" runat="server" />
<sec:PermissionSet ID="PermissionSet1" runat="server" />
