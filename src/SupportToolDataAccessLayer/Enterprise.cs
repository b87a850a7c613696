/*
 * Passes store-detail requests to a new EnterpriseDataRepository, so each call gets its own
 * connection.
 */
using System.Collections.Generic;
using ModelLayer;

namespace SupportToolDataAccessLayer
{
    public class Enterprise
    {
        public List<EnterpriseModel> GetStoreDetails()
        {
            EnterpriseDataRepository enterprise = new EnterpriseDataRepository();
            return enterprise.GetStoreDetails();
        }

    }
}
