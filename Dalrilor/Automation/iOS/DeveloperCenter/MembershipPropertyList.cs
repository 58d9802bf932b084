/*
 * Reads the fields of one membership record from a property-list dictionary. Each property fetches
 * its key afresh on every access through the PropertyList base-class helpers. The values are
 * neither cached nor checked here, so what happens on a missing or mistyped key is decided by
 * GetString, GetBoolean and GetDateTime.
 */
using Claunia.PropertyList;
using Dalrilor.iOS.Apps;
using System;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    internal class MembershipPropertyList : PropertyList
    {
        /// <summary>
        /// The readOnly flag is passed unchanged to the base class together with the dictionary.
        /// </summary>
        public MembershipPropertyList(NSDictionary dict, bool readOnly)
            : base(dict, readOnly)
        {
        }

        public string MembershipId
        {
            get
            {
                return GetString("membershipId");
            }
        }

        public string MembershipProductId
        {
            get
            {
                return GetString("membershipProductId");
            }
        }

        public string Name
        {
            get
            {
                return GetString("name");
            }
        }

        public string Status
        {
            get
            {
                return GetString("status");
            }
        }

        public bool InIosDeviceResetWindow
        {
            get
            {
                return GetBoolean("inIosDeviceResetWindow");
            }
        }

        public bool InRenewalWindow
        {
            get
            {
                return GetBoolean("inRenewalWindow");
            }
        }

        /// <summary>
        /// Returned exactly as GetDateTime reads it; no time-zone conversion happens here, and the
        /// same holds for DateExpire.
        /// </summary>
        public DateTime DateStart
        {
            get
            {
                return GetDateTime("dateStart");
            }
        }

        public DateTime DateExpire
        {
            get
            {
                return GetDateTime("dateExpire");
            }
        }

        public string Platform
        {
            get 
            {
                return GetString("platform");
            }
        }
    }
}
