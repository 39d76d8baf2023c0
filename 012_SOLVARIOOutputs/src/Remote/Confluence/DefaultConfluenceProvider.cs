/*
 * Talks to a Confluence server over its SOAP remote API to list spaces and pages, create, delete,
 * move and fill pages, and attach files. Every public operation passes a lambda to DoFunc or
 * DoAction. These build a fresh client from the account, log in, run the lambda on a background
 * task and log out. SOAP and socket errors are logged and turned into ConfluenceException. Each
 * operation also updates the in-memory Parent and Children links of the items it touches, so local
 * trees stay in step with the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SOLVARIO.Common.Data;
using SOLVARIO.Common;
using SOLVARIO.Outputs.com.atlassian.developer;

namespace SOLVARIO.Outputs.Remote.Confluence
{
	/// <summary>
	/// Hands out a new RemoteAPIProvider for each account; nothing is cached between calls.
	/// </summary>
	public class DefaultConfluenceProviderFactory : IConfluenceProviderFactory
	{
		public IConfluenceProvider GetProvider(ConfluenceAccount account)
		{
			return new RemoteAPIProvider(account);
		}

	}

	public class RemoteAPIProvider : IConfluenceProvider
	{
		/// <summary>
		/// Supplies the endpoint and the login and password, which are read again on every call
		/// because each operation logs in on its own.
		/// </summary>
		private readonly ConfluenceAccount _account;

		public RemoteAPIProvider(ConfluenceAccount account)
		{
			_account = account;
		}

        /// <summary>
        /// The empty lambda means only login and logout run, so this checks reachability and
        /// credentials. A failure surfaces from Wait, usually wrapped in an AggregateException, and
        /// the method then never reaches return true.
        /// </summary>
        public bool TryConnect(CancellationToken cancellationToken)
        {
		    DoAction(
                (ConfluenceSoapServiceService client, string token) =>
                {
                },
                cancellationToken)
                .Wait(cancellationToken); //should throw if something wrong with connection

            return true;
        }

		public Task<ConfluenceSpace[]> GetSpacesAsync()
		{
			return GetSpacesAsync(CancellationToken.None);
		}

		public Task<ConfluenceSpace[]> GetSpacesAsync(CancellationToken cancellationToken)
		{
			return DoFunc(
				(client, token) => client.getSpaces(token).Select(s => new ConfluenceSpace(s.key, s.name, new Uri(s.url))).ToArray(),
				cancellationToken);
		}

		public Task<ConfluencePage[]> GetPagesAsync(ConfluenceSpace space)
		{
			return GetPagesAsync(space, CancellationToken.None);
		}

		/// <summary>
		/// Besides returning the top-level pages, this rebuilds the Parent and Children links of
		/// every fetched page and replaces the space's page children.
		/// </summary>
		public Task<ConfluencePage[]> GetPagesAsync(ConfluenceSpace space, CancellationToken cancellationToken)
		{
			return DoFunc(
				(client, token) =>
				{
					var rawpages = client.getPages(token, space.Id);
					var pages = rawpages.Select(s => new ConfluencePage(s.id, s.title, new Uri(s.url), space)).ToArray();

					// Связь родителя и дочернего элемента, чтобы работал .Parents, .Children
					foreach (var rawpage in rawpages.Where(p => p.parentId != 0)) // Страницы bot parentId = 0
					{
						// First throws if a page names a parent that is not among the fetched
						// pages of this space.
						var cpage = pages.First(p => p.Id == rawpage.id);
						var parentpage = pages.First(p => p.Id == rawpage.parentId);

						cpage.Parent = parentpage;
						// Children is an array, so appending means building a new array each time.
						parentpage.Children = parentpage.Children.Concat(new[] { cpage }).ToArray();
					}

					// Добавим страницы с parentId == 0 как children для space тоже
					var children = new List<ConfluenceItem>(space.Children);
					// Old page entries are dropped so repeated calls do not duplicate them. Other
					// kinds of children of the space are kept.
					children.RemoveAll(i => i is ConfluencePage);
					// Only pages whose Parent is still a ConfluenceSpace after linking become
					// direct children of the space.
					children.AddRange(pages.Where(p => p.Parent is ConfluenceSpace));
					space.Children = children.ToArray();

					return space.Children
						.OfType<ConfluencePage>()
						.ToArray();
				},
				cancellationToken);
		}

		public Task<ConfluencePage> CreateAsync(ConfluencePage newPage)
		{
			return CreateAsync(newPage, CancellationToken.None);
		}

		public Task<ConfluencePage> CreateAsync(ConfluencePage newPage, CancellationToken cancellationToken)
		{
			return DoFunc(
				(client, token) =>
				{
					// A parentId of 0 tells the server the page sits at the top of the space. Any
					// other parent is cast to ConfluencePage, so it must be one.
					var page = new RemotePage
					{
						space = newPage.GetSpace().Id,
						title = newPage.Name,
						parentId = (newPage.Parent is ConfluenceSpace) ? 0 : ((ConfluencePage)newPage.Parent).Id
					};

					// The stored page comes back from the server carrying its assigned id and url.
					page = client.storePage(token, page);

					// Перезаписываем страницу данными из новой
					newPage.Id = page.id;
					newPage.Name = page.title;
					newPage.Uri = new Uri(page.url);
					newPage.Parent.Children = (newPage.Parent.Children).Concat(new[] { newPage }).ToArray();

					return newPage;
				},
				cancellationToken);
		}

		public Task DeleteAsync(ConfluencePage page, bool recursive, bool purge)
		{
			return DeleteAsync(page, recursive, purge, CancellationToken.None);
		}

		public Task DeleteAsync(ConfluencePage page, bool recursive, bool purge, CancellationToken cancellationToken)
		{
			return DoAction(
				(client, token) =>
				{
					var space = page.GetSpace();
					if (recursive)
					{
						Action<ConfluencePage> removePageAction = null;
						// The variable is declared as null first so the lambda can call itself.
						// Children are removed before their parent, giving a depth-first,
						// post-order walk.
						removePageAction = pageToRemove =>
						{
							// All children unroll recursively
							foreach (var cpage in pageToRemove.Children.OfType<ConfluencePage>())
							{
								removePageAction(cpage);
							}

							client.removePage(token, pageToRemove.Id);

							if (purge)
							{
								// Purging uses the space of the starting page for every page in
								// the subtree.
								client.purgeFromTrash(token, space.Id, pageToRemove.Id);
							}
						};

						removePageAction(page);
					}
					else
					{
						client.removePage(token, page.Id);

						if (purge)
						{
							client.purgeFromTrash(token, space.Id, page.Id);
						}
					}

					// Remove from parent
					page.Parent.Children = page.Parent.Children.Except(new[] { page }).ToArray();
				},
				cancellationToken);
		}

		public Task<ConfluencePage> UploadAsync(ConfluencePage page, string content, ConfluenceAttachement[] attachements)
		{
			return UploadAsync(page, content, attachements, CancellationToken.None);
		}

		public Task<ConfluencePage> UploadAsync(ConfluencePage page, string content, ConfluenceAttachement[] attachements, CancellationToken cancellationToken)
		{
			return DoFunc(
				(client, token) =>
				{
					// The page is looked up by space and title, not by Id, so a renamed local page
					// won't match.
					var rawpage = client.getPage(token, page.GetSpace().Id, page.Name);

					// Перезапишем аттачменты
					foreach (var attachement in attachements)
					{
						// Directory parts are stripped from the file name. The page id comes from
						// each attachment's own Page, not from the page argument.
						var rawAttachement = new RemoteAttachment
						{
							fileName = Path.GetFileName(attachement.FileName),
							pageId = Convert.ToInt64(attachement.Page.Id),
							fileSize = attachement.Data.Length,
							contentType = attachement.ContentType,
						};

						client.addAttachment(token, rawAttachement, attachement.Data);
					}

					// Назначим содержимое
					rawpage.content = content;

					// The storePage result is ignored and the input page is returned unchanged.
					client.storePage(token, rawpage);

					return page;
				}, cancellationToken);
		}

		public Task MovePageAsync(ConfluencePage page, ConfluencePage relativePage, ConfluencePagePosition position, CancellationToken cancellationToken)
		{
			return DoAction
			   ((client, token) =>
				{
					// Above is the default; any position other than Below or Append is sent as
					// "above".
					string strPosition = "above";
					switch (position)
					{
						case ConfluencePagePosition.Below:
							strPosition = "below";
							break;
						case ConfluencePagePosition.Append:
							strPosition = "append";
							break;
					}
					client.movePage(token, page.Id, relativePage.Id, strPosition);
				},
			   cancellationToken);
		}

		/// <summary>
		/// The cancellation token only stops the task from starting. Once login begins, the SOAP
		/// calls run to the end.
		/// </summary>
		protected Task<T> DoFunc<T>(Func<ConfluenceSoapServiceService, string, T> action, CancellationToken cancellationToken)
		{
			return Task.Factory.StartNew(() =>
			{
				try
				{
					var client = GetClient(_account);
					var token = client.login(_account.Login, _account.Password);

					try
					{
						return action(client, token);
					}
					finally
					{
						// Logout runs even when the action throws, before the outer handlers log
						// and translate the error.
						client.logout(token);
					}
				}
				catch (System.Web.Services.Protocols.SoapException ex)
				{
					PDLog.Error(ex);
					// The ConfluenceException keeps the SOAP exception as its inner exception.
					throw GetConfluenceException(ex);
				}
				catch (System.Net.Sockets.SocketException ex)
				{
					PDLog.Error(ex);
					throw new ConfluenceException(ex.Message, ex);
				}
				catch (System.Exception ex)
				{
					PDLog.Error(ex);
					throw;
				}
			}, cancellationToken);
		}

		/// <summary>
		/// Same flow as DoFunc, for actions with no result.
		/// </summary>
		protected Task DoAction(Action<ConfluenceSoapServiceService, string> action, CancellationToken cancellationToken)
		{
			return Task.Factory.StartNew(() =>
			{
				try
				{
					var client = GetClient(_account);
					var token = client.login(_account.Login, _account.Password);

					try
					{
						action(client, token);
					}
					finally
					{
						client.logout(token);
					}
				}
				catch (System.Web.Services.Protocols.SoapException ex)
				{
					PDLog.Error(ex);
					throw GetConfluenceException(ex);
				}
				catch (System.Net.Sockets.SocketException ex)
				{
					PDLog.Error(ex);
					throw new ConfluenceException(ex.Message, ex);
				}
				catch (System.Exception ex)
				{
					PDLog.Error(ex);
					throw;
				}
			}, cancellationToken);
		}

		protected ConfluenceSoapServiceService GetClient(ConfluenceAccount account)
		{
			var endpointWSDL = new Uri(account.Endpoint);
			// The fixed relative path is joined to the account endpoint text with Path.Combine.
			var endpointSOAP = new Uri(Path.Combine(endpointWSDL.ToString(), "rpc/soap-axis/confluenceservice-v2?wsdl"));

			var bind = new BasicHttpBinding
			{
				SendTimeout = TimeSpan.FromMinutes(1),
				OpenTimeout = TimeSpan.FromMinutes(1),
				CloseTimeout = TimeSpan.FromMinutes(1),
				ReceiveTimeout = TimeSpan.FromMinutes(10),
				AllowCookies = false, // true on default, all sotupid
				BypassProxyOnLocal = true, // may works faster
				HostNameComparisonMode = HostNameComparisonMode.StrongWildcard,
				MessageEncoding = WSMessageEncoding.Text, // Mtom or Text
				TextEncoding = Encoding.UTF8,
				MaxBufferSize = 5 * 1024 * 1024, // 5Mb
				MaxReceivedMessageSize = 5 * 1024 * 1024, // 5Mb
				UseDefaultWebProxy = true
			};

			// This 5-minute request timeout (300000 ms) applies to each SOAP call made through the
			// returned client.
			return new ConfluenceSoapServiceService
			{
				Url = endpointSOAP.ToString(),
				Credentials = new NetworkCredential(account.Login, account.Password),
				Timeout = (int)TimeSpan.FromMinutes(5).TotalMilliseconds // WebServiceBinding2 automatically creates HttpWebRequest here and if we'll set timeout for both - here and HttpBinding someone wins
			};
		}

		/// <summary>
		/// Replace removes every occurrence, not only the leading one. For the example message,
		/// both "com.atlassian.confluence.rpc.AuthenticationFailedException: " parts go, leaving
		/// "org.codehaus.xfire.fault.XFireFault: Login failed for user.".
		/// </summary>
		protected ConfluenceException GetConfluenceException(System.Web.Services.Protocols.SoapException ex)
		{
			// Сообщения иногда несут довольно понятные вещи, но они нечитабельны
			// Например - "com.atlassian.confluence.rpc.AuthenticationFailedException: org.codehaus.xfire.fault.XFireFault: com.atlassian.confluence.rpc.AuthenticationFailedException: Login failed for user."
			// Обрежем общую часть
			var message = ex.Message;
			if (message.StartsWith("com.atlassian.confluence.rpc.AuthenticationFailedException: "))
			{
				message = message.Replace("com.atlassian.confluence.rpc.AuthenticationFailedException: ", "");
			}
			else if (message.StartsWith("com.atlassian.confluence.rpc.BadRequestException: "))
			{
				message = message.Replace("com.atlassian.confluence.rpc.BadRequestException: ", "");
			}

			// Messages without either prefix are passed through unchanged.
			return new ConfluenceException(message, ex);
		}
	}
}
