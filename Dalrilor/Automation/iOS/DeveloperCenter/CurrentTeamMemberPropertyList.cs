using Claunia.PropertyList;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    /// <summary>
    /// The signed-in member of a team.
    /// </summary>
    internal class CurrentTeamMemberPropertyList : PersonPropertyList
    {
        public CurrentTeamMemberPropertyList(NSDictionary dict, bool readOnly)
            : base(dict, readOnly)
        {
        }
    }
}
