// Stand-in for the EMS license server: it listens on 127.0.0.1 at the port given to it and refuses
// every request (403 Forbidden). No license is ever granted.
using System;
using System.Net;
using System.Threading;

public static class LicenseServerStandIn
{
    public static void Main(string[] args)
    {
        var port = int.Parse(args[0]);
        Start(port);
        Console.WriteLine("EMS license server stand-in refusing every request at http://127.0.0.1:" + port + "/");
        Thread.Sleep(Timeout.Infinite);
    }

    public static HttpListener Start(int port)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    var context = listener.GetContext();
                    context.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                    context.Response.Close();
                }
            }
            catch (Exception) when (!listener.IsListening)
            {
            }
        }) { IsBackground = true }.Start();
        return listener;
    }
}
