<%-- Stand-in för OAuth-tjänstens token-adress (inställningen token) --%>
<%@ Page Language="C#" %>
<script runat="server">
    /// <summary>Byter en kod från auth.aspx mot en ny access_token</summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // 1. Okänd kod ger HTTP-fel
        var user = Application["code:" + Request.Form["code"]];
        if (user == null)
        {
            Response.StatusCode = 400;
            return;
        }

        // 2. Kom ihåg token för användaren
        var token = Guid.NewGuid().ToString("N");
        Application["token:" + token] = user;
        Response.Write("{\"access_token\":\"" + token + "\"}");
    }
</script>
