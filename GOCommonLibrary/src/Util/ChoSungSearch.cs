/*
 * Matches a search string against a word the way Korean initial-consonant search works. A
 * consonant jamo in the query matches a syllable starting with that consonant, an ASCII letter
 * matches either case, and any other character must be equal. isMatchSearchWord first collects
 * each position in the word where the query's first character matches. It then checks the whole
 * query from those positions in turn and returns true at the first full match; the helpers turn
 * query jamo and word syllables into comparable consonant indexes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GroupOffice.Util
{
    class ChoSungSearch
    {
        //한글 음절 시작 '가' : 0xAC00(44032) ~ 끝 '힣' : 0xD7A3(55203)
        const char HANGUL_BEGIN_UNICODE = '가'; // 44032
        const char HANGUL_END_UNICODE = '힣'; // 55203

        /// <summary>
        /// Each initial consonant owns a block of 21 vowels times 28 finals = 588 syllables in the
        /// Unicode Hangul layout, so the offset divided by 588 is the consonant's index. Example:
        /// '나' is 44032 + 1176, and 1176 / 588 = 2, the index of 'ㄴ' in isChoSung's table.
        /// </summary>
        private static int getChoSungOfWord(char word)
        {
            int uniVal = (word - HANGUL_BEGIN_UNICODE);
            int choSungIndex = uniVal/(21*28) ; // 초성 추출 

            return choSungIndex;
        }

        /// <summary>
        /// Position among the 19 initial consonants listed in Unicode order, which is the numbering
        /// getChoSungOfWord produces; -1 means the character is not one of them.
        /// </summary>
        private static int isChoSung(char word)
        {
            char[] choSungs = new char[] { 'ㄱ', 'ㄲ', 'ㄴ', 'ㄷ', 'ㄸ', 'ㄹ', 'ㅁ', 'ㅂ', 
                                 'ㅃ', 'ㅅ', 'ㅆ', 'ㅇ', 'ㅈ', 'ㅉ', 'ㅊ', 'ㅋ', 
                                 'ㅌ', 'ㅍ', 'ㅎ'};
            for (int i = 0; i < choSungs.Length; i++)
            {
                if (word.Equals(choSungs[i]))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Inclusive range check on the complete-syllable block; jamo such as 'ㄱ' lie below it and
        /// give false.
        /// </summary>
        public static bool isHangul(char unicode)
        {
            if (unicode < HANGUL_BEGIN_UNICODE
                || unicode > HANGUL_END_UNICODE) return false;
            return true;
        }

        public static bool isEnglish(char c)
        {
            if (('a' <= c && c <= 'z') || ('A' <= c && c <= 'Z'))
                return true;
            else
                return false;
        }
        public static char ChangeToSmallLetter(char letter)
        {
            return Char.ToLower(letter);
        }


        public static bool isMatchSearchWord(string word, string searchWord){
            if(word == null || searchWord == null || searchWord.Equals(""))
                return false;

            int searchWordLen = searchWord.Length;
            int wordLen = word.Length;
            int i = 0;
            
            // 비교 해야할 단어의 첫글자가 word로 시작하거나, choSung 으로 시작하는 글자를 검색
            List<int> matchSearchStartPos = new List<int>();
            // First pass records candidate start positions. Example: word "홍길동", search "ㄱㄷ": '홍'
            // has index 18 and '동' index 3, so only '길' (index 0, ㄱ) qualifies and the list is
            // [1].
            for (i = 0; i < wordLen; i++)
            {
                int choSungIndex = isChoSung(searchWord[0]);
                if(choSungIndex >= 0)
                {
                    if (choSungIndex == getChoSungOfWord(word[i]))
                        matchSearchStartPos.Add(i);
                }
                else if(isEnglish(searchWord[0]))
                {
                    if (ChangeToSmallLetter(searchWord[0]) == ChangeToSmallLetter(word[i]))
                        matchSearchStartPos.Add(i);
                }
                else
                {
                    if (searchWord[0] == word[i])
                        matchSearchStartPos.Add(i);
                }
            }

            int matchSearchPosCount = matchSearchStartPos.Count();
            for (i = 0; i < matchSearchPosCount; i++)
            {
                int pos = matchSearchStartPos[i];
                if (searchWordLen <= (wordLen - pos))
                {//비교해야할 전체 단어 수가 word 단어 이하여야 한다.
                    int numMatch = 0;
                    // Compares each query character with successive word characters. A consonant
                    // mismatch stops the loop; a letter or other mismatch just leaves numMatch
                    // short, so the position fails either way. Continuing the example, 'ㄱ' meets
                    // '길' and 'ㄷ' meets '동', numMatch reaches 2 and the method returns true.
                    for (int j = 0; j < searchWordLen; j++)
                    {
                        int choSungIndex = isChoSung(searchWord[j]);
                        if (choSungIndex >= 0)
                        {
                            if (choSungIndex == getChoSungOfWord(word[pos]))
                                numMatch++;
                            else
                                break;
                        }
                        else if (isEnglish(searchWord[j]))
                        {
                            if (ChangeToSmallLetter(searchWord[j]) == ChangeToSmallLetter(word[pos]))
                                numMatch++;
                        }
                        else
                        {
                            if (searchWord[j] == word[pos])
                                numMatch++;
                        }
                        pos++;
                    }
                    if (numMatch == searchWordLen)
                        return true;
                }
            }

            // No candidate position held the whole query, which includes every case where the
            // query is longer than the word.
            return false;
        }//isMatchSearchWord
    }
}
