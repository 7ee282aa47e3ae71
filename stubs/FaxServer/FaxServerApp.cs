// Stand-in for the MobileFax server (in-memory, for local runs and tests).
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using MobileFax_General.Wrappers;
using MobileFax_WCF.Models;
using Newtonsoft.Json;

namespace FaxServer
{
    public class FaxServerApp
    {
        /// <summary>The store of the app last built by Create (also in DI as FaxStore).</summary>
        public static FaxStore Store;

        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            if (builder.Configuration["urls"] == null)
                builder.WebHost.UseUrls("http://localhost:5080");
            var s = Store = new FaxStore();
            builder.Services.AddSingleton(s);
            var app = builder.Build();
            app.Use(async (ctx, next) =>
            {
                Console.WriteLine($"{ctx.Request.Method} {ctx.Request.Path}{ctx.Request.QueryString}");
                await next();
            });

            app.MapGet("/Site/CheckSiteIsUp", () => Text("1"));

            Post<CreateUserParams>(app, "/User/CreateUser", p =>
            {
                if (!CrcOk(p.CRC, p.Email + p.Password + p.FirstName + p.LastName))
                    return Error("invalid request (CRC check failed)");
                if (s.Users.ContainsKey(p.Email))
                    return Error("the email " + p.Email + " is already registered");
                var u = new FaxUser { Email = p.Email, Password = p.Password, FirstName = p.FirstName, LastName = p.LastName,
                    Country = p.Country, AvailablePages = 5, Expiry = DateTime.Now.AddYears(1) };
                s.Users[p.Email] = u;
                return Info(u, s.IssueToken(u), "account created, you have 5 free pages");
            });

            Post<AquireTokenParams>(app, "/User/AquireToken", p =>
            {
                if (!CrcOk(p.CRC, p.Email + p.Password))
                    return Error("invalid request (CRC check failed)");
                if (p.Email == null || !s.Users.TryGetValue(p.Email, out var u))
                    return Error("no account for " + p.Email);
                if (u.Password != p.Password)
                    return Error("wrong password");
                return Info(u, s.IssueToken(u), "logged in");
            });

            Post<ModifyUserParamas>(app, "/User/ModifyUser", p =>
            {
                var u = s.ByToken(p.Token);
                if (u == null) return Error("invalid token");
                u.Password = p.Password; u.FirstName = p.FirstName; u.LastName = p.LastName; u.Country = p.Country;
                return Info(u, p.Token, "user data saved");
            });

            Post<TokenParams>(app, "/User/GetUserAccountInfo", p =>
            {
                var u = s.ByToken(p.Token);
                if (u == null) return Json(null);
                var since = DateTime.Now.AddDays(-7);
                return Json(new UserAccountModel
                {
                    Account = new AccountModel { AvailablePages = u.AvailablePages.ToString(), PagesSent = u.PagesSent.ToString(), ExpirationDate = u.Expiry },
                    LastWeekFaxes = u.Faxes.Where(f => f.SentDate >= since).ToList()
                });
            });

            Post<ShareAppWithFriendsParams>(app, "/User/ShareApp", p =>
            {
                s.Invitations.Add(new Invitation(s.ByToken(p.Token)?.Email, p.Email, DateTime.Now));
                return Text("1");
            });

            app.MapPost("/Fax/UploadPage", async (HttpRequest r) =>
            {
                var ms = new MemoryStream();
                await r.Body.CopyToAsync(ms);
                var b = ms.ToArray();
                int.TryParse(r.Query["Optimisation"], out var opt);
                int.TryParse(r.Query["PageNo"], out var no);
                lock (s.Lock)
                {
                    var u = s.ByToken(r.Query["Token"]);
                    if (u == null) return Text("2");
                    if (b.Length < 3 || b[0] != 0xFF || b[1] != 0xD8 || b[2] != 0xFF) return Text("3");
                    u.Pages.Insert(Math.Clamp(no, 0, u.Pages.Count), new FaxPage { Jpeg = b, Optimisation = opt });
                    return Text("1");
                }
            });

            Post<RemovePageParams>(app, "/Fax/RemovePage", p =>
            {
                var u = s.ByToken(p.Token);
                var ok = u != null && p.Page >= 0 && p.Page < u.Pages.Count;
                if (ok) u.Pages.RemoveAt(p.Page);
                return Json(ok ? "1" : "0");
            });

