using Selenium.Atoms;

namespace Dalrilor.Automation.WebKit
{
    /// <summary>
    /// An atom is a block of JavaScript that has been human-coded and human-optimized. An element atom
    /// is intended to be injected into and executed as a function within the browser on an arbitrary
    /// DOM element. Element atoms are often coupled with our AtomsElement.Js object (included), which is
    /// used to encode/decode HTMLElements. See Also: The Selenium wiki page for the atoms project.
    /// </summary>
    internal class Atoms
    {
        /// <summary>
        /// Gets the Webview.getText atom.
        /// </summary>
        public static string GetText
        {
            get
            {
                // Each getter fetches the script again on every access; nothing in this class
                // caches it.
                return Atoms.GetAtom(AtomType.GET_TEXT);
            }
        }

        /// <summary>
        /// Gets the Webview.click atom.
        /// </summary>
        public static string Click
        {
            get
            {
                return Atoms.GetAtom(AtomType.CLICK);
            }
        }

        /// <summary>
        /// Gets the Webview.executeScript atom.
        /// </summary>
        public static string ExecuteScript
        {
            get
            {
                return Atoms.GetAtom(AtomType.EXECUTE_SCRIPT);
            }
        }

        /// <summary>
        /// Gets the Webview.getActiveElement atom.
        /// </summary>
        public static string ActiveElement
        {
            get
            {
                return Atoms.GetAtom(AtomType.ACTIVE_ELEMENT);
            }
        }

        /// <summary>
        /// Gets the Webview.isDisplayed atom.
        /// </summary>
        public static string IsDisplayed
        {
            get
            {
                return Atoms.GetAtom(AtomType.IS_DISPLAYED);
            }
        }

        /// <summary>
        /// Gets the Webview.isEnabled atom.
        /// </summary>
        public static string IsEnabled
        {
            get
            {
                return Atoms.GetAtom(AtomType.IS_ENABLED);
            }
        }

        /// <summary>
        /// Gets the Webview.findElement atom.
        /// </summary>
        public static string FindElement
        {
            get
            {
                return Atoms.GetAtom(AtomType.FIND_ELEMENT);
            }
        }

        /// <summary>
        /// Gets the Webview.findElements atom.
        /// </summary>
        public static string FindElements
        {
            get
            {
                return Atoms.GetAtom(AtomType.FIND_ELEMENTS);
            }
        }

        /// <summary>
        /// Gets the Webview.submit atom.
        /// </summary>
        public static string Submit
        {
            get
            {
                return Atoms.GetAtom(AtomType.SUBMIT);
            }
        }

        /// <summary>
        /// Gets an injectable atom.
        /// </summary>
        /// <param name="name">
        /// The atom to fetch.
        /// </param>
        private static string GetAtom(AtomType name)
        {
            // All atom properties go through this method, so a change in how scripts are obtained
            // only needs to be made here. The script comes from the selenium-atoms library in
            // injectable form.
            return Atom.GetInjectableAtom(name);
        }
    }
}
