/*
 * Exposes one team entry of the portal's team list as typed, read-only properties over its
 * property list dictionary. Simple fields are read by key as strings, while nested dictionaries
 * are wrapped in their own property list classes. The manager matches TeamId case-insensitively
 * and reads TeamAgent and CurrentTeamMember when it builds certificate requests.
 */
using Claunia.PropertyList;
using Dalrilor.iOS.Apps;
using System;
using System.Collections.Generic;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    /// <summary>
    /// One team of the team list. Nested wrappers share this list's ReadOnly flag.
    /// </summary>
    internal class TeamsPropertyList : PropertyList
    {
        public TeamsPropertyList(NSDictionary dict, bool readOnly)
            : base(dict, readOnly)
        {
        }

        public string Status
        {
            get
            {
                return GetString("status");
            }
        }

        public string Name
        {
            get
            {
                return GetString("name");
            }
        }

        /// <summary>
        /// Callers compare this value with OrdinalIgnoreCase, so its case does not have to match
        /// the team ID they pass in.
        /// </summary>
        public string TeamId
        {
            get
            {
                return GetString("teamId");
            }
        }

        public string Type
        {
            get
            {
                return GetString("type");
            }
        }

        public IReadOnlyDictionary<string, object> ExtendedTeamAttributes
        {
            get
            {
                return GetDictionary("extendedTeamAttributes");
            }
        }

        public TeamAgentPropertyList TeamAgent
        {
            get
            {
                // A new wrapper is created on every access.
                return new TeamAgentPropertyList(GetDict("teamAgent"), ReadOnly);
            }
        }

        public IEnumerable<MembershipPropertyList> Memberships
        {
            get
            {
                // Because the getter uses yield return, GetDictArray runs only when enumeration
                // starts. Each new enumeration reads the array again and creates fresh wrappers.
                IEnumerable<NSDictionary> memberships = GetDictArray("memberships");

                foreach (NSDictionary dict in memberships)
                {
                    yield return new MembershipPropertyList(dict, ReadOnly);
                }
            }
        }

        /// <summary>
        /// The current member's TeamMemberId decides which certificates count as the user's own.
        /// </summary>
        public CurrentTeamMemberPropertyList CurrentTeamMember
        {
            get
            {
                // Each access builds a new wrapper over the same dictionary, as TeamAgent does.
                return new CurrentTeamMemberPropertyList(GetDict("currentTeamMember"), ReadOnly);
            }
        }
    }
}
