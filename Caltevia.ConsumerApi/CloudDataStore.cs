/*
 * Wraps one HttpClient around a versioned REST API and turns each endpoint into a typed async call
 * that returns a WebServiceResponse carrying the HTTP status plus a payload. Initialize must run
 * first: it reads the base address and an API version segment from an embedded JSON resource, and
 * every request path is built by prefixing that version to a relative route. SetAccessToken then
 * attaches a bearer token to all later calls on the same client. Read methods deserialize the body
 * only on a success status and otherwise hand back a freshly constructed empty object or list, so
 * callers should check the status rather than test for null.
 */
using System;
using Caltevia.ConsumerApi.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json;
using System.IO;
using System.Reflection;
using System.Net;
using System.Text;
using System.Net.Http.Headers;
using IdentityModel.Client;

namespace Caltevia.ConsumerApi
{
    public class CloudDataStore : IDataStore
    {
        /// <summary>
        /// Static, so it is shared by every instance, and each Initialize call overwrites it. If it
        /// is still null, concatenation treats it as empty, giving a rooted path such as
        /// /ConsumerProperties that resolves against the host root rather than the base path.
        /// </summary>
        static string consumerApiVersion = null;
        /// <summary>
        /// One client per instance; BaseAddress and the default Authorization header set on it
        /// apply to every request this class sends.
        /// </summary>
        HttpClient client;

        /// <summary>
        /// A plain new CloudDataStore() binds here rather than to the overload with a default
        /// argument, and loads the same embedded settings.
        /// </summary>
        public CloudDataStore()
        {
            Initialize("Appsettings.json");
        }

		public CloudDataStore(string jsonPath = "Appsettings.json")
		{
			Initialize(jsonPath);
		}

