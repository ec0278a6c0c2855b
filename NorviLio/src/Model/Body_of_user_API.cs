/*
 * Copies a user API body's identifiers and account data into a LetsAccount and returns that same
 * instance, creating a new one when null is passed.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NorviLio.Model
{
    public class Body_of_user_API : Body_of_API_Base
    {

        /// <summary>
        /// 合并数据到 LetsAccount 中
        /// </summary>
        public LetsAccount MergeIntoLetsAccount(LetsAccount letsAccount)
        {
            if (letsAccount == null)
            {
                letsAccount = new LetsAccount();
            }

            // GID and RID are always copied, even when Data is null, so earlier values on the
            // account are overwritten.
            letsAccount.GID = this.GID;
            letsAccount.RID = this.RID;
            // With no Data, the account keeps its previous username, password, level, end date and
            // device list.
            if (this.Data != null)
            {
                letsAccount.Username = this.Data.Username;
                letsAccount.Password = this.Data.Password;
                letsAccount.Level = this.Data.level;
                letsAccount.Edate = this.Data.Edate;
                letsAccount.List = this.Data.Devices;
            }

            return letsAccount;
        }
    }
}
