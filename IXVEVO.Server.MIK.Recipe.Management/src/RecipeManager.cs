/*
 * Connects a script-driven page in an embedded WebBrowser to a local recipe store and a
 * Configuration Manager site. The ComVisible public methods take string arguments, do their work,
 * and return JSON by invoking a named script callback through the browser's Dispatcher. Most run
 * on Task.Run and return 1 at once, so results reach the page only through its callback. The
 * constructor must run first: it sets the static logger and token source, resolves RecipePath and
 * the site connection, and starts a version check. CreateStep, CreateStepAction and
 * CreateCondition build task sequences recursively from manifest JSON, and DisposeAll cancels
 * outstanding work.
 */
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDK;
using IXVEVO.Server.MIK.SDKCore;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;


namespace IXVEVO.Server.MIK.Recipe.Management
{
#pragma warning disable 1591
    /// <summary>
    /// This class will expose GUI interface to external server.
    /// <summary>
    [ComVisible(true)]
    public class RecipeManager
    {
        /// <summary>
        /// The page that calls into this object. Every result goes back through this control's
        /// Dispatcher and InvokeScript, so the script callbacks run on the thread that owns the
        /// control.
        /// </summary>
        WebBrowser webBrowser;
        /// <summary>
        /// Shared database over "recipe.db"/"recipes". It holds the recipe documents, the cached
        /// site install directory and the saved task sequence package records that later calls read
        /// back.
        /// </summary>
        private DatabaseManager databaseManager;
        private PackageManager packageManager;
        /// <summary>
        /// Taken from mikCore in the constructor and handed to every query, task sequence,
        /// condition and package helper built later, so all of them work against the same site.
        /// </summary>
        private ConnectionManagerBase connection;
        private MIKTaskSequence mikTaskSequence;
        private CertManager certManager;
        /// <summary>
        /// Static and first assigned in the constructor. Every handler and the static DisposeAll
        /// log through it, so at least one RecipeManager must have been constructed before any of
        /// them runs.
        /// </summary>
        static ILogger log;
        /// <summary>
        /// Root of the package store, set in the constructor as the site install directory plus
        /// "\IXVEVO\Recipe\Downloads". Each recipe's files sit in a subfolder named by its id, and
        /// IsInRecipePath measures every built path against this root.
        /// </summary>
        private string RecipePath;
         /// <summary>
         /// Static, so all instances share one source. Each constructor replaces it, and DisposeAll
         /// cancels the one created last.
         /// </summary>
         static CancellationTokenSource tokenSource;
        /// <summary>
        /// Captured from tokenSource at construction and passed to most Task.Run calls. Cancelling
        /// it stops tasks that have not yet started; the task bodies never check it once they are
        /// running.
        /// </summary>
        CancellationToken token;
        /// <summary>
        /// Thread-safe bag that collects the tasks started with the token: CheckUpdate, GetURI,
        /// DownloadAsync and most query handlers add to it.
        /// </summary>
        ConcurrentBag<Task> tasks;

        /// <summary>
        /// Cancel task for download
        /// </summary>
        /// <param name = "id"></param>
        /// <param name = "cancel"></param>
        public void CancelDownload(string id, string cancel)
        {
            try
            {
                // Replaces the shared packageManager field with a new instance over the same
                // store. DownloadAsync, DeleteDocAsync and the CI methods then use this instance.
                packageManager = new PackageManager(RecipePath);
                packageManager.CancelDownloadAsync(id, "true");
            }
            catch (UnauthorizedAccessException ex)
            {
                log.Error(ex.ToString());
                // The message box opens on whatever thread the method runs on. The same handling
                // appears in most handlers below, often inside a background task.
                MessageBox.Show(messageBoxText: "The current security roles are not sufficient to perform the requested operation");
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
            };
        }

        /// <summary>
        /// Initialised with the instance fields before the constructor body runs, so the connection
        /// lookup in the constructor can already use it. It also supplies the site code,
        /// collections, distribution points and baselines.
        /// </summary>
        MIKCore mikCore = MIKCore.GetInstance(null);
        /// <summary>
        /// Written by SaveNewTaskSequence and read by the "Run BCU" step builder, so a password
        /// given in one save call stays in effect for later builds on the same instance.
        /// </summary>
        string password = "";

        /// <summary>
        /// Constuctor for initalizing parameters
        /// </summary>
        /// <param name = "webBrowser"></param>
        public RecipeManager(WebBrowser webBrowser)
        {
            try
            {
                // Hooking the resolver first lets every assembly needed by the following steps
                // fall back to the "external" folder beside this assembly.
                AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
                tokenSource = new CancellationTokenSource();
                token = tokenSource.Token;
                tasks = new ConcurrentBag<Task>();
                // Assigns the static logger. Any log call made before this line, including one in
                // the catch blocks below, has no logger to use.
                log = IXVEVO.Server.MIK.Logger.LogService.GetInstance();
                // Must come before the MIKTaskSequence and GetSMSDirectory calls, since both use
                // this connection.
                connection = mikCore.mikSCCM.GetConnectionObject();
                mikTaskSequence = new MIKTaskSequence(connection);
                databaseManager = new DatabaseManager("recipe.db", "recipes");
                // The install directory is cached in the database. The site is queried only when
                // the cache is empty, and the answer is stored, so later constructions skip the
                // WMI query.
                string sccmDir = databaseManager.GetSMSDir();
                if (sccmDir == null)
                {
                    string siteServer = mikCore.mikSCCM.GetSiteServerName();
                    // The site code selects the SMS_Site row whose InstallDir becomes the root of
                    // RecipePath.
                    string siteServerCode = mikCore.mikSCCM.GetSiteServerCode();
                    sccmDir = GetSMSDirectory(siteServerCode);
                    databaseManager.SetSMSDir(sccmDir);
                }
                // With an install directory of D:\Site, for example, the store becomes
                // D:\Site\IXVEVO\Recipe\Downloads.
                RecipePath = sccmDir + @"\IXVEVO\Recipe\Downloads";
                certManager = new CertManager();
                this.webBrowser = webBrowser;
                // Created after RecipePath is known, because the package manager is rooted at that
                // path.
                packageManager = new PackageManager(RecipePath);
                // Runs last, so the background check starts with the logger and token already set.
                CheckUpdate();
            }
            catch (UnauthorizedAccessException ex)
            {
                // The constructor never throws to its caller. Any field after the failing step
                // keeps its default, and later handlers then fail inside their own tasks.
                log.Error(ex.ToString());
                MessageBox.Show(messageBoxText: "The current security roles are not sufficient to perform the requested operation");
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
            };
        }

