/*
 * Sends multipart POST requests and opens a browser page that reports back over local messaging.
 * Post and PostWithHeaders create an HttpWebRequest and pass the form data to PostMultipart, which
 * buffers the body, writes it once the request stream is granted, and then fetches the response
 * with the caller's callback. NavigateAndListen registers a message receiver under a fresh name
 * before opening a window that is given that name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Text;
using System.Windows.Messaging;

#region Web Calls
public sealed class ImageUploader
{
    public ImageUploader()
    {
    }

    public static void Post(Uri url, Dictionary<string, object> postData, Action<string> onResponse)
    {
        // Same as PostWithHeaders with no extra headers.
        ImageUploader.PostWithHeaders(url, postData, null, onResponse);
    }
    public static void PostWithHeaders(Uri url, Dictionary<string, object> postData, Dictionary<string, string> headers, Action<string> onResponse)
    {
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
        if (headers != null)
            foreach (KeyValuePair<string, string> kvp in headers)
                request.Headers[kvp.Key] = kvp.Value;
        request.PostMultipart(postData, (iar) =>
        {
            // Runs once the response arrives: the whole body is read as text and handed to
            // onResponse, then the response and reader are disposed.
            using var response = (HttpWebResponse)request.EndGetResponse(iar);
            using var reader = new StreamReader(response.GetResponseStream());
            onResponse(reader.ReadToEnd());
        });
    }

    public static void NavigateAndListen(string mode, string payload, int width, int height, Action onSuccess, Action onFailure)
    {
        if (mode != "email" && mode != "phone")
            throw new Exception();

        string baseUrl = "http://oauth.vk.com";

        // A GUID with its hyphens removed and lowercased, 32 hex characters, names the receiver
        // and is passed to the page as the inbox parameter.
        string id = Guid.NewGuid().ToString().Replace("-", string.Empty).ToLower();

        LocalMessageReceiver inbox = new LocalMessageReceiver(id, ReceiverNameScope.Global, LocalMessageReceiver.AnyDomain);
        inbox.MessageReceived += (sender, e) =>
                {
                    // A message exactly equal to "null" counts as failure; any other text counts
                    // as success.
                    if (e.Message == "null")
                        onFailure();
                    else
                        onSuccess();
                };
        // Listening starts before navigation so that a reply from the opened page is not missed.
        inbox.Listen();

        System.Windows.Browser.HtmlPage.Window.Navigate(
            new Uri(baseUrl + "/auth.html?settings="
                + mode
                + "&inbox="
                + id, UriKind.Absolute), "_blank"
        );
    }
}
#endregion

#region WebRequest Helpers
public static class HttpRequestExtensions
{
    public static void PostMultipart(this HttpWebRequest request, object requestParamsWithMedia, AsyncCallback callback)
    {
        request.Method = "POST";
        // create a boundary
        string boundary = "BWA" + DateTime.Now.Ticks.ToString();
        request.ContentType = "multipart/form-data; boundary=" + boundary;
        MultipartBody body = new MultipartBody(requestParamsWithMedia, boundary);
        // The body is fully built here so that its length can be set before the request stream is
        // requested.
        request.ContentLength = body.GetLength();
        request.BeginGetRequestStream((iar) =>
            {
                HttpWebRequest webRequest = (HttpWebRequest)iar.AsyncState;
                Stream requestStream = webRequest.EndGetRequestStream(iar);
                body.CopyTo(requestStream);
                requestStream.Close();
                webRequest.BeginGetResponse(callback, webRequest);
            }, request);
    }
    public static void BeginPost(this HttpWebRequest request, AsyncCallback callback)
    {
        request.Method = "POST";
        // Sends a POST with an empty body, because the request stream is opened and closed without
        // being written to.
        request.BeginGetRequestStream((iar) =>
        {
            HttpWebRequest webRequest = (HttpWebRequest)iar.AsyncState;
            Stream requestStream = webRequest.EndGetRequestStream(iar);
            requestStream.Close();
            webRequest.BeginGetResponse(callback, webRequest);
        }, request);
    }
}

public sealed class BinaryMessage
{
    public byte Kind;
    public byte[] Payload;
    internal bool IsValid;

    public string PayloadAsText()
    {
        return System.Text.Encoding.UTF8.GetString(Payload, 0, Payload.Length);
    }
}
#endregion
