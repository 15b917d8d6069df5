/*
 * Gives the rest of the program one shared, typed view over application settings held in an
 * ApplicationConfigXml object. GetConfig creates the single instance on first use, and its
 * constructor creates the ApplicationConfigXml that every getter and setter then reads or writes.
 * Many members pass strings straight through. Others convert: booleans become "Y"/"N" (or
 * "OPEN"/"CLOSE", "1"/"0"), the password goes through Crypt, window coordinates and the refresh
 * period are parsed from text, and per-company Today orders are stored as JSON strings.
 * Per-company settings are read, edited where CompanyId matches, then handed back as a whole list,
 * while InitConfig resets a chosen subset of settings through the same public setters.
 */
using GroupOffice.Config.Today;
using GroupOffice.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;

namespace GroupOffice.Common
{
    class ApplicationConfigData
    {
        /// <summary>
        /// Holds every setting this class exposes. No member keeps a value of its own, so each
        /// getter reflects whatever ApplicationConfigXml holds at call time.
        /// </summary>
        private ApplicationConfigXml ConfigXml;

        /// <summary>
        /// Created on the first GetConfig call and kept afterwards, since nothing here sets it back
        /// to null.
        /// </summary>
        private static ApplicationConfigData instance = null;

        /// <summary>
        /// Resets the session, login, notification, path and company-list settings to defaults.
        /// Settings it does not name keep whatever value they already had, such as the XMPP and
        /// SMTP hosts, auto-execute, the Today options, away, lock, hardware acceleration and
        /// first-execute flags. Each call goes through GetConfig, so it also creates the singleton
        /// if needed.
        /// </summary>
        public static void InitConfig()
        {
            GetConfig().SetInitProtocal("");
            GetConfig().SetHost("");
            GetConfig().SetHostContext("");
            GetConfig().SetCompanyId("");
            GetConfig().SetCompanyName("");
            GetConfig().SetCompanyDomain("");
            GetConfig().SetCompanyLoginMode("");
            GetConfig().SetUserID("");
            GetConfig().SetPassword("");
            GetConfig().SetAutoLoginFlag(false);
            GetConfig().SetSavePass(false);
            // Popup and note-mail auto-open default to on, matching their getters, which also
            // treat a missing value as true. The other flags reset here default to off.
            GetConfig().SetAlimPopupFlag(true);
            GetConfig().SetAlimSoundFlag(false);
            GetConfig().SetNoteMailAutoOpenFlag(true);
            GetConfig().SetMobileAlimFlag(false);
            GetConfig().SetMobileAlimIdleMin("5");
            GetConfig().SetDownloadPath("");
            GetConfig().SetXmppPort("5222");
            GetConfig().SetFavoriteRevnum("");
            GetConfig().SetDatabaseVersion("");
            // Stored as the text of -1 via Convert.ToString, so GetMainWindowLeft and
            // GetMainWindowTop read back -1.0 after a reset.
            GetConfig().SetMainWindowLeft(-1);
            GetConfig().SetMainWindowTop(-1);
            // An empty list rather than null, so the per-company setters, which loop without a
            // null check, can run right after a reset.
            GetConfig().SetCompanyConfigs(new List<CompanyConfigInfo>());
        }

        /// <summary>
        /// Private, so GetConfig is the only way to obtain an instance.
        /// </summary>
        private ApplicationConfigData()
        {
            ConfigXml = new ApplicationConfigXml();
        }

        /// <summary>
        /// Returns the one shared instance, building it and its ApplicationConfigXml on the first
        /// call. Later calls return the same object.
        /// </summary>
        public static ApplicationConfigData GetConfig()
        {
            if (instance == null)
            {
                instance = new ApplicationConfigData();
            }

            return instance;
        }

        public String GetInitProtocal()
        {
            return ConfigXml.GetInitProtocal();
        }

        public void SetInitProtocal(String protocal)
        {
            ConfigXml.SetInitProtocal(protocal);
        }

