/*
 * Sends a requested orientation under prefix "orientation" and overrides ToJson to write the enum
 * value through StringEnumConverter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.IO;

namespace Dalrilor.Automation.Calabash
{
    internal class SetOrientationRequest : FranklyRequest
    {
        public SetOrientationRequest()
        {
            this.UrlPrefix = "orientation";
        }

        public FranklyDetailedOrientation Orientation { get; set; }

        public override string ToJson()
        {
            StringEnumConverter converter = new StringEnumConverter();

            TextWriter textWriter = new System.IO.StringWriter();
            JsonWriter jsonWriter = new JsonTextWriter(textWriter);

            var serializer = JsonSerializer.Create();
            converter.WriteJson(jsonWriter, this.Orientation, serializer);

            // The converter writes a quoted JSON string, so removing every double quote leaves
            // only the bare enum name as the body.
            return textWriter.ToString().Replace("\"", string.Empty);
        }
    }
}
