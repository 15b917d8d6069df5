/*
 * Date and time helpers for chat and notice screens. Inputs are local time strings in the fixed
 * form yyyy-MM-ddTHH:mm:ss, the form GetCreateTime produces. Each converter parses one and formats
 * a single view: a date line, a clock time, a notice date marked today or yesterday, a compact
 * date key, or a relative time. Parse failures give "" or false, except in GetSocialTime, which
 * lets the exception through; idle time comes from the Win32 last-input tick.
 */
using System;
using System.Runtime.InteropServices;

namespace GroupOffice.Util
{
    /// <summary>
    /// Layout passed to GetLastInputInfo: cbSize must hold the structure's size before the call,
    /// and dwTime receives the tick count of the last input.
    /// </summary>
    struct LASTINPUTINFO
    {
        public uint cbSize;
        public uint dwTime;
    } 

    class TimeUtil
    {
        [DllImport("User32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);
        
        //날짜만 비교
        public static bool CompareDay(string date1, string date2)
        {
            try
            {
                // Exact format with a null provider, meaning the current culture; any mismatch or
                // null input throws and the catch returns false.
                DateTime dt1 = DateTime.ParseExact(date1, "yyyy-MM-ddTHH:mm:ss", null);
                DateTime dt2 = DateTime.ParseExact(date2, "yyyy-MM-ddTHH:mm:ss", null);

                //년
                if (dt1.Year == dt2.Year) 
                {
                    // Only the calendar day counts: 2013-11-18T00:00:00 and 2013-11-18T23:59:59
                    // compare true.
                    if (dt1.Month == dt2.Month)
                    {
                        if (dt1.Day == dt2.Day)
                        {
                            return true;
                        }
                    }                
                }
                return false;
            }
            catch
            {
                return false;
            }
        }


        public static string ConvertChatTimeLine(string date)
        {
            try
            {
                //2013-11-18T15:31:47
                DateTime dt = DateTime.ParseExact(date, "yyyy-MM-ddTHH:mm:ss", null);
                // Gives "2013.11.18", with month and day padded to two digits.
                return dt.Year + "." + dt.Month.ToString("D2") + "." + dt.Day.ToString("D2");
            }
            catch
            {
                return "";
            }            
        }

        public static string ConvertChatTime(string date)
        {
            try
            {
                //2013-11-18T15:31:47
                DateTime dt = DateTime.ParseExact(date, "yyyy-MM-ddTHH:mm:ss", null);
                // Gives "15:31" in 24-hour form.
                return dt.Hour.ToString("D2") +  ":" + dt.Minute.ToString("D2");
            }
            catch
            {
                return "";
            }
        }

        public static string ConvertNoticeTimeLine(string date)
        {
            try
            {
                //2013-11-18T15:31:47
                DateTime dt = DateTime.ParseExact(date, "yyyy-MM-ddTHH:mm:ss", null);
                DateTime now = DateTime.Now;
                string str = dt.ToString("yyyy-MM-dd(ddd)");
                // Counts calendar days, not 24-hour spans, so a notice from 23:59 yesterday read
                // at 00:01 counts as 1. Day 0 is marked "today" and day 1 "yesterday" in Korean;
                // the weekday in parentheses comes from the current culture.
                int dayDiff = (now.Date - dt.Date).Days;
                if (dayDiff == 0)
                {
                    str = "오늘 " + str;
                }
                if (dayDiff == 1)
                {
                    str = "어제 " + str;
                }
                
                return str;
            }
            catch
            {
                return "";
            }
        }

        public static string GetDateFromNoticeTime(string date)
        {
            try
            {
                //2013-11-18T15:31:47
                DateTime dt = DateTime.ParseExact(date, "yyyy-MM-ddTHH:mm:ss", null);
                // int plus string concatenates: 2013-11-18 gives "20131118".
                return dt.Year + dt.Month.ToString("D2") + dt.Day.ToString("D2");
            }
            catch
            {
                return "";
            }
        }
        
        public static string GetUnixtimeMilisenconds()
        {
            // Milliseconds since the Unix epoch, from UTC now, truncated to a whole number.
            TimeSpan t = (DateTime.UtcNow - new DateTime(1970, 1, 1));
            return ((long)t.TotalMilliseconds).ToString();
        }

        public static string GetCreateTime()
        {
            // The same format the parsers here expect, so its output can be passed straight back
            // in.
            return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
        }

        public static string GetDayOfWeekString(DayOfWeek dow)
        {
            if (dow == DayOfWeek.Monday) return "월";
            if (dow == DayOfWeek.Tuesday) return "화";
            if (dow == DayOfWeek.Wednesday) return "수";
            if (dow == DayOfWeek.Thursday) return "목";
            if (dow == DayOfWeek.Friday) return "금";
            if (dow == DayOfWeek.Saturday) return "토";
            return "일";
        }

        //타임라인에 표시하는 기준 : 
        //연도가 다르면 연-월-일(요일) 시:분
        //12시간 이상 지났으면 월-일 시:분
        //그 외에는 'n시간 전', 'n분 전', '방금전'
        public static string GetSocialTime(string target)
        {
            return GetSocialTime(target, DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"));
        }

        public static string GetSocialTime(string target, string now)
        {
            //2013-11-18T15:31:47
            DateTime dtTarget = DateTime.ParseExact(target, "yyyy-MM-ddTHH:mm:ss", null);
            // Neither parse is guarded, so a target or now outside the format throws
            // FormatException to the caller.
            DateTime dtNow = DateTime.ParseExact(now, "yyyy-MM-ddTHH:mm:ss", null);

            string ret = "";
            TimeSpan diff = dtNow - dtTarget;
            // diff.Hours and diff.Minutes are components, not totals. Example: target
            // 2013-11-18T15:31:47 with now 18:00:00 differs by 2:28:13, giving "2시간 전"; with now
            // 2013-11-19T04:00:00 it is 12:28:13, giving "11-18 15:31". A target later than now
            // makes every component zero or negative and falls through to "방금전".
            if (dtTarget.Year != dtNow.Year)
            {
                ret = dtTarget.ToString("yyyy-MM-dd(ddd) HH:mm");
            }
            else if (diff.Days > 0 || diff.Hours >= 12)
            {
                ret = dtTarget.ToString("MM-dd HH:mm");
            }
            else if (diff.Hours >= 2)
            {
                ret = diff.Hours + "시간 전";
            }
            else if (diff.Hours >= 1)
            {
                ret = diff.Hours + "시간 전";
            }
            else if (diff.Minutes >= 2)
            {
                ret = diff.Minutes + "분 전";
            }
            else if (diff.Minutes >= 1)
            {
                ret = diff.Minutes + "분 전";
            }
            else 
            {
                ret = "방금전";                
            }
            return ret;
        }

        public static uint GetIdleTime()
        {
            LASTINPUTINFO plii = new LASTINPUTINFO();
            // cbSize is set from the marshalled size before the call, as the API requires.
            plii.cbSize = (uint)Marshal.SizeOf(plii); GetLastInputInfo(ref plii);
            // Both values are milliseconds since system start, so the difference is the idle time
            // in milliseconds; unsigned subtraction keeps it right when the 32-bit tick count
            // wraps between the two readings.
            return ((uint)System.Environment.TickCount - plii.dwTime) ; 
        }
    }
}
