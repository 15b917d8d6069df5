/*
 * Turns a link menu transfer object into bindable LinkMenuItem entries and raises change
 * notifications for whether the menu is shown or failed to load. LoadLinkMenu rebuilds the whole
 * Items list on each call. For each entry it picks the display name by the install locale, parses
 * the open location, and resolves the icon address against the server context. The static helpers
 * hold no state.
 */
using System;
using System.Collections.ObjectModel;
using GroupOffice.Common;
using GroupOffice.Common.Server;
using GroupOffice.LinkMenu.TransObject;
using GroupOffice.Util;

namespace GroupOffice.Main.Model
{
    /// <summary>
    /// 회사 링크 메뉴 (로그인 때 URL_MESSENGER_LINKS 로 받는다) : 설치 언어의 이름과 여는 방식(location)을 가진 항목들
    /// </summary>
    public class LinkMenuModel : DataContextBase
    {
        private bool isShow = false;
        private bool isLoadFail = false;

        public ObservableCollection<LinkMenuItem> Items { get; private set; }

        public bool IsShow
        {
            get { return isShow; }
            set { isShow = value; OnPropertyChanged("IsShow"); }
        }

        public bool IsLoadFail
        {
            get { return isLoadFail; }
            set { isLoadFail = value; OnPropertyChanged("IsLoadFail"); }
        }

        public LinkMenuModel()
        {
            Items = new ObservableCollection<LinkMenuItem>();
        }

        public void LoadLinkMenu(LinkMenuTO linkMenuTO)
        {
            // Cleared first so a reload never keeps or duplicates entries from an earlier
            // response; when data or links are null the list simply stays empty.
            Items.Clear();
            if (linkMenuTO.data != null && linkMenuTO.data.links != null)
            {
                foreach (LinkMenuDataItem data in linkMenuTO.data.links)
                {
                    LinkMenuItem item = new LinkMenuItem();
                    item.AppName = GetLocaleName(data, linkMenuTO.data.installLocale);
                    item.Url = data.url;
                    item.PopupWidth = data.popupWidth;
                    item.PopupHeight = data.popupHeight;
                    item.LocationType = GetLocationType(data.location);
                    item.SystemLink = data.systemLink;
                    item.ImageUrl = GetImageUrl(data.attach);
                    Items.Add(item);
                }
            }
            // Any load resets the failure flag, and the menu is shown only when at least one entry
            // was built, so an empty or missing link list hides it.
            IsLoadFail = false;
            IsShow = Items.Count > 0;
        }

        // 설치 언어(ko, en, ja, zh_CN, zh_TW, vi)의 이름, 없으면 한국어 이름
        private static string GetLocaleName(LinkMenuDataItem data, string installLocale)
        {
            // Normalised so "zh-CN" and "zh_CN" both become "zh_cn" and match the exact Chinese
            // checks below; a null locale becomes empty and falls through to the Korean name.
            string locale = installLocale == null ? "" : installLocale.ToLower().Replace("-", "_");
            string name;
            if (locale.StartsWith("en"))
                name = data.enname;
            else if (locale.StartsWith("ja") || locale.StartsWith("jp"))
                name = data.jpname;
            else if (locale.Equals("zh_cn"))
                name = data.zhcnname;
            else if (locale.Equals("zh_tw"))
                name = data.zhtwname;
            else if (locale.StartsWith("vi"))
                name = data.viname;
            else
                name = data.koname;

            // A chosen language with no name falls back to the Korean name, e.g. locale "vi" with
            // an empty viname returns koname.
            if (StringUtil.isEmpty(name))
            {
                name = data.koname;
            }
            return name;
        }

        private static LinkLocationType GetLocationType(string location)
        {
            LinkLocationType type;
            // Parsing is trimmed and case-insensitive, so " new " parses like "NEW"; null, blank
            // or unknown text yields NEW.
            if (location != null && Enum.TryParse(location.Trim(), true, out type))
            {
                return type;
            }
            return LinkLocationType.NEW;
        }

        private static string GetImageUrl(LinkAttachData attach)
        {
            if (attach == null)
            {
                return "";
            }
            // The small thumbnail is preferred and the full path is used only when the thumbnail
            // is empty.
            string path = StringUtil.isEmpty(attach.thumbSmall) ? attach.path : attach.thumbSmall;
            // Absolute http or https addresses are returned unchanged, and an empty or null path
            // becomes "".
            if (StringUtil.isEmpty(path) || path.StartsWith("http://") || path.StartsWith("https://"))
            {
                return path ?? "";
            }
            // Anything else is taken as server-relative, so "/thumb/a.png" becomes the server
            // context followed by "/thumb/a.png".
            return UrlManager.GetServerContext() + path;
        }
    }
}
