/*
 * Masks the middle of a string, keeping takeCount characters at each end around replaceString.
 */
namespace NorviLio.Service
{
    public interface IStringService
    {
        string TakeFrontandBackReplaceMid(string input, int takeCount, string replaceString);
    }

    public class StringService : IStringService
    {
        public string TakeFrontandBackReplaceMid(string input, int takeCount, string replaceString)
        {
            // The input must be longer than 2×takeCount characters: "abcdefg" with 3 gives
            // "abc"+replaceString+"efg", while "abcdef" comes back unchanged.
            if (string.IsNullOrEmpty(input) || input.Length - 1 < takeCount * 2)
            {
                return input;
            }

            string front = input.Substring(0, takeCount);
            string back = input.Substring(input.Length - takeCount);

            return front + replaceString + back;
        }
    }
}
