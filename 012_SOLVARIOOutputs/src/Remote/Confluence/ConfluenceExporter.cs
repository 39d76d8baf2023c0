/*
 * Publishes a document to Confluence as a single page over the SOAP API. Callers run InitClient to
 * log in, SetSpaceKeyAndPage to pick the parent page, and the base class's SetupExport, then start
 * the background work. Work first stores an empty page to get its id, uploads each slide image as
 * an attachment of that page, builds HTML that points at those attachments, stores the page again
 * with that content and logs out. The login token in _token is used by every remote call, and
 * RemoteUrl is set only when Work finishes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.Text;
using System.Windows;
using Confluence;
using SOLVARIO.Core.Models;
using SOLVARIO.Outputs.Local;
using SOLVARIO.Outputs.Local.Word;

namespace SOLVARIO.Outputs.Remote.Confluence
{
    public class ConfluenceExporter : LocalFileExporter
    {
        /// <summary>
        /// Placeholders are {0} the attachment file name, {1} the page id and {2} the display
        /// width; the src path asks for version 1 of the attachment.
        /// </summary>
        private const string RemoteImageInsertFormat = "<p><img title=\"{0}\" src=\"/download/attachments/{1}/{0}?version=1\" Width=\"{2}\"/></p>";
        private ConfluenceAccountOld _confluenceAccount;
        private ConfluenceSoapServiceClient _client;
        private string _token;
        private string _spase;
        private long _parentPageId;

        public string RemoteUrl { get; private set; }

        public void InitClient(ConfluenceAccountOld confluenceParams)
        {
            _confluenceAccount = confluenceParams;
            // The SOAP path is appended to the account object's own Server property, so each
            // account object should go through InitClient only once or the path is added twice.
            _confluenceAccount.Server += "/rpc/soap-axis/confluenceservice-v2";

            // 5242880 bytes is 5 × 1024 × 1024, the largest message accepted; receiving may take
            // up to ten minutes while sending, opening and closing time out after one.
            var reqbinding = new BasicHttpBinding
            {
                SendTimeout = TimeSpan.FromMinutes(1),
                OpenTimeout = TimeSpan.FromMinutes(1),
                CloseTimeout = TimeSpan.FromMinutes(1),
                ReceiveTimeout = TimeSpan.FromMinutes(10),
                AllowCookies = false,
                BypassProxyOnLocal = true,
                HostNameComparisonMode = HostNameComparisonMode.StrongWildcard,
                MessageEncoding = WSMessageEncoding.Text,
                TextEncoding = Encoding.UTF8,
                MaxBufferSize = 5242880,
                MaxReceivedMessageSize = 5242880,
                UseDefaultWebProxy = true,
            };

            _client = new ConfluenceSoapServiceClient(reqbinding, new EndpointAddress(_confluenceAccount.Server));
            // The token returned by login authorizes every later call and is released only by the
            // logout at the end of Work.
            _token = _client.login(_confluenceAccount.Username, _confluenceAccount.Password);
        }

        public RemoteSpaceSummary[] GetSpaces()
        {
            return _client.getSpaces(_token);
        }

        public RemotePageSummary[] GetPages(RemoteSpaceSummary spaceSummary)
        {
            return _client.getPages(_token, spaceSummary.key);
        }

        /// <summary>
        /// Must run before Work, which reads both values when it creates the page.
        /// </summary>
        public void SetSpaceKeyAndPage(string spaceKey, long pageId)
        {
            _spase = spaceKey;
            _parentPageId = pageId;
        }

        /// <summary>
        /// Passed to WordImageAppender.CalculateSizes as the maximum size for every slide image;
        /// only the resulting width reaches the HTML.
        /// </summary>
        private int maxPageWidth = 800;
        private int maxPageHeight = 12000;

        protected override void Work(object sender, DoWorkEventArgs e)
        {
            RemotePage newPage = new RemotePage();
            newPage.space = _spase;
            newPage.title = _confluenceAccount.ExportedDocTitle;
            newPage.parentId = _parentPageId;
            // The page is stored empty first because attachments need the id the server assigns;
            // the returned page object is then reused for the final store.
            newPage = _client.storePage(_token, newPage);

            StringBuilder content = new StringBuilder();
            content.Append("<HTML>");

            var exportedDoc = ModelExportMapper.MapToExport(_exportedDocument, null);

            if (!Directory.Exists(_outputPath))
            {
                Directory.CreateDirectory(_outputPath);
            }

            foreach (var section in exportedDoc.Sections)
            {
                if (!string.IsNullOrEmpty(section.Title))
                {
                    content.AppendFormat("<p><b>{0}</b></p>", WebUtility.HtmlEncode(section.Title));
                    content.Append("<hr>");
                }
                // A section without slides still contributes its heading and rule.
                if (section.Slides == null)
                    continue;
                foreach (var slide in section.Slides)
                {
                    if (!string.IsNullOrEmpty(slide.Title))
                    {
                        content.AppendFormat("<p><b>{0}</b></p>", WebUtility.HtmlEncode(slide.Title));
                    }
                    if (!string.IsNullOrEmpty(slide.RenderedImagePath))
                    {
                        // Every attachment is declared as image/jpeg whatever the file's
                        // extension.
                        var attachData = File.ReadAllBytes(slide.RenderedImagePath);
                        var attachment = new RemoteAttachment
                        {
                            fileName = Path.GetFileName(slide.RenderedImagePath),
                            pageId = newPage.id,
                            fileSize = attachData.Length,
                            contentType = "image/jpeg",
                        };
                        attachment = _client.addAttachment(_token, attachment, attachData);

                        SizeF imageSize;
                        WordImageAppender.CalculateSizes(new SizeF((float) slide.Size.Width, (float)slide.Size.Height),
                                                     new SizeF((float) maxPageWidth, (float) maxPageHeight),
                                                     out imageSize);

                        content.AppendFormat(RemoteImageInsertFormat, attachment.fileName, attachment.pageId, imageSize.Width);
                    }
                    if (!string.IsNullOrEmpty(slide.Description))
                    {
                        content.AppendFormat("<p>{0}</p>", WebUtility.HtmlEncode(slide.Description));
                    }
                }

            }

            content.Append("</HTML>");
            newPage.content = content.ToString();
            // The result of this second store is discarded, so RemoteUrl comes from the page
            // object returned by the first store.
            _client.storePage(_token, newPage);
            _client.logout(_token);

            RemoteUrl = newPage.url;
        }
    }
}
