/*
 * Loads the online list of supported platforms and an advisory service once per process, keeps
 * both in static fields, and answers bulletin queries against them. The static constructor fills
 * the platforms first and the service second, blocking on an async factory call for each.
 * GetBulletinsAsync then reads both cached values. It maps a product id and model name to a
 * product name, asks the service for that name's advisories and wraps each one kept in a
 * BulletinInformation. Optional title filter text decides which advisories are kept.
 */
using IXVEVO.ManageabilityData;
using IXVEVO.ManageabilityData.Factory;
using IXVEVO.ManageabilityData.Interfaces;
using IXVEVO.Server.MIK.Logger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace IXVEVO.Server.MIK.Report
{
    public static class BulletinHelper
    {
        /// <summary>
        /// Filled by the static constructor. Every GetBulletinsAsync call reads it to turn a
        /// product id and model name into a product name.
        /// </summary>
        private static IPlatform[] allSupportedPlatforms;
        /// <summary>
        /// Shared by all queries. Its request parameters are set once during initialization and
        /// apply to every later GetAsync call.
        /// </summary>
        private static IAdvisoryService advisoryService;
        
        /// <summary>
        /// Runs once, before the first use of the class, and blocks until both online lookups
        /// finish. Both calls share one try, so if loading platforms throws, the advisory service
        /// is never created and the exception is only logged.
        /// </summary>
        static BulletinHelper()
        {
            //Task to initialize SupportedPlatforms and AdvisoryService
            try
            {
                InitPlatformsAsync();
                InitializeAdvisoryServiceAsync();
            }
            catch (Exception ex)
            {
                LogService.GetInstance().Error(ex);
            }
        }

        private static void InitPlatformsAsync()
        {
            // The async factory runs on a pool thread, so blocking on Result here does not need
            // the caller's synchronization context to resume the await.
            var supportedPlatformServiesTask = Task.Run(async () =>
            {
                var supportedPlatformService = await SupportedPlatformListServiceFactory.CreateAsync(DataSource.Online, true);
                return supportedPlatformService;
            });

            ISupportedPlatformListService supportedPlatformService = supportedPlatformServiesTask.Result;
            if (supportedPlatformService != null)
            {
                LogService.GetInstance().Info("ISupportedPlatformListService created successfully");
            }
            else
            {
                LogService.GetInstance().Info("ISupportedPlatformListService not created");
            }


            // Called with two null arguments. Whatever it returns is cached unfiltered and
            // searched by every later query.
            allSupportedPlatforms = Task.Run(async () =>
            {
                var platforms = await supportedPlatformService.GetAsync(null,null);
                return platforms;
            }).Result;

            if (allSupportedPlatforms != null)
            {
                LogService.GetInstance().Info("Logging platforms:\n");
                // Logs every product name of every platform, each followed by a separate newline
                // entry.
                foreach (IPlatform platform in allSupportedPlatforms)
                {
                    foreach (IProductNameInfo productNameInfo in platform.ProductNames)
                    {
                        LogService.GetInstance().Info(productNameInfo.Name);
                        LogService.GetInstance().Info("\n");
                    }
                }
            }
        }

        private static void InitializeAdvisoryServiceAsync()
        {

            Client.Instance.ApplicationShortName = "galrirex";
            Client.Instance.ApplicationVersion = new Version(3,5,8);
            Client.Instance.UserAgent = "GALRIREX 3.5.8";

            var advisoryServiceTask = Task.Run(async () =>
            {
                var advisorySvc = await AdvisoryServiceFactory.CreateAsync(DataSource.Online, true);
                return advisorySvc;
            });

            advisoryService = advisoryServiceTask.Result;
            if (advisoryService != null)
            {
                LogService.GetInstance().Info("AdvisoryServiceFactory created successfully");
            }
            else
            {
                LogService.GetInstance().Info("AdvisoryServiceFactory not created");
            }

            // These parameters stay on the shared service, so every GetAsync call made through
            // GetBulletinsAsync uses them.
            advisoryService.RequestParam.Workflow = AdvisoryWorkflow.Latest;
            advisoryService.RequestParam.Operation = AdvisoryOperation.Affected;
        }

        /// <summary>
        /// Returns an empty list when no product name matches. Any exception is logged, and the
        /// list built so far is returned instead of the exception being thrown. Only the first
        /// matching product name is sent to the advisory service.
        /// </summary>
        public static async Task<List<BulletinInformation>> GetBulletinsAsync(string productId, string modelName, BulletinCondition condition, string filterString)
        {
            List<BulletinInformation> bulletins = new List<BulletinInformation>();

            try
            {
                IProductNameInfo[] productNameInfoArray = PlatformArrayMethods.ToProductNameInfo(allSupportedPlatforms, productId, modelName);

                if (productNameInfoArray.Count() > 0)
                {
                    IProductNameInfo productNameInfo = productNameInfoArray[0];
                    if (productNameInfo != null)
                    {
                        LogService.GetInstance().Info("productNameInfo created successfully");
                    }
                    else
                    {
                        LogService.GetInstance().Info("productNameInfo not found");
                    }

                    string[] systemNames = new string[] { productNameInfo.Name };
                    IAdvisory[] bulletinArray = await advisoryService.GetAsync(systemNames);

                    // With no filter text every advisory is kept; otherwise each one is tested
                    // against the title condition.
                    if (string.IsNullOrEmpty(filterString))
                    {
                        for (int i = 0; i < bulletinArray.Count(); i++)
                        {
                            bulletins.Add(new BulletinInformation(bulletinArray[i]));
                        }
                    }
                    else
                    {
                        for (int i = 0; i < bulletinArray.Count(); i++)
                        {
                            if (FilterBulletinData(bulletinArray[i], condition, filterString))
                            {
                                bulletins.Add(new BulletinInformation(bulletinArray[i]));
                            }
                        }
                    }

                    return bulletins;
                }
            }
            catch (Exception ex)
            {
                LogService.GetInstance().Error(ex);
            }

            return bulletins;
        }

        /// <summary>
        /// Compares the advisory's full title while ignoring case. Empty filter text or an unlisted
        /// condition keeps the advisory. Example: title "Security Update", filter "update" and
        /// Contain give IndexOf 9, which is at least 0, so the advisory is kept; NotContain on the
        /// same input drops it.
        /// </summary>
        private static bool FilterBulletinData(IAdvisory bulletin, BulletinCondition condition, string filterText)
        {
            if (string.IsNullOrEmpty(filterText))
            {
                return true;
            }

            switch (condition)
            {
                case BulletinCondition.Contain:
                    return bulletin.FullTitle.IndexOf(filterText, StringComparison.OrdinalIgnoreCase) >= 0;
                case BulletinCondition.NotContain:
                    return bulletin.FullTitle.IndexOf(filterText, StringComparison.OrdinalIgnoreCase) < 0;
                case BulletinCondition.Equal:
                    // Equal and NotEqual compare the whole string, ignoring case, with the current
                    // culture, unlike the ordinal substring search above.
                    return String.Compare(bulletin.FullTitle, filterText, true) == 0;
                case BulletinCondition.NotEqual:
                    return String.Compare(bulletin.FullTitle, filterText, true) != 0;
            }

            return true;
        }
    }
}
