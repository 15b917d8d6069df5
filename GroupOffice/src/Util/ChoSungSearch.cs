/*
 * Matches a search string inside a text under three rules. A Hangul initial-consonant letter in
 * the search matches any syllable that starts with that consonant. An ASCII letter matches either
 * case. Any other character must be equal. isMatchSearchWord first collects every position whose
 * character matches the search's first character, then tests the whole search string at each of
 * those positions and returns true at the first full match.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace GroupOffice.Util
{
    /// <summary>
    /// 2012.06.19
    /// 초성검색을 위한 클래스
    /// </summary>
    class ChoSungSearch
    {
        /// <summary>
        /// Bounds of the precomposed Hangul syllable block, U+AC00 to U+D7A3.
        /// </summary>
        private const char HANGUL_BEGIN_UNICODE = '가';
        private const char HANGUL_END_UNICODE = '힣';

        /// <summary>
        /// Syllables are ordered by initial, then by 21 vowels, then by 28 finals, so each initial
        /// spans 21 × 28 = 588 code points. Example: '나' is 1176 past '가', and 1176 / 588 = 2, the
        /// index of ㄴ in isChoSung's table.
        /// </summary>
        private static int getChoSungOfWord(char word)
        {

            int diff = word - HANGUL_BEGIN_UNICODE;
            return diff / 588;
        }

        /// <summary>
        /// Returns the index among the 19 initial-consonant letters, listed in the same order the
        /// syllable block uses for initials, so the result compares directly with getChoSungOfWord;
        /// -1 means the character is not one of them.
        /// </summary>
        private static int isChoSung(char word)
        {
            char[] ChoSung = new char[19] { 'ㄱ', 'ㄲ', 'ㄴ', 'ㄷ', 'ㄸ', 'ㄹ', 'ㅁ', 'ㅂ', 'ㅃ', 'ㅅ', 'ㅆ', 'ㅇ', 'ㅈ', 'ㅉ', 'ㅊ', 'ㅋ', 'ㅌ', 'ㅍ', 'ㅎ' };
            for (int i = 0; i < ChoSung.Length; i++)
            {
                if (word == ChoSung[i])
                {
                    return i;
                }
            }
            return -1;
        }

        public static bool isHangul(char unicode)
        {
            if (unicode < HANGUL_BEGIN_UNICODE)
                return false;

            if (unicode > HANGUL_END_UNICODE)
                return false;

            return true;
        }

        /// <summary>
        /// Only ASCII letters count here; letters of other alphabets fall through to exact
        /// comparison.
        /// </summary>
        public static bool isEnglish(char c)
        {
            if ('a' <= c && c <= 'z')
            {
                return true;
            }
            else if ('A' <= c && c <= 'Z')
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static char ChangeToSmallLetter(char letter)
        {
            return Char.ToLower(letter);
        }

        /// <summary>
        /// A null text, a null search or an empty search gives false; an empty text yields no
        /// candidates and also gives false.
        /// </summary>
        public static bool isMatchSearchWord(string word, string searchWord)
        {
            if (word == null || searchWord == null || "".Equals(searchWord))
                return false;

            //검색단어 길이구함
            int iSearchWordLength = searchWord.Length;

            // 찾을 문장길이
            int wordLength = word.Length;

            int i = 0;

            // First pass: collects the positions that match searchWord[0] by the same three rules
            // the second pass uses.
            List<int> search = new List<int>();
            // 시작 문자가 초성인지 먼저 판단
            // 초성이면 초성과 연관있는 문장의 첫번째 글자를 뽑아서 List에 인덱스를 추가
            for (i = 0; i < wordLength; i++)
            {
                // 검색// 찾는 단어//의 첫번째 글자를 추출
                int c = isChoSung(searchWord[0]);
                //초성의 인덱스를 얻어옴
                if (c >= 0)
                {
                    // 첫글자가 초성인 경우 초성과 연관된 글자의 첫글자를 찾기
                    if (c == getChoSungOfWord(word[i]))
                    {
                        // 찾으려는 위치를 리스트에 추가
                        search.Add(i);
                    }
                }
                else if (isEnglish(searchWord[0]))
                {
                    if (ChangeToSmallLetter(searchWord[0]) == ChangeToSmallLetter(word[i]))
                    {
                        search.Add(i);
                    }
                }
                else
                {
                    if (searchWord[0] == word[i])
                    {
                        search.Add(i);
                    }
                }
            }

            int size = search.Count(); // list size 이 사이즈 만큼 for()

            // A candidate is tested only if the whole search fits before the end of the text.
            // Example: for text "홍길동" and search "ㄱㄷ", candidate 1 (길) passes because 2 ≤ 3 − 1.
            // Then ㄱ matches 길 and ㄷ matches 동, so iAddressing reaches 2 and the result is true.
            for (int j = 0; j < size; j++)
            {
                // 찾은 위치
                int iPosition = search[j];
                // 찾을 단어의 길이가 전체 단어의 길이보다 크다면 실행X
                if (iSearchWordLength <= (wordLength - iPosition))
                {
                    // 하나씩 맞는지 확인해 나갈 변수
                    int iAddressing = 0;

                    // 찾을 문장에 하나씩 맞는지 확이
                    for (int k = 0; k < iSearchWordLength; k++)
                    {
                        int cc = isChoSung(searchWord[k]);
                        if (cc >= 0)
                        {
                            // 초성 일때
                            if (cc == getChoSungOfWord(word[iPosition]))
                            {
                                // 맞으면 증가
                                iAddressing++;
                            }
                            else
                            {
                                // An initial-consonant mismatch stops early; for the other two
                                // rules a mismatch only leaves iAddressing short, so the outcome
                                // is the same.
                                break; // 틀리면 나감
                            }
                        }
                        else if (isEnglish(searchWord[k]))
                        {
                            if (ChangeToSmallLetter(searchWord[k]) == ChangeToSmallLetter(word[iPosition]))
                            {
                                iAddressing++;
                            }
                        }
                        else
                        {
                            //일반문자 일 때
                            if (searchWord[k] == word[iPosition])
                            {
                                // 맞으면 증가
                                iAddressing++;
                            }
                        }
                        iPosition++;
                    }
                    // True only when every search character matched in sequence from this
                    // position.
                    if (iAddressing == iSearchWordLength)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
