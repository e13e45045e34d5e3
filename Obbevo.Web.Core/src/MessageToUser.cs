namespace Obbevo.Web.Core
{
	/// <summary>
	/// The message a page leaves for the user on its master page (BaseMasterPage.MessageToUser):
	/// a warning or an information text, shown through OutMessage; a later text replaces an earlier one.
	/// </summary>
	public class MessageToUser
	{
		private readonly BaseMasterPage _master;

		public MessageToUser(BaseMasterPage master)
		{
			_master = master;
		}

		public void SetWarning(string message)
		{
			_master.OutMessage = message;
		}

		public void SetInformation(string message)
		{
			_master.OutMessage = message;
		}
	}
}
