/*
 * Holds a base address, an access token with its expiry time, and an optional sign-file flag, all
 * as plain settable properties.
 */
using System;
using System.Collections.Concurrent;
using Microsoft.IdentityModel.Tokens;
using RestSharp;
using Newtonsoft.Json;

namespace CCRMTrayApp
{
	public class AccessPackage
	{
		public string BaseUrl { get; set; }
		public string access_token { get; set; }
		public DateTime expires_at { get; set; }
		public bool? sign_file { get; set; }
	}
}
