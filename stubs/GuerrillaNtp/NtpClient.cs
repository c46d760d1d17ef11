// Stand-in for the GuerrillaNtp package, which is not served here: only the members that
// TimeService calls. One SNTP request over UDP to the given server gives the clock offset.
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;

namespace GuerrillaNtp
{
    public class NtpClient : IDisposable
    {
        private static readonly DateTime Epoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private readonly UdpClient _udp;
        private readonly IPEndPoint _endPoint;

        public NtpClient(IPAddress address, int port)
        {
            _endPoint = new IPEndPoint(address, port);
            _udp = new UdpClient(address.AddressFamily);
            _udp.Client.ReceiveTimeout = 1000;
            _udp.Client.SendTimeout = 1000;
        }

        /// <summary>
        /// What to add to the local clock to get the server's: ((t1 - t0) + (t2 - t3)) / 2.
        /// Throws on a time-out or a malformed reply.
        /// </summary>
        public TimeSpan GetCorrectionOffset()
        {
            var request = new byte[48];
            request[0] = 0x1B; // LI 0, version 3, mode 3 (client)
            var t0 = DateTime.UtcNow;
            WriteTimestamp(request, 40, t0);
            _udp.Send(request, request.Length, _endPoint);

            var remote = new IPEndPoint(IPAddress.Any, 0);
            var reply = _udp.Receive(ref remote);
            var t3 = DateTime.UtcNow;

            if (reply.Length < 48 || (reply[0] & 0x07) != 4)
                throw new InvalidDataException("Malformed NTP reply");
            if (ReadTimestamp(reply, 24) != ReadTimestamp(request, 40))
                throw new InvalidDataException("NTP reply does not answer the request");

            var t1 = ToDateTime(ReadTimestamp(reply, 32));
            var t2 = ToDateTime(ReadTimestamp(reply, 40));
            return TimeSpan.FromTicks(((t1 - t0) + (t2 - t3)).Ticks / 2);
        }

        public void Dispose()
        {
            _udp.Dispose();
        }

        private static ulong ReadTimestamp(byte[] buffer, int offset) =>
            BinaryPrimitives.ReadUInt64BigEndian(buffer.AsSpan(offset, 8));

        private static void WriteTimestamp(byte[] buffer, int offset, DateTime time)
        {
            var ticks = (ulong)(time - Epoch).Ticks;
            var seconds = ticks / TimeSpan.TicksPerSecond;
            var fraction = (ticks % TimeSpan.TicksPerSecond << 32) / TimeSpan.TicksPerSecond;
            BinaryPrimitives.WriteUInt64BigEndian(buffer.AsSpan(offset, 8), seconds << 32 | fraction);
        }

        private static DateTime ToDateTime(ulong timestamp)
        {
            var seconds = timestamp >> 32;
            var fraction = timestamp & 0xFFFFFFFF;
            return Epoch.AddTicks((long)(seconds * TimeSpan.TicksPerSecond + (fraction * TimeSpan.TicksPerSecond >> 32)));
        }
    }
}
