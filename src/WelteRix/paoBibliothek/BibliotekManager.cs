/*
 * Talks to a remote library service over HTTP GET and keeps session state between calls.
 * performLogin stores the credentials, requestNewTocken exchanges them for a token, and
 * updateSongList uses that token to fill the parallel item and title lists. Every request goes
 * through getGsonResponse, and the parsing helpers treat its null result as an error status.
 * Methods that return a string use null for success and a translated message for failure.
 * getSongList reads one page of file names and records the total count, which previousPage,
 * nextPage and getPages use to keep curPage in range.
 */
using WelteRix.utilities;
using WelteRix.xamarinFormsDrawingSkia;
using LocalizationDemo;
using Newtonsoft.Json.Linq;using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;

namespace WelteRix.paoBibliothek
{
    public class BibliotekManager
    {

        /// <summary>
        /// parseArrayResponse fills this list in step with bibliotkItemsNames, so index i in one
        /// matches index i in the other.
        /// </summary>
        private List<BibliotekItem> bibliotkItems;
        private List<string> bibliotkItemsNames;

        /// <summary>
        /// Base address of the service API, read from the environment variable with a built-in
        /// fallback; each op query string is appended to it.
        /// </summary>
        string URL = Environment.GetEnvironmentVariable("WELTERIX_LIBRARY_URL") ?? "https://music-library.example/system/api/v1/";
        
        /// <summary>
        /// Base address for files; getURLFile appends a file name to it.
        /// </summary>
        string URLFiles = Environment.GetEnvironmentVariable("WELTERIX_FILES_URL") ?? "https://music-library.example/wp-content/uploads/";
        
        /// <summary>
        /// Set by requestNewTocken on success and cleared by logout; updateSongList sends it as the
        /// token parameter.
        /// </summary>
        private String tocken;
        
        private String user;
        
        private String password;
        
        private PaoEncriptor paoEncriptor = new PaoEncriptor();
        
        private FileManagerPlatform fileManagerPlatform = new FileManagerPlatform();
        
        private TranslateExtension translateExtension = new TranslateExtension();

        /// <summary>
        /// Paging state for getSongList: scoresPerPage files per request, curPage as a zero-based
        /// page index, totalScores from the last response, and query as the search text.
        /// </summary>
        int scoresPerPage = 15;
        int curPage;
        int totalScores;
        string query = "";

        public BibliotekManager()
        {
           
        }
        
        /// <summary>
        /// Stores the credentials first because requestNewTocken reads them from the fields. If the
        /// token request fails, the credentials are cleared so isLogin reports false, and the error
        /// text is returned. Otherwise the song list is loaded and its result is returned, which is
        /// null on success.
        /// </summary>
        public async Task<String> performLogin(String usuario, String password)
        {
		    user = usuario;
			this.password = password;
		    
		    String res =  await requestNewTocken();
		    if(res!=null) {
		        user=null;
			    this.password=null;
		        return res;
		    }
		    
		    String result = await updateSongList();
			return result;
                    
        }
		
	/// <summary>
	/// Clears both lists before asking the server. Returns false when getGsonResponse gives null;
	/// otherwise returns true only if the response's result field is the string "true". The user
	/// name is escaped, and an absent user becomes an empty parameter.
	/// </summary>
	public async Task<bool> checkSubscription() {
		bibliotkItems = new List<BibliotekItem>();
		bibliotkItemsNames=new List<String>();
		String URL = this.URL+"?op=check_subscription&user="+Uri.EscapeDataString(user ?? "");
 		String txtRequest = await getGsonResponse(URL);
 		if(txtRequest == null) {
		    return false;
		}
		return isWC_Active_Memberships(txtRequest);
	}
	
	
    /// <summary>
    /// Both lists are reset before the request, so after a failed call they are empty. On an error
    /// status, the access-denied text or the default translated message is returned; on success,
    /// parseArrayResponse refills the lists and null is returned.
    /// </summary>
    public async Task<String> updateSongList() {
		bibliotkItems = new List<BibliotekItem> ();
		bibliotkItemsNames=new List<String>();
		String URL = this.URL+"?op=get-song-list&token="+tocken;
		String txtRequest = await getGsonResponse(URL);
		if(isStatusError(txtRequest)) {
		    String message = getErrorMessage(txtRequest);
		    if(message==null) {
		        message = translateExtension.translate("Default error authenticating");
		    }
        		return message;
		}
		parseArrayResponse(txtRequest);
		return null;
	}

