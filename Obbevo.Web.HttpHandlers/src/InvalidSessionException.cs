using System;

namespace Obbevo.Web.HttpHandlers {
	/// <summary>
	/// Raised by <see cref="SecureSessionModule" /> when a session cookie fails its check.
	/// </summary>
	[Serializable]
	public class InvalidSessionException : Exception {
		public InvalidSessionException(string message)
			: base(message) {
		}
	}
}
