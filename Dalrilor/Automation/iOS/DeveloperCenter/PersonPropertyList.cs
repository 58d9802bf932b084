/*
 * Exposes a person's identifiers, names and developer status, read from a property-list
 * dictionary. It serves as the base for TeamAgentPropertyList, which adds an email field.
 */
using Claunia.PropertyList;
using Dalrilor.iOS.Apps;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    internal class PersonPropertyList : PropertyList
    {
        public PersonPropertyList(NSDictionary dict, bool readOnly)
            : base(dict, readOnly)
        {
        }

        public string TeamMemberId
        {
            get
            {
                return GetString("teamMemberId");
            }
        }

        /// <summary>
        /// Read as a 64-bit integer, while TeamMemberId is read as a string.
        /// </summary>
        public long PersonId
        {
            get
            {
                return GetInt64("personId");
            }
        }

        /// <summary>
        /// FirstName and LastName are kept separate, so callers that need a full name join them
        /// with a space.
        /// </summary>
        public string FirstName
        {
            get
            {
                return GetString("firstName");
            }
        }

        public string LastName
        {
            get
            {
                return GetString("lastName");
            }
        }

        public string DeveloperStatus
        {
            get
            {
                return GetString("developerStatus");
            }
        }
    }
}
