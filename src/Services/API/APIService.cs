/*
 * APIService<T> posts JSON bodies to the server's JSON web service and unwraps replies of the form
 * {"d":{"Result":...}} into a T, a List<T> or a success flag. Most methods build their own
 * HttpClient through InitializeClient, which resolves the base address from the stored company,
 * refreshes Company.BaseUrl and wraps each request in a retry and timeout policy. Two fields keep
 * clients that are reused, one for posting queued Outbound records and one for reachability
 * checks. When a reply contains the "default value to be returned" marker text,
 * ReauthenticateDriver fetches a new token from the stored PIN. GetAllAsync and PostOutboundAsync
 * then resend the request with that token, and a failed re-authentication logs the driver out.
 * Most failures end in exception filters and give default, null, false or empty-string results.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using System.Collections.Generic;
using fenrator.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using fenrator.Constants;
using System.Net.Http.Formatting;
using System.Net;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Networking;
using fenrator.ViewModels;
using Microsoft.Maui.Controls;
using fenrator.Services.Device;
using fenrator.Services.Storage;
using fenrator.Services.Navigation;
using fenrator.Utilities;
using Polly;
using Polly.Extensions.Http;
using Polly.Timeout;
using Microsoft.Extensions.Http;
using fenrator.ShinyServices;
using System.Linq;
using Serilog;

namespace fenrator.Services.API
{
	/// <summary>
	/// T chooses how replies are parsed: for the types listed in CheckEntityIsSystemType the Result
	/// text is used directly, and any other type is deserialized from the Result JSON.
	/// </summary>
	public class APIService<T>
	{
		/// <summary>
		/// Each instance creates its own helper services, and ReauthenticateDriver and
		/// UpdateStatusAsync create further APIService&lt;string&gt; instances that have their own
		/// helpers.
		/// </summary>
		private readonly DeviceService deviceService = new DeviceService();
		private readonly StorageService storageService = new StorageService();
		private readonly NavigationService navigationService = new NavigationService();

		/// <summary>
		/// Posts body as JSON and returns one T; a null body throws before the try, so that
		/// exception reaches the caller rather than being logged.
		/// </summary>
		public async Task<T> GetSingleAsync(string endpoint, object body)
		{
			if (body is null)
				throw new ArgumentNullException(nameof(body));

			string jsonBody = null;

			// If serialization fails here, jsonBody stays null and the body is serialized again
			// inside the try below, where the same exception goes to the catch filter and default
			// is returned.
			try { jsonBody = JsonConvert.SerializeObject(body); } catch { }

			T entity = default;

			// InitializeClient returns null when it fails, and the first call on a null client
			// then throws inside the try.
			var client = InitializeClient();
			try
			{
				string endpointUri = ValidateEndpoint(endpoint);
				HttpResponseMessage response;

				var content = new StringContent(jsonBody ?? JsonConvert.SerializeObject(body));
				content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

				response = await client.PostAsync(endpointUri, content);

				if (response.IsSuccessStatusCode)
				{
					var strResponse = await response.Content.ReadAsStringAsync();

					if (CheckEntityIsSystemType())
					{
						var untypedEntity = ParseResponseSingleUnabstracted(strResponse);

						if (untypedEntity != null)
						{
							// The Result text goes through Convert.ToInt32, so "42" gives 42 and
							// non-numeric text throws into the catch, which returns default.
							if (typeof(T) == typeof(int))
							{
								int v = Convert.ToInt32(untypedEntity);
								entity = (T)(object)v;
							}
							else if (typeof(T) == typeof(Boolean))
							{
								Boolean v;
								// TryParse accepts "true" or "false" in any letter case; any other
								// text leaves v false.
								Boolean.TryParse(untypedEntity.ToString(), out v);
								entity = (T)(object)v;
							}
							else
							{
								// untypedEntity is the Result text, so this cast succeeds when T
								// is string.
								entity = (T)untypedEntity;
							}
						}
					}
					else
					{
						entity = ParseResponseSingle(strResponse);
					}

					// The company authentication is the one call that can move to a different
					// server: when the returned Company names another service URL, the same body
					// is posted again to the new base address.
					if (endpoint == ApiEndPoint.AuthenticateCompany)
					{
						var company = entity as Company;

						if (company != null && company.ServiceUrl != Company.BaseUrl)
						{
							Company.BaseUrl = MobileDataService.GetBaseUrl(company);
							// The client from the first request is disposed before it is
							// replaced. The finally block below disposes the new client, once for
							// each path.
							client.Dispose();
							// InitializeClient sets Company.BaseUrl again from the stored company
							// when that company has a ServiceUrl, so the address used for the
							// second request can come from storage.
							client = InitializeClient();

							content = new StringContent(jsonBody ?? JsonConvert.SerializeObject(body));
							content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
							try
							{
								response = await client.PostAsync(endpointUri, content);
								if (response.IsSuccessStatusCode)
								{
									strResponse = await response.Content.ReadAsStringAsync();
									// The second reply is parsed as a full object; when its status
									// is not a success, the entity from the first reply is
									// returned.
									entity = ParseResponseSingle(strResponse);
								}
								return entity;
							}
							catch (Exception ex) when (ex.LogAndCatch()) // Log and swallow
							{
								return entity;
							}
							finally
							{
								if (client != null)
								{
									client.Dispose();
									client = null;
								}
							}
						}
					}
					else
					{
						return entity;
					}
				}
				else
				{
					// A non-success reply is only written to the console, and the method returns
					// the default value.
					Console.WriteLine(await response.Content.ReadAsStringAsync());
				}
				return entity;
			}
			catch (Exception ex) when (ex.LogAndCatch()) // Log and swallow
			{                    
				return entity;
			}
			finally
			{
				if (client != null)
				{
					client.Dispose();
					client = null;
				}
			}
		}

		/// <summary>
		/// Posts body and parses the Result into a list. A reply with the marker text triggers
		/// re-authentication and one resend that carries the new token in the body.
		/// </summary>
		public async Task<List<T>> GetAllAsync(string endpoint, object body)
		{
			if (body is null)
				throw new ArgumentNullException(nameof(body));
			string jsonBody = null;

			try { jsonBody = JsonConvert.SerializeObject(body); } catch { }

			List<T> entity = null;
			// Together these flags pick the path: a usable first reply is returned as is, and a
			// successful re-authentication leads to the resend.
			bool firstResponseUsable = false;
			bool reauthenticated = false;
			using(var client = InitializeClient())
			{
				try
				{
					string endpointUri = ValidateEndpoint(endpoint);
					HttpResponseMessage response;
					var content = new StringContent(jsonBody ?? JsonConvert.SerializeObject(body));
					content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
					response = await client.PostAsync(endpointUri, content);
					if (response.IsSuccessStatusCode)
					{
						var responseAsString = await response.Content.ReadAsStringAsync();
						// The server sends this marker text with a success status, so the status
						// code alone does not show that the token was rejected.
						if (responseAsString.Contains("an exception occurred that has caused the default value to be returned", StringComparison.InvariantCultureIgnoreCase))
						{
							reauthenticated = await ReauthenticateDriver();
						}
						else
						{
							firstResponseUsable = true;
						}

						if (typeof(T).Equals(typeof(string)))
						{
							entity = ParseResponseListUnabstracted(responseAsString) as List<T>;
						}
						else
						{
							entity = ParseResponseList(responseAsString);
						}
					}
					// After re-authentication the request is retried. If the first response was not
					// usable and re-authentication failed, the parsed (possibly null) list is returned.
					if (firstResponseUsable)
					{
						return entity;
					}
					// The resend posts on the same client and has no marker check, so the method
					// re-authenticates at most once per call.
					if (reauthenticated)
					{
						// A string body is parsed as JSON text; any other body, an ordinary object
						// or a JObject, is converted with JObject.FromObject.
						JObject jObject = body is string text ? JObject.Parse(text) : JObject.FromObject(body);
						// The new token has been saved under AuthCodeKey by ReauthenticateDriver,
						// and it replaces or adds the body's "token" property, for example
						// {"token":"old","id":3} becomes {"token":"<new>","id":3}.
						jObject["token"] = storageService.GetStringSetting(CodeSettingKey.AuthCodeKey);
						body = jObject;
						content = new StringContent(JsonConvert.SerializeObject(body));
						content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
						response = await client.PostAsync(endpointUri, content);
						if (response.IsSuccessStatusCode)
						{
							var responseAsString = await response.Content.ReadAsStringAsync();
							if (typeof(T).Equals(typeof(string)))
							{
								entity = ParseResponseListUnabstracted(responseAsString) as List<T>;
							}
							else
							{
								entity = ParseResponseList(responseAsString);
							}
						}
						return entity;
					}                    
					// This is reached when the first status was not a success (entity still null)
					// or when re-authentication failed.
					return entity;
				}
				catch (Exception ex) when (ex.LogAndCatch()) // Log and swallow
				{                    
					return entity;
				}
			}
		}

		/// <summary>
		/// Posts one body and returns the parsed T; with appendDriverInfo a "deviceInfo" object is
		/// added to the serialized body.
		/// </summary>
		public async Task<T> PostAsync(string endpoint, object body, bool appendDriverInfo = true)
		{
			string jsonBody = null;
			try 
			{
				// The two signature endpoints are never serialized here, so with appendDriverInfo
				// false their body's ToString() text is sent as is.
				if (endpoint != ApiEndPoint.LogDriverSignature && endpoint != ApiEndPoint.LogClientSignature)
				{
					jsonBody = JsonConvert.SerializeObject(body);
				}
			}
			catch { }
			T entity = default;
			HttpResponseMessage response;

			using (var client = InitializeClient())
			{
				try
				{
					var endpointUri = ValidateEndpoint(endpoint);

					// body has the static type object, so the object overload of AppendDriverInfo
					// is chosen, which converts the body with JObject.FromObject.
					var content = appendDriverInfo ? new StringContent(AppendDriverInfo(body, deviceService.GetDriverHeadingInfo())) : new StringContent(jsonBody ?? body.ToString());
					content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
					response = await client.PostAsync(endpointUri, content);

                    var strResponse = await response.Content.ReadAsStringAsync();

					// Non-success replies also take the else branch; a reply without d.Result
					// makes ParseResponseSingle log the error and return default.
					if (response.IsSuccessStatusCode && CheckEntityIsSystemType())
					{
						// LogErrorIfExists parses body.ToString() as JSON, so on this path the
						// body must render as JSON text; otherwise the parse throws and the catch
						// returns default.
						LogErrorIfExists(endpointUri, strResponse, body);
						var untypedEntity = ParseResponseSingleUnabstracted(strResponse);
						// int and bool are converted from the Result text, as in GetSingleAsync;
						// text that does not convert leaves the default.
						if (typeof(T) == typeof(int))
						{
							int.TryParse(untypedEntity as string, out var number);
							entity = (T)(object)number;
						}
						else if (typeof(T) == typeof(Boolean))
						{
							Boolean.TryParse(untypedEntity as string, out var flag);
							entity = (T)(object)flag;
						}
						else
						{
							entity = (T)untypedEntity;
						}
						// Here the token is only refreshed and nothing is resent, so the caller
						// receives the value parsed from the rejected reply.
						if (strResponse.ToLower().Contains("an exception occurred that has caused the default value to be returned",
							StringComparison.InvariantCultureIgnoreCase))
						{
							_ = await ReauthenticateDriver();
						}
					}
					else
					{
						entity = ParseResponseSingle(strResponse);
					}
					return entity;
				}
				catch (Exception ex) when (ex.LogDetailAndCatch()) // Log and swallow
				{
					return entity;
				}
				finally
				{
					response = null;
				}
			}
		}

		/// <summary>
		/// Kept for the life of this instance and shared by every PostOutboundAsync call made on
		/// it.
		/// </summary>
		HttpClient outboundClient;
		/// <summary>
		/// Sends one queued Outbound and writes the result back to it through UpdateOutbound. It
		/// returns true for any first reply without the marker text, even one carrying an error,
		/// and after a resend it returns outbound.Sent.
		/// </summary>
		public async Task<bool> PostOutboundAsync(string endpoint, Outbound outbound, bool appendDriverInfo = true)
		{
			try
			{
				if (endpoint != ApiEndPoint.LogDriverSignature && endpoint != ApiEndPoint.LogClientSignature)
				{
					var _ = JsonConvert.SerializeObject(outbound.Payload);
				}
			}
			catch { }
			string body = outbound.Payload;
			bool firstResponseUsable = false;
			bool reauthenticated = false;
			var endpointUri = ValidateEndpoint(endpoint);
			if (outboundClient == null)
			{
				outboundClient = InitializeClient(); // this client does not need to be disposed because we are only using the postAsync
													 //  method to POST.  all other methods dispose their own client
			}
			try
			{
				// Payload must be JSON object text; otherwise the parse throws, the catch returns
				// false and the record is not updated.
				JObject jObject = JObject.Parse(body);
				jObject["token"] = storageService.GetStringSetting(CodeSettingKey.AuthCodeKey);
				body = jObject.ToString();
				StringContent content;
				if (appendDriverInfo)
				{
					content = new StringContent(AppendDriverInfo(body, deviceService.GetDriverHeadingInfo()));
				}
				else
				{
					content = new StringContent(body.ToString());
				}
				content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
				HttpResponseMessage response = await outboundClient.PostAsync(endpointUri, content);
				var strResponse = await response.Content.ReadAsStringAsync();
				// A non-success status sets neither flag, so the record is stored unchanged and
				// the method returns false.
				if (response.IsSuccessStatusCode)
				{
					if (strResponse.ToLower().Contains("an exception occurred that has caused the default value to be returned",
							StringComparison.InvariantCultureIgnoreCase))
					{
						reauthenticated = await ReauthenticateDriver();
						outbound.Sent = false;
						outbound.Error = false;
					}
					else
					{
						(string errorTitle, string error) = ParseResponseError(strResponse);
						// ParseResponseError never returns a null error because it falls back to a
						// default text, so this counts as success only when Message or
						// d.ErrorMessage is present and blank, for example "ErrorMessage":"".
						if (response.IsSuccessStatusCode && string.IsNullOrWhiteSpace(error))
						{
							firstResponseUsable = true;
							outbound.Sent = true;
							outbound.Error = false;
						}
						else
						{
							firstResponseUsable = true;
							LogErrorIfExists(endpointUri, strResponse, body);
							outbound.ErrorMessage = error;
							outbound.ErrorTitle = errorTitle;
							outbound.Sent = true;
							outbound.Error = true;
						}
					}					
				}
				// The record is saved before any resend, so the Sent=false state after a token
				// rejection is kept even if the resend throws.
				storageService.UpdateOutbound(outbound);
				if (firstResponseUsable)
				{
					return true;
				}
				if (reauthenticated)
				{
					// body already holds the old token from the first attempt; parsing it again
					// replaces that token with the one just stored.
					jObject = JObject.Parse(body);
					jObject["token"] = storageService.GetStringSetting(CodeSettingKey.AuthCodeKey);
					body = jObject.ToString();
					if (appendDriverInfo)
					{
						content = new StringContent(AppendDriverInfo(body, deviceService.GetDriverHeadingInfo()));
					}
					else
					{
						content = new StringContent(body);
					}
					content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
					response = await outboundClient.PostAsync(endpointUri, content);
					strResponse = await response.Content.ReadAsStringAsync();
					// A second marker reply means the new token was also rejected; the record
					// stays unsent and is marked as an error with a fixed message.
					if (strResponse.ToLower().Contains("an exception occurred that has caused the default value to be returned",
							StringComparison.InvariantCultureIgnoreCase))
					{
						outbound.Sent = false;
						outbound.Error = true;
						outbound.ErrorMessage = "Unable to post after re-authorizing driver token.";
					}
					else
					{
						(string errorTitle, string error) = ParseResponseError(strResponse);
						if (response.IsSuccessStatusCode && string.IsNullOrWhiteSpace(error))
						{
							outbound.Sent = true;
							outbound.Error = false;
						}
						else
						{
							LogErrorIfExists(endpointUri, strResponse, body);
							outbound.ErrorMessage = error;
							outbound.ErrorTitle = errorTitle;
							outbound.Sent = true;
							outbound.Error = true;
						}
					}
					storageService.UpdateOutbound(outbound);
					return outbound.Sent;
				}
			}
			catch(Exception ex) when (ex.LogDetailAndCatch())
			{
				// Log and Swallow
			}
			// This is reached after a non-success first status, a failed re-authentication or an
			// exception.
			return false;
		}

		/// <summary>
		/// Posts a list with deviceInfo added to every element and returns the parsed response, or
		/// null when the call fails.
		/// </summary>
		public async Task<List<T>> PostAsync(string endpoint, List<T> entities)
		{
			List<T> newEntities = null;
			using (var client = InitializeClient())
			{
				try
				{
					var endpointUri = ValidateEndpoint(endpoint);         
                    // entities has the static type List<T>, so the array overload is chosen and
                    // each element gets its own "deviceInfo".
                    var content = new StringContent(AppendDriverInfo(entities, deviceService.GetDriverHeadingInfo()));
                        content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                        var response = await client.PostAsync(endpointUri, content);

					if (response.IsSuccessStatusCode)
					{
						var strResponse = await response.Content.ReadAsStringAsync();

						if (CheckEntityIsSystemType())
						{
							newEntities = (List<T>)ParseResponseListUnabstracted(strResponse);
						}
						else
						{
							newEntities = ParseResponseList(strResponse);
						}
					}
					return newEntities;
				}
				catch (Exception ex) when (ex.LogAndCatch()) // Log and swallow
				{                    
					return newEntities;
				}
			}            
		}

		/// <summary>
		/// Posts the entity as plain JSON with no deviceInfo and returns only whether the status
		/// was a success; no exception leaves this method.
		/// </summary>
		public async Task<bool> PostAsyncNoDriverInfoJSON(string endpoint, object entity, bool loggingError = false)
		{
			try 
			{
				if (endpoint != ApiEndPoint.LogDriverSignature && endpoint != ApiEndPoint.LogClientSignature)
				{
					var _ = JsonConvert.SerializeObject(entity);
				}
			}
			catch { }
			using (var client = InitializeClient())
			{
				try
				{
					var endpointUri = ValidateEndpoint(endpoint);
					var content = new StringContent(JsonConvert.SerializeObject(entity));
					content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
					var response = await client.PostAsync(endpointUri, content);
					return response.IsSuccessStatusCode;					
				}
				catch (Exception ex)
				{
					var message = ex.Message?.ToLower() ?? "";
					// Nothing is logged when the caller passes loggingError, or when the exception
					// is an HttpRequestException whose message says the network is unreachable.
					if (!loggingError && !(ex is HttpRequestException && message.Contains("network is unreachable")))
					{ // On Android, this can cause infinite loop back to server
						Log.Error(ex, ex.ToString());
					}
					return false;
				}
			}
		}
		
		/// <summary>
		/// Returns false at once without internet access; otherwise it posts an empty JSON object
		/// and reports whether the status was a success.
		/// </summary>
		public async Task<bool> IsEndpointReachable(string endpoint)
		{
			try
			{
				if (Microsoft.Maui.Networking.Connectivity.NetworkAccess != NetworkAccess.Internet)
				{ return false; }

				var endpointUri = ValidateEndpoint(endpoint);
				if (isEndpointReachableClient == null)
				{ 
					// The 10-second value becomes the per-attempt policy timeout, and with three
					// retries a check can make up to four attempts.
					isEndpointReachableClient = InitializeClient(TimeSpan.FromSeconds(10));
				}
				// StringContent without a media type is sent as text/plain, unlike the other
				// requests in this class.
				var response = await isEndpointReachableClient.PostAsync(endpointUri, new StringContent("{}"));
				return response.IsSuccessStatusCode;	
			}
			catch (Exception)
			{
				return false;
			}
		}

		HttpClient isEndpointReachableClient;
		/// <summary>
		/// Saves a trip status change as a high-priority Outbound record instead of posting it
		/// directly, updates the local copies and starts the data sync job. Along the way it shows
		/// or hides the location warning banner based on the device's last position.
		/// </summary>
		public async Task UpdateStatusAsync(int tripId, TripStatus newStatus)
		{
			try
			{
				// -ID is how the boards are keyed locallly
				if (tripId < 0)
				{
					tripId *= -1;
				}
                UpdateTripStatusPost updateTripStatus = new UpdateTripStatusPost();
                var apiDriverService = new APIService<string>();
                updateTripStatus.token = storageService.GetStringSetting(CodeSettingKey.AuthCodeKey);
                updateTripStatus.status = (int)newStatus;
                updateTripStatus.tripID = tripId;
                var deviceInfo = deviceService.GetDriverHeadingInfo();
				if (App.Instance != null)
				{
					Microsoft.Maui.Devices.Sensors.Location position = null;
					if (deviceInfo != null)
					{
						try
						{
							// If the Location constructor throws on the stored coordinates, (0,0)
							// is used instead, and that position then goes through the same
							// validity check.
							position = new Microsoft.Maui.Devices.Sensors.Location(deviceInfo.latitude, deviceInfo.longitude);
						}
						catch
						{
							position = new Microsoft.Maui.Devices.Sensors.Location(0, 0);
						}

						if (position.IsValid())
						{
							App.Instance.InvalidLocationCount.Set(0);
							App.Instance.IsLocationWarningBannerVisible = false;
						}
						else
						{
							App.Instance.IsLocationWarningBannerVisible = true;
						}
					}
					else
					{
						App.Instance.IsLocationWarningBannerVisible = true;
					}
					// Every time the banner is shown, one error entry is logged with device,
					// location and geolocator details, and DefaultPosition is used when no
					// position exists.
					if (App.Instance.IsLocationWarningBannerVisible)
					{
						var properties = new List<object>();
						var message = await LogDetailHelper.AppendDeviceDetailToMessageAsync(properties, "ShowingLocationWarning-UpdateStatus");
						if (position != null)
						{
							message = LogDetailHelper.AppendLocationDetailToMessage(position, properties, message);
						}
						message = LogDetailHelper.AppendGeolocatorDetailsToMessage(properties, message, null, position ?? BackgroundLocationStateService.DefaultPosition);
						Log.Error(message, properties.ToArray());
					}
				}
                // The string overload throws on bad JSON and returns null for JSON null; either
                // way no outbound record is queued, and a throw skips the rest of the method.
                var postJson = apiDriverService.AppendDriverInfo(JsonConvert.SerializeObject(updateTripStatus), deviceInfo);
				if (postJson != null)
				{
					try {
						var outbound = new Outbound
						{
							Endpoint = ApiEndPoint.UpdateTripStatus,
							Payload = postJson,
							RequestType = "Reportable",
							Timestamp = DateTime.UtcNow,
							SendDriver = false,
							Sent = false,
							IsHighPriority = true
						};
						// Without a database the update is not queued; only a timestamped note is
						// left in LogDetailHelper.outboundMessage.
						if (App.Database != null)
						{
							App.Database.AddOutbound(outbound);
						}
						else
						{
							LogDetailHelper.outboundMessage = "(" + DateTime.UtcNow.ToString("hh:mm:ss") + ") Null database during trip status update.";
						}
					}
					catch (Exception ex) when (ex.LogAndCatch())
					{
						// Log and swallow
					}
				}
                // The trip may be stored under either sign, so both are updated; for example -57
                // becomes 57 above, and both 57 and -57 are written here.
                UpdateLocalTripStatus(tripId, newStatus);
                UpdateLocalTripStatus(-tripId, newStatus);

				// The sync job starts only after the outbound record has been added.
				var jobManager = DependencyService.Get<BackgroundJobManagerService>();
				jobManager.RunJob(BackgroundJobManagerService.dataSyncJobInfo);
            }
			catch (Exception ex) when (ex.LogAndCatch())
			{
				// Log and Swallow
			}
        }

		/// <summary>
		/// Updates the stored Trip, the matching entry in the in-memory trip list, and two
		/// properties keyed by the trip id.
		/// </summary>
		private void UpdateLocalTripStatus(int tripId, TripStatus newStatus)
		{
            Trip t = storageService.GetTrip(tripId);                
            if (t != null)
            {
                t.Status = newStatus;
                storageService.SetTrip(t);
            }

            var tripInfo = App.TripListViewModel.AllAvailableTrips.FirstOrDefault(t => t.ID == tripId);
            if (tripInfo != null)
            {
                tripInfo.TripStatus = newStatus;
            }

            if (t != null)
            {
                // For trip 57 this writes "57" with the status number and "57time" with the
                // current local time in invariant format. Neither is written when no stored Trip
                // exists.
                string lastTripTimeSettingKey = tripId.ToString() + "time";
                storageService.SetProperty(tripId.ToString(), ((int)t.Status).ToString());
                storageService.SetProperty(lastTripTimeSettingKey, DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Builds a client whose BaseAddress resolves relative endpoints, with retries and a
        /// timeout; it returns null if anything fails, for example when the base URL is not a valid
        /// absolute URI.
        /// </summary>
        private HttpClient InitializeClient(TimeSpan? timeout = null)
		{
			try
			{
                var store = new StorageService();
                var company = store.GetCompany();

                // The base address comes from the stored company's service URL when one is set;
                // otherwise the current Company.BaseUrl is used, and if that is null,
                // GetBaseUrl(null) is used.
                if (company != null && !string.IsNullOrEmpty(company.ServiceUrl))
				{
					Company.BaseUrl = MobileDataService.GetBaseUrl(company);
				}

                string baseUrl = Company.BaseUrl ?? MobileDataService.GetBaseUrl(null);
				
                //...so we have to re-source service url 
				App.MobileDataService.UpdateServiceUrl(baseUrl);

				// Only the client address is switched to the JSON service, for example
				// ".../ServiceMobile.asmx" becomes ".../ServiceMobileJson.asmx"; MobileDataService
				// keeps the original address.
				if (baseUrl.Contains("ServiceMobile.asmx"))
				{
					baseUrl = baseUrl.Replace("ServiceMobile.asmx", "ServiceMobileJson.asmx");
				}

				// Transient errors are HttpRequestException, 5xx and 408 replies; they are retried
				// three times with no delay. The timeout sits inside the retry, so it limits each
				// attempt, not the whole call.
				var retryPolicy = HttpPolicyExtensions
                .HandleTransientHttpError()
                .Or<TimeoutRejectedException>() // Thrown by Polly's TimeoutPolicy if the inner execution times out.
				.RetryAsync(3);

				var effectiveTimeoutInSeconds = 100;
				if (timeout != null)
				{
					// The cast truncates fractional seconds, so 2.5 seconds becomes a 2-second
					// timeout.
					effectiveTimeoutInSeconds = (int)timeout.Value.TotalSeconds;
				}

				// HttpClient.Timeout keeps its default of 100 seconds. If the policy timeout is
				// longer than that, the client timeout cuts the call off first.
				// The client owns its handlers, so disposing it releases them and their connections.
				var client = new HttpClient(new PolicyHttpMessageHandler(retryPolicy.WrapAsync(Policy.TimeoutAsync<HttpResponseMessage>(effectiveTimeoutInSeconds)))
                {
                    InnerHandler = new HttpClientHandler()
                }, true)
                {
                    BaseAddress = new Uri(baseUrl)
                };
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(
                                        new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                return client;
            }
			catch (Exception ex) when (ex.LogAndCatch())
			{
				return null;
			}
        }
        
		/// <summary>
		/// Joins endpoint and id with "/", so ("Trips","5") gives "Trips/5"; every call in this
		/// class passes no id, so the endpoint comes back unchanged.
		/// </summary>
		private string ValidateEndpoint(string endpoint, string id = "")
		{
            try
            {
                var endpointUri = string.Empty;

                if (!string.IsNullOrEmpty(id))
                {
                    endpointUri = endpoint + "/" + id;
                }
                else
                {
                    endpointUri = endpoint;
                }

                return endpointUri;
            }
			catch (Exception ex) when (ex.LogAndCatch())
			{
				return string.Empty;
			}
        }

		/// <summary>
		/// Serializes entity and adds a "deviceInfo" property, which is left out when deviceInfo is
		/// null.
		/// </summary>
		private string AppendDriverInfo(object entity, DriverHeadingInfo deviceInfo)
		{
            try
            {
                // If entity does not serialize to a JSON object, such as a string or a list,
                // FromObject throws and an empty string is returned.
                JObject entityJson = JObject.FromObject(entity);
                if (deviceInfo != null)
                {
                    // Add throws when the entity already has a "deviceInfo" property, which also
                    // ends in an empty string.
                    entityJson.Add("deviceInfo", JObject.FromObject(deviceInfo));
                }
                return JsonConvert.SerializeObject(entityJson, Formatting.Indented);
            }
			catch (Exception ex) when (ex.LogAndCatch())
			{
				return string.Empty;
			}
        }

		private string AppendDriverInfo(List<T> entities, DriverHeadingInfo deviceInfo)
		{
            try
            {
                JArray jArray = new JArray();
                JObject deviceInfoJson = deviceInfo == null ? null : JObject.FromObject(deviceInfo);
                // Every element gets a "deviceInfo" property built from the same deviceInfo
                // object, or none when deviceInfo is null.
                foreach (var entity in entities)
                {
                    JObject entityJson = JObject.FromObject(entity);
                    if (deviceInfoJson != null)
                    {
                        // Json.NET copies a token that already has a parent when it is added
                        // again, so each element receives its own copy.
                        entityJson.Add("deviceInfo", deviceInfoJson);
                    }
                    jArray.Add(entityJson);
                }
                return JsonConvert.SerializeObject(jArray, Formatting.Indented);
            }
			catch (Exception ex) when (ex.LogAndCatch())
			{
				return string.Empty;
			}
        }

		/// <summary>
		/// For JSON text that is already built. Like the overloads above, it skips deviceInfo when
		/// that is null, but it throws on bad JSON instead of catching the error.
		/// </summary>
		public string AppendDriverInfo(string entity, DriverHeadingInfo deviceInfo)
		{
            // Without a target type the text becomes a JToken, and JSON null gives null. An array
            // or scalar makes JObject.FromObject throw to the caller.
            dynamic entityJson = JsonConvert.DeserializeObject(entity);
			if (entityJson == null)
			{
				return null;
			}
            JObject entityJObject = JObject.FromObject(entityJson);

            if (deviceInfo != null)
            {
                JObject deviceInfoJson = JObject.FromObject(deviceInfo);
                entityJObject.Add("deviceInfo", deviceInfoJson);
            }

            return JsonConvert.SerializeObject(entityJObject, Formatting.Indented);
        }

        /// <summary>
        /// Reads d.Result, which may be a JSON array or a string that contains one, and
        /// deserializes each element as T. For example, Result "[{\"ID\":1},{\"ID\":2}]" gives two
        /// items.
        /// </summary>
        private List<T> ParseResponseList(string response)
		{
			try
			{
                var entityList = new List<T>();
                var entity = default(T);

                dynamic d = JObject.Parse(response)["d"]["Result"];
                var result = d.ToString();

                // A blank Result gives null rather than an empty list, and callers pass that null
                // on.
                if (Util.IsNullOrBlank(result))
                {
                    return null;
                }

                var jArray = JArray.Parse(result);
                foreach (JToken item in jArray.Children())
                {
                    if (item != null)
                    {
                        entity = JsonConvert.DeserializeObject<T>(item.ToString());
                        entityList.Add(entity);
                    }
                }
                return entityList;
            }
			catch (Exception ex) when (ex.LogAndCatch())
			{
				return null;
			}
        }

		/// <summary>
		/// Returns the Result as text without parsing it, or null when the reply has no d.Result or
		/// is not JSON.
		/// </summary>
		private object ParseResponseListUnabstracted(string response)
		{
			try
			{
                dynamic d = JObject.Parse(response)["d"]["Result"];

                return d.ToString();
            }
			catch (Exception ex) when (ex.LogAndCatch())
			{
				return null;
			}
        }

		/// <summary>
		/// Deserializes the Result text as T, so Result "{\"ID\":7}" becomes a T with ID 7, and a
		/// missing d.Result gives default.
		/// </summary>
		private T ParseResponseSingle(string response)
		{
			try
			{
                dynamic d = JObject.Parse(response)["d"]["Result"];

                var result = d.ToString();

                return JsonConvert.DeserializeObject<T>(result);
            }
			catch (Exception ex) when (ex.LogAndCatch())
			{
				return default;
			}
        }

		/// <summary>
		/// Expects the Result text itself to be a JSON string literal such as "\"Denied\""; any
		/// failure returns an empty string.
		/// </summary>
		private string ParseErrorResponseSingle(string response)
		{
			try
			{
                dynamic d = JObject.Parse(response)["d"]["Result"];

                var result = d.ToString();

                return JsonConvert.DeserializeObject<string>(result);
            }
			catch (Exception ex) when (ex.LogAndCatch())
			{
				return "";
			}
        }

		/// <summary>
		/// Returns the Result text for the system-type conversions in the callers, or null when it
		/// cannot be read.
		/// </summary>
		private object ParseResponseSingleUnabstracted(string response)
		{
			try
			{
                dynamic d = JObject.Parse(response)["d"]["Result"];
                return d.ToString();
            }
			catch (Exception ex) when (ex.LogAndCatch())
			{
				return null;
			}
        }

		/// <summary>
		/// The parse is not guarded here, so a non-JSON reply throws to the caller.
		/// </summary>
		private (string, string) ParseResponseError(string response)
		{
			JObject obj = JObject.Parse(response);
			return ParseResponseError(obj);
		}

		private (string, string) ParseResponseError(JObject jObjectResponse)
		{
			// A top-level Message is used first, then d.ErrorMessage, then a fixed default text.
			string encodedError = jObjectResponse["Message"]?.ToString() ?? jObjectResponse["d"]?["ErrorMessage"]?.ToString();
			
			if (encodedError == null)
			{
				// Could not be found. Set a default.
				encodedError = "An unknown error occurred.";
			}

			string errorTitle = jObjectResponse["d"]?["ErrorTitle"]?.ToString();
			errorTitle ??= "An error occurred";

			return (errorTitle, encodedError);
		}

		/// <summary>
		/// Checks a reply for an error and, for bodies with a positive tripID, stores an outbound
		/// error record for that trip.
		/// </summary>
		private bool LogErrorIfExists(string endpoint, string response, object body)
		{
			JObject obj = JObject.Parse(response);
			// An ExceptionType property or any Result other than "true" in any case counts as an
			// error; a missing Result counts too, because null is not "true".
			var result = obj["ExceptionType"] != null || obj["d"]?["Result"]?.ToString().ToLower() != "true";
			if (result)
			{
				// The request body must be JSON object text; otherwise this parse throws to the
				// caller.
				JObject jObject = JObject.Parse(body.ToString());
				var outbound = new Outbound();
				if (jObject["tripID"] != null)
				{
					if ((int)jObject["tripID"] > 0) // System.Int32.MinValue for checking on driver messages so do not log Errors				
					{
						outbound.Endpoint = endpoint;
						outbound.RequestType = "Reportable";
						outbound.Timestamp = DateTime.UtcNow;
						outbound.Sent = false;
						outbound.Error = true;
						outbound.TripId = (int)jObject["tripID"];
						(string errorTitle, string errorMessage) = ParseResponseError(obj);
						outbound.ErrorMessage = errorMessage;
						outbound.ErrorTitle = errorTitle;
						storageService.AddOutboundError(outbound);
					}
				}
			};

			return result;
		}

		/// <summary>
		/// Lists the types whose Result text the callers convert or cast directly rather than
		/// deserialize as JSON objects.
		/// </summary>
		private static bool CheckEntityIsSystemType()
		{
			try
			{
				if (typeof(T).Equals(typeof(string)) || typeof(T).Equals(typeof(string[])) || typeof(T).Equals(typeof(DateTime)) ||
					typeof(T).Equals(typeof(decimal)) || typeof(T).Equals(typeof(Boolean)) || typeof(T).Equals(typeof(int)))
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			catch (Exception ex) when (ex.LogAndCatch())
			{
				return false;
			}
		}

		/// <summary>
		/// Gets a new auth token from the stored driver PIN. If it cannot, it clears the session
		/// and returns the app to driver selection, then returns false.
		/// </summary>
		private async Task<bool> ReauthenticateDriver()
		{
            try
            {
                var storedDriverPinHash = storageService.GetStringSetting(AppSettingKey.StoredDriverPinHash);
                var storedDriverPin = storageService.GetStringSetting(AppSettingKey.StoredDriverPin);
                // The hash is computed with today's date in the current culture's short format, so
                // a hash stored on an earlier day does not match and leads to logout.
                bool storedPinHashMatches = deviceService.Hash(storedDriverPin, DateTime.Today.ToShortDateString()) == storedDriverPinHash;

                var driver = storageService.GetDriver();
                var deviceInfo = deviceService.GetDeviceInfo();

                if (storedPinHashMatches)
                {
                    var authdriver = new DriverPost()
                    {
                        companyCode = App.Current.Company?.Code,
                        driverID = driver.EmployeeId,
                        driverPin = storedDriverPin,
                        uuid = deviceInfo.UniqueID,
                        phoneNum = deviceInfo.PhoneNumber
                    };
                    var apiDriverService = new APIService<string>();
                    // This call goes through GetSingleAsync, which has no marker check, so a
                    // rejected authentication cannot start another re-authentication.
                    var token = await apiDriverService.GetSingleAsync(ApiEndPoint.AuthenticateDriver, authdriver);

                    if (!string.IsNullOrEmpty(token))
                    {
                        // A negative result from SetProperty means the token was not stored; the
                        // method then falls through to logout, even though the server issued a
                        // token.
                        if (storageService.SetProperty(CodeSettingKey.AuthCodeKey, token) >= 0)
                        {
                            App.MobileDataService.SetAuthToken(token);
                            return true;
                        }
                    }
                }

                // These settings are cleared before navigation, so the driver selection page
                // starts with no driver or vehicle name.
                navigationService.StopTimer();
                storageService.ClearSettingsForLogout();
                storageService.InitSettings();
                navigationService.UpdateDriverName(string.Empty);
                navigationService.UpdateVehicleName(string.Empty);

                // Navigation is queued on the main thread and happens after this method has
                // already returned false.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    if (App.Current.Company?.LoginMode == (int)LoginMode.DriverPassword)
                    {
                        navigationService.NavigateToContentPage(SelectDriverPageAlternate.GetInstance());
                    }
                    else
                    {
                        navigationService.NavigateToContentPage(SelectDriverPage.GetInstance());
                    }
                });

                return false;
            }
			catch (Exception ex) when (ex.LogAndCatch())
			{
				return false;
			}
        }
    }
}
