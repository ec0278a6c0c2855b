/*
 * Holds one continent group and its country nodes, with an id derived from the continent type and
 * a header that shows for every group except Auto.
 */
using NorviLio.Enums;
using NorviLio.ViewModel;
using System.Collections.Generic;
using Utils;

namespace NorviLio.Helpers
{
    public class ContinentData
    {
        public ContinentData(ContinentTypes continentType, List<CountryNode> countryDataList)
        {
            ContinentType = continentType;
            // The caller's list is stored by reference, so later changes to it show through
            // CountryDataList.
            CountryDataList = countryDataList;
        }

        public ContinentTypes ContinentType { get; private set; }
        public List<CountryNode> CountryDataList { get; private set; }
        public string ContinentId { get { return ContinentType.ToDescriptionString(); } }
        /// <summary>
        /// The header is hidden only for the Auto group.
        /// </summary>
        public bool HeaderVisible { get { return ContinentType != ContinentTypes.Auto; } }
    }
}