        public String GetHost()
        {
            return ConfigXml.GetHost();
        }

        public void SetHost(String host)
        {
            ConfigXml.SetHost(host);
        }

        public String GetXmppHost()
        {
            return ConfigXml.GetXmppHost();
        }

        public void SetXmppHost(String xmppHost)
        {
            ConfigXml.SetXmppHost(xmppHost);
        }

        public String GetSmtpHost()
        {
            return ConfigXml.GetSmtpHost();
        }

        public void SetSmtpHost(String host)
        {
            ConfigXml.SetSmtpHost(host);
        }

        public String GetSmtpPort()
        {
            return ConfigXml.GetSmtpPort();
        }

        public void SetSmtpPort(String port)
        {
            ConfigXml.SetSmtpPort(port);
        }

        public String GetHostContext()
        {
            return ConfigXml.GetHostContext();
        }

        public void SetHostContext(String context)
        {
            ConfigXml.SetHostContext(context);
        }

        public String GetCompanyId()
        {
            return ConfigXml.GetCompanyID();
        }

        public void SetCompanyId(String companyId)
        {
            ConfigXml.SetCompanyID(companyId);
        }

        public String GetCompanyName()
        {
            return ConfigXml.GetCompanyName();
        }

        public void SetCompanyName(String companyName)
        {
            ConfigXml.SetCompanyName(companyName);
        }

        public String GetCompanyDomain()
        {
            return ConfigXml.GetCompanyDomain();
        }

        public void SetCompanyDomain(String companyDomain)
        {
            ConfigXml.SetCompanyDomain(companyDomain);
        }

        public String GetCompanyLoginMode()
        {
            return ConfigXml.GetCompanyLoginMode();
        }

        public void SetCompanyLoginMode(String loginMode)
        {
            ConfigXml.SetCompanyLoginMode(loginMode);
        }

        public String GetUserID()
        {
            return ConfigXml.GetUserID();
        }

        public void SetUserID(String userid)
        {
            ConfigXml.SetUserID(userid);
        }

