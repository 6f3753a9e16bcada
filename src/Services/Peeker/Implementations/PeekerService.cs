using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using EVLAREL.ZenneVel.Common;
using EVLAREL.ZenneVel.Services.Peeker.Data;
using EVLAREL.ZenneVel.Services.Peeker.Interfaces;

namespace EVLAREL.ZenneVel.Services.Peeker.Implementations;

public class PeekerService(HttpClient httpClient) : IPeekerService
{
    public async Task<string?> GetIpFromGoogleDns(string host, CancellationToken cancellationToken)
    {
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Get,
                $"{ResourceMirrorUrls.DnsOverHttpsUrl}?name={Uri.EscapeDataString(host)}&type=A");
            request.Headers.Accept.ParseAdd("application/dns-json");
            using var response = await httpClient.SendAsync(request, cancellationToken);
            response.EnsureSuccessStatusCode();
            await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken);
            using var json = await JsonDocument.ParseAsync(stream, cancellationToken: cancellationToken);
            if (!json.RootElement.TryGetProperty("Answer", out var answers))
                return null;
            // Type 1 is an A record; CNAME entries before it are skipped.
            return answers.EnumerateArray()
                .Where(a => a.GetProperty("type").GetInt32() == 1)
                .Select(a => a.GetProperty("data").GetString())
                .FirstOrDefault();
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Query: "SAMP" + IPv4 bytes + port (LE) + 'i'. The reply repeats these 11 bytes, then the
    /// password byte and the player count (uint16 LE).
    /// </summary>
    public async Task<ServerInfo?> GetServerOnline(string ip, int port, CancellationToken cancellationToken)
    {
        if (!IPAddress.TryParse(ip, out var address) || address.AddressFamily != AddressFamily.InterNetwork)
            return null;

        var query = new byte[11];
        "SAMP"u8.CopyTo(query);
        address.GetAddressBytes().CopyTo(query, 4);
        BinaryPrimitives.WriteUInt16LittleEndian(query.AsSpan(8), (ushort)port);
        query[10] = (byte)'i';

        try
        {
            using var udp = new UdpClient();
            udp.Connect(address, port);
            await udp.SendAsync(query, cancellationToken);
            var reply = (await udp.ReceiveAsync(cancellationToken)).Buffer;
            if (reply.Length < 14 || !reply.AsSpan(0, 11).SequenceEqual(query))
                return null;
            return new ServerInfo(BinaryPrimitives.ReadUInt16LittleEndian(reply.AsSpan(12)), reply[11] != 0);
        }
        catch (Exception ex) when (ex is SocketException or OperationCanceledException)
        {
            return null;
        }
    }
}
