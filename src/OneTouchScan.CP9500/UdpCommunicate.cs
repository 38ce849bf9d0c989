/*
 * Sends and receives UDP datagrams for the scanner link through one socket per local port. Each
 * socket is created on first use and shared by sending and receiving, so replies arrive on the
 * port the datagram was sent from, and datagrams that come between receives wait in the socket.
 * Each receive blocks for at most the given timeout and reports a timeout as null rather than as
 * an exception. GetLocalAddress finds which local address the system would use to reach a host.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace OneTouchScan.CP9500
{
    /// <summary>
    /// スキャナとの UDP 通信
    /// </summary>
    public class UdpCommunicate
    {
        /// <summary>
        /// 自ポート毎のソケット（受信の合間に届いたデータを取りこぼさないよう開いたままにする）
        /// </summary>
        private static readonly Dictionary<int, UdpClient> udpClients = new Dictionary<int, UdpClient>();

        /// <summary>
        /// 自ポートで1件受信します。
        /// </summary>
        /// <param name="myPortNo">自ポート番号</param>
        /// <param name="timeOut">タイムアウト(ミリ秒)</param>
        /// <param name="rcvAddr">送信元IPアドレス</param>
        /// <returns>受信データ（タイムアウト時は null）</returns>
        public static byte[] UdpRecvByteArray(int myPortNo, int timeOut, out string rcvAddr)
        {
            UdpClient udp = GetUdpClient(myPortNo);
            IPEndPoint remote = null;

            rcvAddr = null;
            // The timeout is set on every call because the socket is shared and callers may pass
            // different values; socket errors other than a timeout reach the caller.
            udp.Client.ReceiveTimeout = timeOut;
            try
            {
                byte[] data = udp.Receive(ref remote);
                rcvAddr = remote.Address.ToString();
                return data;
            }
            catch (SocketException e) when (e.SocketErrorCode == SocketError.TimedOut)
            {
                // タイムアウト
                return null;
            }
        }

        /// <summary>
        /// 自ポートから送信先へ送信します。
        /// </summary>
        /// <param name="sendIpAddr">送信先IPアドレス</param>
        /// <param name="sendPortNo">送信先ポート番号</param>
        /// <param name="myPortNo">送信元ポート番号</param>
        /// <param name="sendData">送信データ</param>
        /// <param name="progName">プログラム名（未使用）</param>
        /// <param name="rcvAddr">送信元IPアドレス</param>
        public static void UdpSendByteArray(string sendIpAddr, int sendPortNo, int myPortNo, byte[] sendData, string progName, out string rcvAddr)
        {
            // 受信と同じソケットから送る（応答への返信を別のソケットで取りこぼさない）
            GetUdpClient(myPortNo).Send(sendData, sendData.Length, sendIpAddr, sendPortNo);
            // The out value is the local address on the route to the destination, not an address
            // read from any reply.
            rcvAddr = GetLocalAddress(sendIpAddr, sendPortNo);
        }

        /// <summary>
        /// 送信先へ向かうときのローカルIPアドレスを取得します。
        /// </summary>
        /// <param name="sendIpAddr">送信先IPアドレス</param>
        /// <param name="sendPortNo">送信先ポート番号</param>
        /// <returns>ローカルIPアドレス</returns>
        public static string GetLocalAddress(string sendIpAddr, int sendPortNo)
        {
            using (UdpClient udp = new UdpClient())
            {
                // Connect on a UDP socket sends nothing; it only makes the system choose a route,
                // and the bound local endpoint gives the address. An address that can't be parsed
                // or routed throws here.
                udp.Connect(sendIpAddr, sendPortNo);
                return ((IPEndPoint)udp.Client.LocalEndPoint).Address.ToString();
            }
        }

        /// <summary>
        /// 自ポートのソケットを取得します（初回に作成し、アドレスを再利用可能にして割り当てる）
        /// </summary>
        private static UdpClient GetUdpClient(int myPortNo)
        {
            UdpClient udp;
            lock (udpClients)
            {
                if (!udpClients.TryGetValue(myPortNo, out udp))
                {
                    udp = new UdpClient();
                    udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    udp.Client.Bind(new IPEndPoint(IPAddress.Any, myPortNo));
                    udpClients[myPortNo] = udp;
                }
            }
            return udp;
        }
    }
}
