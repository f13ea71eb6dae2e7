<%-- Stand-in för OAuth-tjänstens inloggningssida (inställningen auth) --%>
<%@ Page Language="C#" %>
<script runat="server">
    /// <summary>Ger användaren en ny kod och skickar tillbaka webbläsaren</summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // 1. Inget användarnamn ännu: visa formuläret
        var user = Request.Form["user"];
        if (string.IsNullOrEmpty(user))
            return;

        // 2. Kom ihåg koden och skicka den till redirect_uri med klientens state
        var code = Guid.NewGuid().ToString("N");
        Application["code:" + code] = user;
        Response.Redirect(Request.QueryString["redirect_uri"] + "?code=" + code + "&state=" + Request.QueryString["state"]);
    }
</script>
<form method="post">User: <input name="user" /> <button>Sign in</button></form>
