/*
 * Builds the raw HTTP/1.1 response, headers plus a self-contained HTML page, that the local
 * listener returns to the browser after the Google Drive sign-in redirect. Response maps the
 * parsed callback to one of four states, picks the matching localisable words from
 * GoogleDriveCallbackText, HTML-encodes every text field and fills a fixed template. It then
 * prefixes a header with the exact UTF-8 byte length of the body. The two records carry only text,
 * so a translated page needs only another GoogleDriveCallbackText instance.
 */
using System.Net;

namespace ValteVik.Windows.Integrations;

/// <summary>The words shown on the sign-in complete page. Every field is HTML-encoded before it reaches the browser.</summary>
public sealed record GoogleDriveCallbackText(
    string Language,
    GoogleDriveCallbackMessage Received,
    GoogleDriveCallbackMessage Cancelled,
    GoogleDriveCallbackMessage Failed,
    GoogleDriveCallbackMessage Invalid,
    string Return,
    string Next,
    string Close)
{
    /// <summary>The English words for the page.</summary>
    public static GoogleDriveCallbackText English { get; } = new(
        Language: "en",
        Received: new GoogleDriveCallbackMessage(
            Title: "Authorization response received",
            Detail: "Return to ValteVik to check the result. The app is completing your Google Drive connection."),
        Cancelled: new GoogleDriveCallbackMessage(
            Title: "Authorization cancelled",
            Detail: "Google Drive authorization was not completed. You can try connecting again in ValteVik."),
        Failed: new GoogleDriveCallbackMessage(
            Title: "Authorization not completed",
            Detail: "Google Drive could not complete authorization. Return to ValteVik to try again."),
        Invalid: new GoogleDriveCallbackMessage(
            Title: "Unable to verify this request",
            Detail: "This authorization request is invalid or has expired. Start a new connection in ValteVik."),
        Return: "Return to ValteVik",
        Next: "Switch to ValteVik to check your connection or try again.",
        Close: "You can safely close this tab.");
}

/// <summary>One part of the sign-in complete message.</summary>
public sealed record GoogleDriveCallbackMessage(string Title, string Detail);

/// <summary>Builds the small local page shown after the sign-in redirect.</summary>
internal static class GoogleDriveCallbackPage
{
    /// <summary>
    /// The mark is inserted into the page verbatim, without encoding, so it must stay well-formed
    /// markup. Being inline SVG rather than an image URL, it needs no fetch, which the page's
    /// default-src 'none' policy would block.
    /// </summary>
    private const string BrandMark = """
        <svg xmlns="http://www.w3.org/2000/svg" viewBox="0 0 32 32">
          <!-- The same mark StepRenderer draws on every captured step: a red focus ring
               with the cursor's tip near its centre, on a near-black plate. -->
          <rect width="32" height="32" rx="7" fill="#08080A"/>
          <circle cx="16" cy="16" r="9" fill="none" stroke="#EC3013" stroke-width="3"/>
          <path d="M13 10 L13 22 L16.2 18.9 L18.3 23.4 L20.3 22.4 L18.2 18.1 L22.6 18.1 Z"
                fill="#FFFFFF" stroke="#08080A" stroke-width="1" stroke-linejoin="round"/>
        </svg>
        """;

