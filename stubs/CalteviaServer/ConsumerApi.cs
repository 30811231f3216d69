// Stand-in for the company's consumer API (/api/v1/...): every route that CloudDataStore calls,
// answered from CalteviaData.json and what the client sends, in the wire models' JSON names.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Caltevia.ConsumerApi.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace CalteviaServer
{
    /// <summary>
    /// The consumer API over one consumer's data, kept in memory: reads compute counts and feed
    /// entries from the milestones, messages and stored entries; writes change them.
    /// </summary>
    public class ConsumerApi
    {
        readonly SignInService signIn;
        readonly Data data;
        readonly Dictionary<string, string> pushTokens = new Dictionary<string, string>();
        readonly object gate = new object();

        public ConsumerApi(SignInService signIn, string dataFile)
        {
            this.signIn = signIn;
            data = JsonConvert.DeserializeObject<Data>(File.ReadAllText(dataFile));
            signIn.Subject = data.Consumer.Subject;
            signIn.Name = data.Consumer.Name;
            signIn.Email = data.Consumer.Email;
        }

        public void Map(WebApplication app)
        {
            var v1 = "/api/v1/";
            var chatUser = data.Consumer.ChatUserId;

            app.MapGet(v1 + "ConsumerProperties", (HttpContext c) => Api(c, null, _ => data.Projects.Select(p => new ConsumerProperty
            {
                NodeId = p.NodeId, ProjectId = p.ProjectId, Address = p.Address, ProjectStatusId = p.ProjectStatusId,
                ProjectStatusDescription = p.ProjectStatusDescription, BrandName = p.BrandName, BranchName = p.BranchName,
                ProjectTypeId = p.ProjectTypeId, ProjectTypeDescription = p.ProjectTypeDescription,
                UnreadMessageCount = UnreadMessages(p), PendingTaskCount = PendingTasks(p), UnreadFeedCount = UnreadFeed(p), Svg = Indicator(p, DateTime.Now),
            }).ToList()));

            app.MapGet(v1 + "UnreadMessageCount", (HttpContext c) => Api(c, null, _ => data.Projects.Select(p => new UnreadMessageCount { ProjectId = p.ProjectId, Count = UnreadMessages(p) }).ToList()));
            app.MapGet(v1 + "UnreadMessageCount/{projectId:int}", (HttpContext c, int projectId) => Api(c, projectId, p => new UnreadMessageCount { ProjectId = p.ProjectId, Count = UnreadMessages(p) }));
            app.MapGet(v1 + "PendingTaskCount", (HttpContext c) => Api(c, null, _ => data.Projects.Select(p => new PendingTaskCount { ProjectId = p.ProjectId, Count = PendingTasks(p) }).ToList()));
            app.MapGet(v1 + "PendingTaskCount/{projectId:int}", (HttpContext c, int projectId) => Api(c, projectId, p => new PendingTaskCount { ProjectId = p.ProjectId, Count = PendingTasks(p) }));
            app.MapGet(v1 + "UnreadPropertyFeedMessageCount", (HttpContext c) => Api(c, null, _ => data.Projects.Select(p => new UnreadPropertyFeedMessageCount { ProjectId = p.ProjectId, Count = UnreadFeed(p) }).ToList()));
            app.MapGet(v1 + "UnreadPropertyFeedMessageCount/{projectId:int}", (HttpContext c, int projectId) => Api(c, projectId, p => new UnreadPropertyFeedMessageCount { ProjectId = p.ProjectId, Count = UnreadFeed(p) }));
            app.MapGet(v1 + "UnreadNotificationCount", (HttpContext c) => Api(c, null, _ => new UnreadNotificationCount { Count = data.Projects.Sum(p => UnreadMessages(p) + UnreadFeed(p)) }));
            app.MapGet(v1 + "MilestoneProgressionIndicator", (HttpContext c) => Api(c, null, _ => data.Projects.Select(p => new MilestoneProgressionIndicator { ProjectId = p.ProjectId, Svg = Indicator(p, DateTime.Now) }).ToList()));
            app.MapGet(v1 + "MilestoneProgressionIndicator/{projectId:int}", (HttpContext c, int projectId) => Api(c, projectId, p => new MilestoneProgressionIndicator { ProjectId = p.ProjectId, Svg = Indicator(p, DateTime.Now) }));
            app.MapGet(v1 + "ConsumerChainSvg/{projectId:int}", (HttpContext c, int projectId) => Api(c, projectId, p => p.ChainSvg));

            app.MapGet(v1 + "ConsumerChatGroups/{projectId:int}", (HttpContext c, int projectId) => Api(c, projectId, p => p.Groups.Select(g => Group(g)).ToList()));
            app.MapGet(v1 + "ConsumerChatGroups/{projectId:int}/{groupId:int}", (HttpContext c, int projectId, int groupId) => Api(c, projectId, p =>
            {
                var group = p.Groups.FirstOrDefault(g => g.Id == groupId);
                return group == null ? Results.NotFound() : (object)Group(group);
            }));

            // Reading a chat marks its messages read for the consumer.
            app.MapGet(v1 + "ConsumerChatMessage/{projectId:int}", (HttpContext c, int projectId, int groupId, bool unreadOnly) => Api(c, projectId, p =>
            {
                var group = p.Groups.FirstOrDefault(g => g.Id == groupId);
                if (group == null)
                {
                    return Results.NotFound();
                }
                var messages = group.Messages.Where(m => !unreadOnly || IsUnread(m)).Select(m => new ChatMessages
                {
                    ChatMessageId = m.Id, ChatUserId = m.User, ChatUserDisplayName = group.Users.First(u => u.ChatUserId == m.User).UserDisplayName,
                    MessageContent = m.Text, DateCreated = Text(m.At), IsRead = !IsUnread(m),
                }).ToList();
                group.Messages.ForEach(m => m.Unread = false);
                return new ChatDetail { ChatUserId = chatUser, Messages = messages };
            }));

            app.MapPost(v1 + "ConsumerChatMessage", (HttpRequest r) => Api<PostMessage>(r, post => data.Projects.FirstOrDefault(p => p.Groups.Any(g => g.Id == post.ChatGroupId))?.ProjectId ?? 0, (p, post) =>
            {
                var group = p.Groups.First(g => g.Id == post.ChatGroupId);
                var message = new Message { Id = data.Projects.SelectMany(x => x.Groups).SelectMany(g => g.Messages).Max(m => m.Id) + 1, User = chatUser, Text = post.MessageContent, At = DateTime.Now };
                group.Messages.Add(message);
                return new ChatMessages { ChatMessageId = message.Id, ChatUserId = chatUser, ChatUserDisplayName = data.Consumer.Name, MessageContent = message.Text, DateCreated = Text(message.At), IsRead = true };
            }));

            app.MapGet(v1 + "Milestones/{projectId:int}", (HttpContext c, int projectId) => Api(c, projectId, p => new Milestones
            {
                MilestoneProcessInstanceId = p.MilestoneProcessInstanceId, MilestoneProcessId = p.MilestoneProcessId, ShortName = p.ShortName,
                Description = p.Description, MetadataItems = p.MetadataItems,
                MilestoneInstances = p.Stages.SelectMany((s, i) => s.Milestones.Select((m, j) => new MilestoneInstance
                {
                    MilestoneInstanceId = m.Id, MilestoneStatusId = m.Status, StatusShortName = ((MilestoneStatusId)m.Status).ToString(),
                    StatusDescription = StatusText(m.Status), CompletedDate = Offset(m.Done), DueDate = Offset(m.Due), CanView = m.CanView, CanEdit = m.CanEdit,
                    MilestoneId = m.Id % 1000, MilestoneShortName = m.Name, MilestoneSortOrder = j + 1, MilestoneDescription = m.Description, MileStoneHelpText = m.Help,
                    MilestoneProcessStageId = s.Id, StageShortName = s.Name, StageDescription = s.Description, StageSortOrder = i + 1,
                })).ToList(),
            }));

            app.MapMethods(v1 + "CompleteMilestone", new[] { "PATCH" }, (HttpRequest r) => Api<CalteviaMilestoneCompleteUpdate>(r, u => u.ProjectId, (p, u) =>
                SetMilestone(p, u.MilestoneInstanceId, MilestoneStatusId.Completed, DateTimeOffset.Parse(u.CompletedDate, CultureInfo.InvariantCulture).LocalDateTime)));
            app.MapMethods(v1 + "ClearMilestone", new[] { "PATCH" }, (HttpRequest r) => Api<CalteviaMilestoneClearUpdate>(r, u => u.ProjectId, (p, u) =>
                SetMilestone(p, u.MilestoneInstanceId, MilestoneStatusId.Pending, null)));
            app.MapMethods(v1 + "Milestones", new[] { "PATCH" }, (HttpRequest r) => Api<MilestonesPatch>(r, u => (int)u.ProjectId, (p, u) =>
            {
                var status = Enum.Parse<MilestoneStatusId>(u.Status, true);
                return SetMilestone(p, u.MilestoneInstanceId, status, status == MilestoneStatusId.Completed ? u.CompletedDate.LocalDateTime : null);
            }));

            app.MapGet(v1 + "PropertyFeed/{projectId:int}", (HttpContext c, int projectId, string startDate, string endDate) => Api(c, projectId, p =>
            {
                var start = startDate == null ? DateTime.MinValue : DateTime.ParseExact(startDate, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                var end = endDate == null ? DateTime.MaxValue : DateTime.ParseExact(endDate, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                var all = Feed(p);
                var earliest = Entries(all).Min(e => DateTime.Parse(e.EntryDate, CultureInfo.InvariantCulture));
                List<T> Page<T>(List<T> list) where T : CommonFeed => list.Where(e => DateTime.Parse(e.EntryDate, CultureInfo.InvariantCulture) >= start && DateTime.Parse(e.EntryDate, CultureInfo.InvariantCulture) < end).ToList();
                if (end > DateTime.Now)
                {
                    p.FeedReadAt = DateTime.Now;
                }
                return new PropertyFeed
                {
                    WelcomePropertyFeeds = Page(all.WelcomePropertyFeeds), ChatMessageCountPropertyFeeds = Page(all.ChatMessageCountPropertyFeeds),
                    EducationPropertyFeeds = Page(all.EducationPropertyFeeds), MilestoneCompletePropertyFeeds = Page(all.MilestoneCompletePropertyFeeds),
                    MilestoneStageCompletePropertyFeeds = Page(all.MilestoneStageCompletePropertyFeeds), MilestoneDuePropertyFeeds = Page(all.MilestoneDuePropertyFeeds),
                    MilestoneOverduePropertyFeeds = Page(all.MilestoneOverduePropertyFeeds), EarliestEntryDate = new DateTimeOffset(earliest),
                };
            }));

            app.MapGet(v1 + "EducationSections", (HttpContext c) => Api(c, null, _ => data.Sections));
            app.MapGet(v1 + "EducationPageContent/{pageId:int}", (HttpContext c, int pageId) => Api(c, null, _ => EducationPage(pageId, false)));
            app.MapGet(v1 + "EducationPageShortContent/{pageId:int}", (HttpContext c, int pageId) => Api(c, null, _ => EducationPage(pageId, true)));

            app.MapPost(v1 + "RegisterDeviceForPushNotifications", (HttpRequest r) => Api<RegisterForPushNotificationModel>(r, _ => null, (_, m) =>
            {
                pushTokens[m.RegistrationToken] = m.DeviceType;
                Console.WriteLine($"push token registered ({m.DeviceType}): {m.RegistrationToken}");
                return Results.NoContent();
            }));
            app.MapPost(v1 + "DeregisterDeviceForPushNotifications", (HttpRequest r) => Api<RegisterForPushNotificationModel>(r, _ => null, (_, m) =>
            {
                pushTokens.Remove(m.RegistrationToken);
                Console.WriteLine($"push token deregistered ({m.DeviceType}): {m.RegistrationToken}");
                return Results.NoContent();
            }));
        }

        /// <summary>
        /// The push tokens registered now, with their device types.
        /// </summary>
        public IReadOnlyDictionary<string, string> PushTokens => pushTokens;

        /// <summary>
        /// 401 without a live token; 403 for a project the consumer is not linked to; else the
        /// answer as JSON (an IResult is passed through).
        /// </summary>
        IResult Api(HttpContext context, int? projectId, Func<Project, object> answer)
        {
            if (signIn.SubjectOf(context) != data.Consumer.Subject)
            {
                return Results.Unauthorized();
            }
            var project = projectId == null ? null : FindProject(projectId.Value);
            if (projectId != null && project == null)
            {
                return Results.StatusCode(403);
            }
            lock (gate)
            {
                var result = answer(project);
                return result as IResult ?? SignInService.Json(result);
            }
        }

        /// <summary>
        /// Same checks for a request with a JSON body; the project comes from the body.
        /// </summary>
        async Task<IResult> Api<T>(HttpRequest request, Func<T, int?> projectIdOf, Func<Project, T, object> answer)
        {
            var body = JsonConvert.DeserializeObject<T>(await new StreamReader(request.Body).ReadToEndAsync());
            return Api(request.HttpContext, projectIdOf(body), p => answer(p, body));
        }

        Project FindProject(int projectId) => data.Projects.FirstOrDefault(p => p.ProjectId == projectId);

        IResult SetMilestone(Project project, long milestoneInstanceId, MilestoneStatusId status, DateTime? done)
        {
            var milestone = project.Stages.SelectMany(s => s.Milestones).FirstOrDefault(m => m.Id == milestoneInstanceId);
            if (milestone == null)
            {
                return Results.NotFound();
            }
            milestone.Status = (int)status;
            milestone.Done = done;
            return Results.NoContent();
        }

        object EducationPage(int pageId, bool shortContent)
        {
            var page = data.Pages.FirstOrDefault(x => x.PageId == pageId);
            return page == null ? Results.NotFound() : (object)new EducationPageContent { PageId = page.PageId, ContentTypeId = page.ContentTypeId, Content = shortContent ? page.Short : page.Content };
        }

        bool IsUnread(Message message) => message.Unread && message.User != data.Consumer.ChatUserId;

        int UnreadMessages(Project project) => project.Groups.Sum(g => g.Messages.Count(IsUnread));

        int PendingTasks(Project project) => project.Stages.SelectMany(s => s.Milestones).Count(m => m.Status == (int)MilestoneStatusId.Pending && m.CanView && m.CanEdit);

        int UnreadFeed(Project project) => Entries(Feed(project)).Count(e => DateTime.Parse(e.EntryDate, CultureInfo.InvariantCulture) > project.FeedReadAt);

        ChatGroup Group(ChatGroupData group)
        {
            var last = group.Messages.OrderBy(m => m.At).LastOrDefault();
            return new ChatGroup
            {
                ChatGroupId = group.Id, GroupName = group.Name, UnreadMessages = group.Messages.Count(IsUnread), ChatUsers = group.Users,
                LastMessage = last?.Text, LastMessageSentBy = group.Users.FirstOrDefault(u => u.ChatUserId == last?.User)?.UserDisplayName, LastMessageUpdated = Text(last?.At),
            };
        }

        /// <summary>
        /// The project's whole feed: stored welcome and guide entries; the rest computed from the
        /// milestones (completed, stage completed, due within a week, overdue) and the messages
        /// from others (one entry per group and day).
        /// </summary>
        PropertyFeed Feed(Project p)
        {
            T Entry<T>(DateTime at) where T : CommonFeed, new() => new T { NodeId = p.NodeId, ProjectId = p.ProjectId, ProjectTypeId = p.ProjectTypeId, ProjectTypeDescription = p.ProjectTypeDescription, EntryDate = Text(at) };
            var milestones = p.Stages.SelectMany(s => s.Milestones).Where(m => m.CanView).ToList();
            var pending = milestones.Where(m => m.Status == (int)MilestoneStatusId.Pending && m.Due != null).ToList();
            var stagesDone = p.Stages.Where(s => s.Milestones.All(m => m.Status != (int)MilestoneStatusId.Pending) && s.Milestones.Any(m => m.Done != null))
                .Select(s => (Stage: s, At: s.Milestones.Max(m => m.Done).Value)).ToList();
            return new PropertyFeed
            {
                WelcomePropertyFeeds = p.Feed.Where(e => e.Kind == "Welcome").Select(e =>
                {
                    var entry = Entry<WelcomePropertyFeed>(e.At);
                    entry.Title = e.Title;
                    entry.Content = e.Content;
                    return entry;
                }).ToList(),
                EducationPropertyFeeds = p.Feed.Where(e => e.Kind == "Education").Select(e =>
                {
                    var entry = Entry<EducationPropertyFeed>(e.At);
                    entry.EducationPageId = e.PageId;
                    entry.EducationPageShortContent = data.Pages.First(x => x.PageId == e.PageId).Short;
                    return entry;
                }).ToList(),
                MilestoneCompletePropertyFeeds = milestones.Where(m => m.Status == (int)MilestoneStatusId.Completed && m.Done != null).Select(m =>
                {
                    var entry = Entry<MilestoneCompletePropertyFeed>(m.Done.Value);
                    entry.Description = m.Description;
                    entry.HelpText = m.Help;
                    entry.CompletedDate = Offset(m.Done);
                    entry.ClientTypeDescription = p.ClientTypeDescription;
                    return entry;
                }).ToList(),
                MilestoneStageCompletePropertyFeeds = stagesDone.Select(d =>
                {
                    var entry = Entry<MilestoneStageCompletePropertyFeed>(d.At);
                    var next = p.Stages.IndexOf(d.Stage) + 1;
                    entry.TotalStagesCount = p.Stages.Count;
                    entry.CompletedStagesCount = stagesDone.Count(x => x.At <= d.At);
                    entry.CompletedStageDescription = d.Stage.Description;
                    entry.NextStageDescription = next < p.Stages.Count ? p.Stages[next].Description : string.Empty;
                    entry.MilestoneProgressionIndicator = Indicator(p, d.At);
                    return entry;
                }).ToList(),
                MilestoneDuePropertyFeeds = pending.Where(m => m.Due >= DateTime.Today && m.Due < DateTime.Today.AddDays(7)).Select(m => Due(Entry<MilestoneDuePropertyFeed>(m.Due.Value.AddDays(-7)), m, "Due soon")).ToList(),
                MilestoneOverduePropertyFeeds = pending.Where(m => m.Due < DateTime.Today).Select(m => Due(Entry<MilestoneDuePropertyFeed>(m.Due.Value), m, "Overdue")).ToList(),
                ChatMessageCountPropertyFeeds = p.Groups.SelectMany(g => g.Messages.Where(m => m.User != data.Consumer.ChatUserId).GroupBy(m => m.At.Date).Select(day =>
                {
                    var entry = Entry<ChatMessageCountPropertyFeed>(day.Max(m => m.At));
                    entry.ChatUserId = data.Consumer.ChatUserId;
                    entry.ChatGroupId = g.Id;
                    entry.TotalMessagesCount = day.Count();
                    entry.UnreadMessagesCount = day.Count(IsUnread);
                    entry.Users = string.Join(", ", day.Select(m => g.Users.First(u => u.ChatUserId == m.User).UserDisplayName).Distinct());
                    return entry;
                })).ToList(),
            };
        }

        static MilestoneDuePropertyFeed Due(MilestoneDuePropertyFeed entry, MilestoneData m, string status)
        {
            entry.Description = m.Description;
            entry.HelpText = m.Help;
            entry.DueDate = Offset(m.Due);
            entry.TitleStatusDescription = status;
            return entry;
        }

        static IEnumerable<CommonFeed> Entries(PropertyFeed f) => f.WelcomePropertyFeeds.Cast<CommonFeed>().Concat(f.ChatMessageCountPropertyFeeds).Concat(f.EducationPropertyFeeds)
            .Concat(f.MilestoneCompletePropertyFeeds).Concat(f.MilestoneStageCompletePropertyFeeds).Concat(f.MilestoneDuePropertyFeeds).Concat(f.MilestoneOverduePropertyFeeds);

        /// <summary>
        /// A ring showing the share of the project's milestones (not counting not-applicable
        /// ones) completed by the given time.
        /// </summary>
        static string Indicator(Project p, DateTime at)
        {
            var milestones = p.Stages.SelectMany(s => s.Milestones).Where(m => m.Status != (int)MilestoneStatusId.NotApplicable).ToList();
            var percent = milestones.Count == 0 ? 0 : 100 * milestones.Count(m => m.Status == (int)MilestoneStatusId.Completed && m.Done <= at) / milestones.Count;
            return "<svg xmlns='http://www.w3.org/2000/svg' width='48' height='48' viewBox='0 0 36 36'>"
                + "<circle cx='18' cy='18' r='15.9155' fill='none' stroke='#e0e0e0' stroke-width='3'/>"
                + $"<circle cx='18' cy='18' r='15.9155' fill='none' stroke='#2a9d8f' stroke-width='3' stroke-dasharray='{percent} 100' transform='rotate(-90 18 18)'/>"
                + $"<text x='18' y='21' font-size='8' text-anchor='middle'>{percent}%</text></svg>";
        }

        static string StatusText(int status) => status == 1 ? "Pending" : status == 2 ? "Completed" : "Not applicable";

        static string Text(DateTime? at) => at?.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

        static DateTimeOffset? Offset(DateTime? at) => at == null ? null : new DateTimeOffset(at.Value);

        /// <summary>
        /// Reads a date written as days from today with an optional time, e.g. "-3 10:15" or "5".
        /// </summary>
        class DayOffset : JsonConverter
        {
            public override bool CanConvert(Type t) => t == typeof(DateTime) || t == typeof(DateTime?);

            public override object ReadJson(JsonReader reader, Type t, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                {
                    return null;
                }
                var parts = reader.Value.ToString().Split(' ');
                var at = DateTime.Today.AddDays(int.Parse(parts[0], CultureInfo.InvariantCulture));
                return parts.Length > 1 ? at.Add(TimeSpan.Parse(parts[1], CultureInfo.InvariantCulture)) : at;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
        }

        class Data
        {
            public ConsumerData Consumer { get; set; }
            public List<Project> Projects { get; set; }
            public List<EducationSection> Sections { get; set; }
            public List<Page> Pages { get; set; }
        }

        class ConsumerData
        {
            public string Subject { get; set; }
            public string Name { get; set; }
            public string Email { get; set; }
            public int ChatUserId { get; set; }
        }

        class Project
        {
            public int NodeId { get; set; }
            public int ProjectId { get; set; }
            public string Address { get; set; }
            public int ProjectStatusId { get; set; }
            public string ProjectStatusDescription { get; set; }
            public string BrandName { get; set; }
            public string BranchName { get; set; }
            public int ProjectTypeId { get; set; }
            public string ProjectTypeDescription { get; set; }
            public string ClientTypeDescription { get; set; }
            public long MilestoneProcessInstanceId { get; set; }
            public long MilestoneProcessId { get; set; }
            public string ShortName { get; set; }
            public string Description { get; set; }
            public List<MetadataItem> MetadataItems { get; set; }
            public string ChainSvg { get; set; }
            [JsonConverter(typeof(DayOffset))]
            public DateTime FeedReadAt { get; set; }
            public List<Stage> Stages { get; set; }
            public List<ChatGroupData> Groups { get; set; }
            public List<FeedData> Feed { get; set; }
        }

        class Stage
        {
            public long Id { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            public List<MilestoneData> Milestones { get; set; }
        }

        class MilestoneData
        {
            public long Id { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            public string Help { get; set; }
            public int Status { get; set; }
            [JsonConverter(typeof(DayOffset))]
            public DateTime? Due { get; set; }
            [JsonConverter(typeof(DayOffset))]
            public DateTime? Done { get; set; }
            public bool CanView { get; set; } = true;
            public bool CanEdit { get; set; } = true;
        }

        class ChatGroupData
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public List<ChatUser> Users { get; set; }
            public List<Message> Messages { get; set; }
        }

        class Message
        {
            public int Id { get; set; }
            public int User { get; set; }
            public string Text { get; set; }
            [JsonConverter(typeof(DayOffset))]
            public DateTime At { get; set; }
            public bool Unread { get; set; }
        }

        class FeedData
        {
            public string Kind { get; set; }
            [JsonConverter(typeof(DayOffset))]
            public DateTime At { get; set; }
            public string Title { get; set; }
            public string Content { get; set; }
            public int PageId { get; set; }
        }

        class Page
        {
            public int PageId { get; set; }
            public int ContentTypeId { get; set; }
            public string Short { get; set; }
            public string Content { get; set; }
        }
    }
}
