namespace Dalrilor.Common.FFmpeg
{
    using System.Collections.Generic;
    using global::FFmpeg.AutoGen;

    /// <summary>
    /// Reads FFmpeg dictionaries (e.g. stream metadata) into managed dictionaries.
    /// </summary>
    public static class AVDictionaryHelpers
    {
        /// <summary>
        /// Copies all entries of a native dictionary.
        /// </summary>
        /// <param name="dictionary">The native dictionary.</param>
        /// <returns>The entries, by key.</returns>
        public static unsafe IReadOnlyDictionary<string, string> ToReadOnlyDictionary(AVDictionary* dictionary)
        {
            var result = new Dictionary<string, string>();
            AVDictionaryEntry* entry = null;

            while ((entry = ffmpeg.av_dict_get(dictionary, string.Empty, entry, ffmpeg.AV_DICT_IGNORE_SUFFIX)) != null)
            {
                result[new string((sbyte*)entry->key)] = new string((sbyte*)entry->value);
            }

            return result;
        }
    }
}
