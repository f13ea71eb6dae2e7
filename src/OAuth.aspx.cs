using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.IO;
using System.Web.Script.Serialization;
using System.Xml.Linq;


namespace QvOAuth
{
    public class OAuth : System.Web.UI.Page
    {
        /// <summary>Hanterar begäran från OAuth-tjänst</summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // 0. Hämta
            var code = Request.QueryString["code"];

            // 1. Svaret innehåller ingen kod ännu!
            if (string.IsNullOrEmpty(code))
            {
                // 1.1 Kasta om de till sin auktoriseringscenter, med ett state som knyter svaret till sessionen
                Session["state"] = Guid.NewGuid().ToString("N");
                Response.Redirect(string.Format("{0}?scope={1}&redirect_uri={2}&response_type=code&client_id={3}&approval_prompt=auto&state={4}", GetSettings("auth"), GetSettings("scope"), GetSettings("redirect_uri"), GetSettings("client_id"), Session["state"]));
                return;
            }

            // 1.2 Koden gäller bara med samma state som sessionen skickade iväg
            if (Session["state"] == null || !Session["state"].Equals(Request.QueryString["state"]))
            {
                Response.Write("ERROR: INVALID STATE!");
                return;
            }

            // 2. Hämta access_token från den externa tjänsten
            var postdata = string.Format("code={0}&client_id={1}&client_secret={2}&redirect_uri={3}&grant_type=authorization_code", Uri.EscapeDataString(code), GetSettings("client_id"), GetSettings("client_secret"), GetSettings("redirect_uri"));
            // The timeout is 10000 ms, 10 s, and no default credentials are sent.
            var content = HttpPost(GetSettings("token"), postdata, true, 10000);

            // 3. Hämta den information av intresse som finns tillgänglig
            content = HttpGet(string.Format(GetSettings("property"), Deserialize(content, "access_token")));

            // 4. Hämta webticket från QlikView-servern
            var ticket = GetWebTicket(Deserialize(content, GetSettings("property_value")), "");
            // Every helper returns null on failure, so any failed step above ends here with no
            // ticket.
            if (!string.IsNullOrEmpty(ticket))
            {
                // Redirecta till HTML-sidan eller till QVW-dokumentet
                Response.Redirect(string.Format("{0}/QvAjaxZfc/Authenticate.aspx?type=html&webticket={1}&try={2}&back={3}", ConfigurationManager.AppSettings["qlikview_server"], ticket, ConfigurationManager.AppSettings["qlikview_try"], ConfigurationManager.AppSettings["qlikview_back"]));
                return;
            }

            // Error
            Response.Write("ERROR: NO WEBTICKET RECIEVED!");
        }

        /// <summary>Hämtar informationen från den bescrivna property</summary>
        public string Deserialize(string data, string key)
        {
            try
            {
                var dObj = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(data);
                // A missing key gives a default pair whose Value is null, so ToString throws and
                // the catch turns that into null. A JSON null value ends the same way.
                return dObj.FirstOrDefault(u => u.Key == key).Value.ToString();
            }
            catch (Exception)
            {
                return null; // ERR
            }
        }

        /// <summary>Hämta webticket för användaren som authenticerats</summary>
        public string GetWebTicket(string username, string groups)
        {
            try
            {
                // 1. Hämta grupper som specificerats via URL
                var strgroup = new StringBuilder();
                // With no groups, no GroupList is sent. Page_Load always passes "", so the ticket
                // carries only the user.
                if (!string.IsNullOrWhiteSpace(groups))
                {
                    strgroup.Append("<GroupList>");
                    // Empty entries are kept, so "a;;b" yields three names, one of them empty.
                    foreach (var group in groups.Split(';'))
                    {
                        strgroup.Append("<string>");
                        // Escaping keeps names with < or & from breaking the request XML.
                        strgroup.Append(SecurityElement.Escape(group));
                        strgroup.Append("</string>");
                    }
                    strgroup.Append("</GroupList>");
                    strgroup.Append("<GroupsIsNames>");
                    strgroup.Append("true");
                    strgroup.Append("</GroupsIsNames>");
                }

                // 2. Be om webticken från webbserviceslagret
                var p = string.Format("<Global method=\"GetWebTicket\"><UserId>{0}</UserId>{1}</Global>", SecurityElement.Escape(username), strgroup);
                var response = HttpPost(ConfigurationManager.AppSettings["qlikview_server"] + "/QvAjaxZfc/GetWebTicket.aspx", p, true, 10000);
                if (string.IsNullOrEmpty(response))
                    return null;

                // 3. Parsea svaret och returnera webticket som en sträng
                return XDocument.Parse(response).Root.Element("_retval_").Value;
            }
            catch (Exception)
            {
                return null; // ERR
            }
        }

        /// <summary>
        /// Metod som utför en HTTP-GET anrop mot den oautentiserade tjänsten för att hämta data
        /// </summary>
        public string HttpGet(string url)
        {
            try
            {
                WebRequest req = WebRequest.Create(url);
                WebResponse resp = req.GetResponse();
                var sr = new StreamReader(resp.GetResponseStream());
                // Unlike HttpPost, the body is trimmed before it is parsed.
                var s = sr.ReadToEnd().Trim();
                resp.Close();
                return s;
            }
            catch (Exception)
            {
                return null; // ERR
            }
        }

        /// <summary>Metoden som utför en HTTP-POST förfrågan mot tjänsten styrd av web.config</summary>
        public string HttpPost(string url, string data, bool anonymous, int timeoutms)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);

                if (!anonymous)
                {
                    // Om direktanslutning till QlikServer används så behöver vi lägga till
                    // inloggningsuppgifter. Detta skall inte göras om extern certifikattjänst används
                    request.UseDefaultCredentials = true;
                    request.PreAuthenticate = true;
                }

                request.Method = "POST";
                request.Timeout = timeoutms;
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                request.ContentType = "application/x-www-form-urlencoded";

                // Skapa POST-förfrågan
                byte[] toPost = Encoding.UTF8.GetBytes(data);
                // ContentLength counts UTF-8 bytes, not characters: "å" is two bytes.
                request.ContentLength = toPost.Length;
                var stream = request.GetRequestStream();
                stream.Write(toPost, 0, toPost.Length);
                stream.Close();

                // Beroende på status, returnera tom eller fylld sträng
                var resp = request.GetResponse();
                var answersr = new StreamReader(resp.GetResponseStream(), Encoding.UTF8);
                var s = answersr.ReadToEnd();
                answersr.Close();
                stream.Close();
                resp.Close();
                return s;
            }
                // Fel
            catch (Exception exc)
            {
                // The exception text goes into the page, and the caller only sees null.
                Response.Write(exc.Message);
                return null;
            }
        }

        /// <summary>Hämta inställningarna för vald tjänst från web.config</summary>
        public string GetSettings(string key)
        {
            try
            {
                // Mall: <add key="something_client_id" value="myawesomething_clientid" />
                var value = ConfigurationManager.AppSettings[ConfigurationManager.AppSettings["service"].ToLower() + "_" + key];
                if (string.IsNullOrEmpty(value))
                {
                    Response.Write(string.Format("Error: {0}_{1} needs to be configured in web.config!", ConfigurationManager.AppSettings["service"].ToLower(), key));
                    // Response.End aborts the thread. The catch below cannot keep a
                    // ThreadAbortException, so the request stops here with this message and the
                    // null return is never reached.
                    Response.End();
                }
                return value;
            }
            catch (Exception)
            {
                return null; // ERR
            }
        }

    }
}
