// Stand-in for Selenium.Atoms (not served by NuGet here): the injectable atoms, the scripts a
// driver runs in a page. Each atom is the plain JavaScript it names, one self-contained function
// that takes the atom's arguments and returns the JSON text of a JSON-wire reply
// ({"status":0,"value":...}); elements cross as {"ELEMENT":":wdc:<n>"}, kept in a cache of the
// document. Written from the project's callers only.
using System.Collections.Generic;

namespace Selenium.Atoms
{
    /// <summary>
    /// The atoms the project injects.
    /// </summary>
    public enum AtomType
    {
        ACTIVE_ELEMENT,
        CLICK,
        Click,
        EXECUTE_SCRIPT,
        FIND_ELEMENT,
        FIND_ELEMENTS,
        GET_TEXT,
        GetLocationInView,
        GetSize,
        IS_DISPLAYED,
        IS_ENABLED,
        SUBMIT,
    }

    /// <summary>
    /// The browser an atom is built for.
    /// </summary>
    public enum AtomTarget
    {
        Android,
    }

    /// <summary>
    /// Gives the atoms in their injectable form.
    /// </summary>
    public static class Atom
    {
        /// <summary>
        /// The helpers every atom carries: the element cache, and the wrapping of elements and replies.
        /// </summary>
        private const string Prelude =
            "var cache = document.$wdc_ || (document.$wdc_ = { next: 0, items: {} });"
            + " function wrap(v) { if (v && v.nodeType === 1) { for (var k in cache.items) { if (cache.items[k] === v) { return { ELEMENT: k }; } } var key = ':wdc:' + (++cache.next); cache.items[key] = v; return { ELEMENT: key }; }"
            + " if (v && typeof v === 'object' && typeof v.length === 'number' && !v.nodeType) { return Array.prototype.map.call(v, wrap); } return v; }"
            + " function unwrap(v) { if (v && typeof v === 'object' && typeof v.ELEMENT === 'string') { var e = cache.items[v.ELEMENT]; if (!e) { throw { status: 10, message: 'stale element reference' }; } return e; }"
            + " if (Array.isArray(v)) { return v.map(unwrap); } return v; }"
            + " function reply(f) { try { return JSON.stringify({ status: 0, value: wrap(f()) }); } catch (e) { return JSON.stringify({ status: e.status || 13, value: { message: e.message || String(e) } }); } }";

        private const string FindElements =
            "function findElements(strategy, target, opt_root) { " + Prelude
            + " return reply(function () { var root = unwrap(opt_root) || document; switch (strategy) {"
            + " case 'css': case 'css selector': return root.querySelectorAll(target);"
            + " case 'xpath': var r = document.evaluate(target, root, null, 7, null), found = []; for (var i = 0; i < r.snapshotLength; i++) { found.push(r.snapshotItem(i)); } return found;"
            + " case 'id': return root.querySelectorAll('#' + CSS.escape(target));"
            + " case 'name': return root.querySelectorAll('[name=\"' + target + '\"]');"
            + " case 'tag name': return root.getElementsByTagName(target);"
            + " case 'class name': return root.getElementsByClassName(target);"
            + " case 'link text': return Array.prototype.filter.call(root.getElementsByTagName('a'), function (a) { return a.textContent.trim() === target; });"
            + " default: throw { status: 32, message: 'Unsupported locator strategy: ' + strategy }; } }); }";

        private static readonly Dictionary<AtomType, string> Atoms = new Dictionary<AtomType, string>()
        {
            [AtomType.FIND_ELEMENTS] = FindElements,
            [AtomType.FIND_ELEMENT] = "function findElement(strategy, target, opt_root) { var all = JSON.parse((" + FindElements + ")(strategy, target, opt_root));"
                + " if (all.status === 0) { all.value = all.value[0]; if (!all.value) { all = { status: 7, value: { message: 'Unable to locate an element with ' + strategy + ' ' + target } }; } } return JSON.stringify(all); }",
            [AtomType.GET_TEXT] = "function getText(element) { " + Prelude + " return reply(function () { var e = unwrap(element); return (e.innerText || e.textContent || '').trim(); }); }",
            [AtomType.IS_DISPLAYED] = "function isDisplayed(element, ignoreOpacity) { " + Prelude + " return reply(function () { for (var e = unwrap(element); e && e.nodeType === 1; e = e.parentElement) {"
                + " var s = window.getComputedStyle(e); if (s.display === 'none' || s.visibility === 'hidden' || (!ignoreOpacity && s.opacity === '0')) { return false; } } return true; }); }",
            [AtomType.IS_ENABLED] = "function isEnabled(element) { " + Prelude + " return reply(function () { return !unwrap(element).disabled; }); }",
            [AtomType.CLICK] = "function click(element) { " + Prelude + " return reply(function () { var e = unwrap(element); e.focus(); e.click(); return null; }); }",
            [AtomType.EXECUTE_SCRIPT] = "function executeScript(script, args) { " + Prelude + " return reply(function () { return new Function(script).apply(window, unwrap(args || [])); }); }",
            [AtomType.ACTIVE_ELEMENT] = "function activeElement() { " + Prelude + " return reply(function () { return document.activeElement || document.body; }); }",
            [AtomType.SUBMIT] = "function submit(element) { " + Prelude + " return reply(function () { var e = unwrap(element), f = e.form || (e.tagName === 'FORM' ? e : null);"
                + " if (!f) { throw { status: 12, message: 'The element is not in a form' }; } f.submit(); return null; }); }",
            [AtomType.GetLocationInView] = "function getLocationInView(element) { " + Prelude + " return reply(function () { var r = unwrap(element).getBoundingClientRect(); return { x: Math.round(r.left), y: Math.round(r.top) }; }); }",
            [AtomType.GetSize] = "function getSize(element) { " + Prelude + " return reply(function () { var r = unwrap(element).getBoundingClientRect(); return { width: Math.round(r.width), height: Math.round(r.height) }; }); }",
        };

        /// <summary>
        /// Gets an atom in its injectable form: a function expression.
        /// </summary>
        /// <param name="atom">The atom.</param>
        /// <returns>The script of the atom.</returns>
        public static string GetInjectableAtom(AtomType atom)
        {
            return atom == AtomType.Click ? Atoms[AtomType.CLICK] : Atoms[atom];
        }

        /// <summary>
        /// Gets an atom in its injectable form for one browser; all browsers share the scripts here.
        /// </summary>
        /// <param name="atom">The atom.</param>
        /// <param name="target">The browser.</param>
        /// <returns>The script of the atom.</returns>
        public static string GetInjectableAtom(AtomType atom, AtomTarget target)
        {
            return GetInjectableAtom(atom);
        }
    }
}
