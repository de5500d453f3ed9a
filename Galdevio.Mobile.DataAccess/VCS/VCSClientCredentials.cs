/*
 * Holds a username and password fixed at construction, which VCSHttpClient sends as request
 * headers.
 */
namespace Galdevio.Mobile.DataAccess.VCS
{
	public class VCSClientCredentials
	{
		public string Username{ get; private set;}
		public string Password { get; private set; }

		public VCSClientCredentials(string UserName, string Password)
		{
			Username = UserName;
			this.Password = Password;
		}
	}
}
