/*
 * Operation request under prefix "qmrecord" that carries a collection of class record definitions,
 * empty at start, and expects a StartRecordingResponse, which also accepts a plain "Started"
 * reply.
 */
using Newtonsoft.Json;
using Dalrilor.Automation.Recorder;
using System.Collections.ObjectModel;

namespace Dalrilor.Automation.Calabash
{
    internal class StartRecordingRequest : FranklyOperationRequest
    {
        public StartRecordingRequest()
        {
            this.UrlPrefix = "qmrecord";
            this.ResponseType = typeof(StartRecordingResponse);
            this.RecordDefinition = new Collection<ClassRecordDefinition> { };
        }

        [JsonProperty("RecordDefinition")]
        public Collection<ClassRecordDefinition> RecordDefinition { get; set; }
    }
}
