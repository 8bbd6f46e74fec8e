/*
 * Checks TimeChecker.IsTimeValid against a local HTTP listener that replies with JSON whose
 * datetime field is the current UTC time moved by an offset. Serve starts the listener on a free
 * loopback port and, on a background task, answers one request per given status in order, then
 * stops. The tests cover an offset inside and outside the hour, a port with nothing listening, and
 * ten failing replies before an OK.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ObtaVio.Licensing.Utils;
using Xunit;

/// <summary>
/// TimeChecker against a time service that the test answers itself on 127.0.0.1.
/// </summary>
public class TimeCheckerTests
{
    private static Int32 FreePort()
    {
        // Binding to port 0 lets the system pick an unused port, which is read back and released
        // for the listener to use.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>
    /// Answers one request per status with a reference time of now plus the offset, and returns
    /// the URL to ask.
    /// </summary>
    private static String Serve(TimeSpan offset, params HttpStatusCode[] statuses)
    {
        var url = $"http://127.0.0.1:{FreePort()}/";
        var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        Task.Run(() =>
        {
            foreach (var status in statuses)
            {
                var context = listener.GetContext();
                // The time is written with the round-trip "o" format, and the doubled braces in
                // the interpolated string produce the literal JSON braces.
                var body = Encoding.UTF8.GetBytes($"{{\"datetime\":\"{DateTimeOffset.UtcNow.Add(offset):o}\"}}");
                context.Response.StatusCode = (Int32)status;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            listener.Stop();
        });
        return url + "api/timezone/Etc/GMT";
    }

    [Theory]
    [InlineData(50, true)]
    [InlineData(-70, false)]
    public void ReferenceWithinTheHourIsValid(Int32 minutesOff, Boolean valid)
    {
        var checker = new TimeChecker { TimeServerUrl = Serve(TimeSpan.FromMinutes(minutesOff), HttpStatusCode.OK) };

        Assert.Equal(valid, checker.IsTimeValid());
    }

    [Fact]
    public void NothingListeningThrowsTimeCheckException()
    {
        var checker = new TimeChecker { TimeServerUrl = $"http://127.0.0.1:{FreePort()}/api/timezone/Etc/GMT" };

        Assert.Throws<TimeCheckException>(() => checker.IsTimeValid());
    }

    [Fact]
    public void AnOkAnswerAfterTenFailuresIsRead()
    {
        var statuses = new HttpStatusCode[11];
        // Ten ServiceUnavailable replies come before the single OK, so the check passes only if
        // TimeChecker keeps asking through at least ten failures.
        Array.Fill(statuses, HttpStatusCode.ServiceUnavailable, 0, 10);
        statuses[10] = HttpStatusCode.OK;
        var checker = new TimeChecker { TimeServerUrl = Serve(TimeSpan.Zero, statuses) };

        Assert.True(checker.IsTimeValid());
    }
}
