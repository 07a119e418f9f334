using IXVEVO.Server.MIK.Common;
using IXVEVO.Server.MIK.Logger;
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Threading;
using Microsoft.ConfigurationManagement.ManagementProvider;

namespace IXVEVO.Server.MIK.SDK
{
    /// <summary>
    /// Builds a BIOS password file with the vendor utility and stores it as base64, either
    /// site-wide in the site control file or per collection.
    /// </summary>
    public class MIKBIOSPassword
    {
        private static ILogger log;
        /// <summary>
        /// Set from the process Exited event on another thread and polled by
        /// InvokeHPPasswordUtility. It is reset before each start.
        /// </summary>
        private bool m_PasswordUtilityExited;
        private String m_BCUInstallLocation = "";
        private String m_HPPasswordUtility = "HPQPswd.exe";
        private MIKSCCM m_MIKSCCM;

        public MIKBIOSPassword(MIKSCCM mikSCCM)
        {
            log = LogService.GetInstance();

            m_MIKSCCM = mikSCCM;

            m_BCUInstallLocation = Environment.ExpandEnvironmentVariables(m_BCUInstallLocation);
        }

        /// <summary>
        /// Tries the 64-bit registry view first, then the Wow6432Node view, and finally WMI
        /// Win32_Product. A registry path is kept only if the utility file exists there. Otherwise
        /// the location is cleared and WMI is asked.
        /// </summary>
        private void GetBCUBinaryLocation()
        {
            string regValue = WinRegistry.Read(Microsoft.Win32.RegistryHive.LocalMachine, @"SOFTWARE\IXVEVO\MIK\Paths", "BcuBinaryPath");

            if (regValue == null)
            {
                regValue = WinRegistry.Read(Microsoft.Win32.RegistryHive.LocalMachine, @"SOFTWARE\Wow6432Node\IXVEVO\MIK\Paths", "BcuBinaryPath");

                if (regValue == null)
                {
                    log.Error("Failed to read the registry value for BCU binary path from \"IXVEVO\\MIK\\Paths\"");
                }
            }

            if (regValue != null)
            {
                m_BCUInstallLocation = regValue;

                // Expand out any embedded environment variables in the install location path
                m_BCUInstallLocation = Environment.ExpandEnvironmentVariables(m_BCUInstallLocation);
            
                string hpPasswordUtility = Path.Combine(m_BCUInstallLocation, m_HPPasswordUtility);

                if (File.Exists(hpPasswordUtility))
                {
                    return;
                }
                else
                {
                    log.Error(String.Format("\"{0}\" doesn't exist at path \"{1}\". Retrieving from Win32_Product WMI Provider",m_HPPasswordUtility, hpPasswordUtility));
                    m_BCUInstallLocation = "";
                }
            }

            ManagementScope scope = new ManagementScope("\\\\localhost\\ROOT\\CIMV2");
            ObjectQuery query = new ObjectQuery("SELECT * FROM Win32_Product WHERE Name='IXVEVO BIOS Configuration Utility'");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);

            // Only the first matching product is used. If none is found, the location stays empty,
            // which InvokeHPPasswordUtility reports as BCU_NOT_INSTALLED.
            foreach (ManagementObject obj in searcher.Get())
            {
                m_BCUInstallLocation = Convert.ToString(obj["InstallLocation"]);
                break;
            }

        }

        /// <summary>
        /// An empty password returns SUCCESS without touching base64Password, so callers store
        /// whatever it held before, which is "" in both callers. The temp file is still created,
        /// and is left on disk on this path and on failure paths.
        /// </summary>
        public MIKResult CreateBiosPassword(string password, ref string base64Password)
        {
            String passwordBinFile = Path.GetTempFileName();

            // Retrieve BCU binary installation location from WMI Provider
            GetBCUBinaryLocation();

            // When BIOS password is empty, no need to create a password bin file using IXVEVO BIOS Configuration utility
            if (!password.Equals(""))
            {
                // Invoke IXVEVO BIOS Configuration utility to create the BIOS password
                MIKResult result = InvokeHPPasswordUtility(password, passwordBinFile);
                if(result != MIKResult.SUCCESS)
                {                
                    return result;
                }
            
                // Read the BIOS password from the password file
                byte[] biosPassword = ReadPasswordBinFile(passwordBinFile);

                // Ideally, we would write the password bin file contents byte by byte to 
                // the site control file resulting in O(N) additional space, where N is bytes
                // in the password bin file. We decided, it is better to use the base 64 
                // representation of the bin file contents combined with the item reuse option
                //  with double inheritance to ensure the password data is not duplicated
                // across child sites.
                base64Password = Convert.ToBase64String(biosPassword);

                // The temp file is deleted only on success. An early return leaves the password
                // file in the temp folder.
                if(File.Exists(passwordBinFile))
                {
                    File.Delete(passwordBinFile);
                }
            }

            return MIKResult.SUCCESS;
        }

        private MIKResult StoreBiosPassword(string base64Password)
        {
            // Store Global Bios Password in site control file
            return m_MIKSCCM.StorePropertyInSiteControlFile("GlobalBiosPassword", base64Password);
        }

        private MIKResult StoreBiosPassword(string base64Password, string collectionName)
        {
            // Store Bios Password in the extended property 'SMS_CollectionSettings' of SMS_Collection WMI class
            return m_MIKSCCM.StorePasswordInSMSCollection(base64Password, collectionName);
        }

