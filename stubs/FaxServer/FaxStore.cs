// Stand-in for the MobileFax server (in-memory, for local runs and tests).
using MobileFax_WCF.Models;

namespace FaxServer
{
    public class FaxPage
    {
        public byte[] Jpeg;
        public int Optimisation;
    }

    public class FaxUser
    {
        public string Email, Password, FirstName, LastName, Country;
        public int AvailablePages, PagesSent;
        public DateTime Expiry;
        public List<FaxPage> Pages = new List<FaxPage>();
        public List<FaxLogModel> Faxes = new List<FaxLogModel>();
    }

    public record Invitation(string FromEmail, string ToEmail, DateTime Date);

    /// <summary>All state of the server. Take Lock around any access.</summary>
    public class FaxStore
    {
        public readonly object Lock = new object();
        public readonly Dictionary<string, FaxUser> Users = new Dictionary<string, FaxUser>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, FaxUser> Tokens = new Dictionary<string, FaxUser>();
        public readonly List<Invitation> Invitations = new List<Invitation>();

        public FaxUser ByToken(string token) =>
            token != null && Tokens.TryGetValue(token, out var u) ? u : null;

        public string IssueToken(FaxUser u)
        {
            var t = Guid.NewGuid().ToString("N");
            Tokens[t] = u;
            return t;
        }
    }
}