    /// <summary>
    /// Returns the full response bytes, status line included, so they can be written to the
    /// connection as they are. A null callback means no usable callback was parsed and yields the
    /// invalid page.
    /// </summary>
    internal static byte[] Response(
        GoogleDriveCallbackText copy,
        GoogleDriveOAuthCallback? callback)
    {
        // Arms are tried in order, so a callback carrying both a code and a denial counts as
        // received. A property pattern never matches null, so null reaches its own arm. A non-null
        // callback with no code and no denial falls through to failed.
        var (state, mark, message) = callback switch
        {
            { Code: not null } => ("received", "✓", copy.Received),
            { Denied: true } => ("cancelled", "−", copy.Cancelled),
            null => ("invalid", "!", copy.Invalid),
            _ => ("failed", "!", copy.Failed),
        };
        // Encoded once and reused in both the tab title and the heading.
        var title = Encode(message.Title);
        // WebUtility.HtmlEncode also escapes double quotes, so the same string can sit inside the
        // double-quoted aria-label attribute and in element text.
        var close = Encode(copy.Return);

        // With $$, only doubled braces are interpolation holes, so the single braces of the CSS
        // stay literal. The state becomes the class on main. The .cancelled, .failed and .invalid
        // rules turn the status circle amber, while received keeps the green default.
        var body = $$"""
        <!doctype html>
        <html lang="{{Encode(copy.Language)}}">
        <head>
          <meta charset="utf-8">
          <meta name="viewport" content="width=device-width, initial-scale=1">
          <meta name="color-scheme" content="dark">
          <title>{{title}} · ValteVik</title>
          <style>
            * { box-sizing: border-box; }
            :root { color-scheme: dark; --bg: #161719; --card: #212225; --ink: #f1f1f3; --muted: #aaaeb7; --line: #34363b; --soft: #2b2d31; }
            body { margin: 0; min-height: 100vh; min-height: 100svh; padding: 32px 20px; display: grid; place-items: center; background: var(--bg); color: var(--ink); font: 16px/1.65 -apple-system, BlinkMacSystemFont, "Segoe UI", sans-serif; -webkit-font-smoothing: antialiased; }
            main { width: 100%; max-width: 480px; padding: 36px; background: var(--card); border: 1px solid var(--line); border-radius: 24px; box-shadow: 0 18px 64px #00000009; }
            .brand { display: flex; align-items: center; gap: 10px; font-size: 16px; font-weight: 600; letter-spacing: -.3px; }
            .mark { display: block; width: 32px; height: 32px; flex: 0 0 32px; }
            .mark svg { display: block; width: 100%; height: 100%; }
            .service { margin: 0 0 12px; color: var(--muted); font-size: 13px; font-weight: 500; }
            .status { display: grid; place-items: center; width: 56px; height: 56px; margin: 36px 0 24px; border-radius: 50%; background: #233a30; color: #93d1ae; font-size: 28px; font-weight: 500; }
            .cancelled .status, .failed .status, .invalid .status { background: #3b3122; color: #eac27e; }
            h1 { margin: 0 0 12px; font-size: 28px; line-height: 1.35; font-weight: 600; letter-spacing: -.6px; overflow-wrap: anywhere; text-wrap: balance; }
            .description { margin: 0; color: var(--muted); }
            .next { margin-top: 28px; padding: 18px 20px; border-radius: 14px; background: var(--soft); }
            .next strong { display: block; margin-bottom: 4px; font-size: 15px; font-weight: 600; }
            .next p { margin: 0; color: var(--muted); font-size: 14px; }
            footer { margin-top: 24px; color: var(--muted); font-size: 12px; }
            @media (max-width: 400px) { main { padding: 26px; } h1 { font-size: 25px; } }
          </style>
        </head>
        <body>
          <main class="{{state}}">
            <div class="brand"><span class="mark" aria-hidden="true">{{BrandMark}}</span>ValteVik</div>
            <div class="status" aria-hidden="true">{{mark}}</div>
            <p class="service">Google Drive</p>
            <h1>{{title}}</h1>
            <p class="description">{{Encode(message.Detail)}}</p>
            <section class="next" aria-label="{{close}}">
              <strong>{{close}}</strong>
              <p>{{Encode(copy.Next)}}</p>
            </section>
            <footer>{{Encode(copy.Close)}}</footer>
          </main>
        </body>
        </html>
        """;

        // Only a received code gets 200; every other state, including the user cancelling, is sent
        // as 400.
        var status = state == "received" ? "200 OK" : "400 Bad Request";
        // Content-Length must count bytes, not chars. For example, the ✓ mark is one char but
        // three UTF-8 bytes, so body.Length would undercount. The invariant culture keeps the
        // number in plain ASCII digits.
        var length = System.Text.Encoding.UTF8
            .GetByteCount(body)
            .ToString(global::System.Globalization.CultureInfo.InvariantCulture);
        // The trailing blank line (CRLF CRLF) ends the headers. Connection: close tells the
        // browser no further request will be read on this socket. The policy permits no scripts
        // and only the inline style block.
        var header = $"HTTP/1.1 {status}\r\nContent-Type: text/html; charset=utf-8\r\nContent-Length: {length}\r\n" +
            "Cache-Control: no-store\r\n" +
            "Content-Security-Policy: default-src 'none'; style-src 'unsafe-inline'; base-uri 'none'; frame-ancestors 'none'; form-action 'none'\r\n" +
            "Referrer-Policy: no-referrer\r\nX-Content-Type-Options: nosniff\r\nConnection: close\r\n\r\n";
        // Header and body are joined before encoding, so the header's byte count matches the body
        // bytes that follow it.
        return System.Text.Encoding.UTF8.GetBytes(header + body);
    }

    /// <summary>
    /// Every piece of copy passes through here, since the text records may come from translations.
    /// </summary>
    private static string Encode(string text) => WebUtility.HtmlEncode(text);
}
