using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Graph;
using Microsoft.Identity.Client;

namespace IXVEVO.Server.MIK.SDKCore.Helper.Azure
{
    /// <summary>
    /// Client, token and graph client are static, so every instance shares one sign-in and the last
    /// Initialize wins.
    /// </summary>
    public class ActiveDirectory : IActiveDirectory
    {
        private static string ClientId = "YOUR_CLIENT_ID";


        private static string Tenant = "organizations";
        private static IPublicClientApplication _clientApp;
        private static GraphServiceClient graphServiceClient;
        private string[] scopes = new string[] { "user.read" , "directory.read.all", "Files.ReadWrite.All"};  //openid is automatically added
        private static AuthenticationResult authResult = null;

        private ActiveDirectory()
        {
        }

        /// <summary>
        /// Construction goes through here so the client application always exists before InitTokens
        /// uses it.
        /// </summary>
        public static ActiveDirectory CreateInstance()
        {
            ActiveDirectory ad = new ActiveDirectory();
            ad.Initialize();
            return ad;
        }

        private void Initialize()
        {
            /*
             * Multiple authentication flows in one app using multiple library objects
             * https://github.com/AzureAD/microsoft-authentication-library-for-dotnet/issues/1095
             * 
             */
            try
            {
                // The "organizations" authority accepts work or school accounts from any tenant;
                // the true flag validates the authority.
                _clientApp = PublicClientApplicationBuilder.Create(ClientId)
                    .WithAuthority(AzureCloudInstance.AzurePublic, Tenant, true)
                    .Build();
            }
            catch (Exception ex)
            {
                throw new Exception("Could not create client for AD", ex);
            }
        }

