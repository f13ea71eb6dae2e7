<%-- Stand-in för OAuth-tjänstens användarinformation (inställningen property) --%>
<%@ Page Language="C#" %>
<script runat="server">
    /// <summary>Svarar med användaren under nyckeln email för en känd access_token</summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // 1. Okänd token ger HTTP-fel
        var user = (string)Application["token:" + Request.QueryString["access_token"]];
        if (user == null)
        {
            Response.StatusCode = 401;
            return;
        }

        // 2. Användaren som JSON
        var info = new System.Collections.Generic.Dictionary<string, string> { { "email", user } };
        Response.Write(new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(info));
    }
</script>
