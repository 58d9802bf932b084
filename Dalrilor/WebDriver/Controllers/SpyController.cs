namespace Dalrilor.WebDriver.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Microsoft.AspNetCore.Mvc;
    using Newtonsoft.Json;
    using Dalrilor.Common;
    using Dalrilor.WebDriver;
    using Dalrilor.WebDriver.Models;

    /// <summary>
    /// On Demand Commands.
    /// <para>
    /// The default commands are read from an embedded resource.
    /// </para>
    /// </summary>
    [ApiExplorerSettings(IgnoreApi = true)]
    public class SpyController : Controller
    {
        // Cache the contents of the commands variable.
        private Dictionary<string, Command> defaultCommands;

        /// <summary>
        /// Initializes a new instance of the <see cref="SpyController" /> class.
        /// </summary>
        /// <param name="settings">The settings of the application.</param>
        public SpyController(ISettings settings)
        {
            // Only ConfigSettings carries the template path, so any other ISettings implementation
            // is rejected here rather than failing later on a missing path.
            var configSettings = settings as Dalrilor.WebDriver.ConfigSettings;
            if (configSettings == null || string.IsNullOrEmpty(configSettings.CommandTemplatesPath))
            {
                throw new ArgumentException("settings");
            }

            // The path is checked for existence only when CustomCommands is read, so a file that
            // appears after startup is still picked up.
            this.CustomCommandPath = configSettings.CommandTemplatesPath;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SpyController" /> class
        /// </summary>
        /// <param name="path">The location of the custom commands file.</param>
        internal SpyController(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("path");
            }

            this.CustomCommandPath = path;
        }

        /// <summary>
        /// Gets all commands that Dalrilor should expose.
        /// </summary>
        public Dictionary<string, Command> Commands
        {
            get
            {
                // This is the cached default dictionary itself, not a copy, so custom overrides
                // are written into the cache and stay there even after the custom file drops them.
                var returnValue = this.DefaultCommands;
                var overrides = this.CustomCommands;

                foreach (var kvp in overrides)
                {
                    // The indexer replaces an entry with the same Id, so a custom command
                    // overrides the built-in one of that Id instead of being added beside it.
                    returnValue[kvp.Key] = kvp.Value;
                }

                return returnValue;
            }
        }

        /// <summary>
        /// Gets all commands that come with Dalrilor
        /// </summary>
        public Dictionary<string, Command> DefaultCommands
        {
            get
            {
                // The embedded resource is parsed once per controller instance; later reads return
                // the same dictionary.
                if (this.defaultCommands == null)
                {
                    using (var reader = new StreamReader(
                        Dalrilor.WebDriver.EmbeddedResources.Commands,
                        encoding: Encoding.UTF8))
                    {
                        // To help with deserialization
                        var commands = JsonConvert.DeserializeObject<List<Command>>(reader.ReadToEnd());
                        this.defaultCommands = new Dictionary<string, Command>();

                        foreach (var command in commands)
                        {
                            // Add throws on a duplicate Id, so the embedded command list must keep
                            // its Ids unique.
                            this.defaultCommands.Add(command.Id, command);
                        }
                    }
                }

                return this.defaultCommands;
            }
        }

        /// <summary>
        /// Gets all custom commands that the user wants to overwrite
        /// </summary>
        public Dictionary<string, Command> CustomCommands
        {
            get
            {
                var returnValue = new Dictionary<string, Command>();

                // A missing file means no overrides, and the defaults are returned unchanged.
                if (System.IO.File.Exists(this.CustomCommandPath))
                {
                    // The custom file is read again on every access, so edits take effect without
                    // a restart.
                    try
                    {
                        // To help with deserialization
                        var commands = JsonConvert.DeserializeObject<List<Command>>(System.IO.File.ReadAllText(this.CustomCommandPath));

                        // A file holding only the JSON literal null deserializes to null and
                        // yields no overrides.
                        if (commands != null)
                        {
                            foreach (var command in commands)
                            {
                                // A duplicate Id throws, which the catch below swallows, so the
                                // commands added before it are kept and the rest of the file is
                                // ignored.
                                returnValue.Add(command.Id, command);
                            }
                        }
                    }
                    catch
                    {
                        // Whoops, probably a deserialization error.
                    }
                }

                return returnValue;
            }
        }

        /// <summary>
        /// Gets or sets the custom command path
        /// </summary>
        private string CustomCommandPath { get; set; }

        /// <summary>
        /// Gets all commands that Dalrilor should expose.
        /// </summary>
        /// <returns>
        /// An array of custom commands.
        /// </returns>
        [Route("wd/hub/dalrilor/commands")]
        public Command[] GetCommands()
        {
            // Order follows the dictionary's values, so no particular order of the commands is
            // promised.
            return this.Commands.Values.ToArray();
        }
    }
}
