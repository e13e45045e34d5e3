/*
 * Builds the forms authentication ticket and converts CookieData to and from the Base64 string
 * stored as the ticket's user data. Serialize and Deserialize use one positional binary layout, so
 * both must write and read the same fields in the same order. Each string is preceded by a
 * presence flag, so null and "" stay distinct when read back.
 */
using System;
using System.Web.Security;
using System.IO;
using System.Security.Permissions;
using Obbevo.Security.Properties;

namespace Obbevo.Security
{ 
    //  Class WebHelpers
    //		
    //     This class provides bunch of methods that can be used to manipulate security data.

    public sealed class WebHelpers
	{
		
#region "Private Constructors"

			/// <summary>
			/// The private constructor leaves only the static members usable.
			/// </summary>
			WebHelpers(){}

#endregion

		#region "Public Methods"

			/// <summary>
			/// Generates Authentication Ticket using the user information passed in
			/// </summary>
			/// <exception cref="ArgumentNullException">Raised ArugmentNullException</exception>
			public static FormsAuthenticationTicket GenerateAuthenticationTicket(BaseWebIdentity userIdentity)
			{
				// Validate the Required parameters
				if ( userIdentity == null )
				{
					throw new ArgumentNullException("userIdentity", Resources.IdentityCantBeNull);
				}

                // Version 1 ticket named by LogonName, which is the e-mail address in
                // BaseIdentity. It is issued at local now, expires 60 minutes later, and is not
                // persistent. Its user data is the Base64 form of the identity's DataForCookie.
                return new FormsAuthenticationTicket(1, // version
                userIdentity.LogonName, // name
                DateTime.Now,	// issue date
                DateTime.Now.AddMinutes(60), // expire date
                false,						// not persistent
                Serialize(userIdentity.DataForCookie) // Additional information //userData
                );

			}

            /// <summary>
            /// Serialize CookieData to a string
            /// </summary>
            /// <param name="userData"></param>
            /// <returns></returns>
            public static string Serialize(CookieData userData)
            {
                Stream stream = null;

                try
                {
                    stream = new MemoryStream();

                    BinaryWriter writer = new BinaryWriter(stream);

                    // The leading flag records whether any data exists, so Deserialize can return
                    // null for null input instead of reading fields.
                    writer.Write(userData != null);
                    if (userData != null)
                    {
                        // Field order here must match the reads in Deserialize. For example, with
                        // every string null the layout is 1 flag byte, 1 byte for the logon name,
                        // 4+4 for the two ids, 1+1+1 for three more strings, 1 for IsLdapOnly and
                        // 4+4+4 for the last three ints: 26 bytes, or 36 Base64 characters.
                        WriteString(writer, userData.LogonName);
                        writer.Write(userData.CurrentUserId);
                        writer.Write(userData.OriginalUserId);
                        WriteString(writer, userData.OriginalLogonName);
                        WriteString(writer, userData.AuditName);
                        WriteString(writer, userData.ExternalReference);
                        writer.Write(userData.IsLdapOnly);
                        writer.Write(userData.WebTemplateId);
                        writer.Write(userData.UserTemplateId);
                        writer.Write(userData.CurrentAccountType);
                    }
                    writer.Flush();

                    // Once the writer is flushed, the stream length equals the number of bytes
                    // written, so this array holds exactly the encoded data.
                    byte[] streamBytes = new byte[stream.Length];

                    stream.Position = 0;
                    stream.Read(streamBytes, 0, (int)stream.Length);
                    stream.Close();

                    return Convert.ToBase64String(streamBytes);
                }
                finally
                {
                    if (stream != null)
                        stream.Close();
                }
            }

            /// <summary>
            /// Convert a serialized string into CookieData object
            /// </summary>
            /// <param name="cookieInfo"></param>
            /// <returns></returns>
            public static CookieData Deserialize(string cookieInfo)
            {
                // Null input throws ArgumentNullException and text that is not Base64 throws
                // FormatException; both happen before any stream is created.
                byte[] streamBytes = Convert.FromBase64String(cookieInfo);

                if (streamBytes == null)
                    return new CookieData();

                CookieData userData;
                Stream stream = null;

                try
                {
                    stream = new MemoryStream();

                    stream.Write(streamBytes,
                                 0,
                                 streamBytes.Length);

                    stream.Position = 0;

                    BinaryReader reader = new BinaryReader(stream);

                    // A false first byte returns null, not an empty CookieData, so callers must
                    // check the result for null.
                    if (!reader.ReadBoolean())
                    {
                        userData = null;
                    }
                    else
                    {
                        userData = new CookieData();
                        userData.LogonName = ReadString(reader);
                        // Input that ends early makes these reads throw EndOfStreamException.
                        userData.CurrentUserId = reader.ReadInt32();
                        userData.OriginalUserId = reader.ReadInt32();
                        userData.OriginalLogonName = ReadString(reader);
                        userData.AuditName = ReadString(reader);
                        userData.ExternalReference = ReadString(reader);
                        userData.IsLdapOnly = reader.ReadBoolean();
                        userData.WebTemplateId = reader.ReadInt32();
                        userData.UserTemplateId = reader.ReadInt32();
                        userData.CurrentAccountType = reader.ReadInt32();
                    }
                }
                finally
                {
                    if (stream != null)
                        stream.Close();
                }
                return userData;
            }

		#endregion

		#region "Private Methods"

            private static void WriteString(BinaryWriter writer, string value)
            {
                // A null string is stored as a single false byte. "ab" is stored as a true byte,
                // then BinaryWriter's length prefix 2 and the two UTF-8 bytes, 4 bytes in all.
                writer.Write(value != null);
                if (value != null)
                    writer.Write(value);
            }

            private static string ReadString(BinaryReader reader)
            {
                // Reads the presence flag first and returns null when it is false, matching
                // WriteString byte for byte.
                return reader.ReadBoolean() ? reader.ReadString() : null;
            }

		#endregion

	}

}
