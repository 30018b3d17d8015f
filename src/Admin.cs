/*
 * Answers a GetServices request with a fixed list of names picked by the requested type: an empty
 * or "ServiceTypes" value, "Interfaces" and "Query" each give their own list, and any other value,
 * including "Execute", gives an empty array.
 */
using System.Web;
using System.Web.Services;
using System.Xml.Serialization;

namespace rallemex {
    public class Admin {
        public Admin() {}

        public string[] GetServices(string ServiceType) {
            string[] rtnList = new string[0];
 
            if (ServiceType == "" || ServiceType == "ServiceTypes") {
                rtnList = new string[4] {"ServiceType", "Interfaces", "Query", "Execute"};
            } else if (ServiceType == "Interfaces") {
                rtnList = new string[4] {"Admin", "Send", "Database", "Retrieve"};
            } else if (ServiceType == "Query") {
                rtnList = new string[5] {"GetFacilityById", "GetFacilityByName", 
                                         "GetFacilityByLocalityName", "GetFacilityByStateId",
                                         "GetFacilityByChangeDate"};
            }
            return rtnList;
        }
    }
}
