<%-- Stand-in för QlikView Servers GetWebTicket.aspx --%>
<%@ Page Language="C#" ValidateRequest="false" %>
<%@ Import Namespace="System.Xml.Linq" %>
<script runat="server">
    /// <summary>Ger en ny webticket för UserId i den postade XML:en</summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // 1. Tom användare ger inget _retval_
        var user = (string)XDocument.Load(Request.InputStream).Root.Element("UserId");
        if (string.IsNullOrEmpty(user))
        {
            Response.Write(new XElement("Global"));
            return;
        }

        // 2. Kom ihåg webticket för användaren
        var ticket = Guid.NewGuid().ToString("N");
        Application["ticket:" + ticket] = user;
        Response.Write(new XElement("Global", new XElement("_retval_", ticket)));
    }
</script>