        /// <summary>
        /// Initialize a graph request client to communicate with AD
        /// Do this before ANY request is being made
        /// </summary>
        /// <returns></returns>
        public async Task InitTokens()
        {
            //We attempt to retrieve all relevant accounts and use the first one, if it exists.
            IEnumerable<IAccount> accounts = await _clientApp.GetAccountsAsync();
            // Only the first cached account is used; with no cached account this is null and the
            // silent attempt fails over to the interactive prompt.
            IAccount firstAccount = accounts.FirstOrDefault();
     
            try
            {
                //First, we attempt to sign in silently 
                authResult = await _clientApp.AcquireTokenSilent(scopes, firstAccount)
                    .ExecuteAsync();
            }
            catch (Exception)
            {
              
                // Any silent failure, not only a missing account, leads to an interactive prompt,
                // so this call needs a UI thread context.
                try
                {
                    //Next, we attempt to sign in interactively via the available UI
                    authResult = await _clientApp.AcquireTokenInteractive(scopes)
                    .WithAccount(accounts.FirstOrDefault())
                    .WithPrompt(Prompt.SelectAccount)
                    .ExecuteAsync();
                }
                catch (Exception ex)
                {
                    throw new Exception("Could not aquire token", ex);
                }
            }

            //Request for Azure Graph Authentication
            var authProvider = new DelegateAuthenticationProvider((requestMessage) => {   // automatically request authentication when request is made
                // Reads the static authResult on every request, so tokens renewed by a later
                // InitTokens are picked up, but an expired token is never refreshed here.
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue("bearer", authResult.AccessToken);
                return Task.FromResult(0);
            });
            //Initializing
            if (authResult != null)
            {
                try
                {
                    graphServiceClient = new GraphServiceClient(authProvider);
                }
                catch (ServiceException ex) {
                    // An access-denied error becomes AccessDeniedException; any other
                    // ServiceException is swallowed here, which leaves graphServiceClient
                    // unchanged.
                    if (ex.IsMatch(GraphErrorCode.AccessDenied.ToString())) {
                        throw new AccessDeniedException();
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Could not create graph service client.", ex);
                }
            }
            else
            {
                throw new Exception("Could not aquire token: authResult is Null");
            }
        }

        /// <summary>
        /// This attempts to sign out an account (user) from the token cache (if exists)
        /// </summary>
        /// <returns></returns>
        public async Task<bool> SignOutAsync()
        {

            IEnumerable<IAccount> accounts = await _clientApp.GetAccountsAsync();
            // Only the first cached account is removed; false means no account was cached.
            if (accounts.Any())
            {
                try
                {
                    await _clientApp.RemoveAsync(accounts.FirstOrDefault());
                    return true;
                }
                catch (MsalException ex)
                {
                    throw new Exception("Could not logout.", ex);
                }
            }
            else
              return false;
        }
        /// <summary>
        /// Get the profile of the user using microsoft graph API
        /// </summary>
        /// <returns>A dictionary where key is the property name and value is its value object</returns>
        /// <see cref="https://docs.microsoft.com/en-us/graph/api/user-get?view=graph-rest-1.0&tabs=csharp"/>
        public async Task<Dictionary<string, object>> GetProfileAsync()
        {

            try
            {
                // Every Graph call below needs InitTokens to have succeeded first, or
                // graphServiceClient is null.
                User profileRequest = await graphServiceClient.Me.Request().GetAsync();
           
                // Copies every public property of the returned user by reflection, so unset
                // properties appear with null values.
                return profileRequest.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                                       .ToDictionary(prop => prop.Name, prop => prop.GetValue(profileRequest, null));

            }
            catch (ServiceException ex) {

                // Authentication failures get their own exception type so callers can
                // re-authenticate; other failures are wrapped generically.
                if (ex.IsMatch(GraphErrorCode.AuthenticationFailure.ToString()))
                {
                    throw new AuthenticationFailureException("Graph Service Authentication failed", ex);
                }
                else
                {
                    throw new Exception("Could not get profile of this account", ex);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could Not get profile", ex);
            }
        }

        /// <summary>
        /// Gets all Groups in Azure Org
        /// </summary>
        /// <returns>Dictionary with group's name and id</returns>
        /// <see cref="https://docs.microsoft.com/en-us/graph/api/group-list?view=graph-rest-1.0&tabs=csharp"/>
        public async Task<List<Dictionary<string, string>>> GetOrgADGroupsAsync()
        {   
            
            List<Dictionary<string, string>> groups = new List<Dictionary<string, string>>();

            try
            {
               // Reads every page that Graph returns, following the next-page link.
               var groupRequest = await graphServiceClient.Groups.Request().GetAsync();
        
                 // A null or empty page ends the reading rather than throwing.
                 while (groupRequest?.Count > 0) {
                     foreach (var group in groupRequest)
                     {
                        groups.Add( new Dictionary<string, string>()
                        {
                            {
                                "ID",group.Id
                            },
                            {
                                "Name",group.DisplayName
                            },
                            {
                                "Mail",group.Mail
                            }
                        });
                     }
                     groupRequest = groupRequest.NextPageRequest != null ? await groupRequest.NextPageRequest.GetAsync() : null;
                 }
            }
            catch (ServiceException ex)
            {
                if (ex.IsMatch(GraphErrorCode.AuthenticationFailure.ToString()))
                {
                    throw new AuthenticationFailureException("Graph Service Authentication failed", ex);
                }
                else
                {
                  throw new Exception("Could not get AD Groups", ex);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get AD Groups", ex);
            }
            return groups;
        }

        /// <summary>
        /// Get list of AD Groups
        /// This function gets the Transitive memberOf, refer https://docs.microsoft.com/en-us/graph/api/user-list-transitivememberof?view=graph-rest-1.0&tabs=csharp
        ///  Ideally, the user only has 1 group per MIK Azure group (not made for too many members) but this is transitive so lets check
        ///  Any and all groups that make the user be part of this memberof collection will be added.
        ///  This way people can just go to Azure and make people a "child" of another group that is already part of the MIk Group
        /// </summary>
        /// <returns></returns>
        public async Task<List<Dictionary<string, string>>> GetADGroupsMemberOfAsync()
        {   
            
            List<Dictionary<string, string>> groups = new List<Dictionary<string, string>>();

            try
            {
               // Like the group list, every page of memberships is read.
               var groupRequest = await graphServiceClient.Me.MemberOf.Request().GetAsync();
                var groupEnumerator = groupRequest.GetEnumerator();
                  
                 while (groupRequest?.Count > 0) {
                     foreach (var directoryObject in groupRequest)
                     {   
                         // memberOf also returns non-group directory objects such as roles; those
                         // are skipped.
                         var group = directoryObject as Group;
                         if (group == null)
                         {
                             continue;
                         }
                         groups.Add(new Dictionary<string, string>()
                         {
                             {
                                 "ID",group.Id
                             },
                             {
                                 "Name",group.DisplayName
                             },
                             {
                                 "Mail",group.Mail
                             }
                         });
                     }
                     groupRequest = groupRequest.NextPageRequest != null ? await groupRequest.NextPageRequest.GetAsync() : null;
                 }
            }
            catch (ServiceException ex)
            {
                if (ex.IsMatch(GraphErrorCode.AuthenticationFailure.ToString()))
                {
                    throw new AuthenticationFailureException("Graph Service Authentication failed", ex);
                }
                else
                {
                    throw new Exception("Could not get AD Groups", ex);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get AD Group", ex);
            }
            return groups;
        }

        /// <summary>
        /// Upload a file onto the Azure org's one drive
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="fileStream"></param>
        /// <param name="groupId"></param>
        /// <returns></returns>
        /// <see cref="https://docs.microsoft.com/en-us/graph/api/driveitem-put-content?view=graph-rest-1.0&tabs=csharp"/>
        public async Task<bool> UploadFileAsync(String fileName, FileStream fileStream, string groupId)
        {


            try
            {
                
               // fileName is a path under the group drive root; an existing item at that path is
               // overwritten by the PUT.
               var item  = await graphServiceClient.Groups[groupId].Drive.Root.ItemWithPath(fileName).Content
                    .Request()
                    .PutAsync<DriveItem>(fileStream);

               // Returns true whenever no exception occurs; the returned item is not checked.
               return true;

            }
            catch (ServiceException ex) {
                if (ex.IsMatch(GraphErrorCode.AuthenticationFailure.ToString()))
                {
                    throw new AuthenticationFailureException("Graph Service Authentication failed", ex);
                }
                else
                {
                    throw new Exception("Could not upload to One Drive", ex);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not upload to One Drive", ex);
            }
        
        }


        /// <summary>
        /// List all files in the one drive of the azure organization
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public async Task<List<Dictionary<string,string>>> ListFilesAsync(string groupId) {
            List<Dictionary<string, string>> files = new List<Dictionary<string, string>>();
            try
            {
                // Lists only the direct children of the root on the first page, not subfolders'
                // contents.
                var items = await graphServiceClient.Groups[groupId].Drive.Root.Children.Request().GetAsync();
                if (items?.Count > 0)
                {
                    foreach (var item in items)
                    {
                        files.Add(new Dictionary<string, string>()
                           {
                            {
                                "Name",item.Name
                                },
                             {
                                 "WebUrl",item.WebUrl
                                }
                           });
                    }
                }
            }
            catch(ServiceException ex) {
                if (ex.IsMatch(GraphErrorCode.AuthenticationFailure.ToString()))
                {
                    throw new AuthenticationFailureException("Graph Service Authentication failed", ex);
                }
                else
                {
                    throw new Exception("Could not list files in one drive", ex);
                }
            }
            catch(Exception ex) {
                throw new Exception("Could not list files in one drive", ex);
            }
            return files;
        }
    }
}
