/*
 * CefSharp WPF browser subclass that adjusts Korean IME input. OnPreviewTextInput sends composed
 * native-mode text straight to the browser host as character events and skips the base handling.
 * SourceHook inspects IME composition messages and then passes every message on to the base hook.
 * The other overrides log key and text events to the console. GetCharFromKey is a static helper
 * that turns a WPF Key into the character produced by the current keyboard state.
 */
using System;
using System.Windows;
using System.Windows.Input;
using CefSharp;
using CefSharp.Wpf;
using System.Runtime.InteropServices;
using System.Text;

namespace GroupOffice.NoteMail.ChromiumWPF
{
    class MyChromiumWebBrowser : ChromiumWebBrowser
    {
        /// <summary>
        /// Window message ids; SourceHook reacts only to the two IME composition messages.
        /// </summary>
        private const int WM_KEY_DOWN = 0x0100;
        private const int WM_KEY_UP = 0x0101;
        private const int WM_IME_STARTCOMPOSITION = 0x10D;
        private const int WM_IME_COMPOSITION = 0x10F;

        #region For Korean
        /// <summary>
        /// Native IME and keyboard functions from imm32.dll and user32.dll, used by SourceHook and
        /// GetCharFromKey.
        /// </summary>
        [DllImport("imm32.dll")]
        static extern IntPtr ImmGetContext(IntPtr hwnd);
        [DllImport("imm32.dll")]
        static extern int ImmReleaseContext(IntPtr hwnd, IntPtr himc);

        [DllImport("imm32.dll", EntryPoint = "ImmGetCompositionString")]
        private static extern int ImmGetCompositionString(IntPtr himc, int dw, StringBuilder lpv, int dw2);

        [DllImport("imm32.dll", EntryPoint = "ImmGetCompositionString")]
        private static extern int ImmGetCompositionString(IntPtr himc, int dw, int lpv, int dw2);

        private const int WM_IME_SETCONTEXT = 0x0281;
        private const int ISC_SHOWUICANDIDATEWINDOW = 0x00000001;
        private const uint ISC_SHOWUICOMPOSITIONWINDOW = 0x80000000;
        private const uint ISC_SHOWUIALLCANDIDATEWINDOW = 0x0000000F;
        private const int GCS_COMPSTR = 0x0008;

        public enum MapType : uint
        {
            MAPVK_VK_TO_VSC = 0x0,
            MAPVK_VSC_TO_VK = 0x1,
            MAPVK_VK_TO_CHAR = 0x2,
            MAPVK_VSC_TO_VK_EX = 0x3,
        }

        [DllImport("user32.dll")]
        public static extern int ToUnicode(uint wVirtKey, uint wScanCode, byte[] lpKeyState, [Out][MarshalAs(UnmanagedType.LPWStr)] StringBuilder pwszBuff, int cchBuff, uint wFlags);

        [DllImport("user32.dll")]
        public static extern bool GetKeyboardState(byte[] lpKeyState);

        [DllImport("user32.dll")]
        public static extern uint MapVirtualKey(uint uCode, MapType uMapType);

        #endregion

        protected override void OnInitialized(EventArgs e)
        {
            Console.WriteLine("MyChromiumWebBrowser/ OnInitialized");
            base.OnInitialized(e);
        }

        protected override IntPtr SourceHook(IntPtr hWnd, int message, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (message == WM_IME_COMPOSITION || message == WM_IME_STARTCOMPOSITION)
            {
                // lParam carries flags that say what changed; the composition string is read only
                // when the GCS_COMPSTR bit is set.
                int v = lParam.ToInt32();
                int x = 0;
                if ((v & GCS_COMPSTR) > 0)
                {
                    IntPtr cht = System.IntPtr.Zero;
                    cht = ImmGetContext(hWnd);
                    // The first call, with a zero buffer, returns the size needed; the second call
                    // fills a builder of that size. The input context is always released before
                    // the message goes on to the base hook.
                    x = ImmGetCompositionString(cht, GCS_COMPSTR, 0, 0);
                    if (x != 0)
                    {
                        StringBuilder s = new StringBuilder(x);
                        x = ImmGetCompositionString(cht, GCS_COMPSTR, s, x);
                        s.ToString();
                    }
                    ImmReleaseContext(hWnd, cht);
                }
            }
            return base.SourceHook(hWnd, message, wParam, lParam, ref handled);
        }

        public static char GetCharFromKey(Key key)
        {
            // Returned unchanged when ToUnicode yields no character.
            char ch = ' ';

            int virtualKey = KeyInterop.VirtualKeyFromKey(key);
            // The keyboard state holds one byte for each of the 256 virtual keys, so modifier keys
            // held at the moment of the call take part in the translation.
            byte[] keyboardState = new byte[256];
            GetKeyboardState(keyboardState);

            uint scanCode = MapVirtualKey((uint)virtualKey, MapType.MAPVK_VK_TO_VSC);
            StringBuilder stringBuilder = new StringBuilder(2);

            int result = ToUnicode((uint)virtualKey, scanCode, keyboardState, stringBuilder, stringBuilder.Capacity, 0);
            // A result of -1 or 0 keeps the space. A result of 1 or more returns the first
            // character written to the two-character buffer, so a key that produces two characters
            // yields only the first.
            switch (result)
            {
                case -1:
                    break;
                case 0:
                    break;
                case 1:
                    {
                        ch = stringBuilder[0];
                        break;
                    }
                default:
                    {
                        ch = stringBuilder[0];
                        break;
                    }
            }
            return ch;
        }
        protected override void OnKeyUp(KeyEventArgs e)
        {
            Console.WriteLine("MyChromiumWebBrowser/OnKeyUp key=" + e.Key);
            base.OnKeyUp(e);
        }

        /// <summary>
        /// 텍스트 입력시 입력되는 이벤트 한입력시 한번 들어오거나, 한번에 2글자 이상이 입력된다.
        /// A메세지만 출력하겠다.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            Console.WriteLine("MyChromiumWebBrowser/OnTextInput e.Text=" + e.Text);
            base.OnTextInput(e);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            Console.WriteLine(String.Format("MyChromiumWebBrowser/OnPreviewTextInput e.Text={0}, Device={1}, "
                + "InputMethod.Current.ImeConversionMode={2}, InputMethod.Current.ImeSentenceMode ={3}",
                e.Text, e.Device, InputMethod.Current.ImeConversionMode, InputMethod.Current.ImeSentenceMode));
            // In native IME mode, if any character of e.Text is in UnicodeCategory.OtherLetter, as
            // Hangul syllables are, every character of the text is sent to the browser host as a
            // key event of type 258, Latin ones included. The method then returns, so the base
            // handler is skipped. For example, "한a" sends both characters, while plain "ab" falls
            // through to the base handler.
            if (InputMethod.Current.ImeConversionMode == ImeConversionModeValues.Native)
            {
                char lastChar;
                string t = e.Text;
                for (int i=0; i< t.Length; i++)
                {
                    lastChar = t[i];
                    if(Char.GetUnicodeCategory(lastChar) == System.Globalization.UnicodeCategory.OtherLetter)
                    {
                        foreach (char c in t)
                        {
                            base.GetBrowser().GetHost().SendKeyEvent(258, (int)c, 0);
                        }
                        return;
                    }
                }
            }
            base.OnPreviewTextInput(e);
        }
    }
}
