/*
 * Turns a level string into UserLevelType, ignoring case; null, empty or unrecognised text all
 * give Expired.
 */
namespace NorviLio.Enums
{
    /// <summary>
    /// 用户装备类型工厂
    /// </summary>
    public static class UserLevelTypeFactory
    {
        /// <summary>
        /// 从字符串进行创建类型
        /// </summary>
        /// <param name="type">类型</param>
        /// <returns>用户等级类型</returns>
        public static UserLevelType Create(string type)
        {
            if (string.IsNullOrEmpty(type))
            {
                return UserLevelType.Expired;
            }

            switch (type.ToLower())
            {
                case "standard":
                    return UserLevelType.Standard;
                case "platinum":
                    return UserLevelType.Platinum;
                case "expired":
                    return UserLevelType.Expired;
                // Any other text, such as "gold" or "standard " with a trailing space, ends up
                // Expired.
                default:
                    return UserLevelType.Expired;
            }
        }
    }
}