        /// <summary>
        /// The site-wide password is stored first. If applyPasswordToAllCollections is true, it is
        /// then copied to every non-built-in collection, stopping at the first failure. Collections
        /// stored before that failure keep the new value.
        /// </summary>
        public MIKResult CreateAndStoreBiosPassword(string password, bool applyPasswordToAllCollections = false)
        {
            string base64Password = "";
            MIKResult result = CreateBiosPassword(password, ref base64Password);

            if (result != MIKResult.SUCCESS)
            {
                log.Error("Failed to create BIOS password");
                return result;
            }

            result = StoreBiosPassword(base64Password);
            if (result != MIKResult.SUCCESS)
            {
                return result;
            }

            if (applyPasswordToAllCollections)
            {
                IResultObject collectionsObjList = null;
                try
                {
                    // Collections that are not builtin (for example "All Systems" is builtin collection) will typically be the ones that are created
                    // by even MIK users.
                    String query = String.Format("select * from SMS_Collection where IsBuiltIn = 0");
                    collectionsObjList = m_MIKSCCM.RunQuery(query);
                }
                catch (Exception)
                {
                    return MIKResult.FAILED;
                }

                foreach (IResultObject collectionObj in collectionsObjList)
                {
                    string collectionName = collectionObj["Name"].StringValue;
                    result = StoreBiosPassword(base64Password, collectionName);
                    if (result != MIKResult.SUCCESS)
                    {
                        log.Error("Failed to create & store BIOS password");
                        return result;
                    }
                }
            }

            return MIKResult.SUCCESS;
        }

        public MIKResult CreateAndStoreBiosPassword(string password, string collectionName)
        {
            string base64Password = "";
            MIKResult result = CreateBiosPassword(password, ref base64Password);

            if (result != MIKResult.SUCCESS)
            {
                log.Error("Failed to create BIOS password");
                return result;
            }

            result = StoreBiosPassword(base64Password, collectionName);
            if (result != MIKResult.SUCCESS)
            {
                return result;
            }

            return MIKResult.SUCCESS;
        }

        public MIKResult RetrieveBiosPassword(ref string base64Password)
        {
            return m_MIKSCCM.RetrievePropertyInSiteControlFile("GlobalBiosPassword", ref base64Password);
        }

        public MIKResult RetrieveBiosPassword(ref string base64Password, string collectionName)
        {
            return m_MIKSCCM.RetrievePasswordFromSMSCollection(ref base64Password, collectionName);
        }

        private MIKResult InvokeHPPasswordUtility(string password, string passwordBinFile)
        {
            if (m_BCUInstallLocation.Equals(""))
            {
                log.Error("IXVEVO BIOS Configuration Utility is not found.");
                return MIKResult.BCU_NOT_INSTALLED;            
            }

            // Construct the complete path to the IXVEVO Password utility
            string hpPasswordUtility = Path.Combine(m_BCUInstallLocation, m_HPPasswordUtility);

            // Ensure that the file exists at the specified location
            if( !File.Exists(hpPasswordUtility) )
            {
                log.Error(String.Format("\"{0}\" doesn't exist at path \"{1}\"",m_HPPasswordUtility , hpPasswordUtility));
                return MIKResult.UNABLE_TO_RETRIEVE_PASSWORD_UTILITY;
            }

            // Construct the arguments for the IXVEVO Password utility
            string hpPasswordUtilityArgs = String.Format("/s /p\"{0}\" /f\"{1}\"", SDKCore.MIKBIOSPassword.QuoteArgumentContent(password), SDKCore.MIKBIOSPassword.QuoteArgumentContent(passwordBinFile));

            // Invoke the password utility
            try
            {
                m_PasswordUtilityExited = false;

                Process passwordUtilityProcess = new Process
                {
                    StartInfo =
                    {
                        CreateNoWindow = true,
                        FileName = hpPasswordUtility,
                        Arguments = hpPasswordUtilityArgs
                    },
                    EnableRaisingEvents = true
                };

                passwordUtilityProcess.Exited += new EventHandler(PasswordUtilityExited);

                passwordUtilityProcess.Start();
            }
            catch (System.Exception ex)
            {
                log.Error(String.Format("Unable to invoke the application \"{0}\"",hpPasswordUtility), ex);
                return MIKResult.UNABLE_TO_INVOKE_PASSWORD_UTILITY;
            }

            // Periodically check if the utility has exited. Timeout after 5 seconds
            int totalWaitTime = 0;
            while (!m_PasswordUtilityExited)
            {
                totalWaitTime += 100;
                
                if (totalWaitTime > 5 * 1000)
                {
                    break;
                }

                Thread.Sleep(100);
            }

            // On timeout the utility process is not killed and is still running.
            if (totalWaitTime > 5 * 1000)
            {
                log.Error("Timeout occurred while creating password");
                return MIKResult.TIMEOUT_OCCURRED_WHILE_CREATING_PASSWORD;
            }

            return MIKResult.SUCCESS;
        }

        private void PasswordUtilityExited(object sender, EventArgs e)
        {
            m_PasswordUtilityExited = true;
        }

        private byte[] ReadPasswordBinFile(string passwordBinFile)
        {
            using (BinaryReader reader = new BinaryReader(File.Open(passwordBinFile, FileMode.Open, FileAccess.Read)))
            {
                int bytesRead = 0;
                // The cast to int limits the file to 2 GB. ReadBytes may return fewer bytes than
                // asked for, so the loop repeats until totalBytes have been copied.
                int totalBytes = (int)reader.BaseStream.Length;
                byte[] dataBytes = new byte[totalBytes];

                while (bytesRead < totalBytes)
                {
                    byte[] temp = reader.ReadBytes(totalBytes - bytesRead);
                    Buffer.BlockCopy(temp, 0, dataBytes, bytesRead, temp.Length);
                    bytesRead += temp.Length;
                }

                return dataBytes;
            }
        }

    }
}
