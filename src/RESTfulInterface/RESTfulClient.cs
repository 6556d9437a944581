/*
 * Sends JSON requests to a REST service under a fixed base URL and returns the response body as a
 * string. Request joins the base and service paths, writes a body only for POST, and reads the
 * reply. On an HTTP error status it returns the error body, or that body's Message field if it has
 * one. When no response arrived at all, it returns null. The shorter overloads forward to Request
 * with no body.
 */
using System;
using System.IO;
using System.Net;
using System.Web;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


namespace RESTfulInterface{
	public class RESTfulClient {

	    private readonly string _baseUrl;
	    private readonly string _authToken;

	    public RESTfulClient(string baseUrl, string authToken) {
	        // An empty string is rejected the same way as null.
	        if (string.IsNullOrEmpty(baseUrl))
	            throw new ArgumentNullException("baseUrl");
	        if (string.IsNullOrEmpty(authToken))
	            throw new ArgumentNullException("authToken");
		
	        this._baseUrl = baseUrl;
	        this._authToken = authToken;
	    }
		public dynamic Request (string method, string serviceUrl, string postData) {

	        if (string.IsNullOrEmpty(serviceUrl))
	            throw new ArgumentNullException("serviceUrl");

	        // No separator is added, so base "X/" plus service "devices" gives "X/devices".
	        var url = string.Format("{0}{1}", this._baseUrl, serviceUrl);
			writeDebug(url);
	        var request = WebRequest.Create(url);

	        request.Method = method;
	        request.ContentType = "application/json";

		    // The body is sent only when the method is exactly "POST", which is case-sensitive,
		    // and the data is non-empty, so data passed with any other method is dropped.
		    if ((method == "POST") && (!string.IsNullOrEmpty(postData))){
				writeDebug(postData);
	            var data = System.Text.Encoding.UTF8.GetBytes(postData);
	            // The length must be set before GetRequestStream opens the stream.
	            request.ContentLength = data.Length;
	            var stream = request.GetRequestStream();
	            stream.Write(data, 0, data.Length);
	            stream.Close();
	        }

		    string responsestr;
			try {
	            using (var response = request.GetResponse()) {
	                using (var reader = new StreamReader(response.GetResponseStream())) {
	                    responsestr= reader.ReadToEnd();
	                }
	            }
			}
			catch (WebException ex) {
				// Error statuses such as 404 arrive as a WebException that still carries the
				// server's response, which is read like a normal body.
				if (ex.Response != null) {
				  	using (var errorResponse = (HttpWebResponse)ex.Response) {
				 	using (StreamReader errorResponseReader = new StreamReader(errorResponse.GetResponseStream())) {
				   		responsestr = errorResponseReader.ReadToEnd();
			           	ExpandoObjectConverter converter = new ExpandoObjectConverter();
						dynamic errorResponseObject=JsonConvert.DeserializeObject<ExpandoObject>(responsestr, converter);
						// The cast is needed to test for the key on the dynamic object, and the
						// null check covers an empty body, which deserializes to null.
						if (errorResponseObject != null && ((IDictionary<string, object>)errorResponseObject).ContainsKey("Message")) {
			       			responsestr=errorResponseObject.Message; 
						}
				 	}
				  	}
				 } else responsestr=null;
			}
	        writeDebug(responsestr);		
	       	// The declared type is dynamic, but the value is always a string or null.
	       	return responsestr;
	    }

		public dynamic Request (string method, string serviceUrl) {
			return(Request(method, serviceUrl, null));
		}

		public dynamic GetRequest (string serviceUrl) {
			return(Request("GET", serviceUrl, null));
		}

		private void writeDebug(string debugString) {
		}
	}//end class		
	
}