        /// <summary>
        /// Method for loading external dependencies
        /// </summary>
        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            try
            {
                // The folder of the assembly that defines this type, not the working directory, is
                // the base for the lookup.
                var code = Path.GetDirectoryName(GetType().Assembly.Location);
                var assembyName = args.Name;
                // Only the simple name before the first comma is used, so version, culture and key
                // are ignored. For example, "Foo.Bar, Version=..., Culture=neutral" becomes
                // "Foo.Bar.dll".
                assembyName = assembyName.Split(',')[0] + ".dll";
                // LoadFrom throws if the file is absent. The catch then returns null, which tells
                // the runtime that this handler could not resolve the name.
                return Assembly.LoadFrom(code + @"\external\" + assembyName);
            }
            catch (Exception e)
            {
                log.Error(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Get sms site directory on fly
        /// </summary>
        /// <param name = "siteCode"></param>
        /// <returns></returns>
        private string GetSMSDirectory(string siteCode)
        {
            // Stays null when the query returns no rows or fails.
            string smsDir = null;
            try
            {
                // Backslashes are doubled before quotes are escaped, so the backslash added for
                // each quote is not doubled again. For example, a'b becomes a\'b inside the WQL
                // literal. A null site code gives null here, and the query then compares with ''.
                string safeSiteCode = siteCode?.Replace("\\", "\\\\").Replace("'", "\\'");
                string query = "SELECT InstallDir from SMS_Site WHERE SiteCode='" + safeSiteCode + "'";
                // Iterating the query result runs the query against the site. Each row overwrites
                // smsDir, so when several rows match, the last InstallDir wins.
                foreach (IResultObject item in this.connection.QueryProcessor.ExecuteQuery(query))
                {
                    smsDir = item["InstallDir"].StringValue;
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                log.Error(ex.ToString());
                MessageBox.Show(messageBoxText: "The current security roles are not sufficient to perform the requested operation");
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
            };
            // On any failure the result is null. RecipePath then starts directly at "\IXVEVO".
            return smsDir;
        }

        /// <summary>
        /// Check whether a path resolves to a location below the recipe store
        /// </summary>
        private bool IsInRecipePath(string path)
        {
            // GetFullPath collapses ".." segments before the prefix test. For example,
            // RecipePath\x\..\..\other resolves to a folder beside the store and is rejected.
            try
            {
                // Appending one separator after trimming makes the prefix test match whole folder
                // names only. With a store at C:\SMS\IXVEVO\Recipe\Downloads, a path under
                // C:\SMS\IXVEVO\Recipe\DownloadsX does not start with "...\Downloads\" and is
                // rejected.
                string basePath = Path.GetFullPath(RecipePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // Windows paths are case-insensitive, so the comparison ignores case. The store
                // root itself fails the test, because the appended separator makes basePath one
                // character longer than the root.
                return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // A null path, or one with invalid characters, makes GetFullPath throw. That
                // counts as outside the store, so the callers skip or abort the work.
                return false;
            }
        }

        /// <summary>
        /// Return the path if it lies below the recipe store
        /// </summary>
        private string EnsureInRecipePath(string path)
        {
            // Every file read and package source built from recipe ids or manifest paths goes
            // through this check. The exception is caught by the caller's catch and logged.
            if (!IsInRecipePath(path))
            {
                throw new ArgumentException("Path is outside the recipe store: " + path);
            }
            // Returns the path exactly as the caller built it, not the normalised form, so later
            // calls see the same string that was tested.
            return path;
        }

        /// <summary>
        /// fetch uuid from local db
        /// </summary>
        /// <param name = "callback"></param>
        public int GetUUID(string callback)
        {
            // The work is handed to the thread pool and then straight to the UI thread; the task
            // carries no cancellation token and is not added to tasks.
            Task.Run(() =>
            {
                try
                {
                    webBrowser.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            // Reads the static DatabaseManager.UUID when the dispatcher runs the
                            // action, not when GetUUID was called.
                            webBrowser.InvokeScript(callback, new[] { DatabaseManager.UUID });
                        }
                        catch (Exception e)
                        {
                            log.Error(e.ToString());
                        }
                    }));
                }
                catch (UnauthorizedAccessException ex)
                {
                    log.Error(ex.ToString());
                    MessageBox.Show(messageBoxText: "The current security roles are not sufficient to perform the requested operation");
                }
                catch (Exception ex)
                {
                    log.Error(ex.ToString());
                };
            });
            // Always 1, the same constant every handler returns. It only acknowledges the call;
            // the actual outcome travels in the callback argument.
            return 1;
        }

        /// <summary>
        /// Check for newer recipe versions in the background.
        /// </summary>
        private void CheckUpdate()
        {
            // Compares each stored recipe with the latest version reported by the service. Nothing
            // reports back to the page; results appear only as database updates and log lines.
            Task checkTask = Task.Run(() =>
            {
                try
                {
                    // Skips all requests when no network interface is up, so an offline start
                    // costs nothing.
                    if (NetworkInterface.GetIsNetworkAvailable())
                    {
                        string uri = GetEnvURI();
                        // A separate DatabaseManager over the same file is used here instead of
                        // the shared field, so this background loop does not touch that object.
                        DatabaseManager databaseManager = new DatabaseManager("recipe.db", "recipes");

                        // One request per stored recipe. With no recipes the loop does nothing.
                        foreach (var recipe in databaseManager.GetAllDocumnets())
                        {
                            string id = recipe.id;
                            string version = recipe.latest;
                            // The path is appended to the base URI with no separator. For recipe
                            // id 42 the request goes to base + "api/latest/42".
                            var request = (HttpWebRequest)WebRequest.Create(uri + "api/latest/" + id);
                            try
                            {
                                // add proxy
                                var proxy = WebRequest.DefaultWebProxy;
                                // The system default proxy, when present, is attached to each
                                // request.
                                log.Info("default proxy:" + proxy);
                                if (proxy != null)
                                {
                                    request.Proxy = proxy;
                                }

                                // GetResponse throws a WebException for HTTP error statuses. The
                                // inner catch logs it and moves on to the next recipe, so one bad
                                // id does not stop the loop.
                                using (var responseStream = request.GetResponse().GetResponseStream())
                                {
                                    var responseObj = JsonConvert.DeserializeObject<Version>(new StreamReader(responseStream, Encoding.UTF8).ReadToEnd());
                                    // Any difference from the stored "latest" value, whether newer
                                    // or older, triggers the update. Only the id is passed, not
                                    // the fetched version string.
                                    if (responseObj.latest != version)
                                    {
                                        databaseManager.UpdateVersion(id);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                log.Error("Error sending web request for recipe version status" + e.ToString());
                            };
                        }
                    }
                }
                catch (UnauthorizedAccessException ex)
                {
                    log.Error(ex.ToString());
                    // Rethrowing here faults the background task instead of showing a message box.
                    throw new UnauthorizedAccessException("Permission Denied.");
                }
                catch (Exception e)
                {
                    // Other failures outside the per-recipe loop are logged as Info, not Error.
                    log.Info("Error updating recipe version status (this may occur due to network unavailability) :" + e.ToString());
                };
            }, token);
            this.tasks.Add(checkTask);
        }

        /// <summary>
        /// get checksum of cert
        /// </summary>
        /// <param name = "callback"></param>
        public int GetChecksum(string callback)
        {
            try
            {
                // Runs on the caller's thread, unlike most handlers. Only the script callback is
                // deferred to the dispatcher queue.
                string certHash = this.certManager.GetChecksum();
                // The hash is captured before BeginInvoke, so the callback gets the value as it
                // was when GetChecksum ran.
                webBrowser.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        webBrowser.InvokeScript(callback, new[] { certHash });
                    }
                    catch (Exception e)
                    {
                        log.Error(e.ToString());
                    }
                }));
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
            };
            return 1;
        }

