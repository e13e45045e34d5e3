/*
 * Subclass of SecureQueryString that adds no behaviour of its own. Both constructors and
 * GetObjectData pass straight to the base, so encoding, validation and serialized state are
 * whatever SecureQueryString provides.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Obbevo.Web.Core
{
    [Serializable]
    public class MobileSecureQueryString : SecureQueryString
    {
        public MobileSecureQueryString(string querystring, string validationKey) : base(querystring, validationKey)
        {
        }

        /// <summary>
        /// Deserialization constructor, which lets the [Serializable] subclass be rebuilt from what
        /// GetObjectData writes.
        /// </summary>
        protected MobileSecureQueryString(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
