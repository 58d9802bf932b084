/*
 * Names action kinds, with one shared static instance per kind.
 */
namespace Dalrilor.WebDriver.Models
{
    public class ActionName
    {
        public ActionName(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        
        /// <summary>
        /// Equals is not overridden, so compare against these shared instances, not fresh ones with
        /// the same name.
        /// </summary>
        public static readonly ActionName Click = new ActionName("Click");
        public static readonly ActionName Back= new ActionName("Back");
        public static readonly ActionName EnterText = new ActionName("EnterText");
        public static readonly ActionName NewSession = new ActionName("NewSession");
        public static readonly ActionName RemoveSession = new ActionName("RemoveSession");        
    }
}
