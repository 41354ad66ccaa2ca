using System;
using System.Collections.Generic;

/// <summary>
/// The plug-in's strings, looked up by number: its type id, the Microsoft-account sign-in, the
/// token check and OneNote's page upload (a multipart POST whose first part is the page's HTML,
/// then one part per file named part1, part2 …), its XML element names, resource names and keys.
/// The setting ONENOTE_SERVICE_URI (environment) puts one address, e.g. the stand-in's
/// (stubs/OneNoteServer), in place of the three service hosts.
/// </summary>
internal static class StringTable
{
    private const string Boundary = "OneNoteActionPartBoundary";

    private static readonly string[] Hosts = { "https://login.live.com", "https://apis.live.net", "https://www.onenote.com" };

    private static readonly Dictionary<int, string> Strings = new Dictionary<int, string>
    {
        { 882667696, "BB4A9620-FDE2-485E-9D1E-F60A0CB5DDBA" },
        // sign-in page, its redirect (carrying #access_token=…), the token check
        { 882667822, "https://login.live.com/oauth20_authorize.srf?client_id=YOUR_CLIENT_ID&scope=wl.signin%20office.onenote_create&response_type=token&redirect_uri=https://login.live.com/oauth20_desktop.srf" },
        { 882668020, "https://login.live.com/oauth20_desktop.srf" },
        { 882668028, "#" },
        { 882667557, "access_token=" },
        { 882667529, "access_token" },
        { 882668796, "https://apis.live.net/v5.0/me?access_token={0}" },
        { 882669345, "GET" },
        // page upload
        { 882668652, "https://www.onenote.com/api/v1.0/me/notes/pages" },
        { 882668633, "POST" },
        { 882668628, "multipart/form-data; boundary=" + Boundary },
        { 882668702, "Authorization" },
        { 882668770, "Bearer " },
        { 882668049, "--" + Boundary + "\r\nContent-Disposition: form-data; name=\"Presentation\"\r\nContent-Type: text/html\r\n\r\n<!DOCTYPE html>\r\n<html>\r\n<head>\r\n<title>{0}</title>\r\n<meta name=\"created\" content=\"{1}\" />\r\n</head>\r\n<body>\r\n" },
        { 882668883, "yyyy-MM-dd'T'HH:mm:sszzz" },
        { 882668303, ".PDF" },
        { 882668971, "<object data-attachment=\"{0}\" data=\"name:part{1}\" type=\"application/pdf\" />\r\n" },
        { 882669047, "<p>{0} {1}</p>\r\n" },
        { 882669016, "<img src=\"name:part{0}\" alt=\"{1} {2}\" />\r\n" },
        { 882668545, "</body>\r\n</html>\r\n" },
        { 882668314, "--" + Boundary + "\r\nContent-Disposition: form-data; name=\"part{0}\"\r\nContent-Type: application/pdf\r\n\r\n" },
        { 882668429, "--" + Boundary + "\r\nContent-Disposition: form-data; name=\"part{0}\"\r\nContent-Type: application/octet-stream\r\n\r\n" },
        { 882668342, "\r\n" },
        { 882668083, "--" + Boundary + "--\r\n" },
        // settings file
        { 882669100, "OneNoteAction" },
        { 882669548, "Version" },
        { 882669462, "1.0" },
        { 882669566, "Name" },
        { 882669557, "Id" },
        { 882669104, "D" },
        { 882669506, "Title" },
        { 882669534, "AccessToken" },
        { 882668331, "Scanned document" },
        { 882667773, "OneNoteTokenPassword" },
        { 882667759, "OneNoteTokenSalt" },
        // resources
        { 882669064, "OneNoteAction.Properties.Resources" },
        { 882669153, "PrimaryMessage" },
        { 882669123, "SecondaryMessage" },
        { 882669218, "TertiaryMessage" },
        { 882669195, "LoginFailedMessage" },
        { 882669201, "AttachmentLabel" },
        { 882667691, "AuthenticationForm" },
        { 882667615, "$this" },
        { 882667586, "browserPanel" },
        { 882667548, "webBrowser" },
        { 882667633, "messageLabel" },
        { 882667618, "cancelButton" },
    };

    internal static string t(int id)
    {
        string text = Strings[id];
        string service = Environment.GetEnvironmentVariable("ONENOTE_SERVICE_URI");
        if (service != null)
        {
            foreach (string host in Hosts)
            {
                text = text.Replace(host, service);
            }
        }
        return text;
    }
}
