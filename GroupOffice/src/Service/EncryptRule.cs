/*
 * Turns a string into a 10-character code by cycling over its characters and mapping each one,
 * with its position and pass number, into KEY_XMPP_CHAT. Null or empty input returns an empty
 * string.
 */
using System.Linq;
using System.Text;

namespace GroupOffice.Service
{
    class EncryptRule
    {
        public const string KEY_XMPP_CHAT = "REPLACE_WITH_26_CHAR_KEY__";
        public const int CHAT_RULE_CRYPT_SIZE = 10;

        public static string encryptChatRule(string plainText)
        {
            if (plainText == null || plainText.Length == 0)
            {
                return "";
            }

            StringBuilder encryptText = new StringBuilder();
            for (int i = 0; i < CHAT_RULE_CRYPT_SIZE; i++)
            {
                // Example: for a 3-character input, i=7 gives round 2 and position 1.
                int round = i / plainText.Length;
                int position = i - round * plainText.Length;
                char ch = plainText[position];
                encryptText.Append(baseChatRule(ch, position + 1, round));
            }
            return encryptText.ToString();
        }

        /**
         * 암호화 문자 결정 규칙 C#과 동일해야 한다.
         * 
         */
        private static char baseChatRule(char c, int pos, int step)
        {
            int ch = c + 9 + step * 3;
            // The index is (code + 9 + 3·round) × (position+1) mod 26, which stays in 0–25 for
            // these non-negative values.
            int index = (ch * pos) % 26;
            return KEY_XMPP_CHAT[index];
        }
    }
}
