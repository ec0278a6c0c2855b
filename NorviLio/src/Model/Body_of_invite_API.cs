/*
 * Reads the invite statistics response: the invitee count, the hours given, a currency, a nullable
 * converted amount, a list of rewards and share text. Each InviteReward turns its Hours, Time and
 * GID into display strings. These are a value with a unit, a title built from a resource template
 * and split around that value, a masked inviter name, and a local date.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Utils;

namespace NorviLio.Model
{
    public class Body_of_invite_API : Body_of_API_Base
    {
        [JsonProperty("invitee_num")]
        public int Invitee_num { get; set; }

        /// <summary>
        /// 免费时长。单位小时
        /// </summary>
        [JsonProperty("given_hours")]
        public int Given_hours { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }

        /// <summary>
        /// Nullable, so a response without convert_amount leaves it null rather than 0.
        /// </summary>
        [JsonProperty("convert_amount")]
        public double? Convert_amount { get; set; }

        [JsonProperty("rewards")]
        public List<InviteReward> Rewards { get; set; }

        [JsonProperty("share_info")]
        public string Share_info { get; set; }
    }

    public class InviteReward
    {
        [JsonProperty("gid")]
        public string GID { get; set; }

        [JsonProperty("time")]
        public long Time { get; set; }

        /// <summary>
        /// Returns the amount, in hours, of time the user is to be given
        /// for having successfully invited a new person.
        /// </summary>
        [JsonProperty("hours")]
        public int Hours { get; set; }

        public string InviteGivenTimeValue
        {
            get
            {
                return Hours.ToDayHourDisplay();
            }
        }

        /// <summary>
        /// Chooses the unit from Hours alone: 23 gives the hours unit and 24 gives the days unit.
        /// The number itself comes from InviteGivenTimeValue.
        /// </summary>
        public string InviteGivenTimeUnit
        {
            get
            {
                if (Hours < 24)
                {
                    return Properties.Resources.KEY_TIME_UNIT_HOURS;
                }
                else
                {
                    return Properties.Resources.KEY_TIME_UNIT_DAYS;
                }
            }
        }

        public string DisplayGivenTime
        {
            get
            {
                // Fills the resource template with the value as {0} and the unit as {1}.
                return string.Format(Properties.Resources.KEY_INVITE_GIVEN_TIME_TITLE, InviteGivenTimeValue, InviteGivenTimeUnit);
            }
        }

        /// <summary>
        /// Returns the template text before its first "{0}". For a template "Got {0} {1}" this is
        /// "Got ". Without a placeholder it returns an empty string.
        /// </summary>
        public string DisplayGivenTimeHeader
        {
            get
            {
                String title = Properties.Resources.KEY_INVITE_GIVEN_TIME_TITLE;
                String replace_part = "{0}";
                int i = title.IndexOf(replace_part);
                if (i >= 0)
                {
                    return title.Substring(0, i);
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Returns the formatted title after the first place where the value string appears. For
        /// "Got 3 days" with value "3" this is " days". If the value text also occurs earlier in
        /// the title, the split happens at that earlier spot.
        /// </summary>
        public string DisplayGivenTimeTail
        {
            get
            {
                String title = DisplayGivenTime;
                String replace_part = InviteGivenTimeValue;
                int i = title.IndexOf(replace_part);
                if (i >= 0)
                {
                    return title.Substring(i + replace_part.Length);
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Replaces the last two characters of GID with "XX": "abc123" becomes "abc1XX" and "ab"
        /// becomes "XX". A GID shorter than two characters shows just "XX", and a null GID throws.
        /// </summary>
        public string DisplayInviteerUser
        {
            get
            {
                string inviteeName = "XX";
                if (GID.Length >= 2)
                {
                    inviteeName = GID.Substring(0, GID.Length - 2) + "XX";
                }

                return string.Format(Properties.Resources.KEY_INVITE_GIVEN_USER_TITLE, inviteeName);
            }
        }

        /// <summary>
        /// Only the date part is shown, taken after the shift to the local zone, so the same Time
        /// can show different days on machines in different zones.
        /// </summary>
        public string DisplayOperationTime
        {
            get
            {

                //以1970年1月1日0时0分0秒为起始，可以加上Time秒来转换
                DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
                //返回当地时间
                DateTime resTime = startTime.AddSeconds(this.Time);
                return string.Format("{0:yyyy-MM-dd}", resTime);
            }
        }
    }
}
