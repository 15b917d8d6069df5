/*
 * Argument carriers for opening chat windows, and a helper that places a new chat window beside
 * its parent window. Placement tries the left side first and then the right. Each further window
 * on a side is offset by a fixed step, tracked in static fields shared by all calls. A side's
 * offset resets when no chat window occupies the slot directly beside the parent, and if neither
 * side has room the window's position is left as it was.
 */
using GroupOffice.Chat.Controller;
using GroupOffice.Chat.Model;
using GroupOffice.Common;
using GroupOffice.Common.BaseWindow;
using GroupOffice.Config;
using GroupOffice.Define;
using GroupOffice.Organization;
using GroupOffice.Properties;
using GroupOffice.Util;
using System;
using System.Windows;
using System.Windows.Forms;
using GroupOffice.Chat.Worker;

namespace GroupOffice.Chat
{
    public class ChatWindowArg { 
        public string chatSeq;
        public ChatType chatType;
        public ChatWindow.ChatWindowOpenType openType;
        public string name;
        public string jobTitle;
        public string thumbNailPath;
        public string userId;
        public string pubsubUserSeq;
        public Window parent;
    }

    public class ChatPubsubRecvArg : ChatWindowArg  {
        public object chatMessage;
    }

    public class ChatNewWindowArg
    {
        public ChatMemberModel members;
        public Window parent;
    }

    class ChatWinodwPositionHelper
    {
        private const int INTERVAL_CAHT_CHAT_WINDOW = 50;
        /// <summary>
        /// Offsets already used on each side, shared by every call; 0 means the next window goes
        /// directly beside the parent.
        /// </summary>
        private static double LAST_LEFT_WINDOW_INTERVAL_FROM_PARENT = 0;
        private static double LAST_RIGHT_WINDOW_POSITION_FROM_PARENT = 0;

        /***
         * Top은 parent와 같게 처리, Left는 Parent의 Left기준 +-로 나눠서 처리 
        * */
        public static void SetChatWindowBesideParentWindow(Window parent, ChatWindow cw) {
            // Group chats are placed as wider windows: 440 instead of 300 for a single chat.
            int targetChatWindowWidth = 300;
            if (cw.mDataCtx.mChatType == ChatType.single) {
                targetChatWindowWidth = 300;
            } else { 
                targetChatWindowWidth = 440;
            }

            // Union of all monitor bounds, used only for the right-side limit; the left side is
            // checked only against coordinate 0.
            System.Drawing.Rectangle virtualScreen = System.Drawing.Rectangle.Empty;
            foreach (Screen screen in System.Windows.Forms.Screen.AllScreens)
                virtualScreen = System.Drawing.Rectangle.Union(virtualScreen, screen.Bounds);
                
            

            // If no chat window sits in the slot directly beside the parent on a side, that side's
            // stacking offset starts over.
            if(!IsExistLocationChatWindow(parent.Left-targetChatWindowWidth-10,parent.Left-10, parent.Top)){
                LAST_LEFT_WINDOW_INTERVAL_FROM_PARENT = 0;

            }
            if(!IsExistLocationChatWindow(parent.Left+parent.Width+10, parent.Left+parent.Width+10+targetChatWindowWidth,parent.Top)){
                LAST_RIGHT_WINDOW_POSITION_FROM_PARENT=0;
            }

            if (parent.Left > targetChatWindowWidth + 10) {
                // Example for a single chat with parent.Left 800: the first window goes to 490 and
                // the offset becomes 50, and the next goes to 440, continuing while 800 minus the
                // offset minus 50 minus 300 stays positive.
                if (LAST_LEFT_WINDOW_INTERVAL_FROM_PARENT==0 || (parent.Left - LAST_LEFT_WINDOW_INTERVAL_FROM_PARENT - INTERVAL_CAHT_CHAT_WINDOW - targetChatWindowWidth) > 0) {
                    cw.Top = parent.Top;
                    cw.Left = parent.Left - targetChatWindowWidth - 10 - LAST_LEFT_WINDOW_INTERVAL_FROM_PARENT;

                    LAST_LEFT_WINDOW_INTERVAL_FROM_PARENT = LAST_LEFT_WINDOW_INTERVAL_FROM_PARENT + INTERVAL_CAHT_CHAT_WINDOW;

                    return;
                }
            }
            
            // The right side needs room between the parent's right edge and the virtual screen's
            // right edge; without it, no position is set.
            if (virtualScreen.Right - parent.Left - parent.Width > targetChatWindowWidth + 10) {
                
                if(LAST_RIGHT_WINDOW_POSITION_FROM_PARENT == 0 || (parent.Left + parent.Width + LAST_RIGHT_WINDOW_POSITION_FROM_PARENT + INTERVAL_CAHT_CHAT_WINDOW + targetChatWindowWidth)<virtualScreen.Right){

                
                    cw.Top = parent.Top;
                    cw.Left = parent.Left + parent.Width + 10 + LAST_RIGHT_WINDOW_POSITION_FROM_PARENT ;

                    LAST_RIGHT_WINDOW_POSITION_FROM_PARENT = LAST_RIGHT_WINDOW_POSITION_FROM_PARENT + INTERVAL_CAHT_CHAT_WINDOW;
                } 
            }
        }


        /// <summary>
        /// Matches windows whose Tag contains "CW-" at exactly the same Top, with either an equal
        /// left edge or an equal right edge; all comparisons are exact double equality.
        /// </summary>
        private static  bool IsExistLocationChatWindow(double leftLocation, double rightLocation, double topLocation) {
            foreach (Window item in System.Windows.Application.Current.Windows) {
                if (item.Tag != null && item.Tag.ToString().Contains("CW-") && item.Top==topLocation) {
                    if(item.Left == leftLocation || item.Left + item.Width == rightLocation){
                        return true;
                    }                
                }
            }

            return false;
        }
    }
}
