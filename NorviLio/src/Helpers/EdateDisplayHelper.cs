/*
 * Turns a remaining VPN time in seconds into what the UI shows: a unit label, a count in that unit
 * rounded up, and single digits for right-aligned digit slots. CalcDisplayUnit picks the unit, and
 * both the label and the value use it, so they always agree. The value and digit methods return 0
 * for Expired users.
 */
using NorviLio.Enums;
using System;

namespace NorviLio.Helpers
{
    static class EdateDisplayHelper
    {
        public enum DisplayUnit
        {
            Mins,
            Hours,
            Days
        };

        public enum SepUnit
        {
            Ones,
            Ten,
            Handreds,
            Thousands,
            TenThousands,
            HandredThousands
        };

        /// <summary>
        /// 根据vpn剩余秒数 計算显示単位
        /// </summary>
        /// <param name="edate"></param>
        /// <returns></returns>
        private static DisplayUnit CalcDisplayUnit(long edate)
        {
            int expireTime = 5;
            int HoursToSecNum = 60 * 60;
            int dayToSecNum = HoursToSecNum * 24;
            

            if (edate < (HoursToSecNum * expireTime))  // 0~5 hours
            {
                return DisplayUnit.Mins; 
            }
            else if (edate < (dayToSecNum * expireTime)) // 5 hours ~ 5 days
            {
                return DisplayUnit.Hours; 
            }
            else // 5 days++
            {
                return DisplayUnit.Days; 
            }
        }


        /// <summary>
        /// 根据vpn剩余秒数 計算成可显示的単位
        /// </summary>
        public static string CalcEdataDisplayUnit(long edate)
        {
            DisplayUnit displayUnit = CalcDisplayUnit(edate);

            switch (displayUnit)
            {
                case DisplayUnit.Mins:
                    return Properties.Resources.KEY_TIME_UNIT_MINUTES;
                case DisplayUnit.Hours:
                    return Properties.Resources.KEY_TIME_UNIT_HOURS;
                default:
                    return Properties.Resources.KEY_TIME_UNIT_DAYS;
            }
        }

        /// <summary>
        /// 根据vpn剩余秒数 計算成可显示的値
        /// </summary>
        /// <param name="edate"></param>
        /// <returns></returns>
        public static long CalcEdataDisplayValue(long edate, UserLevelType level)
        {
            
            if (level == UserLevelType.Expired)
            {
                return 0;
            }

            DisplayUnit displayUnit = CalcDisplayUnit(edate);
            long result = 0;
            switch (displayUnit)
            {
                case DisplayUnit.Mins:
                    result = edate / 60;
                    //优化逻辑
                    if (edate % 60 != 0) { result++; }
                    break;
                case DisplayUnit.Hours:
                    result = edate / 60 / 60;
                    //优化逻辑
                    if (edate % 3600 != 0) { result++; }
                    break;
                default:
                    result = edate / 60 / 60 / 24;
                    //优化逻辑
                    if (edate % 86400 != 0) { result++; }
                    break;
            }

            return result;
        }

        /// <summary>
        /// 为可显示的数据格式，右对齐， 根据所需位置反推该位的值
        /// </summary>
        /// <param name="sepUnit">该位</param>
        /// <param name="edate">vpn剩余秒数</param>
        /// <param name="level">用户类型</param>
        /// <returns></returns>
        public static long CalcSepDisplayValue(SepUnit sepUnit, long edate, UserLevelType level)
        {
            if (level == UserLevelType.Expired)
            {
                return 0;
            }

            // Reverses the decimal text so index 0 is the ones digit, then pads with '0' up to 6
            // characters. For example, 123 becomes "321000", so Thousands gives 0. Digits beyond
            // the sixth are never read. A negative remainder shows as zero.
            char[] chars = Math.Max(0, edate).ToString().ToCharArray();
            Array.Reverse(chars);
            String temp = new string(chars);
            for (int i = temp.Length; i < 6; i++)
            {
                temp = temp + "0";
            }
            chars = temp.ToCharArray();


            if (sepUnit == SepUnit.Ones)
            {
                return long.Parse(chars[0].ToString());
            }
            else if (sepUnit == SepUnit.Ten)
            {
                return long.Parse(chars[1].ToString());
            }
            else if (sepUnit == SepUnit.Handreds)
            {
                return long.Parse(chars[2].ToString());
            }
            else if (sepUnit == SepUnit.Thousands)
            {
                return long.Parse(chars[3].ToString());
            }
            else if (sepUnit == SepUnit.TenThousands)
            {
                return long.Parse(chars[4].ToString());
            }
            else if (sepUnit == SepUnit.HandredThousands)
            {
                return long.Parse(chars[5].ToString());
            }

            // Reached only by a SepUnit value cast from outside the declared members.
            return 0;
        }
    }
}
