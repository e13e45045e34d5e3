/*
 * Extends the base license with live usage counts and feature checks. Each constructor passes a
 * LicenseDb to the base class. It then calls setCounts, which queries a LicenseDb for the current
 * numbers of web users and process templates, and of kiosk profiles when kiosks are licensed. The
 * Is...Valid properties compare those counts against the base class allowances. The Has...
 * properties test the licensed key set, and some of them combine several keys or allowances.
 */
using System;
using Obbevo.License;

namespace Obbevo.Ems.License
{
    public class EmsLicense : BaseLicense
    {
        /// <summary>
        /// The base constructor runs before this body, so setCounts can already read base members
        /// such as HasKioskLicense and the allowance properties.
        /// </summary>
        public EmsLicense() : base(new LicenseDb())
        {
            setCounts();
        }

        public EmsLicense(int licenseId) : base(licenseId, new LicenseDb())
        {
            setCounts();
        }

        public EmsLicense(string serverName, string databaseName) : base(new LicenseDb(serverName, databaseName))
        {
            setCounts(serverName, databaseName);
        }

        public EmsLicense(int licenseId, string serverName, string databaseName) : base(licenseId, new LicenseDb(serverName, databaseName))
        {
            setCounts(serverName, databaseName);
        }

        private void setCounts()
        {
            setCounts(string.Empty, string.Empty);
        }
        
        /// <summary>
        /// A null or empty server name selects the default LicenseDb. Otherwise the given server
        /// and database are used, and databaseName itself is not checked.
        /// </summary>
        private void setCounts(string serverName, string databaseName)
        {
            LicenseDb licenseDb;

            if (string.IsNullOrEmpty(serverName))
            {
                licenseDb = new LicenseDb();
            }
            else
            {
                licenseDb = new LicenseDb(serverName, databaseName);
            }

            this.NumberOfActiveWebUsers = licenseDb.WebUserCount;

            // Kiosk profiles are counted only when the Kiosk key is present and the allowance is
            // non-zero. Otherwise NumberOfActiveKioskProfiles keeps its default of 0.
            if (this.HasKioskLicense && this.AllowedNumberOfKioskProfiles != 0)
            {
                this.NumberOfActiveKioskProfiles = licenseDb.KioskProfileCount;
            }
            this.NumberOfProcessTemplates = licenseDb.WebProcessTemplateCount;
        }

        public int NumberOfProcessTemplates
        {
            get;
            private set;
        }

        public int NumberOfActiveWebUsers
        {
            get;
            private set;
        }

        public int NumberOfActiveKioskProfiles
        {
            get;
            private set;
        }

        public bool IsWebUserCountValid
        {
            get
            {
                // An allowance of exactly 9999 passes whatever the count. Otherwise, for example,
                // 12 active users against 10 allowed gives false, and 10 against 10 gives true.
                if (this.AllowedNumberOfWebUsers == 9999)
                {
                    return true;
                }
                return this.NumberOfActiveWebUsers <= this.AllowedNumberOfWebUsers;  
            }
        }

        public bool IsProcessTemplateCountValid
        {
            get
            {
                // Same rule as the web user check: 9999 always passes, and otherwise the count may
                // equal but not exceed the allowance.
                if (this.AllowedNumberOfWebTemplates == 9999)
                {
                    return true;
                }
                return this.NumberOfProcessTemplates <= this.AllowedNumberOfWebTemplates;
            }
        }

        public bool HasVirtualLicense
        {
            get
            {
                return this.LicensedKeys.Contains(LicenseKey.VirtualEMS);

            }
        }

        public bool HasAuthenticationLicense
        {
            get
            {
                return this.LicensedKeys.Contains(LicenseKey.IntegratedAuthentication);

            }
        }

        public bool HasExchangeLicense
        {
            get
            {
                return this.LicensedKeys.Contains(LicenseKey.PAMExchange);

            }
        }

        public bool HasLotusLicense
        {
            get
            {
                return this.LicensedKeys.Contains(LicenseKey.PAMLotusNotes);

            }
        }

        public bool HasPamLicense
        {
            get
            {
                // True when either the PAMExchange or PAMLotusNotes key is present, through the
                // two properties above.
                return (this.HasExchangeLicense || this.HasLotusLicense);

            }
        }

        public bool HasCCLicense
        {
            get
            {
                return this.LicensedKeys.Contains(LicenseKey.CC);

            }
        }

        public bool HasRequestLicense
        {
            get
            {
                // A reserve license implies a request license. Without one, the VirtualRequestOnly
                // key alone is enough.
                if (this.HasReserveLicense) return true;

                return this.LicensedKeys.Contains(LicenseKey.VirtualRequestOnly);

            }
        }
        
        public bool HasReserveLicense
        {
            get
            {
                // The VirtualRequestOnly key overrides everything else. For example, VirtualEMS
                // with 5 allowed web users and 3 allowed templates, plus VirtualRequestOnly, still
                // gives false.
                if (this.LicensedKeys.Contains(LicenseKey.VirtualRequestOnly))
                {
                    return false;
                }
                else if (this.LicensedKeys.Contains(LicenseKey.VirtualEMS) && this.AllowedNumberOfWebUsers > 0 && this.AllowedNumberOfWebTemplates > 0)
                {
                    // Reached only with VirtualEMS and at least one allowed web user and one
                    // allowed template. A zero allowance for either falls through to false.
                    return true;
                }
                return false;
            }
        }

        public bool HasResourcesLicense
        {
            get
            {
                // Any one of these five resource keys is enough.
                if (this.LicensedKeys.Contains(LicenseKey.Conference) ||
                    this.LicensedKeys.Contains(LicenseKey.Catering) ||
                    this.LicensedKeys.Contains(LicenseKey.Equipment) ||
                    this.LicensedKeys.Contains(LicenseKey.Service) ||
                    this.LicensedKeys.Contains(LicenseKey.Security))
                {
                    return true;
                }

                return false;
            }
        }
        
        public bool HasHotelingLicense
        {
            get
            {
                if (this.LicensedKeys.Contains(LicenseKey.Hoteling))
                {
                    return true;
                }

                return false;
            }
        }

        public bool HasFloorMapLicense
        {
            get
            {
                return this.LicensedKeys.Contains(LicenseKey.FloorPlanDiagrams);
            }
        }

        public bool HasKioskLicense
        {
            get
            {
                return this.LicensedKeys.Contains(LicenseKey.Kiosk);
            }
        }

        public bool HasCampusLicense
        {
            get
            {
                return this.LicensedKeys.Contains(LicenseKey.Campus);
            }
        }
    }
}
