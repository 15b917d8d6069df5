/*
 * Parses timestamps in two fixed formats and turns them into chat, profile, notice and alim talk
 * display strings, relative "ago" text, Unix milliseconds and a Win32 idle time. Every formatter
 * goes through parserDateTime, which picks the format by input length and shifts offset timestamps
 * into local time. Most formatters log a parse failure and return an empty string. CompareDay
 * returns false instead, while parserDateTime and isTodayCalendar let the exception reach the
 * caller.
 */
using GroupOffice.Properties;
using System;
using System.Runtime.InteropServices;

namespace GroupOffice.Util
{
    class TimeUtil
    {
        #region --[static field]--
        /// <summary>
        /// A formatted value is longer than this pattern: fff gives three digits and zzz an offset
        /// like +09:00, so 29 characters against the pattern's 26.
        /// </summary>
        private static readonly string SERVER_COMMON_TIME_FORMAT = "yyyy-MM-ddTHH:mm:ss.fffzzz";
        /// <summary>
        /// Every field is fixed width, so a formatted value has the pattern's own 19 characters.
        /// </summary>
        private static readonly string CLIENT_TIME_FORMAT = "yyyy-MM-ddTHH:mm:ss";
        #endregion

        #region --[Native]--
        [DllImport("User32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);
        #endregion

        #region --[String to DateTime]--
        public static DateTime parserDateTime(string datetime)
        {
            DateTime dateTime = new DateTime();

            // A length of exactly 19 selects the offset-free client format. Anything else,
            // including an empty string, goes to the server format and throws FormatException if
            // it does not match.
            if (datetime.Length == CLIENT_TIME_FORMAT.Length)
            {
                // There is no offset in the text, so the parsed value is taken as local clock time
                // unchanged.
                dateTime = DateTime.ParseExact(datetime, CLIENT_TIME_FORMAT, null);
            }
            else
            {
                dateTime = DateTime.ParseExact(datetime, SERVER_COMMON_TIME_FORMAT, null);
                // Expresses the parsed instant in the machine's zone, so callers read local clock
                // fields.
                dateTime = TimeZoneInfo.ConvertTime(dateTime, TimeZoneInfo.Local);
            }

            return dateTime;
        }
        #endregion

        #region --[비교 Method]--
        public static bool CompareDay(string date1, string date2)
        {
            try
            {
                // An empty date1 short-circuits to false. An empty or malformed date2 throws
                // inside the try and also ends in false after logging.
                if (date1.Equals(""))
                {
                    return false;
                }

                DateTime dt1 = parserDateTime(date1);
                DateTime dt2 = parserDateTime(date2);

                if (dt1.Year == dt2.Year && dt1.Month == dt2.Month && dt1.Day == dt2.Day)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.writeError("TimeUtil/CompareDay Exception " + e.Message + " ,date1=" + date1 + ", date2=" + date2);
            }

            return false;
        }
        #endregion

        #region --[변환 Method]--
        // 채팅 창에서, 날짜 구분 라인 표시용
        public static string ConvertChatTimeLine(string date)
        {
            string result;

            try
            {
                DateTime dt = parserDateTime(date);
                // The year is not padded; month 3 and day 9 give the tail .03.09.
                result = dt.Year + "." + dt.Month.ToString("D2") + "." + dt.Day.ToString("D2");
            }
            catch (Exception e)
            {
                Logger.writeError("TimeUtil/ConvertChatTimeLine Exception " + e.Message + " ,date=" + date);
                result = "";
            }


            return result;
        }

        // 채팅 창에서, 현재 시간에 대해서 시간표시
        public static string ConvertChatTime(string date)
        {
            string result;

            try
            {
                DateTime dt = parserDateTime(date);
                result = dt.Hour.ToString("D2") + ":" + dt.Minute.ToString("D2");
            }
            catch (Exception e)
            {
                Logger.writeError("TimeUtil/ConvertChatTime Exception " + e.Message + " ,date=" + date);
                result = "";
            }


            return result;
        }

        // 프로필에 표시할, 시간 형식
        public static string ConvertProfileTime(string date)
        {
            string result;

            try
            {
                DateTime dt = parserDateTime(date);
                result = dt.Year.ToString("D4") + "." + dt.Month.ToString("D2") + "." + dt.Day.ToString("D2");
            }
            catch (Exception e)
            {
                Logger.writeError("TimeUtil/ConvertProfileTime Exception " + e.Message + " ,date=" + date);
                result = "";
            }


            return result;
        }

        // 공지사항에서, 시간 라인 표시용
        public static string ConvertNoticeTimeLine(string date)
        {
            try
            {
                DateTime dt = parserDateTime(date);
                DateTime now = DateTime.Now;
                string result = dt.ToString("yyyy-MM-dd(ddd)");
                // Subtracting dates rather than instants counts calendar days, so a value from
                // 23:59 yesterday gives 1 at 00:01 today. A future date gives a negative count and
                // gets no prefix, as does a gap of two or more days.
                int dayDiff = (now.Date - dt.Date).Days;

                if (dayDiff == 0)
                {
                    result = Resources.LAB_TODAY + " " + result;
                }
                if (dayDiff == 1)
                {
                    result = Resources.LAB_YESTERDAY + " " + result;
                }

                return result;
            }
            catch (Exception e)
            {
                Logger.writeError("TimeUtil/ConvertNoticeTimeLine Exception " + e.Message + " ,date=" + date);
                return "";
            }
        }

        // 보내온 시간으로, Date구하기
        public static string GetDateFromNoticeTime(string date)
        {
            string result;

            try
            {
                DateTime dt = parserDateTime(date);
                // An int plus a string concatenates, giving eight digits with no separators; month
                // 3 and day 9 end in 0309.
                result = dt.Year + dt.Month.ToString("D2") + dt.Day.ToString("D2");
            }
            catch (Exception e)
            {
                Logger.writeError("TimeUtil/GetDateFromNoticeTime Exception " + e.Message + " ,date=" + date);
                result = "";
            }

            return result;
        }
        #endregion

        // 밀리센컨즈 시간 가져오기
        public static string GetUnixtimeMilisenconds()
        {
            // Subtracts the Unix epoch from DateTime.UtcNow, truncates to whole milliseconds and
            // returns the result as decimal text.
            return ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds).ToString();
        }

        // 생성일 가져오기 - DB스키마, UTC설정안됨
        public static string GetCreateTime()
        {
            return DateTime.Now.ToString(SERVER_COMMON_TIME_FORMAT, System.Threading.Thread.CurrentThread.CurrentCulture);
        }

        static public string GetDayOfWeekString(DayOfWeek dow)
        {
            if (dow == DayOfWeek.Monday)
            {
                return Resources.LAB_MON;
            }
            else if (dow == DayOfWeek.Tuesday)
            {
                return Resources.LAB_TUES;
            }
            else if (dow == DayOfWeek.Wednesday)
            {
                return Resources.LAB_WED;
            }
            else if (dow == DayOfWeek.Thursday)
            {
                return Resources.LAB_THUR;
            }
            else if (dow == DayOfWeek.Friday)
            {
                return Resources.LAB_FRI;
            }
            else if (dow == DayOfWeek.Saturday)
            {
                return Resources.LAB_SAT;
            }
            else
            {
                return Resources.LAB_SUN;
            }
        }

        static public string GetSocialTime(string target)
        {
            // Writes now in the server format, so both sides of the comparison parse through the
            // same branch.
            return GetSocialTime(target, DateTime.Now.ToString(SERVER_COMMON_TIME_FORMAT));
        }

        static public string ConvertAlimTalkDetailTime(string date)
        {
            string result;

            try
            {
                DateTime dt = parserDateTime(date);
                result = dt.Year.ToString("D4") + "-" + dt.Month.ToString("D2") + "-" + dt.Day.ToString("D2") + " (" + GetDayOfWeekString(dt.DayOfWeek) + ") " + dt.Hour.ToString("D2") + ":" + dt.Minute.ToString("D2");
            }
            catch (Exception e)
            {
                Logger.writeError("TimeUtil/ConvertProfileTime Exception " + e.Message + " ,date=" + date);
                result = "";
            }

            return result;
        }

        /// <summary>
        /// Describes now minus target as short text, with checks in this order. A different
        /// calendar year gives the full date and time; a span of at least a day or 12 hours gives
        /// MM-dd HH:mm. One to 11 hours gives the hour count plus its label, 1 to 59 minutes the
        /// minute count plus its label, and anything shorter the just-now label. For example, a
        /// span of 3 hours 20 minutes yields "3" plus LAB_HOUR_BEFORE. On a parse failure it logs
        /// and returns an empty string.
        /// </summary>
        static public string GetSocialTime(string target, string now)
        {
            string tr = "";

            try
            {
                DateTime thistime = parserDateTime(target);
                DateTime nowtime = parserDateTime(now);

                TimeSpan ts = nowtime - thistime;

                // Year is compared before the span, so a value from one minute before New Year
                // still shows the full date.
                if (thistime.Year != nowtime.Year)
                {
                    tr = thistime.ToString("yyyy-MM-dd(ddd) HH:mm");
                }
                else if (ts.Days > 0 || ts.Hours >= 12)
                {
                    tr = thistime.ToString("MM-dd HH:mm");
                }
                else if (ts.Hours >= 2)
                {
                    tr = ts.Hours + Resources.LAB_HOUR_BEFORE;
                }
                else if (ts.Hours >= 1)
                {
                    tr = ts.Hours + Resources.LAB_HOUR_BEFORE;
                }
                else if (ts.Minutes >= 2)
                {
                    tr = ts.Minutes + Resources.LAB_MIN_BEFORE;
                }
                else if (ts.Minutes >= 1)
                {
                    tr = ts.Minutes + Resources.LAB_MIN_BEFORE;
                }
                else
                {
                    // A target later than now makes every span component negative and lands here.
                    tr = Resources.LAB_JUSTM;
                }
            }
            catch (Exception e)
            {
                Logger.writeError("GetSocialTime/Exception " + e.Message + ", target=" + target + ", now=" + now);
            }

            return tr;
        }

        public static uint GetIdleTime()
        {
            LASTINPUTINFO lastInPut = new LASTINPUTINFO();

            // GetLastInputInfo needs cbSize set to the struct size, which Marshal.SizeOf gives as
            // 8 bytes, before the call.
            lastInPut.cbSize = (uint)Marshal.SizeOf(lastInPut);

            GetLastInputInfo(ref lastInPut);

            // Both values are millisecond tick counts. Unsigned subtraction wraps modulo 2^32, so
            // the idle time stays correct when the counter rolls over between the last input and
            // now.
            return (uint)Environment.TickCount - lastInPut.dwTime;
        }

        public static bool isTodayCalendar(string datetime)
        {
            // This is not wrapped in try/catch, so a malformed value throws to the caller.
            // Comparing yyyy-MM-dd strings matches on the local calendar day.
            DateTime dt = parserDateTime(datetime);
            DateTime now = DateTime.Now;
            string dtStr = dt.ToString("yyyy-MM-dd");
            string nowStr = now.ToString("yyyy-MM-dd");
            if (dtStr.Equals(nowStr))
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Mirrors the Win32 LASTINPUTINFO layout: two 32-bit unsigned fields in this order.
    /// </summary>
    internal struct LASTINPUTINFO
    {
        public uint cbSize;

        public uint dwTime;
    }
}
