/*
 * Base class for JSON transfer objects carrying a code, name and message. It adds a
 * reflection-based ToString for logging and two DeserializeJson overloads that share one parse
 * path. Both overloads reject empty text, try DataContractJsonSerializer first, and fall back to
 * JavaScriptSerializer only when that throws SerializationException. Every failure reaches the
 * caller as a GOException with GOExCode.ERR_C_JSONPARSER and Resources.MSG_ERR_JSONPARSER, after
 * the outer catch has logged it.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Web.Script.Serialization;
using GroupOffice.Util;
using GroupOffice.Properties;

namespace GroupOffice.Common
{
    [Serializable]
    [DataContract]
    public class BaseTransObject
    {
        /// <summary>
        /// DataContractJsonSerializer reads only members marked DataMember, while the
        /// JavaScriptSerializer fallback matches public properties by name.
        /// </summary>
        [DataMember]
        public String code { get; set; }
        [DataMember]
        public String name { get; set; }
        [DataMember]
        public String message { get; set; }

        public override String ToString()
        {
            StringBuilder transObjectInfo = new StringBuilder();
            transObjectInfo.Append(" {");
            // GetType returns the runtime type, so properties declared by subclasses, such as a
            // data member, are listed along with code, name and message. A null value appends
            // nothing, giving for example "name=,", and every pair ends with a comma.
            PropertyInfo[] infos = GetType().GetProperties();
            foreach (PropertyInfo pInfo in infos)
            {
                transObjectInfo.Append(pInfo.Name).Append("=").Append(pInfo.GetValue(this, null)).Append(",");
            }
            transObjectInfo.Append(" }");

            // base.ToString is object's default here, the full type name, so the result reads like
            // "Namespace.Type {code=0,name=,message=ok, }".
            return base.ToString() + transObjectInfo.ToString();
        }

        public static T DeserializeJson<T>(Stream stream)
        {
            try
            {
                StreamReader sr = new StreamReader(stream);
                // The whole stream is read into one string so the same text can be given to both
                // serializers; an empty stream gives "" and is rejected below.
                string content = sr.ReadToEnd();
                if (content == null || content.Equals(""))
                {
                    Logger.writeError("DeserializeJson Text Null Exception ");
                    // This GOException, and every one thrown below, is caught by the outer catch,
                    // logged again and wrapped in one more GOException, so callers find the first
                    // one as InnerException.
                    throw new GOException(GOExCode.ERR_C_JSONPARSER, Resources.MSG_ERR_JSONPARSER);
                }

                try
                {
                    MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(content));
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
                    return (T)ser.ReadObject(ms);
                }
                catch (SerializationException)
                {
                    // Only a SerializationException from the data-contract reader leads to the
                    // JavaScriptSerializer attempt; any other error goes to the sibling catch and
                    // is wrapped directly.
                    try
                    {
                        JavaScriptSerializer ser = new JavaScriptSerializer();
                        return ser.Deserialize<T>(content);
                    }
                    catch (Exception jse)
                    {
                        Logger.writeError("DeserializeJson Exception " + jse.Message + " " + content);
                        throw new GOException(GOExCode.ERR_C_JSONPARSER, Resources.MSG_ERR_JSONPARSER, jse);
                    }
                }
                catch (Exception ex)
                {
                    throw new GOException(GOExCode.ERR_C_JSONPARSER, Resources.MSG_ERR_JSONPARSER, ex);
                }
            }
            catch (Exception e)
            {
                Logger.writeError("DeserializeJson Exception " + e.Message);
                throw new GOException(GOExCode.ERR_C_JSONPARSER, Resources.MSG_ERR_JSONPARSER, e);
            }
        }

        /// <summary>
        /// Same steps as the stream overload, starting from text already in hand; a null string is
        /// rejected along with an empty one.
        /// </summary>
        public static T DeserializeJson<T>(string content)
        {
            try
            {
                if (content == null || content.Equals(""))
                {
                    Logger.writeError("DeserializeJson Text Null Exception ");
                    throw new GOException(GOExCode.ERR_C_JSONPARSER, Resources.MSG_ERR_JSONPARSER);
                }

                try
                {
                    MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(content));
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
                    return (T)ser.ReadObject(ms);
                }
                catch (SerializationException)
                {
                    try
                    {
                        JavaScriptSerializer ser = new JavaScriptSerializer();
                        return ser.Deserialize<T>(content);
                    }
                    catch (Exception jse)
                    {
                        Logger.writeError("DeserializeJson Exception ", jse.Message, ", content=", content);
                        throw new GOException(GOExCode.ERR_C_JSONPARSER, Resources.MSG_ERR_JSONPARSER, jse);
                    }
                }
                catch (Exception ex)
                {
                    throw new GOException(GOExCode.ERR_C_JSONPARSER, Resources.MSG_ERR_JSONPARSER, ex);
                }
            }
            catch (Exception e)
            {
                Logger.writeError("DeserializeJson Exception ", e.Message);
                throw new GOException(GOExCode.ERR_C_JSONPARSER, Resources.MSG_ERR_JSONPARSER, e);
            }
        }
    }
}