        /// <summary>
        /// Resolve base service URI from environment
        /// </summary>
        private string GetEnvURI()
        {
            // Fallback base URI, used when RECIPE_ENV is unset or reading it throws.
            string uri = "https://api.recipes.example/";
            try
            {
                // Read on every call, so a change to the process environment takes effect on the
                // next lookup.
                var mode = System.Environment.GetEnvironmentVariable("RECIPE_ENV");
                if (mode != null)
                {
                    // The values "0", "1" and "2" each select a fixed base URI.
                    if (mode == "0")
                    {
                        uri = "https://dev.recipes.example/";
                    }
                    else if (mode == "1")
                    {
                        uri = "https://test.recipes.example/";
                    }
                    else if (mode == "2")
                    {
                        uri = "http://localhost:1337/";
                    }
                    else
                    {
                        // Any other value is used verbatim as the base. Callers append paths such
                        // as "api/latest/" directly, so a custom value needs its own trailing
                        // slash.
                        uri = mode;
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
            };
            return uri;
        }

        /// <summary>
        /// Provide base service URI to callback
        /// </summary>
        /// <param name="callback"></param>
        /// <returns></returns>
        public int GetURI(string callback)
        {
            // Runs the lookup on a tokened task and passes the resolved base URI string to the
            // callback.
            Task URITask = Task.Run(() =>
            {
                try
                {
                    // The same resolution that CheckUpdate uses, so the page and the version check
                    // use the same base URI.
                    string URI = GetEnvURI();
                    webBrowser.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            webBrowser.InvokeScript(callback, new[] { URI });
                        }
                        catch (Exception ex)
                        {
                            log.Error(ex.ToString());
                        }
                    }));
                }
                catch (UnauthorizedAccessException ex)
                {
                    log.Error(ex.ToString());
                    MessageBox.Show(messageBoxText: "The current security roles are not sufficient to perform the requested operation");
                }
                catch (Exception e)
                {
                    log.Error("Error in providing base URL :" + e.ToString());
                };
            }, token);
            this.tasks.Add(URITask);
            return 1;
        }

        /// <summary>
        /// Retrieve deployment manifest for given recipe
        /// </summary>
        public int GetManifestAsync(string id, string name, string callback)
        {
            Task.Run(() =>
            {
                // Starts as an empty string, so the access-denied path still sends a "data" key,
                // holding "".
                object data = "";
                Dictionary<string, object> dict = new Dictionary<string, object>();
                try
                {
                    // id and name are set before the file read, so after a parse or path failure
                    // the callback still receives them, just without "data".
                    dict["id"] = id;
                    dict["name"] = name;
                    // Reads RecipePath\<id>\deployment\deployment.manifest. Deserialising without
                    // a target type gives a JSON token tree, which is later written as nested JSON
                    // instead of an escaped string.
                    data = JsonConvert.DeserializeObject(File.ReadAllText(EnsureInRecipePath(Path.Combine(RecipePath, id, "deployment\\deployment.manifest"))));
                    dict["data"] = data;
                }
                catch (UnauthorizedAccessException ex)
                {
                    dict["data"] = data;
                    log.Error(ex.ToString());
                    MessageBox.Show(messageBoxText: "The current security roles are not sufficient to perform the requested operation");
                }
                catch (Exception e)
                {
                    // Other failures are only logged. The callback below still runs with whatever
                    // keys were set.
                    log.Error(e.ToString());
                };

                // Sent in every case, success or failure, so the page always gets a reply for this
                // request.
                webBrowser.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        webBrowser.InvokeScript(callback, new[] { JsonConvert.SerializeObject(dict) });
                    }
                    catch (Exception e)
                    {
                        log.Error(e.ToString());
                    }
                }));
            });
            return 1;
        }

        /// <summary>
        /// Asychronously runs file download on the server.
        /// </summary>
        public int DownloadAsync(string uri, string id, string recipe, string certURL, string callback)
        {
            Task recipeTask = Task.Run(() =>
            {
                try
                {
                    // The page may pass the literal text "null" for "no certificate". Both that
                    // and a real null skip the certificate download.
                    if (certURL != null && certURL != "null")
                    {
                        this.certManager.DownloadCert(certURL);
                    }

                    // Becomes true only after the download, the JSON parse and the database insert
                    // all succeed.
                    bool downloadStatus = false;

                    // The path check short-circuits, so an id that resolves outside the store
                    // never reaches FileDownload. NotifyProgress is passed in to report progress
                    // back to the page.
                    if (IsInRecipePath(RecipePath + @"\" + id) && this.packageManager.FileDownload(uri, id, certURL, NotifyProgress, null))
                    {
                        // Initialised before parsing so the catch can log a title; after a parse
                        // failure that title comes from the empty Recipe.
                        Recipe recipeDocument = new Recipe();
                        try
                        {
                            recipeDocument = JsonConvert.DeserializeObject<Recipe>(recipe);
                            // The document is stored only after the package files have downloaded,
                            // so the database lists only recipes whose files exist.
                            this.databaseManager.CreateDocument(recipeDocument);
                            downloadStatus = true;
                            log.Info("Downloaded:" + recipeDocument.title);
                        }
                        catch (Exception e)
                        {
                            log.Info("Failed to download:" + recipeDocument.title);
                            log.Error("Could not deserialize json string : " + e.ToString());
                        };
                    }

                    // Reply is {"id":..., "status":true|false}. An exception thrown before this
                    // point, for example from DownloadCert, means no callback is sent.
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    dict["id"]     = id;
                    dict["status"] = downloadStatus;

                    webBrowser.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            webBrowser.InvokeScript(callback, new[] { JsonConvert.SerializeObject(dict) });
                        }
                        catch (Exception e)
                        {
                            log.Error(e.ToString());
                        }
                    }));
                }
                catch (UnauthorizedAccessException ex)
                {
                    log.Error(ex.ToString());
                    MessageBox.Show(messageBoxText: "The current security roles are not sufficient to perform the requested operation");
                }
                catch (Exception ex)
                {
                    log.Error("Error downloading package: " + ex.ToString());
                };
            }, token);
            this.tasks.Add(recipeTask);
            return 1;
        }

        /// <summary>
        /// Async notificiation callback for progress tracker
        /// </summary>
        /// <param name="progress"></param>
        public void NotifyProgress(string id, string progress)
        {
            // Passed to FileDownload as the progress handler and called from the download's
            // thread. Each call is queued to the UI thread in order.
            this.webBrowser.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    // Always calls the fixed script function OnDownloadProgress with
                    // {"id","progress"}, both as strings, regardless of which callback started the
                    // download.
                    this.webBrowser.InvokeScript("OnDownloadProgress", new[] {JsonConvert.SerializeObject(new Dictionary<string, string>() {
                        { "id", id },
                        { "progress", progress }
                    })});
                }
                catch (Exception e)
                {
                    log.Error(e.ToString());
                }
            }));
        }
        
        /// <summary>
        /// Retrieve collections of package available in local database
        /// </summary>
        /// <param name = "callback"></param>
        public int GetDocsAsync(string callback)
        {
            Task getTask = Task.Run(() =>
            {
                // Not wrapped in try, so a database error faults the task and the page gets no
                // callback.
                IEnumerable<Recipe> recipes = this.databaseManager.GetAllDocumnets();
                webBrowser.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        // The page receives the whole list of stored Recipe documents as a JSON
                        // array; an empty store gives [].
                        webBrowser.InvokeScript(callback, new[] { JsonConvert.SerializeObject(recipes) });
                    }
                    catch (Exception e)
                    {
                        log.Error(e.ToString());
                    }
                }));
            }, token);
            this.tasks.Add(getTask);
            return 1;
        }

        /// <summary>
        /// Delete recipe package from local db and store.
        /// <summary>
        public int DeleteDocAsync(string id,string name, string callback)
        {
            // Runs without the token and is not added to tasks, so DisposeAll's cancellation does
            // not stop it.
            Task.Run(() =>
            {
                Dictionary<string,object> res= new Dictionary<string, object>();
                bool status = false;
                // The steps run in order and && stops at the first false. A path outside the store
                // touches nothing. A failed record delete leaves the files. A failed file delete
                // after the record is gone still reports false.
                if (IsInRecipePath(RecipePath + @"\" + id) && this.databaseManager.DeleteDocument(id) && this.packageManager.Delete(id))
                {
                    status = true;
                    log.Info("Recipe Deleted : " + name);
                }
                // The reply echoes the display name, not the id, next to the boolean status.
                res["name"] = name;
                res["status"] = status;
                webBrowser.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        webBrowser.InvokeScript(callback, new[] { JsonConvert.SerializeObject(res) });
                    }
                    catch (Exception e)
                    {
                        log.Error(e.ToString());
                    }
                }));
            });
            return 1;
        }

        /// <summary>
        /// Retrieve recipe config.
        /// <summary>
        public int GetRecipeConfigAsync(string id, string callback)
        {
            Task recipeTask = Task.Run(() =>
            {
                // The path check throws outside any try, so for an escaping id the task faults and
                // no callback is sent.
                string configPath = EnsureInRecipePath(Path.Combine(RecipePath, id, "config.json"));
                // Read on the background thread. Parsing waits until the callback runs, so
                // malformed JSON is caught and logged there instead of faulting the task.
                string configData = this.packageManager.ReadFile(configPath);
                webBrowser.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        // Reply is {"id":..., "data":<parsed config>} with the config nested as
                        // JSON.
                        webBrowser.InvokeScript(callback, new[] { JsonConvert.SerializeObject(new Dictionary<string,object>(){
                            {"id",id },
                            {"data",JsonConvert.DeserializeObject(configData)}
                        }) });
                    }
                    catch (Exception e)
                    {
                        log.Error(e.ToString());
                    }
                }));
            }, token);
            this.tasks.Add(recipeTask);
            return 1;
        }

        /// <summary>
        /// Creates SWD Advertisement.
        /// <summary>
        public int DeployTaskSequenceAsync(string id, string pkgId, string collection,string name, string callback)
        {
            // Advertises an existing package to a collection. The id argument is only echoed back
            // in the reply.
            Task recipeTask = Task.Run(() =>
            {
                // pkgId, not id, is the package being advertised. The numeric and "*" arguments
                // are passed through unchanged.
                bool status = this.mikTaskSequence.CreateSWDAdvertisement(collection, pkgId,name, "Task Sequence", 12189696, "*");
                // Status is the boolean returned by CreateSWDAdvertisement. An exception from that
                // call faults the task and no callback is sent.
                Dictionary<string, object> dict = new Dictionary<string, object>() { { "id", id }, { "status", status} };
                this.webBrowser.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        this.webBrowser.InvokeScript(callback, new[] { JsonConvert.SerializeObject(dict) });
                    }
                    catch (Exception)
                    {
                    }
                }));
            }, token);
            this.tasks.Add(recipeTask);
            return 1;
        }

        /// <summary>
        /// Creates Task sequences in SCCM
        /// <summary>
        public int SaveNewTaskSequence(string id,  string callback, string name = null, string password = "", string manifest = null)
        {
            // Builds a task sequence from a manifest, stores it as a package on the site,
            // distributes it and records it. The reply carries the new package id, or null.
            Task recipeTask = Task.Run(() =>
            {
                //dup check
                try
                {
                   // Finds a free display name by appending a counter. If "Base" and "Base (1)"
                   // are already saved for this id, the loop tries "Base (1)" and then settles on
                   // "Base (2)".
                   int count = 0;
                   string temp = name;
                   List<Package> list = new List<Package>();
                   list = this.databaseManager.GetTSPackage(id).ToList();
                   // Names are compared exactly, case included, against the packages saved for
                   // this recipe id only.
                   while (list.Exists(x => x.name == name))
                   {
                     count++;
                     // The suffix is always added to the original name kept in temp, so names
                     // never grow like "Base (1) (2)".
                     name = temp + " (" + count + ")";
                   };
                }
                catch (Exception e)
                {
                    // A failure here is logged at Debug level and does not stop the save.
                    log.Debug(e.ToString());
                }
                

                Dictionary<string, object> dict = new Dictionary<string, object>();
                try
                {
                  
                    // The default "" still overwrites the stored password. Only an explicit null
                    // keeps the one from an earlier call.
                    if (password != null)
                    {
                        this.password = password;
                    }
                    string pkgId = null;
                    JToken recipe = null;
                    // A passed manifest is parsed as the recipe object itself. From the file, only
                    // its "recipe" property is used, so the two sources must differ by that outer
                    // level.
                    if (manifest != null)
                    {
                        recipe = JObject.Parse(manifest);
                    }
                    else
                    {
                        recipe = JObject.Parse(File.ReadAllText(EnsureInRecipePath(Path.Combine(RecipePath, id, "deployment\\deployment.manifest"))))["recipe"];
                    }

                    // The de-duplicated name wins. Without one, the manifest's "name" is used, and
                    // no duplicate check applies to that name.
                    string recipeName = name != null?name:recipe["name"].ToString();

                    // Only the type "task sequence" builds anything. Any other type still replies,
                    // with pkgId null.
                    if (recipe["type"].ToString() == "task sequence")
                    {
                        // A fresh helper creates the empty sequence object; steps are appended to
                        // it before the shared helper turns it into a package.
                        IResultObject ts = new MIKTaskSequence(this.connection).CreateTaskSequence();
                        if (ts != null)
                        {
                            //steps
                            foreach (JToken step in recipe["steps"])
                            {
                                // Each top-level step is appended in manifest order. A step that
                                // fails is logged inside CreateStep and left out, so the sequence
                                // may be saved with fewer steps.
                                this.CreateStep(id, step, ts);
                            }

                            // custom details
                            var recipeDesc = recipe["description"].ToString();

                            // The name is cut to 99 characters and the description to 250. A
                            // 120-character name keeps its first 99.
                            pkgId = this.mikTaskSequence.CreateTaskSequencePackage(recipeName.Length > 99 ? recipeName.Substring(0, 99) : recipeName, recipeDesc.Length > 250 ? recipeDesc.Substring(0, 250) : recipeDesc, "TS", ts);
                            if (pkgId != null)
                            {
                                //distribute
                                MIKAppManagement mikApp = new MIKAppManagement(this.connection);
                                // A distribution failure is ignored, so the package is still
                                // recorded below.
                                try
                                {
                                    mikApp.DistributePackage(this.mikCore.mikSCCM.GetSiteServerCode(), pkgId);
                                }
                                catch (Exception)
                                {

                                }
                                // Recording the package under the recipe id makes it visible to
                                // the next duplicate-name check and to GetSavedPackage.
                                this.databaseManager.SaveTSPackage(id, recipeName, pkgId);
                            }
                        }
                    }
                    // Filled only when no exception occurred. After a failure the callback
                    // receives "{}".
                    dict["id"]    = id;
                    dict["name"]  = recipeName;
                    dict["pkgId"] = pkgId;
                }
                catch (UnauthorizedAccessException ex)
                {
                    log.Error(ex.ToString());
                    MessageBox.Show(messageBoxText: "The current security roles are not sufficient to perform the requested operation");
                }
                catch (Exception e)
                {
                    log.Error(e.ToString());
                };

                // The callback runs even after a failure, so the page always gets an answer.
                webBrowser.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        webBrowser.InvokeScript(callback, new[] { JsonConvert.SerializeObject(dict) });
                    }
                    catch (Exception e)
                    {
                        log.Error(e.ToString());
                    }
                }));
            }, token);
            this.tasks.Add(recipeTask);
            return 1;
        }

        /// <summary>
        /// Distribute package to DP
        /// <summary>
        public int DistributeContentAsync(string id, string pkgId, string dp, string callback)
        {
            // Runs without the token and is not added to tasks.
            Task.Run(() =>
            {
                Dictionary<string, object> dict = new Dictionary<string, object>();
                dict["id"] = id;
                dict["status"] = false;
                try
                {
                    // dp is a JSON array of distribution point names, such as ["A","B"], which
                    // gives one distribution call per name, in array order.
                    foreach (JToken item in JArray.Parse(dp))
                    {
                        this.mikTaskSequence.DistributeTaskSequencePackage(item.ToString(), pkgId);
                    }
                    // True only if every call returned without throwing. A throw part-way keeps
                    // the earlier distributions but reports false.
                    dict["status"] = true;
                }
                catch (Exception)
                {

                }
                this.webBrowser.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        this.webBrowser.InvokeScript(callback, new[] { JsonConvert.SerializeObject(dict) });
                    }
                    catch (Exception e)
                    {
                        e.ToString();
                    }
                }));
            });
            return 1;
        }

        
        /// <summary>
        /// Get All DPs
        /// <summary>
        public int GetAllDP(string callback)
        {
            // Runs without the token. A query error faults the task, and the page gets no
            // callback.
            Task.Run(() =>
            {
                List<string> data = new List<string>();
                // Collects each distribution point's "Name" in query order.
                foreach (IResultObject item in this.mikCore.GetAllDistributionPoints())
                {
                    data.Add(item["Name"].StringValue);
                }

                Dictionary<string, List<string>> dict = new Dictionary<string, List<string>>();
                // Reply shape is {"data":[names...]}, with no id echo.
                dict["data"] = data;

                this.webBrowser.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        this.webBrowser.InvokeScript(callback, new[] { JsonConvert.SerializeObject(dict) });
                    }
                    catch (Exception e)
                    {
                        e.ToString();
                    }
                }));
            });
            return 1;
        }

        /// <summary>
        /// Get Saved packages
        /// <summary>
        public int GetSavedPackage( string id, string callback)
        {
            Task recipeTask = Task.Run(() =>
            {
                // Called before the saved packages are read, on every request.
                this.databaseManager.ValidateTS();
                // Lists what SaveTSPackage recorded for this recipe id. The reply nests it as
                // {"id":..., "data":[...]}.
                IEnumerable<Package> list =  this.databaseManager.GetTSPackage(id);

                Dictionary<string, object> dict = new Dictionary<string, object>();
                dict["id"]   = id;
                dict["data"] = list;
                this.webBrowser.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        this.webBrowser.InvokeScript(callback, new[] { JsonConvert.SerializeObject(dict) });
                    }
                    catch (Exception e)
                    {
                        e.ToString();
                    }
                }));
            }, token);
            this.tasks.Add(recipeTask);
            return 1;
        }

        /// <summary>
        /// Advertise task sequence to collection
        /// <summary>
        public int CreateTaskSequenceAsync(string id, string collection, string name, string callback)
        {
            Task recipeTask = Task.Run(() =>
            {
                // Here id is used as the package id to advertise. The boolean result is not sent
                // on.
                bool status = this.mikTaskSequence.CreateSWDAdvertisement(collection, id, name, "Task Sequence", 12189696, "*");
                this.webBrowser.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        // The callback is invoked with no argument once the advertisement call has
                        // returned.
                        this.webBrowser.InvokeScript(callback);
                    }
                    catch (Exception)
                    {
                    }
                }));
            }, token);
            this.tasks.Add(recipeTask);
            return 1;
        }

        /// <summary>
        /// Creates Task sequences steps in SCCM
        /// <summary>
        private void CreateStep(string id, JToken step, IResultObject parent)
        {
            // Groups recurse, and other step types become single actions. Every result is appended
            // to the parent's "Steps" array, so manifest order becomes execution order.
            try
            {
                // Groups are told apart only by "type"; every other type goes to CreateStepAction,
                // which dispatches on "task".
                if (step["type"].ToString() == "group")
                {
                    // Stays null when the group has no conditions, and CreateTaskSequenceGroup
                    // receives null in that case.
                    IResultObject condition = null;
                    if (step["option"] != null && step["option"]["conditions"] != null)
                    {
                        // Each condition JSON becomes one expression via CreateCondition. The
                        // GetConditions call precedes SetConditions, which returns the combined
                        // condition object.
                        TaskSequenceCondition TSCondition = new TaskSequenceCondition(this.connection);
                        //conditions
                        foreach (JToken conditions in step["option"]["conditions"])
                        {
                            IResultObject expression = this.CreateCondition(conditions);
                            TSCondition.AddExpression(expression);
                        }
                        TSCondition.GetConditions();
                        condition = TSCondition.SetConditions();
                    }

                    // The name and description are required; a missing one throws, and the catch
                    // drops the whole group.
                    string stepName = step["properties"]["name"].ToString();
                    string stepDesc = step["properties"]["description"].ToString();

                    // Convert.ToBoolean accepts only "True"/"False" in any case. Unlike the action
                    // builders, there is no inner try here, so other text drops the whole group.
                    IResultObject group = this.mikTaskSequence.CreateTaskSequenceGroup(stepName.Length > 99 ? stepName.Substring(0, 99) : stepName, stepDesc.Length > 250 ? stepDesc.Substring(0, 250) : stepDesc, condition, Convert.ToBoolean(step["enabled"].ToString()));

                    // group steps
                    foreach (JToken grouped in step["steps"])
                    {
                        // A nested group recurses with the new group as parent. Depth is limited
                        // only by the manifest.
                        if (grouped["type"].ToString() == "group")
                        {
                            this.CreateStep(id, grouped, group);
                        }
                        else
                        {
                            // Non-group children are built as actions and appended one at a time,
                            // in order.
                            IResultObject groupActn = this.CreateStepAction(id, grouped);
                            // The array is read, extended and written back, so each child lands at
                            // the end of the group's list.
                            List<IResultObject> groupList = group.GetArrayItems("Steps");
                            groupList.Add(groupActn);
                            group.SetArrayItems("Steps", groupList);
                        }
                    }

                    // action steps
                    List<IResultObject> list = parent.GetArrayItems("Steps");
                    // The group joins its parent only after all its children are built, so a
                    // failure midway leaves the parent without this group.
                    list.Add(group);
                    parent.SetArrayItems("Steps", list);
                }
                else
                {
                    // A single action step is appended to the parent the same way as a group.
                    IResultObject resultObject = this.CreateStepAction(id, step);
                    List<IResultObject> list = parent.GetArrayItems("Steps");
                    list.Add(resultObject);
                    parent.SetArrayItems("Steps", list);
                }

            }
            catch (UnauthorizedAccessException ex)
            {
                log.Error(ex.ToString());
                MessageBox.Show(messageBoxText: "The current security roles are not sufficient to perform the requested operation");
            }
            catch (Exception e)
            {
                // Any other error also leaves this step, and for a group all its children, out of
                // the parent.
                log.Error("Error Creating Steps: " + e.ToString());
            };
        }

        /// <summary>
        /// Dispatches on the step's "task" text. Each case builds its action independently and
        /// catches its own errors; after a caught error, or for an unknown task, the method returns
        /// null.
        /// </summary>
        private IResultObject CreateStepAction(string id, JToken step)
        {

            string serverName = mikCore.mikSCCM.GetConnectionInfoFromConnectionObject("ServerName");
            IResultObject action = null;
            // Matching is exact and case-sensitive against the step's "task" string.
            switch (step["task"].ToString())
            {
                case "Run Command Line":
                    try
                    {
                        string stepName = step["properties"]["name"].ToString();
                        string stepDesc = step["properties"]["description"].ToString();
                        // Takes the name, the description (both truncated) and the command line
                        // from the step's properties.
                        RunCommandLineAction runCommandLine = new RunCommandLineAction(this.connection, stepName.Length > 99 ? stepName.Substring(0, 99) : stepName, stepDesc.Length > 250 ? stepDesc.Substring(0, 250) : stepDesc, step["properties"]["commandLine"].ToString());
                        // An "enabled" value that is missing or not "True"/"False" is ignored
                        // here, so the action keeps its constructor default.
                        try
                        {
                            runCommandLine.Enabled = Convert.ToBoolean(step["enabled"].ToString());
                        }
                        catch (Exception)
                        {

                        }

                        if (step["properties"]["package"] != null)
                        {
                            //create package object
                            string pkg = EnsureInRecipePath(this.RecipePath + @"\" + id + @"\" + step["properties"]["package"].ToString());
                            // The package is created from the step's folder under the recipe
                            // store. The path check on the line above stops a "package" value that
                            // climbs out of the store.
                            IResultObject res = (new MIKAppManagement(this.connection)).CreatePackage(stepName.Length > 99 ? stepName.Substring(0, 99) : stepName, stepDesc.Length > 250 ? stepDesc.Substring(0, 250) : stepDesc, pkg);
                            // Get() runs before "PackageID" is read, and that id is then attached
                            // to the step.
                            res.Get();
                            string returnedPkgID = res["PackageID"].StringValue;
                            runCommandLine.PackageID = returnedPkgID;
                        }

                        // The optional return codes are passed as text to SuccessCodes.
                        if (step["properties"]["returnCode"] != null)
                        {
                            runCommandLine.SuccessCodes = step["properties"]["returnCode"].ToString();
                        }

                        // conditions
                        if (step["option"] != null && step["option"]["conditions"] != null)
                        {
                            // Conditions are built the same way as for groups and assigned to the
                            // action before the step object is created.
                            TaskSequenceCondition TSCondition = new TaskSequenceCondition(this.connection);
                            //conditions
                            foreach (JToken conditions in step["option"]["conditions"])
                            {
                                IResultObject expression = this.CreateCondition(conditions);
                                TSCondition.AddExpression(expression);
                            }
                            TSCondition.GetConditions();
                            runCommandLine.Conditions = TSCondition.SetConditions();
                        }

                        // The action becomes a task sequence step only after all optional settings
                        // are applied.
                        action = this.mikTaskSequence.CreateRunCommandLineStep(runCommandLine);
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        log.Error(ex.ToString());
                        MessageBox.Show(messageBoxText: "The current security roles are not sufficient to perform the requested operation");
                    }
                    catch (Exception e)
                    {
                        log.Error("Error creating Run Command Line step: " + e.ToString());
                    };
                    break;
                case "Restart Computer":
                    try
                    {
                        string stepName = step["properties"]["name"].ToString();
                        string stepDesc = step["properties"]["description"].ToString();
                        // The restart message is always the fixed text "Restarting system". The
                        // step takes no package.
                        RestartComputerAction TSRestartComputer = new RestartComputerAction(this.connection, stepName.Length > 99 ? stepName.Substring(0, 99) : stepName, stepDesc.Length > 250 ? stepDesc.Substring(0, 250) : stepDesc, "Restarting system");
                        try
                        {
                            TSRestartComputer.Enabled = Convert.ToBoolean(step["enabled"].ToString());
                        }
                        catch (Exception)
                        {

                        }



                        // Conditions are assigned after construction, as for the command-line
                        // step.
                        if (step["option"] != null && step["option"]["conditions"] != null)
                        {
                            TaskSequenceCondition TSCondition = new TaskSequenceCondition(this.connection);
                            //conditions
                            foreach (JToken conditions in step["option"]["conditions"])
                            {
                                IResultObject expression = this.CreateCondition(conditions);
                                TSCondition.AddExpression(expression);
                            }
                            TSCondition.GetConditions();
                            TSRestartComputer.Conditions = TSCondition.SetConditions();
                        }

                        action = this.mikTaskSequence.CreateRestartComputerStep(TSRestartComputer);
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        log.Error(ex.ToString());
                        MessageBox.Show(messageBoxText: "The current security roles are not sufficient to perform the requested operation");
                    }
                    catch (Exception e)
                    {
                        log.Error("Error creating Restart Step: " + e.ToString());
                    };
                    break;
                // Unlike the other builders, this step receives its condition through the
                // constructor, so conditions are built first.
                case "Install Application":
                    try
                    {
                        IResultObject condition = null;
                        if (step["option"] != null && step["option"]["conditions"] != null)
                        {
                            TaskSequenceCondition TSCondition = new TaskSequenceCondition(this.connection);
                            //conditions
                            foreach (JToken conditions in step["option"]["conditions"])
                            {
                                IResultObject expression = this.CreateCondition(conditions);
                                TSCondition.AddExpression(expression);
                            }
                            TSCondition.GetConditions();
                            condition = TSCondition.SetConditions();
                        }

                        string name = step["properties"]["name"].ToString();
                        string desc = step["properties"]["description"].ToString();
                        // The "bin" path is resolved under this recipe's folder, and a path
                        // outside the store throws into the catch below.
                        string path = EnsureInRecipePath(this.RecipePath + @"\" + id + @"\" + step["properties"]["bin"].ToString());
                        SoftwareAction TSInstallSoftware = new SoftwareAction(this.connection, name.Length > 99 ? name.Substring(0, 99) : name, desc.Length > 250 ? desc.Substring(0, 250) : desc,path,step["properties"]["commandLine"].ToString(), condition);
                        
                        try
                        {
                            TSInstallSoftware.Enabled = Convert.ToBoolean(step["enabled"].ToString());
                        }
                        catch (Exception)
                        {

                        }

                          // InstallSoftwareAction builds the step from the settings collected
                          // above.
                          action = TSInstallSoftware.InstallSoftwareAction();
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        log.Error(ex.ToString());
                        MessageBox.Show(messageBoxText: "The current security roles are not sufficient to perform the requested operation");
                    }
                    catch (Exception e)
                    {
                        log.Error("Error creating Install Application: " + e.ToString());
                    };
                    break;
                // Uses the password stored by SaveNewTaskSequence, so the step carries whatever
                // password that last save left in effect.
                case "Run BCU":
                    try
                    {
                        IResultObject condition = null;
                        if (step["option"] != null && step["option"]["conditions"] != null)
                        {
                            TaskSequenceCondition TSCondition = new TaskSequenceCondition(this.connection);
                            //conditions
                            foreach (JToken conditions in step["option"]["conditions"])
                            {
                                IResultObject expression = this.CreateCondition(conditions);
                                TSCondition.AddExpression(expression);
                            }
                            TSCondition.GetConditions();
                            condition = TSCondition.SetConditions();
                        }

                        string name = step["properties"]["name"].ToString();
                        string desc = step["properties"]["description"].ToString();
                        var variables = new Dictionary<string, string>();

                        // Each entry must be an object with "name" and "value". A repeated name
                        // overwrites the earlier value, so the last entry wins.
                        foreach (JObject item in step["properties"]["variables"])
                        {
                            variables[item["name"].ToString()] = item["value"].ToString();
                        }
                        // No Enabled flag is read for this step, and the connection is not passed
                        // to this builder.
                        action = new BIOSConfigUtilityAction(name.Length > 99 ? name.Substring(0, 99) : name, desc.Length > 250 ? desc.Substring(0, 250) : desc, this.password, variables, condition).CreateBIOSConfigUtilityStep();
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        log.Error(ex.ToString());
                        MessageBox.Show(messageBoxText: "The current security roles are not sufficient to perform the requested operation");
                    }
                    catch (Exception e)
                    {
                        log.Error("Error creating Run BCU step: " + e.ToString());
                    };
                    break;
                case "Set Task Sequence Variable":
                    try
                    {
                        string name = step["properties"]["name"].ToString();
                        string desc = step["properties"]["description"].ToString();
                        // Reads the variable name and value from properties.variable, so a missing
                        // "variable" object throws into the catch.
                        SetTaskSequenceVariable setTaskSequence = new SetTaskSequenceVariable(this.connection,name.Length > 99 ? name.Substring(0, 99) : name, desc.Length > 250 ? desc.Substring(0, 250) : desc, step["properties"]["variable"]["name"].ToString(), step["properties"]["variable"]["value"].ToString());
                        try
                        {
                            setTaskSequence.Enabled = Convert.ToBoolean(step["enabled"].ToString());
                        }
                        catch (Exception)
                        {

                        }

                        if (step["option"] != null && step["option"]["conditions"] != null)
                        {
                            TaskSequenceCondition TSCondition = new TaskSequenceCondition(this.connection);
                            //conditions
                            foreach (JToken conditions in step["option"]["conditions"])
                            {
                                IResultObject expression = this.CreateCondition(conditions);
                                TSCondition.AddExpression(expression);
                            }
                            TSCondition.GetConditions();
                            setTaskSequence.Conditions  = TSCondition.SetConditions();
                        }
                            // Conditions, when present, were assigned before this step is created.
                            action = this.mikTaskSequence.SetTaskSequenceVariableStep(setTaskSequence);
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        log.Error(ex.ToString());
                        MessageBox.Show(messageBoxText: "The current security roles are not sufficient to perform the requested operation");
                    }
                    catch (Exception e)
                    {
                        log.Error("Error creating Set Task Sequence Variable: " + e.ToString());
                    };
                    break;
                // Built directly from embedded WMI class instances instead of a helper class, so
                // each property is set by name here.
                case "Set Dynamic Variable":
                    try
                    {

                        IResultObject condition = null;
                        if (step["option"] != null && step["option"]["conditions"] != null)
                        {
                            TaskSequenceCondition TSCondition = new TaskSequenceCondition(this.connection);
                                //conditions
                                foreach (JToken conditions in step["option"]["conditions"])
                                {
                                    IResultObject expression = this.CreateCondition(conditions);
                                    TSCondition.AddExpression(expression);
                                }
                                TSCondition.GetConditions();
                                condition = TSCondition.SetConditions();
                        }

                        // The embedded instance lives only in memory until its parent sequence is
                        // saved.
                        IResultObject dynamicVariables = connection.CreateEmbeddedObjectInstance("SMS_TaskSequence_SetDynamicVariablesAction");
                        // The condition property is set only when conditions exist; otherwise it
                        // is left unset.
                        if (condition != null)
                        {
                            dynamicVariables.SetSingleItem("Condition", condition);
                        }
                        string name = step["properties"]["name"].ToString();
                        string desc = step["properties"]["description"].ToString();
                        // The same 99/250 character limits as the other step builders apply.
                        dynamicVariables["Name"].StringValue = name.Length > 99 ? name.Substring(0, 99) : name;
                        dynamicVariables["Description"].StringValue = desc.Length > 250 ? desc.Substring(0, 250) : desc;
                        try
                        {
                            dynamicVariables["Enabled"].BooleanValue = Convert.ToBoolean(step["enabled"].ToString());
                        }
                        catch (Exception)
                        {

                        }

                        // The rules array is read once, each new rule is appended, and it is
                        // written back once after the loop.
                        List<IResultObject> rules = dynamicVariables.GetArrayItems("Rules");
                        // Each entry becomes one rule with one condition and one assignment. For
                        // example, a rule on variable A with value 1 that sets B to 2 means "when
                        // A matches 1, set B to 2".
                        foreach (JToken conditions in step["properties"]["dynamicVariables"])
                        {
                            // The (string) casts turn a missing leaf into null instead of
                            // throwing, but a missing "ruleProperties" object still throws.
                            IResultObject varCond = connection.CreateEmbeddedObjectInstance("SMS_TaskSequence_VariableConditionExpression");
                            varCond["Operator"].StringValue = (string)conditions["ruleProperties"]["condition"];
                            varCond["Variable"].StringValue = (string)conditions["ruleProperties"]["variable"];
                            varCond["Value"].StringValue = (string)conditions["ruleProperties"]["value"];

                            // The single comparison is wrapped in a condition with exactly one
                            // operand.
                            IResultObject tsCond = connection.CreateEmbeddedObjectInstance("SMS_TaskSequence_Condition");
                            List<IResultObject> list = tsCond.GetArrayItems("Operands");
                            list.Add(varCond);
                            tsCond.SetArrayItems("Operands", list);

                            // The variable this rule assigns when its condition holds.
                            IResultObject tsVar = connection.CreateEmbeddedObjectInstance("SMS_TaskSequence_Variable");
                            tsVar["Name"].StringValue = (string)conditions["variableProperties"]["variable"];
                            tsVar["Value"].StringValue = (string)conditions["variableProperties"]["value"];

                            // Each rule holds its own condition and a one-item "Variables" list.
                            IResultObject rule = connection.CreateEmbeddedObjectInstance("SMS_TaskSequence_Rule");
                            rule.SetSingleItem("Condition", tsCond);

                            List<IResultObject> tsCondList = rule.GetArrayItems("Variables");
                            tsCondList.Add(tsVar);
                            rule.SetArrayItems("Variables", tsCondList);

                            rules.Add(rule);
                        }
                        // Until this write-back, the rules exist only in the local list.
                        dynamicVariables.SetArrayItems("Rules", rules);
                        action = dynamicVariables;
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        log.Error(ex.ToString());
                        MessageBox.Show(messageBoxText: "The current security roles are not sufficient to perform the requested operation");
                    }
                    catch (Exception e)
                    {
                        log.Error("Error creating Set Dyanmic variable: " + e.ToString());
                    };
                    break;
                case "Run PowerShell Script":
                    try
                    {
                        // Unlike "Run Command Line", "package" is required here; a missing one
                        // throws on ToString and the step is dropped.
                        string pkg = EnsureInRecipePath(this.RecipePath + @"\" + id + @"\" + step["properties"]["package"].ToString());
                        string name = (string)step["properties"]["name"];
                        string desc = (string)step["properties"]["description"];
                        IResultObject res = (new MIKAppManagement(this.connection)).CreatePackage(name.Length > 99 ? name.Substring(0, 99) : name, desc.Length > 250 ? desc.Substring(0, 250) : desc, pkg);
                        res.Get();
                        string returnedPkgID = res["PackageID"].StringValue;
                        // A package is created from the script folder, and its server-assigned id
                        // is referenced by the action built next.
                        IResultObject resultObject = connection.CreateEmbeddedObjectInstance("SMS_TaskSequence_RunPowerShellScriptAction");
                        resultObject["Name"].StringValue = step["properties"]["name"].ToString();
                        resultObject["PackageID"].StringValue = returnedPkgID;
                        // The execution policy and supported environment are fixed values, not
                        // read from the manifest.
                        resultObject["ExecutionPolicy"].StringValue = "Bypass";
                        resultObject["ScriptName"].StringValue = step["properties"]["scriptName"].ToString();
                        resultObject["SupportedEnvironment"].StringValue = "WinPEandFullOS";
                        try
                        {
                            resultObject["Enabled"].BooleanValue = Convert.ToBoolean(step["enabled"].ToString());
                        }
                        catch (Exception)
                        {

                        }

                        // When "parameters" is present, its JSON text is passed as given.
                        if (step["properties"]["parameters"] == null)
                        {
                            resultObject["Parameters"].StringValue = "1";
                        }
                        else
                        {
                            resultObject["Parameters"].StringValue = step["properties"]["parameters"].ToString();
                        }

                        // conditions
                        if (step["option"] != null && step["option"]["conditions"] != null)
                        {
                            TaskSequenceCondition TSCondition = new TaskSequenceCondition(this.connection);
                            //conditions
                            foreach (JToken conditions in step["option"]["conditions"])
                            {
                                IResultObject expression = this.CreateCondition(conditions);
                                TSCondition.AddExpression(expression);
                            }
                            TSCondition.GetConditions();
                            // The condition is attached with SetSingleItem, as in the dynamic
                            // variables case, since this action is a raw embedded object.
                            resultObject.SetSingleItem("Condition", TSCondition.SetConditions());
                        }

                        // Returned as the embedded object itself, with no further wrapper call.
                        action = resultObject;
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        log.Error(ex.ToString());
                        MessageBox.Show(messageBoxText: "The current security roles are not sufficient to perform the requested operation");
                    }
                    catch (Exception e)
                    {
                        log.Error("Error creating RUn Powershell Script Step : " + e.ToString());
                    };
                    break;
                default:
                    // Unknown task names are only logged, and null is returned.
                    log.Error("Not implemented yet : " +step["task"].ToString());
                    break;
            }
            // Null when the case failed or the task is unknown. CreateStep appends the value it
            // gets either way.
            return action;
        }

        /// <summary>
        /// Creates task sequence condition expression
        /// <summary>
        private IResultObject CreateCondition(JToken conditions)
        {
            // No try here, so a malformed condition throws to the caller, whose catch drops the
            // whole step.
            string type = conditions["type"].ToString();
            switch (type)
            {
                case "if statement":
                    // "if statement" nests other conditions. Each child is built by recursion and
                    // added as an operand, so the tree may be any depth.
                    IfConditionExpression ifExpression = new IfConditionExpression(this.connection,conditions["properties"]["type"].ToString());
                    foreach (JToken ifcond in conditions["properties"]["conditions"])
                    {
                        IResultObject operand = this.CreateCondition(ifcond);
                        ifExpression.AddOperands(operand);
                    }
                    // Every branch calls its Get... method before the Set... method that returns
                    // the finished expression.
                    ifExpression.GetConditionExpression();
                    return ifExpression.SetConditionExpression();
                case "WMI query":
                    // The WMI query text and namespace are passed from the properties keys "WMI
                    // Query" and "WMI Namespace".
                    TaskSequenceWMIQueryExpression tswmi = new TaskSequenceWMIQueryExpression(this.connection, conditions["properties"]["WMI Query"].ToString(), conditions["properties"]["WMI Namespace"].ToString());
                    tswmi.GetTaskSequenceWMIQueryExpression();
                    return tswmi.SetTaskSequenceWMIQueryExpression();
                case "Task Sequence Variable":
                    // Takes the variable, the value to compare and the comparison named in
                    // "condition".
                    TaskSequenceVariable tsVar = new TaskSequenceVariable(this.connection, conditions["properties"]["variable"].ToString(), conditions["properties"]["value"].ToString(), conditions["properties"]["condition"].ToString());
                    tsVar.GetTaskSequenceVariable();
                    return tsVar.SetTaskSequenceVariable();
                case "Registry Setting":
                    // The root key and key are joined with one backslash. For example,
                    // HKEY_LOCAL_MACHINE and SOFTWARE\X give HKEY_LOCAL_MACHINE\SOFTWARE\X.
                    TaskSequenceRegistryExpression tsReg = new TaskSequenceRegistryExpression(this.connection, conditions["properties"]["value"].ToString(),(conditions["properties"]["rootKey"].ToString()) + "\\" +(conditions["properties"]["key"].ToString()), conditions["properties"]["condition"].ToString(), conditions["properties"]["valueType"].ToString(), conditions["properties"]["valueName"].ToString());
                    tsReg.GetRegistryExpression();
                    return tsReg.SetRegistryExpression();
                case "File Properties":
                    // Only "path" is read for file properties.
                    TaskSequenceFileProperties tsReg1 = new TaskSequenceFileProperties(this.connection,conditions["properties"]["path"].ToString());
                    tsReg1.GetFileProperties();
                    return tsReg1.SetFileProperties();
                // An unrecognised type returns null, and that null is still passed to
                // AddExpression or AddOperands.
                default :
                    return null;
            }
        }

        /// <summary>
        /// Get all device collections
        /// <summary>
        public int GetDeviceCollectionList(string callback, string id="")
        {
            Task recipeTask = Task.Run(() =>
            {
                // No try around the query or the loop, so an error faults the task and the page
                // gets no callback.
                IResultObject collections = this.mikCore.GetAllCollections();
                List<string> dataList = new List<string>();
                foreach (IResultObject collection in collections)
                {
                    // Keeps only collections whose CollectionType is 2. GetUserCollectionList uses
                    // 1, and GetAllCollectionList applies no filter.
                    if (collection["CollectionType"].IntegerValue == 2)
                    {
                         dataList.Add(collection["Name"].StringValue);
                    }
                    // Each row is disposed as soon as it has been read, whether or not it matched.
                    collection.Dispose();
                }
                Dictionary<string, object> dict = new Dictionary<string, object>();
                dict["id"] = id;
                // Reply is {"id":..., "data":[names]}. The id defaults to "" when the page omits
                // it.
                dict["data"] = dataList;
                this.webBrowser.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        this.webBrowser.InvokeScript(callback, new[] { JsonConvert.SerializeObject(dict) });
                    }
                    catch (Exception)
                    {
                    }
                }));
            }, token);
            this.tasks.Add(recipeTask);
            return 1;
        }

        /// <summary>
        /// Get all user collections
        /// <summary>
        public int GetUserCollectionList(string callback, string id = "")
        {
            Task recipeTask = Task.Run(() =>
            {
                // Here the loop sits inside a try, unlike the device version. A failure still
                // sends a callback, possibly with an empty object.
                IResultObject collections = this.mikCore.GetAllCollections();
                List<string> dataList = new List<string>();
                Dictionary<string, object> dict = new Dictionary<string, object>();
                try
                {
                    foreach (IResultObject collection in collections)
                    {
                        // CollectionType 1 selects the collections for this list.
                        if (collection["CollectionType"].IntegerValue == 1)
                        {
                            dataList.Add(collection["Name"].StringValue);
                        }
                        collection.Dispose();
                    }
                    dict["id"] = id;
                    dict["data"] = dataList;
                }
                catch (Exception)
                {
                }

                // Errors in the callback are swallowed without logging.
                this.webBrowser.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        this.webBrowser.InvokeScript(callback, new[] { JsonConvert.SerializeObject(dict) });
                    }
                    catch (Exception)
                    {
                    }
                }));
            }, token);
            this.tasks.Add(recipeTask);
            return 1;
        }
       


        /// <summary>
        /// Get all collections
        /// <summary>
        public int GetAllCollectionList(string callback, string id="")
        {
            // Same flow as the filtered lists but with every collection. The try means a failure
            // sends "{}".
            Task recipeTask = Task.Run(() =>
            {
                IResultObject collections = this.mikCore.GetAllCollections();
                Dictionary<string, object> dict = new Dictionary<string, object>();
                try
                {
                    List<string> dataList = new List<string>();
                    foreach (IResultObject collection in collections)
                    {
                        // The name is read before the row is disposed; reversing these two calls
                        // would read a disposed object.
                        dataList.Add(collection["Name"].StringValue);
                        collection.Dispose();
                    }
                    dict["id"]= id;
                    dict["data"] = dataList;
                }
                catch (Exception) { }
                this.webBrowser.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        this.webBrowser.InvokeScript(callback, new[] { JsonConvert.SerializeObject(dict) });
                    }
                    catch (Exception e)
                    {
                        log.Error(e.ToString());
                    }
                }));
            }, token);
            this.tasks.Add(recipeTask);
            return 1;
        }

        /// <summary>
        /// Get all Configuration Baselines
        /// <summary>
        public int GetAllConfigurationBaselinesAsync(string id,string callback)
        {
            Task recipeTask = Task.Run(() =>
            {
                // Defaults to an empty list, so a failed fetch still replies with {"id":...,
                // "data":[]}.
                List<BaselineConfigurationItem> Baselines = new List<BaselineConfigurationItem>();
                try
                {
                    Baselines = this.mikCore.GetAllConfigurationBaselines();
                }
                catch (Exception e)
                {
                    log.Error("Could not fetch baselines : " + e.ToString());
                }

                Dictionary<string, object> dict = new Dictionary<string, object>();
                dict["id"] = id;
                var data = new List<Dictionary<string, string>>();

                // Each baseline is reduced to its Name and UniqueID for the page.
                foreach (BaselineConfigurationItem item in Baselines)
                {
                    data.Add(new Dictionary<string, string>(){
                        { "Name"    , item.Name },
                        { "UniqueID", item.UniqueID}
                        });
                }
                dict["data"] = data;

             
                    var dispatcher = this.webBrowser.Dispatcher;
                    // Logs any exception the dispatcher does not handle and marks it handled, so
                    // it does not end the dispatcher's processing. A new handler is attached on
                    // each call.
                    dispatcher.UnhandledException += (sender, args) =>
                    {
                        log.Error(args.Exception.Message);
                        args.Handled = true;
                    };
                    // The JSON is built on the UI thread inside the try, so a serialisation error
                    // is logged instead of thrown.
                    dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            string jsonString  = JsonConvert.SerializeObject(dict);
                            this.webBrowser.InvokeScript(callback, new[] { jsonString });
                        }
                        catch (Exception e)
                        {
                            log.Error(e.ToString());
                        }
                    }));
              
            }, token);
            this.tasks.Add(recipeTask);
            return 1;
        }


        /// <summary>
        /// create empty baseline
        /// <summary>
        public int CreateEmptyBaselineAsync(string id, string baselineName,string callback)
        {
            Task recipeTask = Task.Run(() =>
            {
                BaselineConfigurationItem baseline = null;
                // Starts as an error, so an exception from CreateEmptyBaseline is reported as
                // failure.
                MIKResult status = MIKResult.MIKARG_ERROR;

                try
                {
                    // On success the out parameter carries the created baseline.
                    status = this.mikCore.CreateEmptyBaseline(baselineName, out baseline);
                }
                catch (Exception e)
                {
                    log.Error("Could Not Create Empty Baseline : " + e.ToString());
                }

                Dictionary<string, object> dict = new Dictionary<string, object>();
                dict["id"] = id;
                dict["Name"] = baselineName;
                dict["status"] = status;
                // UniqueID is added only on success with a non-null baseline. The status enum is
                // serialised as its numeric value by default.
                if (status == MIKResult.MIKARG_NO_ERROR && baseline != null)
                {
                    dict["UniqueID"] = baseline.UniqueID;
                }

                this.webBrowser.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        this.webBrowser.InvokeScript(callback, new[] { JsonConvert.SerializeObject(dict) });
                    }
                    catch (Exception e)
                    {
                        log.Error(e.ToString());
                    }
                }));
            }, token);
            this.tasks.Add(recipeTask);
            return 1;
        }

        /// <summary>
        /// create CI
        /// <summary>
        public int CreateCIAsync(string id, string baselineName, string recipeName, string properties, string callback)
        {
            Task recipeTask = Task.Run(() =>
            {
                bool status = false;
                try
                {
                    // Reads the recipe's deployment manifest through the package manager. The
                    // script paths come from recipe.scripts in that file.
                    JObject recipe = JObject.Parse(this.packageManager.ReadFile(EnsureInRecipePath(Path.Combine(this.RecipePath, id, "deployment", "deployment.manifest"))));

                    // properties is a JSON object string from the page, for example
                    // {"Key":"Value"}, passed on as the settings dictionary.
                    Dictionary<string, object> MCFsettings = JsonConvert.DeserializeObject<Dictionary<string, object>>(properties);
                    // Both script paths are resolved under the recipe's folder, and a manifest
                    // entry climbing out of the store throws before any site change.
                    string DiscoveryScriptPath = EnsureInRecipePath(Path.Combine(this.RecipePath, id, recipe["recipe"]["scripts"]["discovery"].ToString()));
                    string RemediationScriptPath = EnsureInRecipePath(Path.Combine(this.RecipePath, id, recipe["recipe"]["scripts"]["remediation"].ToString()));
                    // The provider details must deserialise to string-to-string pairs, or ToObject
                    // throws into the catch.
                    Dictionary<string,string> provider = recipe["recipe"]["scripts"]["providerDetails"].ToObject<Dictionary<string, string>>();
                    
                   

                    // The baseline is looked up by name only. EditCIAsync also uses the unique id.
                    BaselineConfigurationItem baseline = this.mikCore.GetSpecificConfigurationBaseline(baselineName);
                    // Only the result MIKARG_NO_ERROR counts as success.
                    if (this.mikCore.CreateRecipePolicy(baseline, recipeName, DiscoveryScriptPath, RemediationScriptPath, provider, MCFsettings) == MIKResult.MIKARG_NO_ERROR)
                    {
                        status = true;
                    }
                }
                catch (UnauthorizedAccessException ex)
                {
                    log.Error(ex.ToString());
                    MessageBox.Show(messageBoxText: "The current security roles are not sufficient to perform the requested operation");
                }
                catch (Exception e)
                {
                    log.Error("Could not create CI : " + e.ToString());
                }
               
                // A string dictionary, so status reaches the page as "True" or "False", not a JSON
                // boolean.
                var dict = new Dictionary<string, string>();
                dict["id"] = id;
                dict["status"] = status.ToString();
                this.webBrowser.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        this.webBrowser.InvokeScript(callback,new[] { JsonConvert.SerializeObject(dict) });
                    }
                    catch (Exception e)
                    {
                        log.Error(e.ToString());
                    }
                }));
            }, token);
            this.tasks.Add(recipeTask);
            return 1;
        }

        /// <summary>
        /// edit CI
        /// <summary>
        public int EditCIAsync(string id, string baselineName, string baselineId, string recipeName, string properties,string callback)
        {
            // Runs without the token and is not added to tasks.
            Task.Run(() =>
            {
                bool status = false;
                try
                {

                    // The same manifest and script resolution as CreateCIAsync.
                    JObject recipe = JObject.Parse(this.packageManager.ReadFile(EnsureInRecipePath(Path.Combine(this.RecipePath, id, "deployment", "deployment.manifest"))));
                    
                    Dictionary<string, object> MCFsettings = JsonConvert.DeserializeObject<Dictionary<string, object>>(properties);
                    string DiscoveryScriptPath = EnsureInRecipePath(Path.Combine(this.RecipePath, id,recipe["recipe"]["scripts"]["discovery"].ToString()));
                    string RemediationScriptPath = EnsureInRecipePath(Path.Combine(this.RecipePath, id, recipe["recipe"]["scripts"]["remediation"].ToString()));
                    Dictionary<string, string> provider = recipe["recipe"]["scripts"]["providerDetails"].ToObject<Dictionary<string, string>>();

                    // Combines name and unique id to identify the baseline to modify.
                    ConfigurationBaselineProperties p = new ConfigurationBaselineProperties();
                    p.Name = baselineName;
                    p.UniqueID = baselineId;
                    // The modify call below works on the baseline this returns.
                    BaselineConfigurationItem baseline = this.mikCore.GetConfigurationBaseline(p);
                    if (this.mikCore.ModifyRecipePolicy(baseline,recipeName, DiscoveryScriptPath, RemediationScriptPath, provider, MCFsettings) == MIKResult.MIKARG_NO_ERROR)
                    {
                        status = true;
                    }
                }
                catch (UnauthorizedAccessException ex)
                {
                    log.Error(ex.ToString());
                    MessageBox.Show(messageBoxText: "The current security roles are not sufficient to perform the requested operation");
                }
                catch (Exception e)
                {
                    log.Error("Could not create CI : " + e.ToString());
                }

                Dictionary<string, string> dict = new Dictionary<string, string>();
                dict["id"] = id;
                dict["status"] = status.ToString();
                this.webBrowser.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        this.webBrowser.InvokeScript(callback,new[] { JsonConvert.SerializeObject(dict) });
                    }
                    catch (Exception e)
                    {
                        log.Error(e.ToString());
                    }
                }));
            });
            return 1;
        }

        /// <summary>
        /// get CI
        /// <summary>
        public int GetCIAsync(string id, string baselineName, string ciName, string callback)
        {
            Task.Run(() =>
            {
                Dictionary<string, object> dict = new Dictionary<string, object>();
                try
                {
                    bool status = false;
                    // The item is looked up by baseline name and item name joined with "-". For
                    // example, "Base" and "Net" give "Base-Net".
                    var ci  = this.mikCore.GetConfigurationItem(baselineName+ "-" + ciName);
                    var props = new Dictionary<string, object>();
                    if (ci != null)
                    {
                        status = true;
                        // One property per rule, keyed by the rule's name.
                        foreach (var item in ci.Rules)
                        {
                            string key = item.Name;
                            dynamic value = item.SecondOperand;
                            dynamic val = null;
                            // Only constant second operands yield a value; any other operand kind
                            // is stored as null.
                            if (value.GetType().Name.Equals("ConstantValue"))
                            {
                                val = ((ConstantValue)value).Value;
                            }
                            // Add throws on a repeated rule name. The catch then leaves the reply
                            // empty, even for keys set earlier.
                            props.Add(key, val);
                        }
                    }
                    // When the item is not found, status is "False" and properties is an empty
                    // object.
                    dict["id"]          = id;
                    dict["status"]      = status.ToString();
                    dict["properties"]  = props;
                }
                catch (Exception e)
                {
                    log.Error(e.ToString());
                }

                // The callback runs in every case; after an exception it carries "{}".
                this.webBrowser.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        this.webBrowser.InvokeScript(callback,new[] { JsonConvert.SerializeObject(dict) });
                    }
                    catch (Exception e)
                    {
                        log.Error(e.ToString());
                    }
                }));
            });
            return 1;
        }

        /// <summary>
        /// Get All CI
        /// <summary>
        public int GetAllCI(string id, string baseline, string callback)
        {
            Task recipeTask = Task.Run(() =>
            {
                Dictionary<string, object> dict = new Dictionary<string, object>();
                try
                {
                    // The baseline is looked up by name. Any failure leaves the reply as "{}".
                    BaselineConfigurationItem b = this.mikCore.GetSpecificConfigurationBaseline(baseline);

                    // Its configurationItemInfoList supplies the entries listed below.
                    ConfigurationBaselineInfo info = this.mikCore.GetAllConfigurationItemsFromBaseline(b);
                    dict["id"] = id;
                    dict["Name"] = baseline;
                    List<object> data = new List<object>();
                    // Each entry is reduced to the item's name and its item's UniqueID.
                    foreach (ConfigurationItemInfo item in info.configurationItemInfoList)
                    {
                        data.Add(new Dictionary<string, object>(){
                            { "Name"    , item.configurationItemName },
                            { "UniqueID", item.configurationItem.UniqueID}
                            });
                    }
                    dict["data"] = data;
                    
                }
                catch (Exception e)
                {
                    log.Error(e.ToString());
                    
                }
                this.webBrowser.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        this.webBrowser.InvokeScript(callback, new[] { JsonConvert.SerializeObject(dict) });
                    }
                    catch (Exception e)
                    {
                        log.Error(e.ToString());
                    }
                }));
            }, token);
            this.tasks.Add(recipeTask);   
            return 1;
        }

        /// <summary>
        /// Deploy Policy
        /// <summary>
        public int DeployPolicy(string id, string baselineName, string collectionName, string callback)
        {
            Task recipeTask = Task.Run(() =>
            {
                // No try in this task, so a lookup or deploy error faults it and no callback is
                // sent.
                BaselineConfigurationItem baseline = mikCore.GetSpecificConfigurationBaseline(baselineName);
                // The collection id is resolved from its display name just before the deploy call.
                MIKResult status = this.mikCore.DeployPolicy(baseline, this.mikCore.GetCollectionID(collectionName));
                Dictionary<string, object> dict = new Dictionary<string, object>();
                dict["id"] = id;
                dict["status"] = status;
                this.webBrowser.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        this.webBrowser.InvokeScript(callback, new[] { JsonConvert.SerializeObject(dict) });
                    }
                    catch (Exception e)
                    {
                        log.Error(e.ToString());
                    }
                }));
            }, token);
            this.tasks.Add(recipeTask);
           return 1;
        }

        /// <summary>
        /// kill all task
        /// <summary>
        public static int DisposeAll()
        {
            // Static, so the page can stop all work without an instance. The steps run on a task,
            // so the caller returns at once.
            Task.Run(() =>
            {
                try
                {
                    // Cancelling the shared source keeps queued tokened tasks from starting. Tasks
                    // already running continue.
                    tokenSource.Cancel();
                    // All three steps share one try, so an exception here skips CancelAllDownload
                    // on the next line.
                    PackageManager.client.CancelAsync();
                    // Cancels the downloads tracked by PackageManager.
                    PackageManager.CancelAllDownload();

                }
                catch (Exception e)
                {
                    log.Error(e.ToString());
                }
            });
            return 1;
        }
    }
#pragma warning restore 1591
}
