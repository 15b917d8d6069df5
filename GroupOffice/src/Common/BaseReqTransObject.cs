using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Web.Script.Serialization;

namespace GroupOffice.Common
{
    /// <summary>
    /// Base of the request objects given to ServerData: sent as a query string (name=value&amp;..., a list as one pair per item) when IsQueryString,
    /// else as a JSON body. Values go as the caller set them (callers encode what needs encoding).
    /// </summary>
    public class BaseReqTransObject
    {
        [ScriptIgnore]
        public bool IsQueryString { get; set; } = true;

        public string ToRequestData()
        {
            if (!IsQueryString)
            {
                return new JavaScriptSerializer().Serialize(this);
            }

            List<string> pairs = new List<string>();
            foreach (PropertyInfo info in GetType().GetProperties())
            {
                if (info.Name.Equals("IsQueryString") || info.GetIndexParameters().Length > 0)
                    continue;
                object value = info.GetValue(this, null);
                if (value is IEnumerable && !(value is string))
                {
                    foreach (object item in (IEnumerable)value)
                        pairs.Add(info.Name + "=" + item);
                }
                else if (value != null)
                    pairs.Add(info.Name + "=" + value);
            }
            return string.Join("&", pairs);
        }
    }
}
