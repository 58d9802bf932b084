/*
 * Adds the team agent's email, read from the email key, to the person fields inherited from
 * PersonPropertyList.
 */
using Claunia.PropertyList;
using Dalrilor.iOS.Apps;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    internal class TeamAgentPropertyList : PersonPropertyList
    {
        public TeamAgentPropertyList(NSDictionary dict, bool readOnly)
            : base(dict, readOnly)
        {
        }
        public string EMail
        {
            get { return GetString("email"); }
        }
    }
}
