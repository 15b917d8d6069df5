/*
 * Builds a log line from the object's default ToString followed by each public property as
 * Name=value, read through reflection. Example: one property Id of 3 gives "TypeName [Id=3, ]".
 */
using System;
using System.Linq;
using System.Text;

namespace GroupOffice.Common
{
    public class BaseEntity
    {
        public String ToLogString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(" [");
            foreach(System.Reflection.PropertyInfo pi in this.GetType().GetProperties())
            {
                sb.Append(pi.Name).Append("=").Append(pi.GetValue(this, null)).Append(",");
            }
            sb.Append(" ]");

            return base.ToString() + sb.ToString();
        }

    }
}
