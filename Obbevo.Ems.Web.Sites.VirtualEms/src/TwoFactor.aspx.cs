/*
 * Loads the signed-in user's stored two-factor key and state on page load, then exposes the key
 * and a TOTP otpauth URI to the page. The URI is built only when a key exists, the state is 0 and
 * the identity's OriginalUserId is -1 or lower; otherwise it is empty.
 */
using System;
using System.Data;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Web.Sites.VirtualEms;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
using Obbevo.Ems.Web.Sites.VirtualEms.ServiceOrders;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using Obbevo.Security;
using Obbevo.Web.Core;
using BasePage = Obbevo.Ems.Web.Sites.VirtualEms.BasePage;

public class TwoFactor : BasePage
{
	private string _key;
	private int? _state;
	private string _issuer;
	protected void Page_Load(object sender, EventArgs e)
    {
        // Returning here leaves _key null, so QRCodeUrl yields an empty string.
        if (DidSessionTimeout())
            return;

        Master.SuppressHelpText();

		var twoFactorKeys = SecurityDatabase.GetTwoFactorKey(WebUser.UserId);
		
		// Only the first row is read; with no rows the key is empty and the state null.
		_key = twoFactorKeys.Rows.Count > 0 ? twoFactorKeys.Rows[0].Field<string>("TwoFactorKey") : "";
		_state = twoFactorKeys.Rows.Count > 0 ? twoFactorKeys.Rows[0].Field<int?>("TwoFactorState") : null;

		_issuer = "EMS." + Request.Url.Host;

    }

	protected string TwoFactorKey
	{
		get { return _key; }
	}

	protected string QRCodeUrl
	{
		get 
		{
			var check = !string.IsNullOrEmpty(_key);
			var state = _state.HasValue && _state.Value == 0;
			var masqueraded = BasePage.GetIdentityForStaticContext().OriginalUserId > -1;
			// The issuer appears twice, as the label prefix and as the issuer parameter.
			return check && state && !masqueraded
				? string.Format("otpauth://totp/{0}:{1}?secret={2}&issuer={0}", _issuer, WebUser.EmailAddress, _key)
				: "";
		}
	}
	
	public new BaseMasterPage Master { get { return (BaseMasterPage)base.Master; } }
}
