namespace GroupOffice.NoteMail
{
    /// <summary>
    /// 쪽지 받는 사람 (쪽지 쓰기 창에 넣어 줄 이름, 이메일)
    /// </summary>
    public class ToMailUser
    {
        public string email { get; set; }
        public string name { get; set; }
    }
}
