using System;

namespace NorviLio.Interface
{
    /// <summary>
    /// The figures the free-membership page shows: how many people took a trial today and the hours
    /// given away.
    /// </summary>
    public interface IFreeTrialService
    {
        int GetInitialReceiveHours(int receivePeopleCount);

        int GetAccumulativeReceiveHours(int incrementPeopleCount, int cacheHours);

        int GetTodayReceiveCount(DateTime cacheDateTime, DateTime dateTimeNow, int cacheReceiveCount);
    }
}