    /// <summary>
    /// Requests the current page with the escaped query text and returns the strings in the result
    /// array. It also stores scoresTotal in totalScores for getPages. Returns null when the
    /// response is missing or has an error status.
    /// </summary>
    public async Task<List<String>> getSongList()
    {
        String URL = this.URL+"?op=get-files&page="+curPage+"&scoresPerPage="+scoresPerPage+"&query="+Uri.EscapeDataString(query ?? "");
        String txtRequest = await  getGsonResponse(URL);
		  
        if(isStatusError(txtRequest)) 
        {
            String message = getErrorMessage(txtRequest);
            if(message==null) {
                message = message = translateExtension.translate("Default error authenticating");
            }
            return null;
        }

        JObject obj = JObject.Parse(txtRequest);
        JArray array = (JArray) obj["result"];
       totalScores = (int)obj["scoresTotal"];
       
        List<string> fileNames = new List<string>();
        for (int i = 0; i < array.Count; i++)
        {
            fileNames.Add((string)array[i]);
        }
        return fileNames;
    }
	
	/// <summary>
	/// Tries the list with the current token; if that fails, it fetches a new token and tries once
	/// more. The token call's own result is ignored, so only the second list request decides the
	/// outcome; true means the list was loaded.
	/// </summary>
	public async Task<bool> updateSongListRequestingNewTockenIfNecesary() {
        
        string result = await  updateSongList();
        if(result!=null) {
		    //be posible that the user has changed, so the tocken don't be valid.
		    await  requestNewTocken();
		    result = await  updateSongList();
		}
		
		return result==null;

	}
    
    /// <summary>
    /// Logged in means a user name is stored; performLogin clears it again when the token request
    /// fails.
    /// </summary>
    public bool isLogin()
    {    
        return (user!=null);
    }
    
    /// <summary>
    /// Drops the token and credentials and replaces both lists with empty ones rather than null, so
    /// the getters still return usable lists.
    /// </summary>
    public void logout()
    {
		tocken=null;
		user=null;
		password=null;
		bibliotkItems = new List<BibliotekItem> ();
		bibliotkItemsNames=new List<String>();
	}
		
    /**
     * If the request is valid, return null. Also, actualize the tocken variable.
     * If the request is invalid, returns a error string.
     * @return
     */
    public async Task<String> requestNewTocken()
    {
        String URL = this.URL+"?op=get-token&user="+Uri.EscapeDataString(user ?? "")+"&pass="+Uri.EscapeDataString(password ?? "");
        String txtRequest = await getGsonResponse(URL);
        if(isStatusError(txtRequest)) {
            String message = getErrorMessage(txtRequest);
            if(message==null) {
                message = translateExtension.translate("Default error authenticating");
            }
            return message;
        }
        tocken = getTocken(txtRequest);
        return null;
    }
		
		
		
    /// <summary>
    /// Expects the response to hold a result object that contains a token string.
    /// </summary>
    private String getTocken(String txtRequest) {
        JObject o = JObject.Parse(txtRequest);
        JObject result = (JObject) o["result"];
        string tocken = (string) result["token"];
        return tocken;
    }

    /// <summary>
    /// A null response counts as an error, as does a status field equal to "ERROR". getGsonResponse
    /// returns null for network, HTTP or format failures.
    /// </summary>
    private bool isStatusError(String txtJson) {
	    if(txtJson == null) {
		    return true;
	    }
	    JObject o = JObject.Parse(txtJson);
       string status =(string)  o["status"];
	    if(status.Equals("ERROR")) {
		        return true;
		    }       
        return false;
    }
    
    /// <summary>
    /// Reads result as a string and compares it with "true", so only that exact text counts as an
    /// active membership.
    /// </summary>
    private bool isWC_Active_Memberships(String txtJson) {
	    JObject o = JObject.Parse(txtJson);
	    String status = (string)o["result"];
	    if(status.Equals("true")) {
		        return true;
		}       
        return false;
	}

    /// <summary>
    /// Only the EAccessDenied code is mapped to translated text. Any other code gives null, and
    /// callers then fall back to the default error message.
    /// </summary>
    private String getErrorMessage(String txtJson) {
	    if(txtJson == null) {
		    return null;
	    }
	    JObject o = JObject.Parse(txtJson);
	    JObject result = (JObject) o["result"];
        string status = (string) result["code"];
	    if(status.Equals("EAccessDenied")) {
		    return translateExtension.translate("EACCESSDENIED");
		}
        return null;
    }


