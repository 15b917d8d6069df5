/*
 * Holds shared string constants and an extension that turns an enum value into the text of its
 * Description attribute.
 */
using GroupOffice.Common.Server;
using GroupOffice.Util;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Web.Script.Serialization;

namespace GroupOffice.Define
{
    internal static class DefineString
    {
        public const string DeviceType = "pc";

        /// <summary>
        /// Throws ArgumentException for a non-enum value. Otherwise it returns the Description text
        /// of the matching member, or the value's own ToString name when there is none.
        /// </summary>
        public static string GetDescription<T>(this object enumerationValue)
            where T : struct
        {
            var type = enumerationValue.GetType();
            if (!type.IsEnum)
            {
                throw new System.ArgumentException("EnumerationValue must be of Enum type", "enumerationValue");
            }

            // The lookup uses the ToString name. A combined flags value ("A, B") or an undefined
            // number ("3") matches no member and falls through to the plain name.
            var memberInfo = type.GetMember(enumerationValue.ToString());
            if (memberInfo != null && memberInfo.Length > 0)
            {
                var attrs = memberInfo[0].GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);

                if (attrs != null && attrs.Length > 0)
                {
                    // Only an exact DescriptionAttribute counts here; a subclass returned by
                    // GetCustomAttributes is skipped.
                    var description = attrs.FirstOrDefault(t => t.GetType() == typeof(System.ComponentModel.DescriptionAttribute));
                    if (description != null)
                    {
                        return ((System.ComponentModel.DescriptionAttribute)description).Description;
                    }
                }
            }
            return enumerationValue.ToString();
        }
    }
}
