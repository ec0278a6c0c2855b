/*
 * Produces randomized display numbers for a free-trial feature. One result is hours received,
 * scaled by a random 30 to 60 minutes per person. The other is a daily receive count that grows
 * with elapsed minutes or with the hour of day. Each call draws from a new Random, and nothing is
 * stored between calls.
 */
using System;
using NorviLio.Interface;

namespace NorviLio.Service
{
    public class FreeTrialService : IFreeTrialService
    {
        // 首次touch
        public int GetInitialReceiveHours(int receivePeopleCount)
        {
            int initialMins = new Random().Next(30, 61);
            // Example: 10 people at 45 minutes gives 450/60 = 7.5, which rounds away from zero to
            // 8.
            int initialHours = (int)Math.Round((double)(receivePeopleCount * initialMins) / 60, MidpointRounding.AwayFromZero);
            return initialHours;
        }

        public int GetAccumulativeReceiveHours(int incrementPeopleCount, int cacheHours)
        {
            int initialMins = new Random().Next(30, 61);
            int cacheMins = cacheHours * 60;
            int accumulativeMins = incrementPeopleCount * initialMins;
            // Example: cacheHours 3, 2 new people, 40 minutes gives (180 + 80)/60 = 4.33, which
            // returns 4.
            return (int)Math.Round((double)(cacheMins + accumulativeMins) / 60, MidpointRounding.AwayFromZero);
        }

        // 第二天首次touch
        public int GetTodayReceiveCount(DateTime cacheDateTime, DateTime dateTimeNow, int cacheReceiveCount)
        {
            // 1.cacheDateTime.Date == dateTimeNow.Date 2.cacheDateTime.Date != dateTimeNow.Date
            if (cacheDateTime.Date == dateTimeNow.Date)
            {
                // 1.cacheDateTime.Date == dateTimeNow.Date：30min内cacheReceiveCount 
                int interval = Convert.ToInt32((dateTimeNow - cacheDateTime).TotalMinutes);
                // Convert.ToInt32 rounds the span in minutes. A current time earlier than the
                // cached time gives a negative span, which also returns the cached count.
                if (interval < 30)
                    return cacheReceiveCount;

                // 30min后
                int randomNumber = new Random().Next(1, 11);
                // Example: 45 minutes with a random factor of 4 adds 180.
                int accumulative = interval * randomNumber;
                return cacheReceiveCount + accumulative;
            }
            else
            {
                // 2.cacheDateTime.Date != dateTimeNow.Date：按小时增长
                int hour = dateTimeNow.Hour + 1;
                int randomNumber = new Random().Next(1000, 2001);
                // Example: any time in the 09 hour gives hour 10, so the result falls between
                // 10000 and 20000.
                return hour * randomNumber;
            }
        }

        public void UpdateTodayReceiveCount()
        {
        }
    }
}