    /// <summary>
    /// Rebuilds both lists from the result array; a missing array leaves them empty. Each title
    /// gets ".pao" appended, so a title Etude is listed as Etude.pao in both the item and the name
    /// list.
    /// </summary>
    private void parseArrayResponse(String txtRequest) {
	    bibliotkItems = new List<BibliotekItem>();
        bibliotkItemsNames = new List<string>();
        JObject o = JObject.Parse(txtRequest);
        JArray array = (JArray) o["result"];
        if(array!=null) {
            for(int i=0;i<array.Count;i++) {
                JObject jsonO = (JObject) array[i];
        
                BibliotekItem item = new BibliotekItem();
                item.setId((string)jsonO["id"]);
                item.setTitle((string)jsonO["title"]+".pao");
                item.setMd5sum((string)jsonO["md5sum"]);
                bibliotkItems.Add(item);
                bibliotkItemsNames.Add(item.getTitle());
            }
        }    
    }
    
    /// <summary>
    /// Returns the body text from the first opening brace on. It returns null when the request
    /// throws HttpRequestException, when the status is not a success, or when the body has no
    /// brace. For a body like Notice...{"status":"OK"}, the result starts at {"status". A new
    /// HttpClient is created and disposed on each call.
    /// </summary>
    private async Task<String> getGsonResponse(String url) {
        
        using HttpClient httpClient = new HttpClient();
		HttpResponseMessage response;
		try {
		    response = await  httpClient.GetAsync(new Uri(url));
		} catch (HttpRequestException) {
		    return null; // no network or no server: as an error status
		}
		using (response)
		if (response.IsSuccessStatusCode)
		{
		    
			var content = await  response.Content.ReadAsStringAsync();
			
			
			
			//delete connections warnings. Only reads the json answer.
			    int jsonIndex = content.IndexOf("{");
			    return jsonIndex >= 0 ? content.Substring(jsonIndex) : null; // no json: as an error status
		}
		
		
        return null;
    }


    /// <summary>
    /// Delegates to the platform file manager, passing null as its second argument, and returns the
    /// downloaded bytes, or null when none come back.
    /// </summary>
    public async Task<byte[]> downloadFile(string URL,string destinationFile)
    {
            byte[] bs = await fileManagerPlatform.downloadFile(URL,null);
            if (bs != null)
            {
                return bs;
            }
        
				
       return null;
    }
    
 
     public List<BibliotekItem> getBibliotkItems () {
        return bibliotkItems;
    }

    public void setBibliotkItems (List<BibliotekItem> bibliotkItems) {
        this.bibliotkItems = bibliotkItems;
    }

    public  List<String> getBibliotkItemsNames() {
        return bibliotkItemsNames;
    }

    public void setBibliotkItemsNames (List<String> bibliotkItemsNames) {
        this.bibliotkItemsNames = bibliotkItemsNames;
    }
    
    /// <summary>
    /// The file name is appended as given, without escaping.
    /// </summary>
    public String getURLFile(String fileName) {
    	return URLFiles+fileName;
    }

    /// <summary>
    /// Steps back one page but never below page 0.
    /// </summary>
    public void previousPage()
    {
        curPage--;
        if (curPage < 0)
            curPage = 0;

    }

    /// <summary>
    /// Steps forward but never past the last page index from getPages, which depends on totalScores
    /// from the last getSongList call.
    /// </summary>
    public void nextPage()
    {
        curPage++;
        if (curPage > getPages())
            curPage = getPages();
    }
    
    public void resetPage() {
       curPage =0;
    }
    
    /// <summary>
    /// Returns the last zero-based page index, not a page count. With 15 per page, 31 scores give
    /// (31-1)/15 = 2, so pages 0 to 2; 30 scores give 29/15 = 1. 0 scores give -1/15, which integer
    /// division truncates to 0.
    /// </summary>
    public int getPages() {
    	return (totalScores-1)/scoresPerPage;
    }
    
    public int getCurPage() {
    	return curPage;
    }

    /// <summary>
    /// The new text takes effect on the next getSongList call; curPage is not changed here, and
    /// resetPage is a separate call.
    /// </summary>
    public void setQuery(string query) {
    	this.query = query;
    }
}
}
