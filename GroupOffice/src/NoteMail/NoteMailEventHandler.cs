namespace GroupOffice.NoteMail
{
    /// <summary>
    /// 쪽지 목록 갱신 이벤트 : 새 쪽지 알림, 쪽지 삭제 시 열려 있는 쪽지 목록 창에 알린다.
    /// </summary>
    public class NoteMailEventHandler
    {
        public delegate void NoteMailEvent(object obj);

        /// <summary>
        /// Starts with an empty handler, so Notify can be raised when nobody subscribes without
        /// checking for null.
        /// </summary>
        public event NoteMailEvent Notify = delegate { };

        private static NoteMailEventHandler instance = null;

        public static NoteMailEventHandler Instance()
        {
            if (instance == null)
            {
                instance = new NoteMailEventHandler();
            }
            return instance;
        }

        public void NoteMailReflash(object obj)
        {
            Notify(obj);
        }
    }
}
