using System.Collections.Generic;

namespace GroupOffice.Common
{
    class BuildConfigExcutor
    {
        /// <summary>
        /// Gives a company of the session its settings entry (CompanyConfigInfo) when it has none yet, as for a company
        /// without PC messenger access, which gets no revisions.
        /// </summary>
        public static void InitCompanyDefaultConfig(string companyId)
        {
            ApplicationConfigData config = ApplicationConfigData.GetConfig();
            // A company that already has an entry keeps it untouched, so repeated calls add no
            // duplicate.
            if (config.GetCompanyConfig(companyId) != null)
                return;

            List<CompanyConfigInfo> configs = config.GetCompanyConfigs();
            // The new entry carries only CompanyId. Revision numbers, sort flag and department
            // order stay null.
            CompanyConfigInfo info = new CompanyConfigInfo();
            info.CompanyId = companyId;
            configs.Add(info);
            config.SetCompanyConfigs(configs);
        }
    }
}
