// LED控制卡的替身 (stand-in for the LED controller card, a device that is not rebuilt here):
// 在 127.0.0.1:8800 上收 UDP 帧, 按帧的功能码保存或读出 56 字节参数内存, 应答发送者.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace LedCard
{
    public static class Program
    {
        public static void Main()
        {
            byte[] memory = Enumerable.Repeat((byte)0xff, 56).ToArray(); //参数内存, 初始为擦除状态
            UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 8800));
            while (true)
            {
                IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                byte[] frame = udp.Receive(ref sender);
                byte[] answer;
                if (frame.Length > 8 && frame[8] == 0xf5) //设置
                {
                    answer = new byte[18];
                    Array.Copy(frame, answer, Math.Min(frame.Length, 18));
                    bool full = frame.Length == 83 && frame[0] == 0xfe && frame[1] == 0x5c && frame[2] == 0x4b && frame[3] == 0x89;
                    if (full)
                        Array.Copy(frame, 27, memory, 0, 56);
                    answer[17] = (byte)(full ? 49 : 50);
                }
                else if (frame.Length >= 27 && frame[8] == 0xf6) //读取
                {
                    answer = frame.Take(27).Concat(memory).ToArray();
                }
                else
                {
                    Console.WriteLine("收到 {0} 字节, 不应答", frame.Length);
                    continue;
                }
                udp.Send(answer, answer.Length, sender);
                Console.WriteLine("收到 {0} 字节 功能码 {1:X2}, 应答 {2} 字节: {3}", frame.Length, frame[8], answer.Length, BitConverter.ToString(answer));
            }
        }
    }
}
