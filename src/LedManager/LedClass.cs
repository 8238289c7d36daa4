/*
 * Describes one LED display. The XmlAttribute fields carry its saved settings for XML files, while
 * the ignored fields hold runtime state such as its UDP link. When CommunicationType is 0, the
 * display talks over a MyUdpSocket on port 8800 that is created when first needed; for other
 * values, sending and reading do nothing.
 */
using Communication;
using System.Collections.Generic;
using System.Timers;
using System.Xml.Serialization;

namespace LedManager
{
    public class LedClass
    {
        [XmlAttribute]
        public string LedName;
        [XmlAttribute]
        public int LedColor;
        [XmlAttribute]
        public string LedIp;
        [XmlAttribute]
        public int LedXpoint;
        [XmlAttribute]
        public int LedYpoint;
        [XmlAttribute]
        public int LedWidth;
        [XmlAttribute]
        public int LedHeight ;
        [XmlIgnore]
        public int LedOnline;
        [XmlIgnore]
        public MyUdpSocket Udpsk;
        [XmlIgnore]
        [XmlAttribute]
        public string VoiceText;
        [XmlAttribute]
        public int VoiceInterface;
        [XmlIgnore]
        public int PageNum;
        [XmlAttribute]
        public int CommunicationType;
        [XmlAttribute]
        public string LedCode;

        public LedClass()
        {

        }

        /// <summary>
        /// 初始化异步Socket
        /// </summary>
        public void SocketInit()
        {
            if (this.CommunicationType==0)
            {
                Udpsk = new MyUdpSocket();
                Udpsk.SocketInit(this.LedIp, 8800);
            }
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="buf">发送的数据</param>
        public void SendData(byte[] buf)
        {
            if (this.CommunicationType==0)
            {
                // The socket is created lazily, so the first send also starts the receive thread.
                if (Udpsk == null)
                    SocketInit();
                Udpsk.SendData(buf);
            }
        }

        public List<byte[]> GetData()
        {
            List<byte[]> returnValues = new List<byte[]>();
            if (this.CommunicationType == 0)
            {
                // When no socket exists yet, this call only creates it and returns an empty list;
                // replies show up on later calls.
                if (Udpsk != null)
                {
                    returnValues = Udpsk.GetBuffer();
                }
                else
                    SocketInit();
            }
            return returnValues;
        }

    }
}
