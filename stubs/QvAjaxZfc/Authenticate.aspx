<%-- Stand-in för QlikView Servers Authenticate.aspx --%>
<%@ Page Language="C#" %>
<script runat="server">
    /// <summary>Visar vem en utfärdad webticket loggar in, annars back-adressen</summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        var user = (string)Application["ticket:" + Request.QueryString["webticket"]];
        Response.Write(user == null
            ? "Not signed in: back to " + Server.HtmlEncode(Request.QueryString["back"])
            : "Signed in as " + Server.HtmlEncode(user) + ": on to " + Server.HtmlEncode(Request.QueryString["try"]));
    }
</script>
