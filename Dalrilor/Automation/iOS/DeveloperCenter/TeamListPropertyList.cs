/*
 * Parses a team-list property list from a stream, always as read-only, and exposes the teams plus
 * the response metadata. Teams is produced lazily: each enumeration reads the teams array again
 * and wraps every dictionary in a new TeamsPropertyList that shares the list's read-only flag.
 * ThrowOnError turns a non-zero result code into a DeveloperCenterException that carries the
 * result and user strings.
 */
using Claunia.PropertyList;
using Dalrilor.iOS.Apps;
using System;
using System.Collections.Generic;
using System.IO;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    internal class TeamListPropertyList : PropertyList
    {
        public TeamListPropertyList(Stream stream)
            : base(stream, true)
        {
        }

        /// <summary>
        /// Because of yield return, a caller that enumerates twice, such as Count followed by
        /// Single, builds the wrappers twice.
        /// </summary>
        public IEnumerable<TeamsPropertyList> Teams
        {
            get
            {
                IEnumerable<NSDictionary> teams = GetDictArray("teams");

                foreach (NSDictionary dict in teams)
                {
                    yield return new TeamsPropertyList(dict, ReadOnly);
                }
            }
        }

        public DateTime CreationTimestamp
        {
            get 
            {
                // Parsed with DateTime.Parse under the current culture, so a string it cannot read
                // throws a FormatException.
                return DateTime.Parse(GetString("creationTimestamp"));
            }
        }

        public long ResultCode
        {
            get
            {
                // Read as a 16-bit value and widened to long.
                return GetInt16("resultCode");
            }
        }

        public string ResultString
        {
            get
            {
                return GetString("resultString");
            }
        }

        public string UserString
        {
            get
            {
                return GetString("userString");
            }
        }

        public string UserLocale
        {
            get
            {
                return GetString("userLocale");
            }
        }

        public string ProtocolVersion
        {
            get
            {
                return GetString("protocolVersion");
            }
        }

        public Uri RequestUrl
        {
            get
            {
                // Must be an absolute URI, because the single-argument Uri constructor rejects
                // relative text.
                return new Uri(GetString("requestUrl"));
            }
        }

        public Guid ResponseId
        {
            get
            {
                return new Guid(GetString("responseId"));
            }
        }

        /// <summary>
        /// Throws a <see cref="DeveloperCenterException"/> if the property list indicates
        /// an error occurred.
        /// </summary>
        public void ThrowOnError()
        {
            if (ResultCode != 0)
            {
                throw new DeveloperCenterException(UserString)
                {
                    ResultCode = (int)ResultCode,
                    ResultString = ResultString,
                    UserString = UserString
                };
            }
        }
    }
}
