/*
 * Sets up the local IIS configuration through the applicationHost configuration file, using three
 * ServerManager sessions in a fixed order. First the W3SVC service is started, and every existing
 * site is removed. Then one session builds an FTP site and a WWW site and changes several
 * server-wide settings, all saved by a single commit. A last session sets a CGI option scoped to
 * the WWW site's location, which exists only after that commit. StartService also switches a
 * service to automatic start through WMI, but only when it had to start it.
 */
using System;
using Microsoft.Web.Administration;   //New reference
using System.ServiceProcess;
using System.Management;

namespace IIServerManagerTest {
    class Program {
    	/// <summary>
    	/// Both names also serve as configuration location paths for the FTP authorization and CGI
    	/// sections, so renaming a site changes where those settings land.
    	/// </summary>
    	private static string wwwSiteName = "DorneVik_www";
    	private static string ftpSiteName = "DorneVik_ftp";

        static void Main(string[] args) {
			/// START && Wait until W3SVC is running
			StartService("W3SVC",5000);

			/// CLEAR
				using ( ServerManager mgr = new ServerManager() ) {
					// This session only clears sites; it commits before the next session re-reads
					// the configuration and adds new sites.
					Configuration appHostConfig = mgr.GetApplicationHostConfiguration();
					ConfigurationSection sitesSection = appHostConfig.GetSection("system.applicationHost/sites");
					ConfigurationElementCollection sitesCollection = sitesSection.GetCollection();
					// Clear removes every site, not just the two this program creates. When the
					// collection is already empty nothing is committed and nothing is printed.
					if (sitesCollection.Count > 0 ) {
						sitesCollection.Clear();
						mgr.CommitChanges();
						Console.WriteLine("Sites Collection Cleared.");
					}
				}

			/// FTP
		    using ( ServerManager mgr = new ServerManager () ) {
	    		Configuration appHostConfig = mgr.GetApplicationHostConfiguration();

				/// FTP - SITE ADD
				Console.WriteLine("Creating FTP site...");
				ConfigurationSection sitesSection = appHostConfig.GetSection("system.applicationHost/sites");
				ConfigurationElementCollection sitesCollection = sitesSection.GetCollection();
				// CreateElement returns a detached element; it enters the configuration only when
				// added to sitesCollection further down. The fixed ids 1 and 2 cannot collide
				// because all sites were just cleared.
				ConfigurationElement siteElement = sitesCollection.CreateElement("site");
				siteElement["name"] = ftpSiteName;
				siteElement["id"] = 1;
				siteElement["serverAutoStart"] = true;

            /// path
				Console.WriteLine("Setting the Path ...");
				// The unnamed default collection of a site holds its application elements.
				// Children are built bottom-up: the virtual directory is added to the application,
				// then the application to the site.
				ConfigurationElementCollection siteElementCollection = siteElement.GetCollection();
				ConfigurationElement applicationElement = siteElementCollection.CreateElement("application");
				applicationElement["path"] = "/";
				ConfigurationElementCollection applicationElementCollection = applicationElement.GetCollection();
				ConfigurationElement virtualDirectoryElement = applicationElementCollection.CreateElement("virtualDirectory");
				virtualDirectoryElement["path"] = "/";
				virtualDirectoryElement["physicalPath"] = @"C:\inetpub\ftproot" ;
				applicationElementCollection.Add(virtualDirectoryElement);
				siteElementCollection.Add(applicationElement);

			/// binding
				Console.WriteLine("Bind to Port 21...");
				ConfigurationElementCollection bindingsCollection = siteElement.GetCollection("bindings");
				ConfigurationElement bindingElement = bindingsCollection.CreateElement("binding");
				bindingElement["protocol"] = "ftp";
				// The format is IP:port:host, so this binding means all addresses, port 21, and no
				// host name.
				bindingElement["bindingInformation"] = "*:21:";
				bindingsCollection.Add(bindingElement);

			/// no SSL && BASIC & Anonymous Auth
				Console.WriteLine("NO SSL ...");
				ConfigurationElement ftpServerElement = siteElement.GetChildElement("ftpServer");
				ConfigurationElement securityElement = ftpServerElement.GetChildElement("security");
				ConfigurationElement sslElement = securityElement.GetChildElement("ssl");
				// SslAllow lets clients use SSL but does not require it, which is what "NO SSL"
				// means here.
				sslElement["controlChannelPolicy"] = "SslAllow";
				sslElement["dataChannelPolicy"] = "SslAllow";
				ConfigurationElement authenticationElement = securityElement.GetChildElement("authentication");
				ConfigurationElement basicAuthenticationElement = authenticationElement.GetChildElement("basicAuthentication");
				basicAuthenticationElement["enabled"] = true;
				ConfigurationElement anonymousAuthenticationElement = authenticationElement.GetChildElement("anonymousAuthentication");
				anonymousAuthenticationElement["enabled"] = true;

				// The FTP site is added only after its paths, bindings and security are filled in,
				// and before the section scoped to its name is requested.
				sitesCollection.Add(siteElement);

            /// FTP - authorization
				ConfigurationSection ftpAuthSection = appHostConfig.GetSection("system.ftpServer/security/authorization", ftpSiteName);
			    ConfigurationElementCollection ftpAuthorizationCollection = ftpAuthSection.GetCollection();

				ConfigurationElement ftpAuthElement = ftpAuthorizationCollection.CreateElement();
				ftpAuthElement["accessType"] = "Allow";
				ftpAuthElement["users"] = "*";
				ftpAuthElement["permissions"] = "Read";
				ftpAuthorizationCollection.Add(ftpAuthElement);

				Console.WriteLine("FTP created.");

			/// WWW
				Console.WriteLine("Creating WWW site...");
				ConfigurationElement wwwsiteElement = sitesCollection.CreateElement("site");
				wwwsiteElement["name"] = wwwSiteName;
				wwwsiteElement["id"] = 2;
				wwwsiteElement["serverAutoStart"] = true;

			/// path
				ConfigurationElementCollection wwwSiteElementCollection = wwwsiteElement.GetCollection();
				Console.WriteLine("Setting Path ...");
				ConfigurationElement wwwApplicationElement = wwwSiteElementCollection.CreateElement("application");
				wwwApplicationElement["path"] = "/";
				ConfigurationElementCollection wwwApplicationElementCollection = wwwApplicationElement.GetCollection();
				ConfigurationElement wwwVirtualDirectoryElement = wwwApplicationElementCollection.CreateElement("virtualDirectory");
				wwwVirtualDirectoryElement["path"] = "/";
				wwwVirtualDirectoryElement["physicalPath"] = @"C:\Inetpub\wwwroot";
				wwwApplicationElementCollection.Add(wwwVirtualDirectoryElement);
				wwwSiteElementCollection.Add(wwwApplicationElement);

			/// Binding
				Console.WriteLine("Bind port 80 ...");
				ConfigurationElementCollection wwwBindingsCollection = wwwsiteElement.GetCollection("bindings");
				ConfigurationElement wwwBindingElement = wwwBindingsCollection.CreateElement("binding");
				wwwBindingElement["protocol"] = "http";
				wwwBindingElement["bindingInformation"] = "*:80:";
				wwwBindingsCollection.Add(wwwBindingElement);
				// Both new sites are now in sitesCollection, but nothing is saved until the commit
				// at the end of this block.
				sitesCollection.Add(wwwsiteElement);

		    /// config parameters
			    ConfigurationSection defaultDocumentSection = appHostConfig.GetSection("system.webServer/defaultDocument");
			    Console.WriteLine("Default Document is enabled: " + defaultDocumentSection.GetAttributeValue("enabled"));
			    ConfigurationElement filesElement = defaultDocumentSection.GetChildElement("files");
			    ConfigurationElementCollection filesCollection = filesElement.GetCollection();
			    // Acts as a flag set to 1 when a case-insensitive match is found. For example, an
			    // existing "default.shtm" counts as a match, so no second entry is added.
			    int foundDefault = 0;
			    
			    // Searching the Current Default documents.
			    Console.WriteLine("Default Document Value...");
			    foreach (ConfigurationElement fileElement in filesCollection) 
			    {
			    	Console.WriteLine(fileElement.GetAttributeValue("value").ToString());
			    	if ( string.Equals(fileElement.GetAttributeValue("value").ToString(),"Default.shtm",StringComparison.OrdinalIgnoreCase) )
			    	{
			    		foundDefault = 1;
			    	}
			    }
				
				// Add "default.shtm" to Default Documents
				if ( foundDefault == 0 ) 
				{
			        ConfigurationElement add = filesCollection.CreateElement();
			    	add.SetAttributeValue("value", "Default.shtm");
			    	filesCollection.Add(add);
			    }
			
			    /// ISAPI & CGI Restrictions
			    Console.WriteLine("ISAPI & CGI Restrictions ...");
			    ConfigurationSection sectionisapiCgiRestriction = appHostConfig.GetSection("system.webServer/security/isapiCgiRestriction");
			    ConfigurationElementCollection collectionisapiCgiRestriction = sectionisapiCgiRestriction.GetCollection();
			    collectionisapiCgiRestriction.GetAttributeValue("notListedCgisAllowed");
			    collectionisapiCgiRestriction.GetAttributeValue("notListedIsapisAllowed");
			    // The attributes are set on the section, not on its collection, and both are given
			    // as the string "True".
			    sectionisapiCgiRestriction.SetAttributeValue("notListedCgisAllowed","True");
			    sectionisapiCgiRestriction.SetAttributeValue("notListedIsapisAllowed","True");
			    
			    // Configure Handlers Mappings
				Console.WriteLine("Handlers Mapping ...");
			    ConfigurationSection handlers = appHostConfig.GetSection("system.webServer/handlers");
			    handlers.GetAttribute("AccessPolicy");
			    // This access policy is set at server level on the handlers section, enabling
			    // read, script and execute for all handlers.
			    handlers.SetAttributeValue("AccessPolicy", "Read, Script, Execute");

		    // This single commit saves both sites and every server-level change made in this
		    // session. An exception anywhere earlier in the block leaves all of them unsaved.
		    mgr.CommitChanges();
			}

		/// WWW
			using (ServerManager mgr = new ServerManager())  {
    				Configuration appHostConfig = mgr.GetApplicationHostConfiguration();

					Console.WriteLine("CGI ...");
				    // A new session scoped to wwwSiteName is used because the WWW site exists in
				    // the configuration only after the previous commit.
				    ConfigurationSection configSection = appHostConfig.GetSection("system.webServer/cgi", wwwSiteName);
				    configSection["createCGIWithNewConsole"] = true;
				    mgr.CommitChanges();
	      	}
		}

