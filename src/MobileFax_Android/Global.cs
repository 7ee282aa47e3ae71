using MobileFax_Android.Wrappers.MobileFax_WP7.Model;
using MobileFax_WCF.Models;

namespace MobileFax_Android
{
	/// <summary>
	/// State shared by all activities: the server, the stored login, the signed-in user and
	/// whether the app must close when the current activity returns.
	/// </summary>
	public static class Global
	{
		public static string ServerPath = "http://localhost:5080";
		public static PermanentStorgeWrapper PermanentStorage = new PermanentStorgeWrapper();
		public static RemoteUserInfoModel RemoteUserInfo;
		public static UserAccountModel UserAccount;
		public static bool FinishApp;
	}
}