            Post<CheckNumberParams>(app, "/Fax/CheckNumber2", p =>
            {
                if (s.ByToken(p.Token) == null)
                    return Json(new CheckNumberResult { IsCorrect = false, Message = "invalid token" });
                var n = new string((p.FaxNumber ?? "").Where(char.IsAsciiDigit).ToArray());
                if (n.StartsWith("00")) n = n.Substring(2);
                string msg = null;
                if (!CountryWrapper.Countries.Any(c => c.CountryPrefix != "" && n.StartsWith(c.CountryPrefix)))
                    msg = "the number " + n + " does not start with a known country code";
                else if (n.Length < 8 || n.Length > 15)
                    msg = "the number " + n + " has " + n.Length + " digits, a fax number has 8 to 15";
                return Json(new CheckNumberResult { CorrectedFaxNumber = n, IsCorrect = msg == null, Message = msg });
            });

            Post<SendFaxParams>(app, "/Fax/SendFax", p =>
            {
                var u = s.ByToken(p.Token);
                if (u == null) return Text("invalid token, please log in again");
                var n = u.Pages.Count;
                if (n == 0) return Text("there are no pages to send");
                if (n > u.AvailablePages)
                    return Text($"not enough credit: {n} pages to send, {u.AvailablePages} pages available");
                u.Faxes.Add(new FaxLogModel { FaxNumber = p.FaxNumber, SentDate = DateTime.Now, Pages = n });
                u.AvailablePages -= n;
                u.PagesSent += n;
                return Text($"Fax submitted: {n} pages to {p.FaxNumber}");
            });

            app.MapGet("/Fax/ShowHtmlPage", (string Token) =>
            {
                lock (s.Lock)
                {
                    var u = s.ByToken(Token);
                    var sb = new StringBuilder();
                    if (u == null) sb.Append("<p>invalid token</p>");
                    else if (u.Pages.Count == 0) sb.Append("<p>no pages</p>");
                    else
                    {
                        sb.Append($"<p>{u.Pages.Count} page(s)</p><ol start=\"0\">");
                        foreach (var pg in u.Pages)
                            sb.Append($"<li>optimisation {pg.Optimisation}, {pg.Jpeg.Length} bytes</li>");
                        sb.Append("</ol>");
                    }
                    return Html("Fax pages", sb.ToString());
                }
            });

            app.MapGet("/Account/ChargeCredit", (string Token) =>
            {
                lock (s.Lock)
                {
                    var u = s.ByToken(Token);
                    return Html("Buy credits", "<p>No purchase can be made here: this is a stand-in server without billing. No credits were added.</p>"
                        + (u == null ? "<p>invalid token</p>" : $"<p>{u.Email}: {u.AvailablePages} pages available</p>"));
                }
            });
            return app;
        }

        // A JSON-bodied POST: the handler runs under the store's lock.
        static void Post<T>(WebApplication app, string path, Func<T, IResult> handle) where T : new()
        {
            var s = app.Services.GetRequiredService<FaxStore>();
            app.MapPost(path, async (HttpRequest r) =>
            {
                var body = await new StreamReader(r.Body).ReadToEndAsync();
                var p = JsonConvert.DeserializeObject<T>(body) ?? new T();
                lock (s.Lock) return handle(p);
            });
        }

        static bool CrcOk(string crc, string expected)
        {
            try { return CryptologyWrapper.Decrypt(crc) == expected; }
            catch { return false; }
        }

        static IResult Info(FaxUser u, string token, string msg) => Json(new RemoteUserInfoModel
        {
            Email = u.Email, FirstName = u.FirstName, LastName = u.LastName, Country = u.Country, Token = token, Error = false, Message = msg
        });

        static IResult Error(string msg) => Json(new RemoteUserInfoModel { Error = true, Message = msg });
        static IResult Text(string t) => Results.Text(t, "text/plain");
        static IResult Json(object o) => Results.Text(JsonConvert.SerializeObject(o), "application/json");
        static IResult Html(string title, string body) =>
            Results.Text($"<html><head><title>{title}</title></head><body><h3>{title}</h3>{body}</body></html>", "text/html");
    }
}
