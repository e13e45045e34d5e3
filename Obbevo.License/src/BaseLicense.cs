/*
 * Loads an encrypted license record through ILicenseDb, decrypts it and exposes its contents as
 * feature keys, usage limits, an expiration date and a product line. Both constructors end in the
 * one that builds a lookup table from license codes to LicenseKey values and then calls
 * validateLicense. validateLicense fetches base64 text by record id, AES-decrypts it into UTF-16
 * XML and loads that into a DataSet. It reads the name and limits from table 0, feature codes from
 * table 1 and, when present, packages from table 2. validateLicense is private and runs only from
 * the constructor, so the properties reflect the record as it was at construction.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using System.Text;

using Obbevo.Core;

namespace Obbevo.License
{
    /// <summary>
    /// Subclasses supply the ILicenseDb and, optionally, the license record id; any failure while
    /// reading the record makes construction throw.
    /// </summary>
    public abstract class BaseLicense
    {
        #region "Constructors"

        /// <summary>
        /// The initializer value is always replaced, because every construction path runs the
        /// two-argument constructor, which assigns this field.
        /// </summary>
        private readonly int LicenseRecordId = 2012;
        private readonly ILicenseDb _databaseObject;
        /// <summary>
        /// Maps each feature's text code (LicenseCode) to its enum value (Key); validateLicense
        /// filters it per code found in the decrypted license.
        /// </summary>
        private readonly DataTable ValidLicenseKeys;

        /// <summary>
        /// Uses record id 2012 by delegating to the two-argument constructor.
        /// </summary>
        protected BaseLicense(ILicenseDb databaseObject)
            : this(2012, databaseObject)
        {
        }

        /// <summary>
        /// The database object and record id must be assigned before validateLicense runs, since it
        /// reads both.
        /// </summary>
        protected BaseLicense(int licenseId, ILicenseDb databaseObject)
        {
            this._databaseObject = databaseObject;
            this.LicenseRecordId = licenseId;
            // The table is filled before validateLicense is called because the feature-matching
            // loop filters these rows.
            ValidLicenseKeys = new DataTable();
            ValidLicenseKeys.Columns.Add("Feature", typeof(string));
            ValidLicenseKeys.Columns.Add("LicenseCode", typeof(string));
            ValidLicenseKeys.Columns.Add("Key", typeof(int));
            ValidLicenseKeys.Columns.Add("ClientTestable", typeof(int));

            // Key stores the enum as its underlying int, and validateLicense casts it back; for
            // example, the VEMS row holds 1 and yields LicenseKey.VirtualEMS.
            ValidLicenseKeys.Rows.Add("EMS Client Base", "EMS", LicenseKey.EMSBase, 0);
            ValidLicenseKeys.Rows.Add("Virtual EMS", "VEMS", LicenseKey.VirtualEMS, 1);
            ValidLicenseKeys.Rows.Add("Virtual Request Only", "VEMSRO", LicenseKey.VirtualRequestOnly, 1);
            ValidLicenseKeys.Rows.Add("Hoteling", "HOTEL", LicenseKey.Hoteling, 1);
            ValidLicenseKeys.Rows.Add("Campus", "CAMPUS", LicenseKey.Campus, 1);
            ValidLicenseKeys.Rows.Add("Kiosk", "KIOSK", LicenseKey.Kiosk, 1);
            ValidLicenseKeys.Rows.Add("Floor Plan Diagrams", "FLOOR", LicenseKey.FloorPlanDiagrams, 1);
            ValidLicenseKeys.Rows.Add("EMS For Outlook", "OUTLOOK", LicenseKey.EMSForOutlook, 0);
            ValidLicenseKeys.Rows.Add("Tandberg Interface", "TANDBERG", LicenseKey.TandbergInterface, 1);
            ValidLicenseKeys.Rows.Add("Cisco Interface", "CISCO", LicenseKey.CiscoInterface, 1);
            ValidLicenseKeys.Rows.Add("Advanced Visitor Management", "VISITOR", LicenseKey.VisitorManagement, 1);
            ValidLicenseKeys.Rows.Add("Attendance Tracker", "ATTENDANCE", LicenseKey.AttendanceTracker, 1);
            ValidLicenseKeys.Rows.Add("Reports Only", "REPORTSONLY", LicenseKey.ReportsOnly, 1);
            ValidLicenseKeys.Rows.Add("Video Diplay Interface", "VDI", LicenseKey.VDI, 1);
            ValidLicenseKeys.Rows.Add("Academic Import Utility", "AIU", LicenseKey.AIU, 1);
            ValidLicenseKeys.Rows.Add("PAM (Exchange)", "PAMEXCHANGE", LicenseKey.PAMExchange, 1);
            ValidLicenseKeys.Rows.Add("Integrated Authentication", "IA", LicenseKey.IntegratedAuthentication, 1);
            ValidLicenseKeys.Rows.Add("Advanced API", "ADVANCEDAPI", LicenseKey.AdvancedAPI, 0);
            ValidLicenseKeys.Rows.Add("Advanced Notifications", "ADVANCEDNOTIF", LicenseKey.AdvancedNotifications, 1);
            ValidLicenseKeys.Rows.Add("Category By Building", "CATBYBLDG", LicenseKey.CategoriesByBuilding, 1);
            ValidLicenseKeys.Rows.Add("Video Conference", "VIDEOCONF", LicenseKey.VideoConferencing, 1);
            ValidLicenseKeys.Rows.Add("Lotus Notes", "PAMLOTUS", LicenseKey.PAMLotusNotes, 1);
            ValidLicenseKeys.Rows.Add("Category Type - CAT", "CATTYPECAT", LicenseKey.CategoryTypeCAT, 1);
            ValidLicenseKeys.Rows.Add("Category Type - RSO", "CATTYPERSO", LicenseKey.CategoryTypeRSO, 1);
            ValidLicenseKeys.Rows.Add("Category Type - RES", "CATTYPERES", LicenseKey.CategoryTypeRES, 1);
            ValidLicenseKeys.Rows.Add("Category Type - NOT", "CATTYPENOT", LicenseKey.CategoryTypeNOT, 1);
            ValidLicenseKeys.Rows.Add("Category Type - ATT", "CATTYPEATT", LicenseKey.CategoryTypeATT, 1);
            ValidLicenseKeys.Rows.Add("Category Type - ACT", "CATTYPEACT", LicenseKey.CategoryTypeACT, 1);
            ValidLicenseKeys.Rows.Add("Manage Services", "MANAGESVC", LicenseKey.ManageServices, 1);
            ValidLicenseKeys.Rows.Add("Resource Packages", "RESPKG", LicenseKey.ResourcePackages, 1);
            ValidLicenseKeys.Rows.Add("Selections/Production Items", "SELPRODITEM", LicenseKey.SelectionsProductionItems, 1);
            ValidLicenseKeys.Rows.Add("Areas", "AREA", LicenseKey.Areas, 1);
            ValidLicenseKeys.Rows.Add("Views", "VIEW", LicenseKey.Views, 1);
            ValidLicenseKeys.Rows.Add("Advanced Reporting", "ADVRPT", LicenseKey.AdvancedReporting, 1);
            ValidLicenseKeys.Rows.Add("Credit Card Processing", "CCPROCESS", LicenseKey.CCProcessing, 1);
            ValidLicenseKeys.Rows.Add("Word Merge Documents", "WORDMERGE", LicenseKey.WordMerge, 1);
            ValidLicenseKeys.Rows.Add("Save SMTP Email Attachments", "SAVEEMAILATTACH", LicenseKey.SaveEmailAttachments, 1);
            ValidLicenseKeys.Rows.Add("Billing Reference/PO Number Storage", "BRPOSTORAGE", LicenseKey.BillingReferencePONumberStorage, 1);
            ValidLicenseKeys.Rows.Add("Advanced Security", "ADVSECURITY", LicenseKey.AdvancedSecurity, 1);
            ValidLicenseKeys.Rows.Add("Kiosk API", "KIOSKAPI", LicenseKey.AdvancedAPI, 0);

            // Runs last because it needs both the database object and the filled lookup table; any
            // exception it raises leaves the object unconstructed.
            validateLicense();
        }

        #endregion

        #region "Public Properties"

        /// <summary>
        /// Values are implicit and sequential from EMSBase = 0, so VirtualEMS is 1,
        /// VirtualRequestOnly is 2 and so on; the members from CC through Security have no row in
        /// the lookup table and are never added by validateLicense.
        /// </summary>
        public enum LicenseKey
        {
            EMSBase = 0,
            VirtualEMS,
            VirtualRequestOnly,
            Hoteling,
            Campus,
            Kiosk,
            FloorPlanDiagrams,
            EMSForOutlook,
            TandbergInterface,
            CiscoInterface,
            VisitorManagement,
            AttendanceTracker,
            ReportsOnly,
            VDI,
            AIU,
            PAMExchange,
            IntegratedAuthentication,
            AdvancedAPI,
            AdvancedNotifications,
            CategoriesByBuilding,
            VideoConferencing,
            PAMLotusNotes,
            CategoryTypeCAT,
            CategoryTypeRSO,
            CategoryTypeRES,
            CategoryTypeNOT,
            CategoryTypeATT,
            CategoryTypeACT,
            ManageServices,
            ResourcePackages,
            SelectionsProductionItems,
            Areas,
            Views,
            AdvancedReporting,
            CCProcessing,
            WordMerge,
            SaveEmailAttachments,
            BillingReferencePONumberStorage,
            AdvancedSecurity,
            KioskAPI, CC, Conference, Catering, Equipment, Service, Security
        }

        /// <summary>
        /// validateLicense clears and refills this instance, and LicensedKeys returns the same
        /// instance rather than a copy.
        /// </summary>
        private Collection<LicenseKey> _licenseKeys = new Collection<LicenseKey>();

        public Collection<LicenseKey> LicensedKeys
        {
            get
            {
                return _licenseKeys;
            }
        }

        /// <summary>
        /// Keeps the far-future default from the field initializer when the record is empty or
        /// lacks an ExpirationDate column.
        /// </summary>
        public DateTime ProductExpirationDate
        {
            get
            {
                return _expirationDate;
            }
        }

        /// <summary>
        /// These limits stay 0 when no license text was returned, because validateLicense then
        /// skips all assignments.
        /// </summary>
        public int AllowedNumberOfWebUsers { get; private set; }
        public int AllowedNumberOfKioskProfiles { get; private set; }
        public int AllowedNumberOfWebTemplates { get; private set; }
        private DateTime _expirationDate = new DateTime(2525, 12, 31);

        public string CompanyName { get; private set; }

        /// <summary>
        /// Null unless the decrypted DataSet has exactly three tables, in which case it is the
        /// default view of the third.
        /// </summary>
        public DataView AdditionalPackages { get; private set; }

        public int BuildingLimit { get; private set; }

        public int TimeZoneLimit { get; private set; }

        public enum LogoCode
        {
            Enterprise = 1,
            Campus = 2,
            Legal = 3,
            Professional = 4,
            Workplace = 5,
            District = 6
        }
        /// <summary>
        /// With no license loaded this is 0, which is not a defined LogoCode, so EmsVersion returns
        /// an empty string.
        /// </summary>
        public LogoCode ApplicationVersion { get; private set; }

        /// <summary>
        /// Derives a version string from the product line; several LogoCode values share "7.0", and
        /// any undefined value falls to the empty string.
        /// </summary>
        public string EmsVersion
        {
            get
            {
                switch (ApplicationVersion)
                {
                    case LogoCode.Enterprise:
                    case LogoCode.Legal:
                    case LogoCode.Workplace:
                    case LogoCode.District:
                        return "7.0";
                    case LogoCode.Campus:
                        return "4.0";
                    case LogoCode.Professional:
                        return "13.0";
                    default:
                        return String.Empty;
                }
            }
        }

        #endregion

        #region "Private Methods"

        /// <summary>
        /// Decrypts the stored license and copies its fields into the properties; it is only called
        /// from the constructor.
        /// </summary>
        private void validateLicense()
        {
            try
            {
                string encryptedKey = _databaseObject.GetLicense(LicenseRecordId);
                // A null or empty record skips everything, leaving every property at its default
                // and LicensedKeys empty.
                if (!string.IsNullOrEmpty(encryptedKey))
                {
                    string license = null;

                    // These settings must match those used to produce the stored text, or
                    // decryption fails or yields unreadable data.
                    AesCryptoServiceProvider myAes = new AesCryptoServiceProvider();
                    myAes.KeySize = 128; // in bits
                    myAes.BlockSize = 128;
                    myAes.Mode = CipherMode.CBC;
                    myAes.Padding = PaddingMode.ISO10126;
                    myAes.Key = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
                    myAes.IV = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

                    // Invalid base64 makes Convert.FromBase64String throw a FormatException, and a
                    // wrong key or padding surfaces as a CryptographicException while reading.
                    ICryptoTransform decryptor = myAes.CreateDecryptor(myAes.Key, myAes.IV);
                    using (MemoryStream msDecrypt = new MemoryStream(Convert.FromBase64String(encryptedKey)))
                    {
                        using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                        {
                            // The plaintext is decoded as UTF-16 little-endian (Encoding.Unicode),
                            // so the stored bytes must use that encoding.
                            using (StreamReader srDecrypt = new StreamReader(csDecrypt, Encoding.Unicode))
                            {
                                // Read the decrypted bytes from the decrypting stream
                                // and place them in a string.
                                license = srDecrypt.ReadToEnd();
                                srDecrypt.Close();
                            }
                            csDecrypt.Close();
                        }
                        msDecrypt.Close();
                    }

                    // The decrypted text is XML that DataSet.ReadXml turns into tables: row data
                    // in table 0, feature codes in table 1 and optional packages in table 2.
                    StringReader licenseData = new StringReader(license);

                    DataSet ds = new DataSet();
                    ds.ReadXml(licenseData);

                    // Takes only the first row of the first table; a license XML without it throws
                    // here.
                    DataRow dr = ds.Tables[0].Rows[0];

                    CompanyName = dr["CompanyName"].ToString();
                    string line1 = dr["Address1"].ToString();
                    string line2 = dr["Address2"].ToString();
                    string line3 = dr["Address3"].ToString();
                    string line4 = dr["Address4"].ToString();

                    // ExpirationDate is optional; without it the far-future default is assigned
                    // again.
                    if (dr.Table.Columns.Contains("ExpirationDate"))
                        _expirationDate = dr["ExpirationDate"].GetDate();
                    else
                        _expirationDate = new DateTime(2525, 12, 31);

                    // Enum.Parse accepts a name or a number, so "Campus" and "2" both give
                    // LogoCode.Campus; an unknown name throws, while an out-of-range number such
                    // as "9" is accepted as an undefined value.
                    ApplicationVersion = (LogoCode)Enum.Parse(typeof(LogoCode), dr["LogoCode"].ToString());

                    // Each limit column must exist in table 0; a missing column makes the indexer
                    // throw.
                    BuildingLimit = dr["BuildingLimit"].GetInt();

                    TimeZoneLimit = dr["TimeZoneLimit"].GetInt();

                    AllowedNumberOfWebTemplates = dr["WebProcessTemplateLimit"].GetInt();

                    AllowedNumberOfWebUsers = dr["WebUserLimit"].GetInt();

                    AllowedNumberOfKioskProfiles = dr["KioskProfileLimit"].GetInt();

                    AdditionalPackages = null;
                    // Requires exactly three tables; with two, AdditionalPackages stays null.
                    if (ds.Tables.Count == 3)
                        AdditionalPackages = ds.Tables[2].DefaultView;

                    // Cleared first so that repeated loading would not append to earlier keys.
                    LicensedKeys.Clear();
                    // Starts with no filter or sort; the loop below sets RowFilter on each pass.
                    DataView dv = new DataView(ValidLicenseKeys, "", "", DataViewRowState.CurrentRows);
                    foreach (DataRow dr1 in ds.Tables[1].Rows)
                    {
                        // Doubles single quotes so a code containing one stays a valid filter
                        // literal; for example, O'X becomes 'O''X'.
                        dv.RowFilter = "LicenseCode = '" + dr1["LicenseKey"].ToString().Replace("'", "''") + "'";
                        // A code that matches no row is ignored, and a code that appears twice in
                        // the license adds the same key twice.
                        if (dv.Count == 1)
                            LicensedKeys.Add((LicenseKey)dv[0]["Key"].GetInt());
                    }
                }
            }
            catch (Exception ex)
            {
                // A bare throw rethrows with the original stack trace intact.
                throw;
            }
        }
        #endregion
    }
}
