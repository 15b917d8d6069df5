/*
 * Reads the session value of the "gossocookie" cookie from the application's shared cookie
 * container. The lookup can target either the default server URL or a company's site URL, built as
 * HTTPS only when HTTPS is enabled with scope ALL.
 */
using log4net;
using System;
using System.Net;
using System.Windows;

namespace GroupOffice.Common.Server
{
    class CookieManager
    {
    	
    	public static String getCurrentCookieSessionID(){
    		return GetCookieSessionId(UrlManager.getDefaultServerURL() );
    	}
    	
    	public static String getCompanyCookieSessionID(String companyId){
    		
        	// Any narrower HTTPS scope makes the company URL plain HTTP, so only cookies valid for
        	// that URL are returned.
        	Boolean isHttpsConnect = ( ApplicationCommonData.data.IsHttps && ApplicationCommonData.data.HttpsScope == HttpsScope.ALL );
        	
        	return ( GetCookieSessionId( 
        	                  UrlManager.getServerURL( isHttpsConnect , ApplicationCommonData.data.GroupCompany.GetCompanyInfo(companyId).SiteUrl ) 
        	                )
        	        );
    	}
    	
    	private static String GetCookieSessionId(String host){
    		
    		String cookieSessionValue = string.Empty;
    		
    		CookieCollection cookies = ApplicationCommonData.data.CookieContainer.GetCookies(
                     new Uri(
                             host
                         )
                    );
            
            // The name comparison ignores case. If several cookies match, the last one wins, and
            // an empty string is returned when none matches.
            foreach (Cookie cook in cookies)
            {
                if (cook.Name.ToLower().Equals("gossocookie"))
                {
                    cookieSessionValue = cook.Value;
                }
            }

            return cookieSessionValue;
    	}
    }
}