		/// <summary>
		/// Returns at once if the service is already running, leaving its start mode unchanged.
		/// Otherwise it starts the service and waits up to the timeout; for example, 5000 ms
		/// becomes a 5-second TimeSpan. If the wait times out or any call throws, the catch block
		/// only prints ERROR, so the caller continues either way.
		/// </summary>
		public static void StartService(string serviceName, int timeoutMilliseconds)
		{
		  using (ServiceController service = new ServiceController(serviceName)) {
		    if (service.Status.Equals(ServiceControllerStatus.Running))
		    {
		      Console.WriteLine("StartService(" + serviceName + ") : IS ALREADY RUNNING");
		      return;
		    }
		    try
		    {		    	
			  	Console.WriteLine("StartService(" + serviceName + ") : Starting...");
			    TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
			      
			      service.Start();
			      service.WaitForStatus(ServiceControllerStatus.Running, timeout);

			      Console.WriteLine("StartService(" + serviceName + ") : NOW IS RUNNING");
          	{
	            // The ManagementPath determines the path to the WMI service object in WMI.
	            ManagementPath wmiPath = new ManagementPath(string.Format("Win32_Service.Name='{0}'", serviceName));
	              // The WMI path selects the Win32_Service instance whose Name matches
	              // serviceName. ChangeStartMode then makes it start automatically.
	              using (ManagementObject wmiService = new ManagementObject(wmiPath))
	                { // ChangeStartMode Automatic
	                    int intReturnValue = Convert.ToInt32(wmiService.InvokeMethod("ChangeStartMode", new object[] { "Automatic" }));
	                }
          	}
		    }
		    catch  { Console.WriteLine("StartService(" + serviceName + ") : ERROR"); }
		  }
		}
	} // End Class
}
