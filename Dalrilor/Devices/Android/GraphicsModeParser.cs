using Dalrilor.Devices.Android;
using Dalrilor.Primitives;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Dalrilor.Devices.Android
{
    /// <summary>
    /// Provides methods for parsing dumpsys output.
    /// </summary>
    public static class GraphicsModeParser
    {
        /// <summary>
        /// Parses the output returned by dumpsys window.
        /// </summary>
        /// <param name="dumpsysWindow">
        /// A <see cref="string"/> which contains the output of the 
        /// dumpsys window command.
        /// </param>
        /// <returns>
        ///  A <see cref="Collection{Display}"/> which contains all
        /// <see cref="Display"/> elements found in <paramref name="dumpsysWindow"/>.
        /// </returns>
        public static Collection<Display> GetDisplayInfo(string dumpsysWindow)
        {
            // Only the "displays" and "windows" categories are looked up, in that order.
            Dictionary<string, List<string>> categories = GetCategories(dumpsysWindow);
            List<string> availableCategories = new List<string>() { "displays", "windows" };
            Collection<Display> displays = new Collection<Display>();
            // FirstOrDefault stops at the first category that yields a display, so "windows" is
            // parsed only when "displays" is missing or gives none. displays keeps the last
            // attempt's result, so it is empty, never null, when neither category yields a
            // display. Only the first block of a repeated category is parsed.
            availableCategories.Where(category => categories.ContainsKey(category)).FirstOrDefault(availableCategory =>
                {
                    displays = GetDisplayInfoFromCategory(categories[availableCategory].FirstOrDefault());
                    return displays != null && displays.Count > 0;
                });
            return displays;
        }

        /// <summary>
        /// Parses a second which represents the screen resolution, eg "480x800"
        /// and returns a <see cref="Rectangle"/> with origin
        /// <code>Point.Empty</code> and size corresponding to the resolution.
        /// </summary>
        /// <param name="graphMode">
        /// <para>
        /// The string representation of the screen resolution, eg "480x800"
        /// </para>
        /// </param>
        /// <returns>
        /// <para>
        /// A <see cref="Rectangle"/>.
        /// </para>
        /// </returns>
        /// <exception cref="ArgumentException">
        /// <para>
        /// is thrown when the size is in an unrecognized format.
        /// </para>
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <para>
        /// is thrown when the size is null.
        /// </para>
        /// </exception>
        public static Rectangle ParseScreenResolution(string graphMode)
        {
            if (graphMode == null)
            {
                throw new ArgumentNullException(nameof(graphMode));
            }

            // Splitting on 'x' or '-' means "480x800" and "480-800" both give width 480 and height
            // 800. Only the first two parts are read, and int.Parse throws on a part that is not a
            // plain integer.
            string[] splittedSize = graphMode.Split(new char[] { 'x', '-' });
            int width = int.Parse(splittedSize[0]);
            int height = int.Parse(splittedSize[1]);
            return new Rectangle(0, 0, width, height);
        }

        /// <summary>
        /// Collects each "Display:" block of one category and turns it into a Display. A block
        /// without cur or init makes the whole call throw instead of being skipped.
        /// </summary>
        internal static Collection<Display> GetDisplayInfoFromCategory(string categoryInfo)
        {
            StringReader reader = new StringReader(categoryInfo);
            Collection<string> baseDisplays = new Collection<string>();

            while (reader.Peek() >= 0)
            {
                string line = reader.ReadLine();

                // A block starts at any line whose text after its indentation begins with
                // "Display:". The column where that token starts decides which following lines
                // belong to the block.
                if (line.Trim().StartsWith("Display:"))
                {
                    //create a baseDisplay			
                    int offset = line.IndexOf("Display:");
                    StringBuilder baseDisplay = new StringBuilder();
                    baseDisplay.Append(line.Substring(offset + "Display:".Length));
                    while (true)
                    {
                        line = reader.ReadLine();

                        // The block continues while the line has a space at that column, that is,
                        // while it is indented deeper than the header. The end of input also
                        // closes the block.
                        if (line == null || line.Length <= offset || line[offset] != ' ')
                        {
                            baseDisplays.Add(baseDisplay.ToString());
                            break;
                        }

                        // Each continuation line starts with a space, so its tokens stay apart
                        // from the header text when the block is split on spaces below.
                        baseDisplay.Append(line);
                        baseDisplay.Append(' ');
                    }
                }
            }

            Collection<Display> displays = new Collection<Display>();

            foreach (string baseDisplay in baseDisplays)
            {
                Dictionary<string, string> displayValues = new Dictionary<string, string>();
                foreach (string splited in baseDisplay.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // A token without '=' is stored with itself as its value, so "420dpi" becomes
                    // 420dpi=420dpi, and "key=" becomes key=key once the empty part is removed.
                    // Tokens with two or more '=' are skipped. Dictionary.Add throws if a key
                    // repeats within one block.
                    string[] keyvalue = splited.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                    if (keyvalue.Length == 1)
                    {
                        displayValues.Add(keyvalue[0], keyvalue[0]);
                    }
                    else if (keyvalue.Length == 2)
                    {
                        displayValues.Add(keyvalue[0], keyvalue[1]);
                    }
                }

                string displayId = null;
                string currentResolution = null;
                string initialResolution = null;
                displayValues.TryGetValue("mDisplayId", out displayId);
                displayValues.TryGetValue("cur", out currentResolution);
                displayValues.TryGetValue("init", out initialResolution);

                // "Display: mDisplayId=0 init=1080x1920 cur=1920x1080" gives DisplayId "0",
                // InitialSize 1080x1920, CurrentSize 1920x1080 and, since the two differ, Rotation
                // East.
                Rectangle initialSize = ParseScreenResolution(initialResolution);

                Rectangle currentSize = ParseScreenResolution(currentResolution);
                // A block without mDisplayId gets the id "default".
                if (displayId == null)
                {
                    displayId = "default";
                }

                // Only North and East are produced. Any difference between cur and init reports
                // East, not just swapped sides.
                displays.Add(new Display
                {
                    CurrentSize = currentSize,
                    DisplayId = displayId,
                    InitialSize = initialSize,
                    Rotation = currentSize == initialSize ? DeviceRotation.North : DeviceRotation.East,
                });
            }
            return displays;
        }

        /// <summary>
        /// Parses the output returned by dumpsys window and splits it in categories
        /// where each category consists of lines indented with one space.
        /// </summary>
        /// <param name="dumpsys">
        /// A <see cref="string"/> containing the output of a <code> dumpsys window</code> command.
        /// </param>
        /// <returns>
        /// A <see cref="Dictionary{category, lines}"/> containing the lines
        /// for each category. 
        /// </returns>
        /// <exception cref="ArgumentException">
        /// <para>if <paramref name="dumpsys"/> does not contain the output
        /// of the <code>dumpsys window</code> command.</para>
        /// </exception>
        internal static Dictionary<string, List<string>> GetCategories(string dumpsys)
        {
            Dictionary<string, List<string>> categories = new Dictionary<string, List<string>>();

            // Null or empty input returns an empty dictionary.
            if (string.IsNullOrEmpty(dumpsys))
            {
                return categories;
            }

            // Captures the text between "dumpsys window " and the last ')' on a header line, so
            // "WINDOW MANAGER DISPLAY CONTENTS (dumpsys window displays)" gives "displays".
            Regex categoryPattern = new Regex("^.*dumpsys window (.*)[)].*$", RegexOptions.Compiled);

            StringReader reader = new StringReader(dumpsys);
            StringBuilder currentCategoryLines = new StringBuilder();
            string currentCategory = null;
            while (reader.Peek() >= 0)
            {
                string line = reader.ReadLine();
                // Lines starting with a letter or digit are headers. Empty or indented lines go to
                // the current category. A header that does not fit the pattern is dropped, and the
                // current category keeps collecting.
                if (line.Length > 0 && char.IsLetterOrDigit(line[0]))
                {
                    // category found
                    string categoryName = categoryPattern.Match(line).Groups[1].Value;
                    if (!string.IsNullOrEmpty(categoryName))
                    {
                        // we just found a new category, so all we have to do now is save
                        // all information about the last category we found and start collecting
                        // information for the line we found now
                        if (currentCategory != null)
                        {
                            // A category met more than once keeps one entry per occurrence, in
                            // order.
                            if (!categories.ContainsKey(currentCategory))
                            {
                                categories.Add(currentCategory, new List<string>());
                            }
                            categories[currentCategory].Add(currentCategoryLines.ToString().TrimEnd());
                        }
                        currentCategory = categoryName;
                        // Lines read before the first matching header are discarded here.
                        currentCategoryLines = new StringBuilder();
                    }
                }
                else
                {
                    currentCategoryLines.AppendLine(line);
                }
            }
            // save last catergory
            if (currentCategory != null)
            {
                if (!categories.ContainsKey(currentCategory))
                {
                    categories.Add(currentCategory, new List<string>());
                }
                categories[currentCategory].Add(currentCategoryLines.ToString().TrimEnd());
            }
            return categories;
        }
    }
}
