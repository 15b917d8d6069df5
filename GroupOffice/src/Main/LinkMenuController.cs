/*
 * Opens link-menu items in one of three ways, chosen by the item's LocationType: through the shell
 * or the gateway helper, as an executable, or inside a LinkMenuSelfWindow. ExecuteLinkMenu is the
 * only public entry and hands each item to a private handler. The parent window is used only as
 * the owner of error message boxes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using GroupOffice.Config;
using GroupOffice.LinkMenu;
using GroupOffice.Main.Model;
using GroupOffice.Common;
using GroupOffice.Util;

namespace GroupOffice.Main
{
    internal class LinkMenuController
    {
        //=========================================================================
        //_ FIELD area.
        //=========================================================================
        #region Field area.

        Window parent;

        #endregion


        //=========================================================================
        //_ CTOR area.
        //=========================================================================
        #region CTOR area.

        public LinkMenuController(Window parent) 
        {
            // Used only as the owner of GOMsgBox dialogs when starting a link fails.
            this.parent = parent;
        }

        #endregion


        //=========================================================================
        //_ Execute method area.
        //=========================================================================
        #region Execute method area.

        private void NewTypeLinkExcute(LinkMenuItem item)
        {
            try
            {
                // System links go through the gateway helper; any other Url goes to Process.Start,
                // which opens it with the shell's default handler. Only Win32Exception is caught,
                // logged and shown together with the url; other exceptions reach the caller.
                if (item.IsSystemLink())
                    ControlUtil.OpenGOGate(item.Url);
                else
                    Process.Start(item.Url);
            }
            catch (Win32Exception ex)
            {
                Logger.writeError(new string[] { "LinkMenuItem_Click Win32Exception ", ex.Message });
                GOMsgBox.Show(ex.Message + "\nurl=" + item.Url, parent);
            }
        }

        private void ExeTypeLinkExcute(LinkMenuItem item)
        {
            try
            {
                Process P = new Process();
                P.StartInfo.FileName = item.Url;
                P.Start();
                // Disposing releases only this Process object's handle; the started program keeps
                // running.
                P.Dispose();
            }
            catch (Win32Exception ex)
            {
                Logger.writeError(new string[] { "LinkMenuController exe Win32Exception ", ex.Message });
                GOMsgBox.Show(ex.Message + "\npath=" + item.Url, parent);
            }
        }

        private void SelfTypeLinkExcute(LinkMenuItem item)
        {
            String url;

            if (item.IsSystemLink())
            {
                // The path of a system link is made to start with a slash before the gateway URL
                // is built for the current company: "mail/list" becomes "/mail/list", while
                // "/mail/list" stays as it is. Url must be non-empty here because Substring(0,1)
                // needs one character.
                if (item.Url.Substring(0,1).Equals("/"))
                    url = item.Url;
                else
                    url = "/"+item.Url;
                url = ControlUtil.getGOGateURL(url, ApplicationCommonData.data.CurruntCompany.CompanyId);
            }
            else
                url = item.Url;

            LinkMenuSelfWindow window = new LinkMenuSelfWindow(item.AppName, url, item.PopupWidth, item.PopupHeight);
            window.Show();
        }

        public void ExecuteLinkMenu(LinkMenuItem item) 
        {
            if (item == null)
                return;

            // Null items were ignored above. Any LocationType other than NEW or EXE, not just
            // SELF, opens in the self window.
            if (item.LocationType == LinkLocationType.NEW)
                NewTypeLinkExcute(item);
            else if (item.LocationType == LinkLocationType.EXE)
                ExeTypeLinkExcute(item);
            else
                SelfTypeLinkExcute(item);
        }

        #endregion
    }
}
