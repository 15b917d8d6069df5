/*
 * Keeps application settings in one XML file and holds the whole document in memory. The
 * constructor loads the file or starts an empty root. Every getter reads the in-memory tree under
 * mLock, and every setter changes it and then rewrites the whole file before releasing that lock.
 */
using GroupOffice.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace GroupOffice.Common
{
    /// <summary>
    /// The settings file behind ApplicationConfigData: one XML file (config.xml) under the application data path,
    /// one element per key; CompanyConfigInfos and TodaySequence are lists of child elements.
    /// </summary>
    class ApplicationConfigXml
    {
        /// <summary>
        /// The file name is combined with FileUtil.GetApplicationDataPath. ROOT names only the root
        /// of a newly created document; a loaded file keeps whatever root name it has.
        /// </summary>
        private const string CONFIG_FILE = "config.xml";
        private const string ROOT = "GroupOfficeConfig";

        /// <summary>
        /// mLock guards mDocument: every read and change of the tree and every Save happens inside
        /// it, so a save never writes a change that another thread has only half applied.
        /// </summary>
        private readonly object mLock = new object();
        private string mPath;
        private XDocument mDocument;

        public ApplicationConfigXml()
        {
            string dir = FileUtil.GetApplicationDataPath();
            // CreateDirectory does nothing when the folder exists, and it lets a later Save create
            // the file. It sits outside the try, so a failure here propagates from the
            // constructor.
            Directory.CreateDirectory(dir);
            mPath = Path.Combine(dir, CONFIG_FILE);
            // A missing file, an unreadable file or malformed XML leaves mDocument null; load
            // errors are logged rather than thrown.
            try
            {
                if (File.Exists(mPath))
                {
                    using (FileStream stream = File.OpenRead(mPath))
                        mDocument = XDocument.Load(stream);
                }
            }
            catch (Exception ex)
            {
                Logger.writeError("ApplicationConfigXml load Exception " + ex.Message);
            }
            // Any of those cases gives a fresh document with an empty ROOT element, so every later
            // call can rely on Root being non-null. The file is not written until the first setter
            // runs.
            if (mDocument == null || mDocument.Root == null)
                mDocument = new XDocument(new XElement(ROOT));
        }

        /// <summary>
        /// Returns the element's text. A missing element gives defaultValue, but a present element
        /// with empty text returns "", not the default. Example: after SetSmtpPort(null) stores an
        /// empty element, GetSmtpPort returns "" instead of "25".
        /// </summary>
        private string GetValue(string key, string defaultValue)
        {
            lock (mLock)
            {
                XElement element = mDocument.Root.Element(key);
                return element == null ? defaultValue : element.Value;
            }
        }

        private void SetValue(string key, string value)
        {
            lock (mLock)
            {
                // SetElementValue with null would remove the element, so null is stored as "".
                // This keeps the element, and later reads return "" rather than the getter's
                // default.
                mDocument.Root.SetElementValue(key, value ?? "");
                // Each single-key setter rewrites the whole file, so setting several keys in a row
                // writes the file once per key.
                Save();
            }
        }

        /// <summary>
        /// Callers already hold mLock, and Save takes no lock itself. File.Create truncates the
        /// existing file before writing. Any error is logged and swallowed, so the in-memory value
        /// stays changed even when the write fails.
        /// </summary>
        private void Save()
        {
            try
            {
                using (FileStream stream = File.Create(mPath))
                    mDocument.Save(stream);
            }
            catch (Exception ex)
            {
                Logger.writeError("ApplicationConfigXml save Exception " + ex.Message);
            }
        }

        /// <summary>
        /// Each accessor pair maps one key to a child element of the same name, and existing files
        /// are read only by these exact key strings. Defaults apply only while the element is
        /// absent and are never written back: SmtpPort "25", MobileAlimIdleMin "5", MainWindowLeft
        /// and MainWindowTop "-1", XmppPort "5222", TodayMailBox "ALL", TodayMailTerm "ALLDAY",
        /// TodayMailIsRead "UNREAD", TodayAutoRefreshPeriod "30". Every other getter returns null
        /// for an absent key.
        /// </summary>
        public string GetInitProtocal() { return GetValue("InitProtocal", null); }
        public void SetInitProtocal(string value) { SetValue("InitProtocal", value); }
        public string GetHost() { return GetValue("Host", null); }
        public void SetHost(string value) { SetValue("Host", value); }
        public string GetXmppHost() { return GetValue("XmppHost", null); }
        public void SetXmppHost(string value) { SetValue("XmppHost", value); }
        public string GetSmtpHost() { return GetValue("SmtpHost", null); }
        public void SetSmtpHost(string value) { SetValue("SmtpHost", value); }
        public string GetSmtpPort() { return GetValue("SmtpPort", "25"); }
        public void SetSmtpPort(string value) { SetValue("SmtpPort", value); }
        public string GetHostContext() { return GetValue("HostContext", null); }
        public void SetHostContext(string value) { SetValue("HostContext", value); }
        public string GetCompanyID() { return GetValue("CompanyID", null); }
        public void SetCompanyID(string value) { SetValue("CompanyID", value); }
        public string GetCompanyName() { return GetValue("CompanyName", null); }
        public void SetCompanyName(string value) { SetValue("CompanyName", value); }
        public string GetCompanyDomain() { return GetValue("CompanyDomain", null); }
        public void SetCompanyDomain(string value) { SetValue("CompanyDomain", value); }
        public string GetCompanyLoginMode() { return GetValue("CompanyLoginMode", null); }
        public void SetCompanyLoginMode(string value) { SetValue("CompanyLoginMode", value); }
        public string GetUserID() { return GetValue("UserID", null); }
        public void SetUserID(string value) { SetValue("UserID", value); }
        public string GetPassword() { return GetValue("Password", null); }
        public void SetPassword(string value) { SetValue("Password", value); }
        public string GetAutoLogin() { return GetValue("AutoLogin", null); }
        public void SetAutoLogin(string value) { SetValue("AutoLogin", value); }
        public string GetAutoExecute() { return GetValue("AutoExecute", null); }
        public void SetAutoExecute(string value) { SetValue("AutoExecute", value); }
        public string GetNoteMailAutoOpen() { return GetValue("NoteMailAutoOpen", null); }
        public void SetNoteMailAutoOpen(string value) { SetValue("NoteMailAutoOpen", value); }
        public string GetAlimPopup() { return GetValue("AlimPopup", null); }
        public void SetAlimPopup(string value) { SetValue("AlimPopup", value); }
        public string GetAlimSound() { return GetValue("AlimSound", null); }
        public void SetAlimSound(string value) { SetValue("AlimSound", value); }
        public string GetAlimAutoChatWindow() { return GetValue("AlimAutoChatWindow", null); }
        public void SetAlimAutoChatWindow(string value) { SetValue("AlimAutoChatWindow", value); }
        public string GetPcConMobileAlim() { return GetValue("PcConMobileAlim", null); }
        public void SetPcConMobileAlim(string value) { SetValue("PcConMobileAlim", value); }
        public string GetMobileAlimIdleMin() { return GetValue("MobileAlimIdleMin", "5"); }
        public void SetMobileAlimIdleMin(string value) { SetValue("MobileAlimIdleMin", value); }
        public string GetDownloadPath() { return GetValue("DownloadPath", null); }
        public void SetDownloadPath(string value) { SetValue("DownloadPath", value); }
        public string GetDatabaseVersion() { return GetValue("DatabaseVersion", null); }
        public void SetDatabaseVersion(string value) { SetValue("DatabaseVersion", value); }
        public string GetMainWindowLeft() { return GetValue("MainWindowLeft", "-1"); }
        public void SetMainWindowLeft(string value) { SetValue("MainWindowLeft", value); }
        public string GetMainWindowTop() { return GetValue("MainWindowTop", "-1"); }
        public void SetMainWindowTop(string value) { SetValue("MainWindowTop", value); }
        public string GetXmppPort() { return GetValue("XmppPort", "5222"); }
        public void SetXmppPort(string value) { SetValue("XmppPort", value); }
        public string GetSavePass() { return GetValue("SavePass", null); }
        public void SetSavePass(string value) { SetValue("SavePass", value); }
        public string GetTodayMailBox() { return GetValue("TodayMailBox", "ALL"); }
        public void SetTodayMailBox(string value) { SetValue("TodayMailBox", value); }
        public string GetTodayMailTerm() { return GetValue("TodayMailTerm", "ALLDAY"); }
        public void SetTodayMailTerm(string value) { SetValue("TodayMailTerm", value); }
        public string GetTodayMailIsRead() { return GetValue("TodayMailIsRead", "UNREAD"); }
        public void SetTodayMailIsRead(string value) { SetValue("TodayMailIsRead", value); }
        public string GetTodayAutoRefresh() { return GetValue("TodayAutoRefresh", null); }
        public void SetTodayAutoRefresh(string value) { SetValue("TodayAutoRefresh", value); }
        public string GetTodayAutoRefreshPeriod() { return GetValue("TodayAutoRefreshPeriod", "30"); }
        public void SetTodayAutoRefreshPeriod(string value) { SetValue("TodayAutoRefreshPeriod", value); }
        public string GetFavoriteRevNum() { return GetValue("FavoriteRevNum", null); }
        public void SetFavoriteRevNum(string value) { SetValue("FavoriteRevNum", value); }
        public string GetLinkMenuOpenState() { return GetValue("LinkMenuOpenState", null); }
        public void SetLinkMenuOpenState(string value) { SetValue("LinkMenuOpenState", value); }
        public string GetFirstExecute() { return GetValue("FirstExecute", null); }
        public void SetFirstExecute(string value) { SetValue("FirstExecute", value); }
        public string GetFirstCompanyLevelExecute() { return GetValue("FirstCompanyLevelExecute", null); }
        public void SetFirstCompanyLevelExecute(string value) { SetValue("FirstCompanyLevelExecute", value); }
        public string GetAwayUse() { return GetValue("AwayUse", null); }
        public void SetAwayUse(string value) { SetValue("AwayUse", value); }
        public string GetLockMessenger() { return GetValue("LockMessenger", null); }
        public void SetLockMessenger(string value) { SetValue("LockMessenger", value); }
        public string GetNoteMailWPFChromiumUse() { return GetValue("NoteMailWPFChromiumUse", null); }
        public void SetNoteMailWPFChromiumUse(string value) { SetValue("NoteMailWPFChromiumUse", value); }
        public string GetLaskTabIndex() { return GetValue("LaskTabIndex", null); }
        public void SetLaskTabIndex(string value) { SetValue("LaskTabIndex", value); }
        public string GetHardwareAccel() { return GetValue("HardwareAccel", null); }
        public void SetHardwareAccel(string value) { SetValue("HardwareAccel", value); }

        /// <summary>
        /// Builds a new list on each call, so callers may change it without touching the document.
        /// An absent section gives an empty list, never null.
        /// </summary>
        public List<CompanyConfigInfo> GetCompanyConfigInfos()
        {
            lock (mLock)
            {
                List<CompanyConfigInfo> list = new List<CompanyConfigInfo>();
                XElement infos = mDocument.Root.Element("CompanyConfigInfos");
                if (infos == null)
                    return list;
                foreach (XElement e in infos.Elements("CompanyConfigInfo"))
                {
                    CompanyConfigInfo info = new CompanyConfigInfo();
                    // An absent attribute becomes null through the explicit string conversion. An
                    // attribute that SetCompanyConfigInfos wrote from a null field reads back as
                    // "".
                    info.CompanyId = (string)e.Attribute("CompanyId");
                    info.OrgDeptsRevNum = (string)e.Attribute("OrgDeptsRevNum");
                    info.OrgUsersRevNum = (string)e.Attribute("OrgUsersRevNum");
                    info.OrgRelationRevNum = (string)e.Attribute("OrgRelationRevNum");
                    info.SortFlag = (string)e.Attribute("SortFlag");
                    info.ProfileVisibleItems = (string)e.Attribute("ProfileVisibleItems");
                    info.DeptOrderConfigUse = (string)e.Attribute("DeptOrderConfigUse");
                    info.DeptOrderConfigByString = (string)e.Attribute("DeptOrderConfigByString");
                    list.Add(info);
                }
                return list;
            }
        }

        /// <summary>
        /// Replaces the whole section. The new element is built first, then every old section is
        /// removed and the new one appended, and the file is saved once.
        /// </summary>
        public void SetCompanyConfigInfos(List<CompanyConfigInfo> infos)
        {
            lock (mLock)
            {
                XElement element = new XElement("CompanyConfigInfos");
                // A null list is treated as empty: it writes an empty CompanyConfigInfos element,
                // and the getter then returns an empty list.
                foreach (CompanyConfigInfo info in infos ?? new List<CompanyConfigInfo>())
                {
                    // XAttribute's constructor rejects a null value, so every null field is
                    // written as "".
                    element.Add(new XElement("CompanyConfigInfo",
                        new XAttribute("CompanyId", info.CompanyId ?? ""),
                        new XAttribute("OrgDeptsRevNum", info.OrgDeptsRevNum ?? ""),
                        new XAttribute("OrgUsersRevNum", info.OrgUsersRevNum ?? ""),
                        new XAttribute("OrgRelationRevNum", info.OrgRelationRevNum ?? ""),
                        new XAttribute("SortFlag", info.SortFlag ?? ""),
                        new XAttribute("ProfileVisibleItems", info.ProfileVisibleItems ?? ""),
                        new XAttribute("DeptOrderConfigUse", info.DeptOrderConfigUse ?? ""),
                        new XAttribute("DeptOrderConfigByString", info.DeptOrderConfigByString ?? "")));
                }
                // Removing every CompanyConfigInfos element, not only the first, leaves the
                // getter's Element lookup pointing at the section just added.
                mDocument.Root.Elements("CompanyConfigInfos").Remove();
                mDocument.Root.Add(element);
                Save();
            }
        }

        /// <summary>
        /// Unlike GetCompanyConfigInfos, this returns null when the section is absent, so callers
        /// must check for null; an empty section gives an empty dictionary. Two Company elements
        /// with the same seq make ToDictionary throw ArgumentException, and one without a seq
        /// attribute gives a null key, which also throws.
        /// </summary>
        public Dictionary<string, string> GetTodaySequence()
        {
            lock (mLock)
            {
                XElement seqs = mDocument.Root.Element("TodaySequence");
                if (seqs == null)
                    return null;
                // Each entry maps the seq attribute to the element text; <Company
                // seq="A">x</Company> gives "A" -> "x".
                return seqs.Elements("Company").ToDictionary(e => (string)e.Attribute("seq"), e => e.Value);
            }
        }

        /// <summary>
        /// Replaces the TodaySequence section. Old sections are removed, one Company element per
        /// entry is added in the dictionary's enumeration order, and the file is saved once. A null
        /// value writes an empty element that reads back as "".
        /// </summary>
        public void SetTodaySequence(Dictionary<string, string> todaySeqs)
        {
            lock (mLock)
            {
                mDocument.Root.Elements("TodaySequence").Remove();
                mDocument.Root.Add(new XElement("TodaySequence",
                    todaySeqs.Select(p => new XElement("Company", new XAttribute("seq", p.Key), p.Value))));
                Save();
            }
        }
    }
}
