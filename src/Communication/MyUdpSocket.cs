/*
 * Wraps one UDP socket that sends datagrams to a fixed address and port and collects replies on a
 * background thread. SocketInit stores the target, creates the socket and starts ReceiveData. That
 * thread queues each datagram in m_Buffer, and callers drain the queue with GetBuffer under
 * m_Lock. If starting a send fails, the socket is closed and SocketInit runs again, which swaps
 * UdpSocket so the old thread's loop stops.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Threading;

namespace Communication
{
    public class MyUdpSocket
    {
        Socket UdpSocket;
        private string IpAddress;//ip 地址
        private int Port;      //端口
        public List<byte[]> m_Buffer = new List<byte[]>();
        private object m_Lock = new object();//m_Buffer 的锁, 接收线程与调用者共用

        public MyUdpSocket()
        {

        }

        public void SocketInit(string _ip, int _port)
        {
            IpAddress = _ip;
            Port = _port;
            IPEndPoint EndPoint = new IPEndPoint(IPAddress.Parse(IpAddress), Port);//服务器网络节点
            UdpSocket = new Socket(EndPoint.Address.AddressFamily, SocketType.Dgram, ProtocolType.Udp);//创建socket对象

            // Every call starts another receive thread, including the reinit from the send error
            // paths; the thread of the replaced socket then ends.
            BeginReceive();
        }
        public void BeginReceive()
        {
            Thread threadr = new Thread(this.ReceiveData);
            threadr.IsBackground = true;
            threadr.Start(UdpSocket);
        }
        private void ReceiveData(object state)
        {
            Socket socket = (Socket)state;
            // Close on a replaced socket makes a blocking Receive throw, which brings this check
            // round again so the old thread can leave.
            while (socket == UdpSocket)
            {
                try
                {
                    // The socket is never bound explicitly, so until a first send gives it a local
                    // endpoint each pass pauses 500 ms; any Receive error is printed and the loop
                    // retries.
                    if (socket.LocalEndPoint == null)
                        Thread.Sleep(500);
                    byte[] buffer = new byte[1024 * 2048];
                    int Size = socket.Receive(buffer);
                    byte[] recBuff = new byte[Size];
                    Array.Copy(buffer, recBuff, Size);
                    AddQueue(recBuff);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
                Thread.Sleep(50);
            }
        }
        /// <summary>
        /// Udp发送数据
        /// </summary>
        public void SendData(byte[] buf)
        {
            try
            {
                if (buf == null)
                    return;
                // The destination is rebuilt from the address and port saved by SocketInit; only
                // errors thrown while starting the send reach the catch.
                UdpSocket.BeginSendTo(buf, 0, buf.Length, SocketFlags.None, new IPEndPoint(IPAddress.Parse(IpAddress), Port), null, UdpSocket);
            }
            catch
            {
                UdpSocket.Close();
                SocketInit(IpAddress, Port);
            }
        }

        /// <summary>
        /// Udp广播发送数据
        /// </summary>
        /// <param name="port">发送数据的目的端口</param>
        public void BroadCastSend(int port, byte[] buf)
        {
            if (buf == null)
                return;
            try
            {
                UdpSocket.EnableBroadcast = true;
                UdpSocket.BeginSendTo(buf, 0, buf.Length, SocketFlags.None, new IPEndPoint(IPAddress.Broadcast, port), null, UdpSocket);
            }
            catch
            {
                UdpSocket.Close();
                SocketInit(IpAddress, Port);
            }
        }

        /// <summary>
        /// Hands back every queued datagram and replaces m_Buffer with an empty list under the
        /// lock, so each datagram is returned once.
        /// </summary>
        public List<byte[]> GetBuffer()
        {
            List<byte[]> returnValue = new List<byte[]>();
            try
            {
                lock (m_Lock)
                {
                    foreach (var item in m_Buffer)
                    {
                        returnValue.Add(item);
                    }
                    m_Buffer = new List<byte[]>();
                }
            }
            catch
            {

            }
            return returnValue;
        }
        private void AddQueue(byte[] buffer)
        {
            lock (m_Lock)
            {
                // The queue holds at most six datagrams: when a seventh arrives, the six are
                // discarded and the new one starts a fresh list.
                if (m_Buffer.Count > 5)
                    m_Buffer.Clear();
                m_Buffer.Add(buffer);
            }
        }

        public void ClearQueue()
        {
            lock (m_Lock)
                m_Buffer.Clear();
        }

    }
}
