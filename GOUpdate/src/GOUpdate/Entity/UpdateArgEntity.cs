/*
 * Holds the update settings parsed from the first command-line argument, which is a single string
 * of five '|'-separated fields read in a fixed order.
 */
using System;

namespace GOUpdate.Entity
{
    class UpdateArgEntity
    {
        public string importance { get; set; }
        public string version { get; set; }
        public string downURL { get; set; }
        public string deviceType { get; set; }
        //Device 타입

        public string serverUrl { get; set; }
        //서버 URL

        public const string IMPORTANT_URGENT = "urgent";
        //중요도 : 긴급


        public static UpdateArgEntity GetArgToUpdateArgEntity(string[] args)
        {
            UpdateArgEntity UpdateArg = new UpdateArgEntity();

            string StrArg = args[0];
            // For "urgent|2.1|a|b|c", the parts map to importance, version, downURL, deviceType
            // and serverUrl in that order. Fewer than five parts, or an empty args array, throws
            // IndexOutOfRangeException. Extra parts are ignored.
            string[] strArr = StrArg.Split('|');

            UpdateArg.importance = strArr[0];

            UpdateArg.version = strArr[1];
            UpdateArg.downURL = strArr[2];
            UpdateArg.deviceType = strArr[3];

            UpdateArg.serverUrl = strArr[4];


            return UpdateArg;
        }
    }
}
