/*
 * Singleton gate that runs a request callback for a URL only when no earlier request for that URL
 * is pending. CompleteTask must be called with the same URL before the next request for it runs.
 */
using System;
using System.Collections.Generic;

namespace GroupOffice.NoteMail
{
    /// <summary>
    /// 쪽지 페이지 요청 관리 : 같은 url 의 요청은 그 페이지가 완료(CompleteTask)될 때까지 다시 보내지 않는다.
    /// </summary>
    public class NoteMailReqeustManager
    {
        private static NoteMailReqeustManager instance = null;

        private List<string> mRequestUrls = new List<string>();

        public static NoteMailReqeustManager GetInstance()
        {
            if (instance == null)
            {
                instance = new NoteMailReqeustManager();
            }
            return instance;
        }

        public void RequestCommand(Action requestCall, string url)
        {
            // The check and the add happen under one lock, so two threads cannot both pass for the
            // same URL.
            lock (mRequestUrls)
            {
                if (mRequestUrls.Contains(url))
                {
                    return;
                }
                mRequestUrls.Add(url);
            }
            // Runs outside the lock, so a slow callback does not hold up requests for other URLs.
            requestCall();
        }

        public void CompleteTask(string url)
        {
            lock (mRequestUrls)
            {
                mRequestUrls.Remove(url);
            }
        }
    }
}
