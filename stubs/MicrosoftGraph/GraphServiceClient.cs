// Stand-in for Microsoft.Graph v4 (the cloud directory and file service client): the request
// chains the project calls. Nothing goes to the network: each request is built and handed to the
// authentication provider as a real one would be, then answered as the service answers a caller
// with no signed-in account: a ServiceException with GraphErrorCode.AuthenticationFailure.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Microsoft.Graph
{
    /// <summary>
    /// The library's enum has many more codes. This stub defines only these two, and only
    /// AuthenticationFailure is ever thrown.
    /// </summary>
    public enum GraphErrorCode { AccessDenied, AuthenticationFailure }

    public class ServiceException : Exception
    {
        public ServiceException(GraphErrorCode code, string message) : base(message)
        {
            // The code is kept on the exception itself as the enum's name. In the library it sits
            // in the exception's Error object, which is where IsMatch reads it.
            Code = code.ToString();
        }

        public string Code { get; }

        /// <summary>True when the error code is errorCode, in any letter case.</summary>
        public bool IsMatch(string errorCode)
        {
            return string.Equals(Code, errorCode, StringComparison.OrdinalIgnoreCase);
        }
    }

    public interface IAuthenticationProvider
    {
        Task AuthenticateRequestAsync(HttpRequestMessage request);
    }

    /// <summary>Authenticates each request by handing it to the caller's delegate.</summary>
    public class DelegateAuthenticationProvider : IAuthenticationProvider
    {
        private readonly Func<HttpRequestMessage, Task> authenticate;

        public DelegateAuthenticationProvider(Func<HttpRequestMessage, Task> authenticate)
        {
            this.authenticate = authenticate;
        }

        public Task AuthenticateRequestAsync(HttpRequestMessage request)
        {
            return authenticate(request);
        }
    }

    public class DirectoryObject
    {
        public string Id { get; set; }
    }

    public class User : DirectoryObject
    {
    }

    public class Group : DirectoryObject
    {
        public string DisplayName { get; set; }
        public string Mail { get; set; }
    }

    public class DriveItem
    {
        public string Name { get; set; }
        public string WebUrl { get; set; }
    }

    /// <summary>One page of a collection the service returns.</summary>
    public class CollectionPage<T> : List<T>
    {
        /// <summary>The request for the page after this one; null on the last page.</summary>
        public GraphRequest<CollectionPage<T>> NextPageRequest { get; }
    }

    public class GraphServiceClient
    {
        public GraphServiceClient(IAuthenticationProvider authenticationProvider)
        {
            AuthenticationProvider = authenticationProvider ?? throw new ArgumentNullException(nameof(authenticationProvider));
        }

        public IAuthenticationProvider AuthenticationProvider { get; }

        public UserRequestBuilder Me => new UserRequestBuilder(this, "me");

        public GroupsRequestBuilder Groups => new GroupsRequestBuilder(this, "groups");
    }

    /// <summary>A resource address under the service, resolved against a client.</summary>
    public class GraphRequestBuilder<T>
    {
        protected readonly GraphServiceClient Client;
        protected readonly string Url;

        public GraphRequestBuilder(GraphServiceClient client, string url)
        {
            Client = client;
            Url = url;
        }

        public GraphRequest<T> Request()
        {
            return new GraphRequest<T>(Client, Url);
        }
    }

    public class GraphRequest<T>
    {
        private readonly GraphServiceClient client;
        private readonly string url;

        public GraphRequest(GraphServiceClient client, string url)
        {
            this.client = client;
            this.url = url;
        }

        public Task<T> GetAsync()
        {
            return SendAsync<T>(HttpMethod.Get, null);
        }

        public Task<TResult> PutAsync<TResult>(Stream content)
        {
            // The stream is wrapped but never read here, where the library would upload it.
            return SendAsync<TResult>(HttpMethod.Put, new StreamContent(content));
        }

        private async Task<TResult> SendAsync<TResult>(HttpMethod method, HttpContent content)
        {
            using (var request = new HttpRequestMessage(method, url) { Content = content })
            {
                await client.AuthenticationProvider.AuthenticateRequestAsync(request);
                // GET and PUT fail alike for every address, memberOf and children included, so a
                // caller never gets a page and never follows NextPageRequest.
                throw new ServiceException(GraphErrorCode.AuthenticationFailure, $"No account is signed in to this service, so the access token is not accepted ({method} {url}).");
            }
        }
    }

    public class UserRequestBuilder : GraphRequestBuilder<User>
    {
        public UserRequestBuilder(GraphServiceClient client, string url) : base(client, url)
        {
        }

        public GraphRequestBuilder<CollectionPage<DirectoryObject>> MemberOf => new GraphRequestBuilder<CollectionPage<DirectoryObject>>(Client, Url + "/memberOf");
    }

    public class GroupsRequestBuilder : GraphRequestBuilder<CollectionPage<Group>>
    {
        public GroupsRequestBuilder(GraphServiceClient client, string url) : base(client, url)
        {
        }

        public GroupRequestBuilder this[string id] => new GroupRequestBuilder(Client, Url + "/" + Uri.EscapeDataString(id));
    }

    public class GroupRequestBuilder : GraphRequestBuilder<Group>
    {
        public GroupRequestBuilder(GraphServiceClient client, string url) : base(client, url)
        {
        }

        public DriveRequestBuilder Drive => new DriveRequestBuilder(Client, Url + "/drive");
    }

    public class DriveRequestBuilder : GraphRequestBuilder<DriveItem>
    {
        public DriveRequestBuilder(GraphServiceClient client, string url) : base(client, url)
        {
        }

        public DriveItemRequestBuilder Root => new DriveItemRequestBuilder(Client, Url + "/root");
    }

    public class DriveItemRequestBuilder : GraphRequestBuilder<DriveItem>
    {
        public DriveItemRequestBuilder(GraphServiceClient client, string url) : base(client, url)
        {
        }

        public GraphRequestBuilder<Stream> Content => new GraphRequestBuilder<Stream>(Client, Url + "/content");

        public GraphRequestBuilder<CollectionPage<DriveItem>> Children => new GraphRequestBuilder<CollectionPage<DriveItem>>(Client, Url + "/children");

        /// <summary>The item at a path below this one ("folder/file.txt").</summary>
        public DriveItemRequestBuilder ItemWithPath(string path)
        {
            return new DriveItemRequestBuilder(Client, Url + ":/" + Uri.EscapeUriString(path.TrimStart('/')) + ":");
        }
    }
}