        /// <summary>
        /// Replaces the client each time it is called, so any bearer token set earlier is lost and
        /// SetAccessToken must be called again afterwards.
        /// </summary>
        public void Initialize(string jsonPath)
        {
            client = new HttpClient();

            try
            {
                // Settings come from the assembly's embedded manifest resource with this fixed
                // name, not from a file on disk.
                using (var sr = new StreamReader(typeof(CloudDataStore).GetTypeInfo().Assembly.GetManifestResourceStream("Caltevia.ConsumerApi.Appsettings.json")))
				{
					var fileContents = sr.ReadToEnd();
					var configModel = JsonConvert.DeserializeObject<Models.ConfigurationModel>(fileContents);
					// The trailing slash keeps the last segment of BaseUrl when relative routes
					// are resolved: with a BaseUrl path ending in api, the route
					// v1/ConsumerProperties resolves to api/v1/ConsumerProperties; without the
					// slash the api segment would be replaced.
					client.BaseAddress = new Uri(configModel.BaseUrl + "/");
					consumerApiVersion = configModel.ConsumerApiVersion;
				}
			}
			catch (FileNotFoundException ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Sets the default Authorization header to Bearer with this token for every later request
        /// on this client, until Initialize replaces the client.
        /// </summary>
        public void SetAccessToken(string acessToken)
        {
            client.SetBearerToken(acessToken);
        }

        public async Task<WebServiceResponse<List<ConsumerProperty>>> GetConsumerProperties()
        {
            // Stays an empty list when the status is not a success, so the caller gets the status
            // code with no items instead of null.
            List<ConsumerProperty> items = new List<ConsumerProperty>();

            var response = await client.GetAsync(consumerApiVersion + "/ConsumerProperties");
            if (response.IsSuccessStatusCode)
            {
                var json = await response.Content.ReadAsStringAsync();
                // Deserialization runs on a thread-pool thread so parsing a large body does not
                // block the calling context; a JSON body of null still yields null here.
                items = await Task.Run<List<ConsumerProperty>>(() =>
                {
                    return JsonConvert.DeserializeObject<List<ConsumerProperty>>(json);
                });
            }
            return new WebServiceResponse<List<ConsumerProperty>>(response.StatusCode, items);
        }

        public async Task<WebServiceResponse<List<ChatGroup>>> GetConsumerChatGroups(int projectId)
        {
            List<ChatGroup> chatGroups = new List<ChatGroup>();

            var response = await client.GetAsync($"{consumerApiVersion}/ConsumerChatGroups/{projectId}");
            if (response.IsSuccessStatusCode)
            {
                var json = await response.Content.ReadAsStringAsync();
                chatGroups = await Task.Run<List<ChatGroup>>(() =>
                {
                    return JsonConvert.DeserializeObject<List<ChatGroup>>(json);
                });
            }
            return new WebServiceResponse<List<ChatGroup>>(response.StatusCode, chatGroups);
        }

        /// <summary>
        /// Overload fetching a single group; the route nests groupId under projectId.
        /// </summary>
        public async Task<WebServiceResponse<ChatGroup>> GetConsumerChatGroups(int projectId, int groupId)
        {
            ChatGroup chatGroup = new ChatGroup();

            var response = await client.GetAsync($"{consumerApiVersion}/ConsumerChatGroups/{projectId}/{groupId}");
            if (response.IsSuccessStatusCode)
            {
                var json = await response.Content.ReadAsStringAsync();
                chatGroup = await Task.Run<ChatGroup>(() =>
                {
                    return JsonConvert.DeserializeObject<ChatGroup>(json);
                });
            }
			return new WebServiceResponse<ChatGroup>(response.StatusCode, chatGroup);
        }

        /// <summary>
        /// The bool is formatted by ToString, so projectId 5, groupId 2 and unreadOnly true give
        /// the route {version}/ConsumerChatMessage/5/?groupId=2&amp;unreadOnly=True.
        /// </summary>
        public async Task<WebServiceResponse<ChatDetail>> GetChat(int projectId, int groupId, bool unreadOnly)
		{
			ChatDetail chatDetail = new ChatDetail();

			var response = await client.GetAsync($"{consumerApiVersion}/ConsumerChatMessage/{projectId}/?groupId={groupId}&unreadOnly={unreadOnly}");
			if (response.IsSuccessStatusCode)
			{
				var json = await response.Content.ReadAsStringAsync();
				chatDetail = await Task.Run<ChatDetail>(() =>
				{
					return JsonConvert.DeserializeObject<ChatDetail>(json);
				});
			}
			return new WebServiceResponse<ChatDetail>(response.StatusCode, chatDetail);
		}

        /// <summary>
        /// Without a project this returns one count per entry in a list; the overload below
        /// requests one project's count.
        /// </summary>
        public async Task<WebServiceResponse<List<PendingTaskCount>>> GetPendingTaskCount()
        {
            List<PendingTaskCount> pendingTaskCounts = new List<PendingTaskCount>();

            var response = await client.GetAsync(consumerApiVersion + "/PendingTaskCount");
            if (response.IsSuccessStatusCode)
            {
                var json = await response.Content.ReadAsStringAsync();
                pendingTaskCounts = await Task.Run<List<PendingTaskCount>>(() =>
                {
                    return JsonConvert.DeserializeObject<List<PendingTaskCount>>(json);
                });
            }
            return new WebServiceResponse<List<PendingTaskCount>>(response.StatusCode, pendingTaskCounts);
        }

        public async Task<WebServiceResponse<PendingTaskCount>> GetPendingTaskCount(int projectId)
        {
            PendingTaskCount pendingTaskCount = new PendingTaskCount();

            var response = await client.GetAsync($"{consumerApiVersion}/PendingTaskCount/{projectId}");
            if (response.IsSuccessStatusCode)
            {
                var json = await response.Content.ReadAsStringAsync();
                pendingTaskCount = await Task.Run<PendingTaskCount>(() =>
                {
                    return JsonConvert.DeserializeObject<PendingTaskCount>(json);
                });
            }
            return new WebServiceResponse<PendingTaskCount>(response.StatusCode, pendingTaskCount);
        }

        public async Task<WebServiceResponse<List<UnreadMessageCount>>> GetUnreadMessageCount()
        {
            List<UnreadMessageCount> unreadMessageCount = new List<UnreadMessageCount>();

            var response = await client.GetAsync(consumerApiVersion + "/UnreadMessageCount");
            if (response.IsSuccessStatusCode)
            {
                var json = await response.Content.ReadAsStringAsync();
                unreadMessageCount = await Task.Run<List<UnreadMessageCount>>(() =>
                {
                    return JsonConvert.DeserializeObject<List<UnreadMessageCount>>(json);
                });
            }
            return new WebServiceResponse<List<UnreadMessageCount>>(response.StatusCode, unreadMessageCount);
        }

        public async Task<WebServiceResponse<UnreadMessageCount>> GetUnreadMessageCount(int projectId)
        {
            UnreadMessageCount unreadMessageCount = new UnreadMessageCount();

            var response = await client.GetAsync($"{consumerApiVersion}/UnreadMessageCount/{projectId}");
            if (response.IsSuccessStatusCode)
            {
                var json = await response.Content.ReadAsStringAsync();
                unreadMessageCount = await Task.Run<UnreadMessageCount>(() =>
                {
                    return JsonConvert.DeserializeObject<UnreadMessageCount>(json);
                });
            }
            return new WebServiceResponse<UnreadMessageCount>(response.StatusCode, unreadMessageCount);
        }

        public async Task<WebServiceResponse<List<UnreadPropertyFeedMessageCount>>> GetUnreadPropertyFeedMessageCount()
        {
            List<UnreadPropertyFeedMessageCount> unreadPropertyFeedMessageCount = new List<UnreadPropertyFeedMessageCount>();

            var response = await client.GetAsync(consumerApiVersion + "/UnreadPropertyFeedMessageCount");
            if (response.IsSuccessStatusCode)
            {
                var json = await response.Content.ReadAsStringAsync();
                unreadPropertyFeedMessageCount = await Task.Run<List<UnreadPropertyFeedMessageCount>>(() =>
                {
                    return JsonConvert.DeserializeObject<List<UnreadPropertyFeedMessageCount>>(json);
                });
            }
            return new WebServiceResponse<List<UnreadPropertyFeedMessageCount>>(response.StatusCode, unreadPropertyFeedMessageCount);
        }

        public async Task<WebServiceResponse<UnreadPropertyFeedMessageCount>> GetUnreadPropertyFeedMessageCount(int projectId)
        {
            UnreadPropertyFeedMessageCount unreadPropertyFeedMessageCount = new UnreadPropertyFeedMessageCount();

            var response = await client.GetAsync($"{consumerApiVersion}/UnreadPropertyFeedMessageCount/{projectId}");
            if (response.IsSuccessStatusCode)
            {
                var json = await response.Content.ReadAsStringAsync();
                unreadPropertyFeedMessageCount = await Task.Run<UnreadPropertyFeedMessageCount>(() =>
                {
                    return JsonConvert.DeserializeObject<UnreadPropertyFeedMessageCount>(json);
                });
            }
            return new WebServiceResponse<UnreadPropertyFeedMessageCount>(response.StatusCode, unreadPropertyFeedMessageCount);
        }

        public async Task<WebServiceResponse<UnreadNotificationCount>> GetUnreadNotificationCount()
        {
            UnreadNotificationCount unreadNotificationCount = new UnreadNotificationCount();

            var response = await client.GetAsync(consumerApiVersion + "/UnreadNotificationCount");
            if (response.IsSuccessStatusCode)
            {
                var json = await response.Content.ReadAsStringAsync();
                unreadNotificationCount = await Task.Run<UnreadNotificationCount>(() =>
                {
                    return JsonConvert.DeserializeObject<UnreadNotificationCount>(json);
                });
            }
            return new WebServiceResponse<UnreadNotificationCount>(response.StatusCode, unreadNotificationCount);
        }

        /// <summary>
        /// Starts as an empty string, which is also what the caller gets on a failed status.
        /// </summary>
        public async Task<WebServiceResponse<string>> GetConsumerChainSvg(int projectId)
        {
            string consumerChainSvg = String.Empty;

            var response = await client.GetAsync($"{consumerApiVersion}/ConsumerChainSvg/{projectId}");
            if (response.IsSuccessStatusCode)
            {
                var json = await response.Content.ReadAsStringAsync();
                consumerChainSvg = await Task.Run<String>(() =>
                {
                    // The body is a JSON string literal, so deserializing to String strips the
                    // quotes and unescapes the SVG markup.
                    return JsonConvert.DeserializeObject<String>(json);
                });
            }
            return new WebServiceResponse<String>(response.StatusCode, consumerChainSvg);
        }

        public async Task<WebServiceResponse<PropertyFeed>> GetPropertyFeed(int projectId)
        {
            PropertyFeed propertyFeed = new PropertyFeed();

            var response = await client.GetAsync($"{consumerApiVersion}/PropertyFeed/{projectId}");
            if (response.IsSuccessStatusCode)
            {
                var json = await response.Content.ReadAsStringAsync();
                propertyFeed = await Task.Run<PropertyFeed>(() =>
                {
                    return JsonConvert.DeserializeObject<PropertyFeed>(json);
                });
            }
            return new WebServiceResponse<PropertyFeed>(response.StatusCode, propertyFeed);
        }

        /// <summary>
        /// startDate and endDate are inserted into the query exactly as given, so the caller must
        /// pass them already in the form the service accepts.
        /// </summary>
        public async Task<WebServiceResponse<PropertyFeed>> GetPropertyFeed(int projectId, string startDate, string endDate)
        {
            PropertyFeed propertyFeed = new PropertyFeed();

            var response = await client.GetAsync($"{consumerApiVersion}/PropertyFeed/{projectId}?startDate={startDate}&endDate={endDate}");
            if (response.IsSuccessStatusCode)
            {
                var json = await response.Content.ReadAsStringAsync();
                propertyFeed = await Task.Run<PropertyFeed>(() =>
                {
                    return JsonConvert.DeserializeObject<PropertyFeed>(json);
                });
            }
            return new WebServiceResponse<PropertyFeed>(response.StatusCode, propertyFeed);
        }

        public async Task<WebServiceResponse<List<EducationSection>>> GetEducationSections()
        {
            List<EducationSection> educationSections = new List<EducationSection>();

            var response = await client.GetAsync(consumerApiVersion + "/EducationSections");
            if (response.IsSuccessStatusCode)
            {
                var json = await response.Content.ReadAsStringAsync();
                educationSections = await Task.Run<List<EducationSection>>(() =>
                {
                    return JsonConvert.DeserializeObject<List<EducationSection>>(json);
                });
            }
            return new WebServiceResponse<List<EducationSection>>(response.StatusCode, educationSections);
        }

        /// <summary>
        /// pageId is appended as a raw path segment; this short-content route and the full-content
        /// one below return the same model type.
        /// </summary>
        public async Task<WebServiceResponse<EducationPageContent>> GetEducationPageShortContent(string pageId)
        {
            EducationPageContent educationPageShortContent = new EducationPageContent();

            var response = await client.GetAsync(consumerApiVersion + "/EducationPageShortContent/" + pageId);
            if (response.IsSuccessStatusCode)
            {
                var json = await response.Content.ReadAsStringAsync();
                educationPageShortContent = await Task.Run<EducationPageContent>(() =>
                {
                    return JsonConvert.DeserializeObject<EducationPageContent>(json);
                });
            }
            return new WebServiceResponse<EducationPageContent>(response.StatusCode, educationPageShortContent);
        }

        public async Task<WebServiceResponse<EducationPageContent>> GetEducationPageContent(string pageId)
        {
            EducationPageContent educationPageContent = new EducationPageContent();

            var response = await client.GetAsync(consumerApiVersion + "/EducationPageContent/" + pageId);
            if (response.IsSuccessStatusCode)
            {
                var json = await response.Content.ReadAsStringAsync();
                educationPageContent = await Task.Run<EducationPageContent>(() =>
                {
                    return JsonConvert.DeserializeObject<EducationPageContent>(json);
                });
            }
            return new WebServiceResponse<EducationPageContent>(response.StatusCode, educationPageContent);
        }

        /// <summary>
        /// A null message is rejected locally with BadRequest and false, without sending any
        /// request.
        /// </summary>
        public async Task<WebServiceResponse<bool>> PostChatMessage(PostMessage postMessage)
        {
			if (postMessage != null)
			{
				var messageBody = JsonConvert.SerializeObject(postMessage);
				var response = await client.PostAsync(consumerApiVersion + "/ConsumerChatMessage",
				new StringContent(messageBody, Encoding.UTF8, "application/json"));

				// Any 2xx status counts as sent; the response body is not read.
				if (response.IsSuccessStatusCode)
				{
					return new WebServiceResponse<bool>(response.StatusCode, true);
				}
				return new WebServiceResponse<bool>(response.StatusCode, false);
			}
			return new WebServiceResponse<bool>(HttpStatusCode.BadRequest, false);
		}

		public async Task<WebServiceResponse<List<MilestoneProgressionIndicator>>> GetMilestoneProgressionIndicator()
		{
			List<MilestoneProgressionIndicator> milestoneProgressionIndicatorList = new List<MilestoneProgressionIndicator>();

			var response = await client.GetAsync(consumerApiVersion + "/MilestoneProgressionIndicator");
			if (response.IsSuccessStatusCode)
			{
				var json = await response.Content.ReadAsStringAsync();
				milestoneProgressionIndicatorList = await Task.Run<List<MilestoneProgressionIndicator>>(() =>
				{
					return JsonConvert.DeserializeObject<List<MilestoneProgressionIndicator>>(json);
				});
			}
			return new WebServiceResponse<List<MilestoneProgressionIndicator>>(response.StatusCode, milestoneProgressionIndicatorList);
		}

		public async Task<WebServiceResponse<MilestoneProgressionIndicator>> GetMilestoneProgressionIndicator(int projectId)
		{
			MilestoneProgressionIndicator milestoneProgressionIndicator = new MilestoneProgressionIndicator();

			var response = await client.GetAsync($"{consumerApiVersion}/MilestoneProgressionIndicator/{projectId}");
			if (response.IsSuccessStatusCode)
			{
				var json = await response.Content.ReadAsStringAsync();
				milestoneProgressionIndicator = await Task.Run<MilestoneProgressionIndicator>(() =>
				{
					return JsonConvert.DeserializeObject<MilestoneProgressionIndicator>(json);
				});
			}
			return new WebServiceResponse<MilestoneProgressionIndicator>(response.StatusCode, milestoneProgressionIndicator);
		}

        /// <summary>
        /// Same result as the other read methods, using an early return on a failed status: the
        /// caller gets that status with an empty Milestones object.
        /// </summary>
        public async Task<WebServiceResponse<Milestones>> GetMilestones(int projectId)
        {
            Milestones milestones = new Milestones();

            var response = await client.GetAsync($"{consumerApiVersion}/Milestones/{projectId}");
            if (!response.IsSuccessStatusCode)
            {
                return new WebServiceResponse<Milestones>(response.StatusCode, milestones);
            }

            var json = await response.Content.ReadAsStringAsync();
            milestones = await Task.Run<Milestones>(() =>
            {
                return JsonConvert.DeserializeObject<Milestones>(json);
            });

            return new WebServiceResponse<Milestones>(response.StatusCode, milestones);
        }

        /// <summary>
        /// Sends a PATCH with the update serialized as UTF-8 JSON and returns the status plus the
        /// reason phrase as the payload whatever the outcome; the response body is ignored, and a
        /// null argument is serialized rather than rejected.
        /// </summary>
        public async Task<WebServiceResponse<String>> ClearMilestone(CalteviaMilestoneClearUpdate calteviaMilestoneClearUpdate)
        {
            var httpRequest = new HttpRequestMessage(new HttpMethod("PATCH"), consumerApiVersion + "/ClearMilestone")
            {
                Content = new StringContent(await Task.Run<String>(() =>
                {
                    return JsonConvert.SerializeObject(calteviaMilestoneClearUpdate);
                }), Encoding.UTF8, "application/json")
            };
            // SendAsync is used because the request needs a custom method; BaseAddress and the
            // bearer header still apply.
            var response = await client.SendAsync(httpRequest);
            return new WebServiceResponse<String>(response.StatusCode, response.ReasonPhrase);
        }

        /// <summary>
        /// Same PATCH pattern as ClearMilestone, sent to the CompleteMilestone route.
        /// </summary>
        public async Task<WebServiceResponse<String>> CompleteMilestone(CalteviaMilestoneCompleteUpdate calteviaMilestoneCompleteUpdate)
        {
            var httpRequest = new HttpRequestMessage(new HttpMethod("PATCH"), consumerApiVersion + "/CompleteMilestone")
            {
                Content = new StringContent(await Task.Run<String>(() =>
                {
                    return JsonConvert.SerializeObject(calteviaMilestoneCompleteUpdate);
                }), Encoding.UTF8, "application/json")
            };
            var response = await client.SendAsync(httpRequest);
            return new WebServiceResponse<String>(response.StatusCode, response.ReasonPhrase);
        }

		/// <summary>
		/// Same PATCH pattern, sent to the Milestones route with the patch model as the body.
		/// </summary>
		public async Task<WebServiceResponse<String>> PatchMilestones(MilestonesPatch milestone)
        {
            var httpRequest = new HttpRequestMessage(new HttpMethod("PATCH"), consumerApiVersion + "/Milestones")
            {
                Content = new StringContent(await Task.Run<String>(() =>
                {
                    return JsonConvert.SerializeObject(milestone);
                }), Encoding.UTF8, "application/json")
            };
            var response = await client.SendAsync(httpRequest);
            return new WebServiceResponse<String>(response.StatusCode, response.ReasonPhrase);
		}


        /// <summary>
        /// Unlike PostChatMessage, success here means exactly 204 NoContent; a 200 or any other 2xx
        /// returns false together with that status.
        /// </summary>
        public async Task<WebServiceResponse<bool>> RegisterDeviceForPushNotifications(RegisterForPushNotificationModel registerForPushNotificationModel)
		{
			if (registerForPushNotificationModel != null)
			{
				var messageBody = JsonConvert.SerializeObject(registerForPushNotificationModel);
				var response = await client.PostAsync(consumerApiVersion + "/RegisterDeviceForPushNotifications",
				new StringContent(messageBody, Encoding.UTF8, "application/json"));

				if (response.StatusCode == HttpStatusCode.NoContent)
				{
					return new WebServiceResponse<bool>(response.StatusCode, true);
				}
				return new WebServiceResponse<bool>(response.StatusCode, false);
			}
			return new WebServiceResponse<bool>(HttpStatusCode.BadRequest, false);
		}

		/// <summary>
		/// Mirrors registration: same model, same null check, and true only for 204 NoContent.
		/// </summary>
		public async Task<WebServiceResponse<bool>> DeregisterDeviceForPushNotifications(RegisterForPushNotificationModel registerForPushNotificationModel)
		{
			if (registerForPushNotificationModel != null)
			{
				var messageBody = JsonConvert.SerializeObject(registerForPushNotificationModel);
				var response = await client.PostAsync(consumerApiVersion + "/DeregisterDeviceForPushNotifications",
				new StringContent(messageBody, Encoding.UTF8, "application/json"));

				if (response.StatusCode == HttpStatusCode.NoContent)
				{
					return new WebServiceResponse<bool>(response.StatusCode, true);
				}
				return new WebServiceResponse<bool>(response.StatusCode, false);
			}
			return new WebServiceResponse<bool>(HttpStatusCode.BadRequest, false);
		}
	}
}
