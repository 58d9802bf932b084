/*
 * Checks how SpyController builds its command list: the embedded commands when no user file
 * exists, user commands merged over them by id, and the embedded commands kept when the user file
 * cannot be parsed. Each test works in a fresh temporary directory from NewDirectory, so no test
 * sees another's files. The last test builds the controller from ConfigSettings and expects an
 * ArgumentException when the settings name no CommandTemplatesPath.
 */
using System;
using System.IO;
using System.Linq;
using Dalrilor.WebDriver.Controllers;
using Xunit;

namespace Dalrilor.WebDriver.Tests.Controllers
{
    public class SpyControllerTests
    {
        /// <summary>
        /// Each call makes a directory named by a new GUID under the system temp path, so the
        /// folder starts empty; nothing here deletes it afterwards.
        /// </summary>
        private static string NewDirectory()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void WithoutAUserFileTheEmbeddedCommandsAreReturned()
        {
            // The path points into an empty directory, so commands.json does not exist and only
            // the embedded commands can appear.
            SpyController controller = new SpyController(Path.Combine(NewDirectory(), "commands.json"));

            var commands = controller.GetCommands();

            // Sorting the ids ordinally makes the check independent of the controller's order and
            // of culture; by character code "findElementById" comes before "screenshot".
            Assert.Equal(new[] { "click", "findElementById", "screenshot", "sendKeys", "source" }, commands.Select(c => c.Id).OrderBy(i => i, StringComparer.Ordinal));
            Assert.All(commands, c => Assert.Contains(c.Templates, t => t.Language == "csharp" && t.Expression.Length > 0));
            // Order matters in this check: sendKeys must list its id parameter before text.
            Assert.Equal(new[] { "id", "text" }, commands.Single(c => c.Id == "sendKeys").Parameters.Select(p => p.Id));
        }

        [Fact]
        public void AUserCommandReplacesTheEmbeddedOneOfTheSameIdAndANewIdIsAdded()
        {
            string path = Path.Combine(NewDirectory(), "commands.json");
            // The file holds two commands: "click", which shares its id with an embedded command,
            // and "back", which matches none.
            File.WriteAllText(path, @"[
  { ""id"": ""click"", ""displayName"": ""Tap"", ""label"": ""Tap"", ""templates"": [ { ""language"": ""python"", ""expression"": [ ""driver.find_element(By.ID, '{id}').click()"" ] } ] },
  { ""id"": ""back"", ""displayName"": ""Back"", ""label"": ""Back"" }
]");
            SpyController controller = new SpyController(path);

            var commands = controller.GetCommands();

            // Five embedded commands plus the new "back" make six; the user "click" replaces the
            // embedded one instead of adding a seventh.
            Assert.Equal(6, commands.Length);
            // The user "click" has only a python template, so Single succeeding shows the embedded
            // csharp template was replaced, not merged.
            Assert.Equal("python", commands.Single(c => c.Id == "click").Templates.Single().Language);
            Assert.Contains(commands, c => c.Id == "back");
        }

        [Fact]
        public void AnUnreadableUserFileLeavesTheEmbeddedCommands()
        {
            string path = Path.Combine(NewDirectory(), "commands.json");
            File.WriteAllText(path, "not json");

            // The embedded "click" keeps its display name "Click element", where the user file in
            // the previous test would have given "Tap".
            Assert.Equal("Click element", new SpyController(path).GetCommands().Single(c => c.Id == "click").DisplayName);
        }

        [Fact]
        public void SettingsWithoutACommandTemplatesPathAreRejected()
        {
            string dir = NewDirectory();
            string file = Path.Combine(dir, "appsettings.json");
            // Backslashes in the temp path are doubled so the path survives as a JSON string; the
            // file names LocalAppData but no CommandTemplatesPath.
            File.WriteAllText(file, @"{ ""LocalAppData"": """ + dir.Replace("\\", "\\\\") + @""" }");

            Assert.Throws<ArgumentException>(() => new SpyController(new ConfigSettings(file)));
        }
    }
}
