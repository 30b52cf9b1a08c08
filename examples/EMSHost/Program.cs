// Example: does IIS's part for the EMS and no more. It opens WebDriveServer.svc (basicHttpBinding) and
// serves the Web API over an HttpListener through HttpServer, configured by the EMS's own start class,
// both on 127.0.0.1, until it is stopped.
using System;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using EMS.Impl;
using EMS.Impl.RegionalService;
using SpExec.WebDrive.WebRole.Service;

class Program
{
    static void Main()
    {
        var settings = ConfigurationManager.AppSettings;
        var serviceUri = new Uri("http://127.0.0.1:" + settings["WebDriveServerPort"] + "/WebDriveServer.svc");
        var host = new ServiceHost(typeof(WebDriveServer), serviceUri);
        // The empty relative address puts the endpoint at the base URI itself.
        host.AddServiceEndpoint(typeof(ISELiveService), new BasicHttpBinding(), "");
        // Open returns once the host is listening, and WCF then serves requests on its own while
        // the main thread stays in the request loop below.
        host.Open();

        var config = new HttpConfiguration();
        EMSStartup.Register(config);
        // HttpServer is the Web API pipeline as a message handler, so HttpMessageInvoker can pass
        // it requests in memory with no hosting layer in between.
        var invoker = new HttpMessageInvoker(new HttpServer(config));
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + settings["WebApiPort"] + "/");
        listener.Start();

        Console.WriteLine("WebDriveServer: " + serviceUri);
        Console.WriteLine("Web API: " + "http://127.0.0.1:" + settings["WebApiPort"] + "/ (api/test, the storage account at " + settings["StorageAccountBaseURL"] + ")");
        // The loop never ends: GetContext blocks until a request arrives, and each request goes to
        // the thread pool so that a slow one does not hold up the next.
        while (true)
        {
            var context = listener.GetContext();
            Task.Run(() => Serve(invoker, context));
        }
    }

    static async Task Serve(HttpMessageInvoker invoker, HttpListenerContext context)
    {
        try
        {
            // The listener's request is rebuilt as an HttpRequestMessage: first the method and the
            // full URL, then the body as a stream, then the headers.
            var request = new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), context.Request.Url);
            if (context.Request.HasEntityBody)
            {
                request.Content = new StreamContent(context.Request.InputStream);
            }
            foreach (string name in context.Request.Headers)
            {
                // The request header collection refuses content headers such as Content-Type, so
                // they are tried on the content instead; when there is no body there is no
                // content, and they are dropped.
                if (!request.Headers.TryAddWithoutValidation(name, context.Request.Headers.GetValues(name)))
                {
                    request.Content?.Headers.TryAddWithoutValidation(name, context.Request.Headers.GetValues(name));
                }
            }

            using (var response = await invoker.SendAsync(request, CancellationToken.None))
            {
                // Status and content type are set before the body is copied, because the listener
                // sends its headers when the first body bytes go out.
                context.Response.StatusCode = (int)response.StatusCode;
                if (response.Content != null)
                {
                    // Of the response headers, only Content-Type is carried over.
                    context.Response.ContentType = response.Content.Headers.ContentType?.ToString();
                    await response.Content.CopyToAsync(context.Response.OutputStream);
                }
            }
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine(ex);
            // Any failure is written to standard error and answered with status 500.
            context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
        }
        // Close runs after both success and failure, so the client always gets an answer.
        context.Response.Close();
    }
}