        /// <summary>
        /// Returns the decrypted stored password, or "" when nothing is stored. The empty check
        /// comes first, so Crypt.DESDecrypt is only called with a non-null, non-empty value.
        /// </summary>
        public String GetPassword()
        {
            if(ConfigXml.GetPassword() != null && !ConfigXml.GetPassword().Equals(""))
            {
                return Crypt.DESDecrypt(ConfigXml.GetPassword());
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// The password is kept only in its Crypt.DESEncrypt form. Callers pass plain text, and
        /// GetPassword reverses the step.
        /// </summary>
        public void SetPassword(String password)
        {
            ConfigXml.SetPassword(Crypt.DESEncrypt(password));
        }

        /// <summary>
        /// Flags stored as text are read strictly: only an exact, case-sensitive "Y" is true, so
        /// null, "N", "y" or any other text gives false. The other getters that test for "Y" below
        /// follow the same rule.
        /// </summary>
        public bool GetAutoLoginFlag()
        {
            if (ConfigXml.GetAutoLogin() == null || !ConfigXml.GetAutoLogin().Equals("Y"))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public void SetAutoLoginFlag(bool flag)
        {
            ConfigXml.SetAutoLogin(flag ? "Y" : "N");
        }

        public bool GetAutoExecuteFlag()
        {
            if (ConfigXml.GetAutoExecute() == null || !ConfigXml.GetAutoExecute().Equals("Y"))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public void SetAutoExecuteFlag(bool flag)
        {
            ConfigXml.SetAutoExecute(flag ? "Y" : "N");
        }

        /// <summary>
        /// Opposite default from the "Y" checks: only an exact "N" is false, so a missing value or
        /// any other text, for example "n", gives true.
        /// </summary>
        public bool GetNoteMailAutoOpenFlag()
        {
            if (ConfigXml.GetNoteMailAutoOpen() == null || !ConfigXml.GetNoteMailAutoOpen().Equals("N"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public void SetNoteMailAutoOpenFlag(bool flag)
        {
            ConfigXml.SetNoteMailAutoOpen(flag ? "Y" : "N");
        }

        /// <summary>
        /// Same default-true rule as note-mail auto-open: popups stay on unless the stored value is
        /// exactly "N".
        /// </summary>
        public bool GetAlimPopupFlag()
        {
            if (ConfigXml.GetAlimPopup() == null || !ConfigXml.GetAlimPopup().Equals("N"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public void SetAlimPopupFlag(bool flag)
        {
            ConfigXml.SetAlimPopup(flag ? "Y" : "N");
        }

        public bool GetAlimSoundFlag()
        {
            if (ConfigXml.GetAlimSound() == null || !ConfigXml.GetAlimSound().Equals("Y"))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public void SetAlimSoundFlag(bool flag)
        {
            ConfigXml.SetAlimSound(flag ? "Y" : "N");
        }

        /// <summary>
        /// Pairs with SetAlimAutoChatWindowFlag; both use the AlimAutoChatWindow value in
        /// ApplicationConfigXml.
        /// </summary>
        public bool GetAutoChatWindowFlag()
        {
            if (ConfigXml.GetAlimAutoChatWindow() == null || !ConfigXml.GetAlimAutoChatWindow().Equals("Y"))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public void SetAlimAutoChatWindowFlag(bool flag)
        {
            ConfigXml.SetAlimAutoChatWindow(flag ? "Y" : "N");
        }

        /// <summary>
        /// Reads and writes the PcConMobileAlim value; false unless it is exactly "Y".
        /// </summary>
        public bool GetMobileAlimFlag()
        {
            if (ConfigXml.GetPcConMobileAlim() == null || !ConfigXml.GetPcConMobileAlim().Equals("Y"))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public void SetMobileAlimFlag(bool flag)
        {
            ConfigXml.SetPcConMobileAlim(flag ? "Y" : "N");
        }

        /// <summary>
        /// Kept as text, and InitConfig stores "5". No parsing happens here, so callers that need a
        /// number must convert it themselves.
        /// </summary>
        public String GetMobileAlimIdleMin()
        {
            return ConfigXml.GetMobileAlimIdleMin();
        }

        public void SetMobileAlimIdleMin(String min)
        {
            ConfigXml.SetMobileAlimIdleMin(min);
        }

        /// <summary>
        /// When no path is stored, falls back to a folder named by ControlUtil.GetAppTitleString
        /// under the user's Personal (Documents) folder. It creates that folder so callers can
        /// write there at once, and Directory.CreateDirectory does nothing if it already exists.
        /// The fallback is worked out on each call and never stored, so an empty stored path keeps
        /// yielding it.
        /// </summary>
        public String GetDownloadPath()
        {
            if (ConfigXml.GetDownloadPath() == null || ConfigXml.GetDownloadPath().Equals(""))
            {
                string returnValue = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + ControlUtil.GetAppTitleString();
                Directory.CreateDirectory(returnValue);
                return returnValue;
            }
            else
            {
                return ConfigXml.GetDownloadPath();
            }
        }

        public void SetDownloadPath(String path)
        {
            ConfigXml.SetDownloadPath(path);
        }

        public String GetDataBaseVersion()
        {
            return ConfigXml.GetDatabaseVersion();
        }

        public double GetMainWindowLeft()
        {
            return Convert.ToDouble(ConfigXml.GetMainWindowLeft());
        }

        public double GetMainWindowTop()
        {
            return Convert.ToDouble(ConfigXml.GetMainWindowTop());
        }

        public void SetDatabaseVersion(String version)
        {
            ConfigXml.SetDatabaseVersion(version);
        }

        /// <summary>
        /// Convert.ToString uses the current culture, matching the culture the getters use when
        /// they parse the value back.
        /// </summary>
        public void SetMainWindowLeft(double left)
        {
            ConfigXml.SetMainWindowLeft(Convert.ToString(left));
        }

        public void SetMainWindowTop(double top)
        {
            ConfigXml.SetMainWindowTop(Convert.ToString(top));
        }

        /// <summary>
        /// Port kept as text; InitConfig stores "5222".
        /// </summary>
        public String GetXmppPort()
        {
            return ConfigXml.GetXmppPort();
        }

        public void SetXmppPort(String port)
        {
            ConfigXml.SetXmppPort(port);
        }

        public bool GetSavePass()
        {
            if (ConfigXml.GetSavePass() == null || !ConfigXml.GetSavePass().Equals("Y"))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public void SetSavePass(bool flag)
        {
            ConfigXml.SetSavePass(flag ? "Y" : "N");
        }

        public String GetTodayMailBox()
        {
            return ConfigXml.GetTodayMailBox();
        }

        public void SetTodayMailBox(String mailBox)
        {
            ConfigXml.SetTodayMailBox(mailBox);
        }

        public String GetTodayMailTerm()
        {
            return ConfigXml.GetTodayMailTerm();
        }

        public void SetTodayMailTerm(String term)
        {
            ConfigXml.SetTodayMailTerm(term);
        }

        public String GetTodayMailIsRead()
        {
            return ConfigXml.GetTodayMailIsRead();
        }

        public void SetTodayMailIsRead(String isread)
        {
            ConfigXml.SetTodayMailIsRead(isread);
        }

        /// <summary>
        /// True only for an exact "Y", so a missing value means auto-refresh is off.
        /// </summary>
        public bool IsTodayAutoRefresh()
        {
            if (ConfigXml.GetTodayAutoRefresh() == null || !ConfigXml.GetTodayAutoRefresh().Equals("Y"))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public void SetTodayAutoRefresh(bool flag)
        {
            ConfigXml.SetTodayAutoRefresh(flag ? "Y" : "N");
        }

        /// <summary>
        /// int.Parse needs a stored integer. A null value throws ArgumentNullException, and text
        /// such as "" or "ten" throws FormatException. InitConfig does not set this value.
        /// </summary>
        public int GetTodayAutoRefreshPeriod()
        {
            return int.Parse(ConfigXml.GetTodayAutoRefreshPeriod());
        }

        /// <summary>
        /// Takes the minutes as text and stores them unchecked. GetTodayAutoRefreshPeriod is where
        /// a non-numeric value would fail.
        /// </summary>
        public void SetTodayAutoRefreshPeriod(string minutes)
        {
            ConfigXml.SetTodayAutoRefreshPeriod(minutes);
        }

        public String GetFavoriteRevnum()
        {
            return ConfigXml.GetFavoriteRevNum();
        }

        public void SetFavoriteRevnum(String revnum)
        {
            ConfigXml.SetFavoriteRevNum(revnum);
        }

        /// <summary>
        /// Uses "OPEN"/"CLOSE" rather than Y/N. Anything but exactly "OPEN", including null, counts
        /// as closed.
        /// </summary>
        public bool GetLinkMenuOpenState()
        {
            if (ConfigXml.GetLinkMenuOpenState() == null || !ConfigXml.GetLinkMenuOpenState().Equals("OPEN"))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public void SetLinkMenuOpenState(bool isOpen)
        {
            ConfigXml.SetLinkMenuOpenState(isOpen ? "OPEN" : "CLOSE");
        }

        public bool IsFirstExecute()
        {
            if (ConfigXml.GetFirstExecute() == null || !ConfigXml.GetFirstExecute().Equals("Y"))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public void SetFirstExecute(bool flag)
        {
            ConfigXml.SetFirstExecute(flag ? "Y" : "N");
        }

        public bool IsFirstCompanyLevelExecute()
        {
            if (ConfigXml.GetFirstCompanyLevelExecute() == null || !ConfigXml.GetFirstCompanyLevelExecute().Equals("Y"))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public void SetFirstCompanyLevelExecute(bool flag)
        {
            ConfigXml.SetFirstCompanyLevelExecute(flag ? "Y" : "N");
        }

        /// <summary>
        /// Returns the list as ApplicationConfigXml gives it. The per-company methods below loop
        /// over it without a null check, and InitConfig sets an empty list.
        /// </summary>
        public List<CompanyConfigInfo> GetCompanyConfigs()
        {
            return ConfigXml.GetCompanyConfigInfos();
        }

        public void SetCompanyConfigs(List<CompanyConfigInfo> configs)
        {
            ConfigXml.SetCompanyConfigInfos(configs);
        }

        /// <summary>
        /// Blanks the three organisation revision numbers and the sort flag of every company.
        /// ProfileVisibleItems and the dept order settings keep their values, and a null list is
        /// left untouched.
        /// </summary>
        public void ClearCompanyConfigs()
        {
            List<CompanyConfigInfo> list = ConfigXml.GetCompanyConfigInfos();

            if (list != null)
            {
                foreach (CompanyConfigInfo configInfo in list)
                {
                    configInfo.OrgDeptsRevNum = "";
                    configInfo.OrgRelationRevNum = "";
                    configInfo.OrgUsersRevNum = "";
                    configInfo.SortFlag = "";
                }

                // Handing the list back is how the edits reach ApplicationConfigXml. Each
                // per-company setter below uses the same read, edit and write-back sequence.
                ConfigXml.SetCompanyConfigInfos(list);
            }
        }

        /// <summary>
        /// Expects a non-null list and a non-null CompanyId on every entry, since the loop has no
        /// null checks. The match is exact and case-sensitive. Every entry with that id is updated,
        /// and an unknown id changes nothing but still writes the list back.
        /// </summary>
        public void SetCompanyDeptRevision(String companyId, String revnum)
        {
            List<CompanyConfigInfo> configInfos = ConfigXml.GetCompanyConfigInfos();

            foreach (CompanyConfigInfo configInfo in configInfos)
            {
                if (configInfo.CompanyId.Equals(companyId))
                {
                    configInfo.OrgDeptsRevNum = revnum;
                }
            }

            ConfigXml.SetCompanyConfigInfos(configInfos);
        }

        /// <summary>
        /// Same matching rules as SetCompanyDeptRevision, applied to the users revision.
        /// </summary>
        public void SetCompanyUserRevision(String companyId, String revnum)
        {
            List<CompanyConfigInfo> configInfos = ConfigXml.GetCompanyConfigInfos();

            foreach (CompanyConfigInfo configInfo in configInfos)
            {
                if (configInfo.CompanyId.Equals(companyId))
                {
                    configInfo.OrgUsersRevNum = revnum;
                }
            }

            ConfigXml.SetCompanyConfigInfos(configInfos);
        }

        /// <summary>
        /// Same pattern, applied to the relation revision.
        /// </summary>
        public void SetCompanyRelationRevision(String companyId, String revnum)
        {
            List<CompanyConfigInfo> configInfos = ConfigXml.GetCompanyConfigInfos();

            foreach (CompanyConfigInfo configInfo in configInfos)
            {
                if (configInfo.CompanyId.Equals(companyId))
                {
                    configInfo.OrgRelationRevNum = revnum;
                }
            }

            ConfigXml.SetCompanyConfigInfos(configInfos);
        }

        /// <summary>
        /// Same pattern, storing the sort flag text as given.
        /// </summary>
        public void SetCompanySortFlag(String companyId, String flag)
        {
            List<CompanyConfigInfo> configInfos = ConfigXml.GetCompanyConfigInfos();

            foreach (CompanyConfigInfo configInfo in configInfos)
            {
                if (configInfo.CompanyId.Equals(companyId))
                {
                    configInfo.SortFlag = flag;
                }
            }

            ConfigXml.SetCompanyConfigInfos(configInfos);
        }

        /// <summary>
        /// Same pattern. The items string is stored whole, without parsing.
        /// </summary>
        public void SetCompanyProfileVisibleItems(String companyId, String items)
        {
            List<CompanyConfigInfo> configInfos = ConfigXml.GetCompanyConfigInfos();

            foreach (CompanyConfigInfo configInfo in configInfos)
            {
                if (configInfo.CompanyId.Equals(companyId))
                {
                    configInfo.ProfileVisibleItems = items;
                }
            }

            ConfigXml.SetCompanyConfigInfos(configInfos);
        }


        /// <summary>
        /// Encodes the flag as "1" or "0" instead of Y/N, and isDeptOrderConfigUse reads it back in
        /// that form.
        /// </summary>
        public void SetCompanyDeptOrderConfigUse(String companyId, bool use)
        {
            List<CompanyConfigInfo> configInfos = ConfigXml.GetCompanyConfigInfos();

            foreach (CompanyConfigInfo configInfo in configInfos)
            {
                if (configInfo.CompanyId.Equals(companyId))
                {
                    configInfo.DeptOrderConfigUse =  (use == true) ? "1" : "0";
                }
            }

            ConfigXml.SetCompanyConfigInfos(configInfos);
        }

        /// <summary>
        /// True only when the matching entry holds exactly "1". The loop does not stop at a match,
        /// so with duplicate ids the last entry decides. An unknown id, or a null or other value,
        /// gives false.
        /// </summary>
        public bool isDeptOrderConfigUse(String companyId)
        {
            bool isUse = false;
            List<CompanyConfigInfo> configInfos = ConfigXml.GetCompanyConfigInfos();

            foreach (CompanyConfigInfo configInfo in configInfos)
            {
                if (configInfo.CompanyId.Equals(companyId))
                {
                    isUse = ("1".Equals(configInfo.DeptOrderConfigUse)) ? true : false;
                }
            }

            return isUse;
        }

      

        public void SetCompanyDeptOrderConfigByString(String companyId, String deptOrderConfigByString)
        {
            List<CompanyConfigInfo> configInfos = ConfigXml.GetCompanyConfigInfos();

            foreach (CompanyConfigInfo configInfo in configInfos)
            {
                if (configInfo.CompanyId.Equals(companyId))
                {
                    configInfo.DeptOrderConfigByString= deptOrderConfigByString;
                }
            }

            ConfigXml.SetCompanyConfigInfos(configInfos);
        }

        /// <summary>
        /// Returns the first entry whose CompanyId matches, or null when none does.
        /// isDeptOrderConfigUse keeps scanning instead, so with duplicate ids the two can read
        /// different entries.
        /// </summary>
        public CompanyConfigInfo GetCompanyConfig(String companyId)
        {
            List<CompanyConfigInfo> configInfos = ConfigXml.GetCompanyConfigInfos();

            foreach (CompanyConfigInfo configInfo in configInfos)
            {
                if (configInfo.CompanyId.Equals(companyId))
                {
                    return configInfo;
                }
            }

            return null;
        }

        /// <summary>
        /// False unless exactly "Y". The lock-messenger and Chromium flags below follow the same
        /// rule.
        /// </summary>
        public bool GetAwayUseFlag()
        {
            if (ConfigXml.GetAwayUse() == null || !ConfigXml.GetAwayUse().Equals("Y"))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public void SetAwayUseFlag(bool flag)
        {
            ConfigXml.SetAwayUse(flag ? "Y" : "N");
        }

        public bool GetLockMessengerFlag()
        {
            if (ConfigXml.GetLockMessenger() == null || !ConfigXml.GetLockMessenger().Equals("Y"))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public void SetLockMessengerFlag(bool flag)
        {
            ConfigXml.SetLockMessenger(flag ? "Y" : "N");
        }

        public bool GetNoteMailWPFChromiumUse()
        {
            if(ConfigXml.GetNoteMailWPFChromiumUse() == null || !ConfigXml.GetNoteMailWPFChromiumUse().Equals("Y"))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public void SetNoteMailWPFChromiumUse(Boolean value)
        {
            ConfigXml.SetNoteMailWPFChromiumUse(value ? "Y" : "N");
        }

        /// <summary>
        /// Stored and returned as text, with no parsing or range check.
        /// </summary>
        public string GetLaskTabIndex()
        {
            return ConfigXml.GetLaskTabIndex();
        }


        public void SetLaskTabIndex(String index)
        {
            ConfigXml.SetLaskTabIndex(index);
        }

        /// <summary>
        /// Default-true like the popup flag: hardware acceleration counts as on unless the stored
        /// text is exactly "N".
        /// </summary>
        public bool IsHardwareAccel()
        {
            String attr = ConfigXml.GetHardwareAccel();
            if(attr == null || !attr.Equals("N")) {
                return true;
            }
            return false;
        }

        public void SetHardwareAccel(bool value)
        {
            ConfigXml.SetHardwareAccel(value ? "Y" : "N");
        }

        /// <summary>
        /// Each company's Today order is stored as a JSON array string keyed by companySeq. For
        /// example, the stored text ["mail","schedule"] becomes a two-item list. Returns null when
        /// no dictionary exists or the key is absent, so callers must handle null rather than an
        /// empty list.
        /// </summary>
        public List<string> GetTodaySequence(string companySeq)
        {
            Dictionary<string, string> todaySeqs = ConfigXml.GetTodaySequence();

            if (todaySeqs != null && todaySeqs.ContainsKey(companySeq))
            {
                String strToadySequence = todaySeqs[companySeq];
                JavaScriptSerializer Jss = new JavaScriptSerializer();
                return Jss.Deserialize<List<string>>(strToadySequence);
            }
            return null;
        }

        /// <summary>
        /// Serializes the list to JSON and replaces any entry for companySeq, creating the
        /// dictionary on first use.
        /// </summary>
        public void SetTodaySequence(string companySeq, List<string> todaySequence)
        {
            JavaScriptSerializer Jss = new JavaScriptSerializer();
            String strWrite = Jss.Serialize(todaySequence);

            Dictionary<string, string> todaySeqs = ConfigXml.GetTodaySequence();
            if(todaySeqs == null)
            {
                todaySeqs = new Dictionary<string, string>();
            }
            
            // Remove before Add makes this a replace. Remove does nothing for a missing key, while
            // Add alone would throw ArgumentException if the key already existed.
            todaySeqs.Remove(companySeq);
            todaySeqs.Add(companySeq, strWrite);

            ConfigXml.SetTodaySequence(todaySeqs);
        }

        public void ClearTodaySequence()
        {
            Dictionary<string, string> todaySeqs = ConfigXml.GetTodaySequence();

            if(todaySeqs != null)
            {
                // Keys are copied out first because removing entries inside a foreach over the
                // same dictionary would invalidate its enumerator.
                List<string> list = new List<string>();

                foreach (KeyValuePair<string, string> item in todaySeqs)
                {
                    list.Add(item.Key);
                }

                foreach (String item in list)
                {
                    todaySeqs.Remove(item);
                }

                // Writes back an empty dictionary, not null, so GetTodaySequence then returns null
                // for every key through its ContainsKey check.
                ConfigXml.SetTodaySequence(todaySeqs);
            }
        }

        /// <summary>
        /// Resets the three Today mail filters to the enum names ALL, UNREAD and ALLDAY, as
        /// Enum.ToString returns them. It writes ApplicationConfigXml directly, with the same
        /// effect as the public setters.
        /// </summary>
        public void ClearTodayMail()
        {
            ConfigXml.SetTodayMailBox(TodayMailBox.ALL.ToString());
            ConfigXml.SetTodayMailIsRead(TodayMailIsRead.UNREAD.ToString());
            ConfigXml.SetTodayMailTerm(TodayMailTerm.ALLDAY.ToString());
        }
    }
}
