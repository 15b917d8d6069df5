namespace GroupOffice.Service.TransObject
{
    /// <summary>
    /// One status per user and device resource; no property is null-checked here.
    /// </summary>
    public class XmppPresenceTO 
    {

        /** 사용자 Sequence */
        public string UserSeq { get; set; }

        /** 개별 장치 Resource */
        public string DeviceResource { get; set; }

        /** 접속장치 타입 */
        public XmppDeviceType Device { get; set; }

        /** 상태 */
        public XmppPresenceType Status { get; set; }

    }
}
